/*
 * Shows one row per item of the profiler's event analyzer in a virtual, sortable list view whose
 * cell text is produced on demand. The constructor builds fourteen columns and their sort types,
 * and connecting to a profiler component subscribes ProfilerUpdate to its update callback and
 * shares its item selection. Each update resizes the virtual list to the current item count and
 * repaints, and painting then pulls each cell's text from GetColumnText. The order in which
 * columns are added fixes the indices used by SetColumnSortType and by the switch in
 * GetColumnText, so all three must change together.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Unlike its base, which is hidden from the designer, this control is visible at design time.
	/// </summary>
	[DesignTimeVisible(true)]
	internal class ItemsControl : ProfilerBaseControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Runs in virtual mode, so it holds no items; rows come from RetrieveVirtualItem and cell
        /// text from GetColumnText.
        /// </summary>
        private SortableVirtualListView listView;

        public ItemsControl()
        {
            InitializeComponent();
            // Columns are added in index order 0 to 13; inserting one here shifts every index
            // below and in GetColumnText.
            listView.Columns.Add(EngineSingleton.GetResourceString("INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("ITEM_NAME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("SOURCE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TOTAL_ACTUAL_TIME_IN_USE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("PERCENT_ACTUAL_TIME_IN_USE"));
            string TOTAL_CPU_TIME = EngineSingleton.GetResourceString("TOTAL_CPU_TIME");
            string TOTAL_CPU_IN_USE_TIME = EngineSingleton.GetResourceString("TOTAL_CPU_IN_USE_TIME");
            string TOTAL_CPU_BLOCKED_TIME = EngineSingleton.GetResourceString("TOTAL_CPU_BLOCKED_TIME");
            string AVERAGE_CPU_TIME = EngineSingleton.GetResourceString("AVERAGE_CPU_TIME");
            string MAX_CPU_TIME = EngineSingleton.GetResourceString("MAX_CPU_TIME");
            string MIN_CPU_TIME = EngineSingleton.GetResourceString("MIN_CPU_TIME");
            listView.Columns.Add(TOTAL_CPU_TIME);
            listView.Columns.Add(TOTAL_CPU_IN_USE_TIME);
            listView.Columns.Add(TOTAL_CPU_BLOCKED_TIME);
            listView.Columns.Add(AVERAGE_CPU_TIME);
            listView.Columns.Add(MAX_CPU_TIME);
            listView.Columns.Add(MIN_CPU_TIME);
            listView.Columns.Add(EngineSingleton.GetResourceString("ACCESSING_THREADS"));
            listView.Columns.Add(EngineSingleton.GetResourceString("OPERATIONS"));
            listView.Columns.Add(EngineSingleton.GetResourceString("FILE"));
            // Sizes every column to its header text first, so the fixed widths set for columns 1
            // and 13 afterwards win.
            listView.AutoSizeAllColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            // widen some.
            listView.Columns[1].Width = 200;
            // Set sorting methods
            listView.SetColumnSortType(0, ListViewColumnSortType.Decimal);
            // Columns 1, 2 and 13 (name, source, file) get no sort type call here.
            listView.SetColumnSortType(3, ListViewColumnSortType.Decimal); // total duration
            // Percent sorting matches the text of case 4, which ends in "%".
            listView.SetColumnSortType(4, ListViewColumnSortType.Percent); // percent of total duration
            listView.SetColumnSortType(5, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(6, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(7, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(8, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(9, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(10, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(11, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(12, ListViewColumnSortType.Decimal);
            listView.Columns[13].Width = 100;
            // Called once per cell when the list needs text, with column and row indices.
            listView.OptimizedGetColumnText = new SortableVirtualListView.GetColumnText(GetColumnText);
        }

        /// <summary>
        /// Called by Connect after the component is stored, so EventAnalyzer and
        /// GuardAgainstReentrancy resolve through it from here on.
        /// </summary>
        protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
        {
            ProfilerComponent.UpdateCallback += new ProfilerComponent.UpdateDelegate(ProfilerUpdate);
            // Shares the component's item selection, so selecting rows here is seen by other
            // controls bound to the same selection.
            listView.ConnectedSelection = ProfilerComponent.ItemSelection;
            IEditMenu = new ListControlMenuItemFunctionality(listView, HelpTopicId);
        }

        public override Int32 HelpTopicId
        {
            get
            {
                return HelpTopicIds.ResourceList;
            }
        }

        private void ProfilerUpdate(UpdateFlags updateFlags)
        {
            // The row count is always reset to the item count; the second argument is true only
            // when the flags equal exactly AllDataChanged or exactly NewDataAppended.
            listView.SetVirtualListSize(EventAnalyzer.Items.Count, updateFlags == UpdateFlags.AllDataChanged || updateFlags == UpdateFlags.NewDataAppended);
            // Any change, including a plain refresh or a new end time, repaints so GetColumnText
            // is asked again for current values.
            if (updateFlags != UpdateFlags.NoChange)
            {
                listView.Invalidate();
            }
        }

        private String GetColumnText(Int32 columnIndex, Int32 itemIndex, Boolean restrictToSingleLine)
        {
            // Inside a data change the item list may be rebuilding, so blank text avoids indexing
            // into it until EndDataChange finishes.
            if (GuardAgainstReentrancy)
            {
                return "";
            }

            // itemIndex is a row index into Items, whose count ProfilerUpdate set as the list
            // size.
            ItemRecord item = EventAnalyzer.Items[itemIndex];
            switch (columnIndex)
            {
                case 0: // index
                    return item.AnalyzerCollectionIndex.ToString();
                case 1: // name
                    return item.DisplayName;
                case 2: // mechanism
                    return item.MechanismDisplayName;
                case 3: // total duration
                    return EventAnalyzer.FormatTime(item.InUseTimeWithoutOverlaps);
                case 4: // % duration
                    {
                        double totalDuration = EventAnalyzer.DurationInSeconds; 
                        // Zero or negative duration would divide by zero or give a meaningless
                        // share, so the cell stays blank.
                        if (totalDuration <= 0) return String.Empty;
                        // Example: 1.5 s in use over a 6 s duration gives 1.5 * 100 / 6 = 25,
                        // shown as "25.00%".
                        return (item.InUseTimeWithoutOverlaps * 100 / totalDuration).ToString("F2") + "%";
                    }
                case 5: // total cpu time
                    return EventAnalyzer.FormatTime(item.CumulativeCpuTime);
                case 6: // total cpu in use
                    return EventAnalyzer.FormatTime(item.CumulativeCpuInUseTime);
                case 7: // total cpu blocked
                    return EventAnalyzer.FormatTime(item.CumulativeCpuBlockedTime);
                case 8: // average cpu time
                    return EventAnalyzer.FormatTime(item.AverageCpuTime);
                case 9: // max cpu time
                    return EventAnalyzer.FormatTime(item.MaxCpuTime);
                case 10: // min cpu time
                    return EventAnalyzer.FormatTime(item.MinCpuTime);
                case 11: // accessing threads
                    return item.Threads.Count.ToString();
                case 12: // operations
                    return item.Operations.Count.ToString();
                case 13: // filename
                    return item.FileDisplayName;
                default:
                    // Indices past 13 get empty text.
                    return String.Empty;
            }
        }
 		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the list view is owned through
			// Controls.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listView = new SortableVirtualListView(this);
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.LabelWrap = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.Size = new System.Drawing.Size(150, 150);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.VirtualMode = true;
            this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
            // 
            // ItemsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Name = "ItemsControl";
            this.ResumeLayout(false);
		}
		#endregion
		#endregion

        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // The row for the requested index is built by the list view itself.
            e.Item = listView.CreateListViewItem(e.ItemIndex);
        }
    }
}
