/*
 * Lists each execution known to the event analyzer as a row of a virtual, sortable list, showing
 * its hexadecimal id, its name, and its counts of threads, items and operations. Columns and sort
 * types are set in the constructor. The row count is synced from the analyzer on each profiler
 * update, and cell text is built on demand by GetColumnText. Connecting to a profiler component
 * subscribes to its updates, shares its execution selection with the list, and installs the list's
 * edit-menu adapter.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	[System.ComponentModel.DesignTimeVisible(true)]
	internal class ExecutionsControl : ProfilerBaseControl
    {
		private System.ComponentModel.IContainer components = null;
        private SortableVirtualListView listView;

		public ExecutionsControl()
		{
			// This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Column order must match the cases in GetColumnText and the sort settings below.
            listView.Columns.Add(EngineSingleton.GetResourceString("EXECUTION_ID"));
            listView.Columns.Add(EngineSingleton.GetResourceString("EXECUTION"));
            listView.Columns.Add(EngineSingleton.GetResourceString("THREADS"));
            listView.Columns.Add(EngineSingleton.GetResourceString("ITEMS"));
            listView.Columns.Add(EngineSingleton.GetResourceString("OPERATIONS"));
            listView.AutoSizeAllColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            // Only the name column gets a fixed width, and the others keep their header-based
            // size.
            listView.Columns[1].Width = 300;

            // The id column is shown in hexadecimal, for example 31 as 0x1F, so it uses the
            // hexadecimal sort type.
            listView.SetColumnSortType(0, ListViewColumnSortType.Hexadecimal);  // Id
            listView.SetColumnSortType(2, ListViewColumnSortType.Decimal);  // Threads
            listView.SetColumnSortType(3, ListViewColumnSortType.Decimal);  // Items
            listView.SetColumnSortType(4, ListViewColumnSortType.Decimal);	// Operations
            listView.OptimizedGetColumnText = GetColumnText;   // This is optimized for speed for large quantity sorting
        }

        protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
        {
            ProfilerComponent.UpdateCallback += new ProfilerComponent.UpdateDelegate(ProfilerUpdate);
            listView.ConnectedSelection = ProfilerComponent.ExecutionSelection;
            IEditMenu = new ListControlMenuItemFunctionality(listView, HelpTopicId);
        }

        public override int HelpTopicId
        {
            get
            {
                return HelpTopicIds.ExecutionList;
            }
        }

        void ProfilerUpdate(UpdateFlags updateFlags)
        {
            // Same refresh rule as the events list, but sized from the execution count. NoChange
            // skips the repaint.
            listView.SetVirtualListSize(EventAnalyzer.Executions.Count, updateFlags == UpdateFlags.AllDataChanged || updateFlags == UpdateFlags.NewDataAppended);
            if (updateFlags == UpdateFlags.NoChange)
                return;
            listView.Invalidate();
        }

        string GetColumnText(int columnIndex, int itemIndex, bool restrictToSingleLine)
        {
            if (GuardAgainstReentrancy)
                return string.Empty;

            // Every column, including column 0, reads the execution record, unlike in the events
            // list.
            ExecutionRecord record = EventAnalyzer.Executions[itemIndex];
            switch (columnIndex)
            {
                case 0:
                    // Uppercase hex with a 0x prefix: an id of 255 shows as 0xFF.
                    return "0x" + record.Id.ToString("X");
                    
                case 1: // Execution
                    return record.Name;

                case 2:
                    // The count columns read the current sizes of the record's collections each
                    // time a cell is drawn.
                    return record.Threads.Count.ToString();

                case 3:
                    return record.Items.Count.ToString();

                case 4: // Operations
                    return record.Operations.Count.ToString();
                    

                default:
                    // Only reached if a column is added without a matching case. Release builds
                    // then show an empty cell.
                    Debug.Assert(false, "Unknown column index");
                    return string.Empty;
            }
        }
        
        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Rows are created from their index when the list asks for them.
            e.Item = listView.CreateListViewItem(e.ItemIndex);
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is disposed only on explicit disposal, before the base class
			// cleans up.
			if (disposing)
			{
				if (components != null)
                {
					components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
            this.components = new System.ComponentModel.Container();
            this.listView = new SortableVirtualListView(this);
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
            // ExecutionsControl
            // 
            this.Controls.Add(this.listView);
            this.Name = "ExecutionsControl";
            this.ResumeLayout(false);

        }
		#endregion

    }
}
