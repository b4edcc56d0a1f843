/*
 * Fills a timeline graph with one row group per item, each split into as many sub-rows as the item
 * has operation levels. Each timeline entry is one operation, placed in its item's group at that
 * operation's level. The labels name the thread, plus a resource alternative when there is one,
 * and tooltips add the operation's name, its event count and time, and its file.
 */
namespace NationalInstruments.TestStand.Profiler
{
	#region Using Directives

	using System.ComponentModel;
	using System.Drawing;

	#endregion

	[DesignTimeVisible(true)]
	internal class ThreadUsagePerItemControl : OperationGraphControl
	{
		#region Fields

		System.ComponentModel.IContainer components;

		#endregion

		#region Constructors

		public ThreadUsagePerItemControl()
			: base()
		{

			//  This call is required by the Windows Form Designer.
            InitializeComponent();
		}
		#endregion

		#region Non-Public Properties

		/// <summary>
		/// Selecting a row group works with the shared item selection.
		/// </summary>
		protected override ListSelection RowGroupSelection
		{
			get
			{
				return ProfilerComponent.ItemSelection;
			}
		}

		/// <summary>
		/// Total rows come from the analyzer's count for showing items without overlapping
		/// operations.
		/// </summary>
		protected override int NumberOfRows
		{
			get
			{
				return EventAnalyzer.NumRowsToDisplayItemsWithoutOverlappingOperations;
			}
		}

		protected override int NumberOfRowGroups
		{
			get
			{
				return EventAnalyzer.Items.Count;
			}
		}

		#endregion

		#region Non-Public Methods

		protected override string GetRowGroupText(int rowGroupIndex)
		{
			return EventAnalyzer.Items[rowGroupIndex].DisplayName;
		}

		protected override int GetNumberOfSubRows(int rowGroupIndex)
		{
			return EventAnalyzer.Items[rowGroupIndex].NumberOfOperationLevels;
		}

		protected override string GetTimelineItemText(int timeLineItemIndex, bool forToolTip)
		{
			OperationRecord operationRecord = EventAnalyzer.Operations[timeLineItemIndex];
			string text = operationRecord.ThreadRecord.IdPlusSocket;
			int resourceAlternativeIndex = operationRecord.ResourceAlternativeIndex;
			// A negative index means no alternative, and no braces are added.
			if (resourceAlternativeIndex >= 0)
				text += " {" + ResourceAlternativeLabel + " " + resourceAlternativeIndex.ToString() + "}";

			if (forToolTip)
			{
				text += "\n" + GetFormattedDisplayName(operationRecord, forToolTip);
				// Shows the full duration when waits are shown, and otherwise only the time in
				// use.
				text += "\n" + operationRecord.Events + " : " + EventAnalyzer.FormatTime(ProfilerComponent.ShowWaits ? operationRecord.Duration : operationRecord.TimeInUse) + " " + EventAnalyzer.TimeUnitsDisplayString;
                
				// The file name is added only when one exists and the first action's mechanism has
				// none of the UUT, Batch or Lot flags.
				if (!string.IsNullOrEmpty(operationRecord.FileDisplayName)
					&& (operationRecord.FirstAction.Mechanism
						& (MechanismFlags.UUT | MechanismFlags.Batch | MechanismFlags.Lot)) == 0)
				{
					text += "\n" + operationRecord.FileDisplayName;
				}
			}
			return text;
		}

		protected override int GetTimelineItemSubRowOffset(int timelineItemIndex)
		{
			OperationRecord operationRecord = EventAnalyzer.Operations[timelineItemIndex];
			return operationRecord.ItemRecord.GetOperationLevel(operationRecord);
		}

		/// <summary>
		/// Maps each operation's analyzer index to its owning item's index. Every operation is
		/// expected to belong to exactly one item and to have an index below NumberOfTimelineItems.
		/// </summary>
		protected override int[] GetTimelineItemRowGroups()
		{
			int[] rowGroups = new int[NumberOfTimelineItems];
			
			foreach (ItemRecord item in EventAnalyzer.Items)
			{
				foreach (OperationRecord operationRecord in item.Operations)
				{
					rowGroups[operationRecord.AnalyzerCollectionIndex] = item.AnalyzerCollectionIndex;
				}
			}
			return rowGroups;
		}


		public override int HelpTopicId
		{
			get
			{
				return HelpTopicIds.ThreadUsagePerItemGraph;
			}
		}

		#endregion

		#region Non-Public Member Functions

		protected override void Dispose(bool disposing)
        {
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ThreadUsagePerItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "ThreadUsagePerItemControl";
            this.ResumeLayout(false);

        }
		#endregion
	}
}
