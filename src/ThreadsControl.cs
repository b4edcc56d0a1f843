/*
 * Shows one row per thread from the event analyzer in a virtual, sortable list view with ten
 * columns. Row text is not stored. Instead the list asks GetColumnText for each cell, which reads
 * EventAnalyzer.Threads by row index. Once the control is connected to a profiler component, each
 * update resizes the list to the thread count and repaints it. Row selection is tied to the
 * component's thread selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	[DesignTimeVisible(true)]
	class ThreadsControl : ProfilerBaseControl
	{
		IContainer components;
		SortableVirtualListView listView;

		public ThreadsControl()
		{
			InitializeComponent();

			// The column order here fixes the indexes used by SetColumnSortType below and by the
			// switch in GetColumnText, so adding or moving a column means changing all three.
			listView.Columns.Add(EngineSingleton.GetResourceString("THREAD_ID"));
			listView.Columns.Add(EngineSingleton.GetResourceString("THREAD"));
			listView.Columns.Add(EngineSingleton.GetResourceString("EXECUTION"));
			listView.Columns.Add(EngineSingleton.GetResourceString("TEST_SOCKET"));
			listView.Columns.Add(EngineSingleton.GetResourceString("TIME_IN_USE"));
			listView.Columns.Add(EngineSingleton.GetResourceString("PERCENT_TIME_IN_USE"));
			listView.Columns.Add(EngineSingleton.GetResourceString("TIME_BLOCKED"));
			listView.Columns.Add(EngineSingleton.GetResourceString("PERCENT_TIME_BLOCKED"));
			listView.Columns.Add(EngineSingleton.GetResourceString("ITEMS"));
			listView.Columns.Add(EngineSingleton.GetResourceString("OPERATIONS"));
			listView.AutoSizeAllColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

			listView.Columns[1].Width = 250;
			listView.Columns[2].Width = 250;

			// Thread ids sort as hex, the percentage columns as percent text and the rest as
			// numbers. Columns 1 and 2 get no sort type here.
			listView.SetColumnSortType(0, ListViewColumnSortType.Hexadecimal);
			listView.SetColumnSortType(3, ListViewColumnSortType.Decimal);
			listView.SetColumnSortType(4, ListViewColumnSortType.Decimal);
			listView.SetColumnSortType(5, ListViewColumnSortType.Percent);
			listView.SetColumnSortType(6, ListViewColumnSortType.Decimal);
			listView.SetColumnSortType(7, ListViewColumnSortType.Percent);
			listView.SetColumnSortType(8, ListViewColumnSortType.Decimal);
			listView.SetColumnSortType(9, ListViewColumnSortType.Decimal);

			listView.OptimizedGetColumnText = GetColumnText;
		}


		protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
		{
			ProfilerComponent.UpdateCallback += ProfilerUpdate;
			listView.ConnectedSelection = ProfilerComponent.ThreadSelection;
			IEditMenu = new ListControlMenuItemFunctionality(
					listView, HelpTopicId);
		}

		public override int HelpTopicId { get { return HelpTopicIds.ThreadList; } }

		void ProfilerUpdate(UpdateFlags updateFlags)
		{
			// The second argument is true only for AllDataChanged and NewDataAppended.
			listView.SetVirtualListSize(EventAnalyzer.Threads.Count,
				(updateFlags == UpdateFlags.AllDataChanged) || (updateFlags == UpdateFlags.NewDataAppended));
			// Any flag other than NoChange forces a repaint, because cell text is fetched on
			// demand and the painted text may be out of date.
			if (updateFlags != UpdateFlags.NoChange) listView.Invalidate();
		}


		string GetColumnText(int columnIndex, int itemIndex, bool restrictToSingleLine)
		{
			// While GuardAgainstReentrancy is set, every cell reads as empty instead of touching
			// the analyzer's data.
			if (GuardAgainstReentrancy) return string.Empty;
			ThreadRecord threadRecord = EventAnalyzer.Threads[itemIndex];
			switch (columnIndex)
			{
				case 0: return threadRecord.IdHexValue;
				case 1: return threadRecord.DisplayName;
				case 2: return threadRecord.ExecutionRecord.Name;
				case 3: return threadRecord.SocketName;
				case 4: return EventAnalyzer.FormatTime(threadRecord.InUseTimeWithoutOverlaps);
				case 5:
					// Gives the share of the whole run without overlaps. For example, 2.5 s in use
					// over 10 s gives "25.00%". A zero or negative duration gives an empty cell
					// rather than dividing by it.
					double duration = EventAnalyzer.DurationInSeconds;
					if (duration <= 0.0)
						return string.Empty;
					else
						return (threadRecord.InUseTimeWithoutOverlaps * 100.0 / duration).ToString("F2") + "%";
				case 6: return EventAnalyzer.FormatTime(threadRecord.BlockedTimeWithoutOverlaps);
				case 7:
					double duration2 = EventAnalyzer.DurationInSeconds;
					if (duration2 <= 0.0)
						return string.Empty;
					else
						return (threadRecord.BlockedTimeWithoutOverlaps * 100.0 / duration2).ToString("F2") + "%";
				case 8: return threadRecord.Items.Count.ToString();
				case 9: return threadRecord.Operations.Count.ToString();
				default: return string.Empty;
			}
		}

		private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			e.Item = listView.CreateListViewItem(e.ItemIndex);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      this.listView = new NationalInstruments.TestStand.Profiler.SortableVirtualListView(this);
      this.SuspendLayout();
      // 
      // listView
      // 
      this.listView.ConnectedSelection = null;
      this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listView.FullRowSelect = true;
      this.listView.GridLines = true;
      this.listView.HideSelection = false;
      this.listView.Location = new System.Drawing.Point(0, 0);
      this.listView.Name = "listView";
      this.listView.ShowGroups = false;
      this.listView.Size = new System.Drawing.Size(150, 150);
      this.listView.TabIndex = 0;
      this.listView.UseCompatibleStateImageBehavior = false;
      this.listView.View = System.Windows.Forms.View.Details;
      this.listView.VirtualMode = true;
      this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
      // 
      // ThreadsControl
      // 
      this.Controls.Add(this.listView);
      this.Name = "ThreadsControl";
      this.ResumeLayout(false);

		}

	}
}
