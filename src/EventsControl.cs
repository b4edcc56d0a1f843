/*
 * Shows each profiler action recorded by the event analyzer as one row of a virtual, sortable list
 * with sixteen columns. The list stores no rows. Its size is set from the analyzer's action count
 * on each profiler update, and cell text is produced on demand by GetColumnText, which the list
 * also uses for sorting. Connecting to a profiler component subscribes to its updates, shares its
 * action selection with the list, and installs the list's edit-menu adapter.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	[System.ComponentModel.DesignTimeVisible(true)]
	internal class EventsControl : ProfilerBaseControl
    {
		private System.ComponentModel.IContainer components = null;
        private SortableVirtualListView listView;

		public EventsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Columns are added in the order that GetColumnText's switch expects: index 0 is the
            // row index and 15 the operation index. Inserting or reordering a column here needs
            // the same change there and in the width and sort settings below.
            listView.Columns.Add(EngineSingleton.GetResourceString("INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("EVENT"));
            listView.Columns.Add(EngineSingleton.GetResourceString("SYNCHRONIZATION_STATE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("ITEM_NAME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TIME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TEST_SOCKET"));
            listView.Columns.Add(EngineSingleton.GetResourceString("THREAD"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP_INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP_GROUP"));
            listView.Columns.Add(EngineSingleton.GetResourceString("SEQUENCE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("FILE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("ABSOLUTE_TIME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TIMEOUT_PERIOD"));
            listView.Columns.Add(EngineSingleton.GetResourceString("RESOURCE_ALTERNATIVE_INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("OPERATION_INDEX"));
            
            // Header-based autosizing runs first, and the fixed widths below then override it for
            // nine of the columns. The rest keep their header width.
            listView.AutoSizeAllColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

            listView.Columns[0].Width = 60;
            listView.Columns[1].Width = 120;
            listView.Columns[2].Width = 70;
            listView.Columns[3].Width = 180;
            listView.Columns[4].Width = 70;
            listView.Columns[7].Width = 120;
            listView.Columns[10].Width = 100;
            listView.Columns[11].Width = 100;
            listView.Columns[12].Width = 130;
            
            // Numeric columns are marked Decimal so that, for example, 10 sorts after 9.
            listView.SetColumnSortType(0, ListViewColumnSortType.Decimal); // Index
            listView.SetColumnSortType(4, ListViewColumnSortType.Decimal); // Time
            listView.SetColumnSortType(5, ListViewColumnSortType.Decimal); // Socket
            listView.SetColumnSortType(8, ListViewColumnSortType.Decimal); // Step Index
            listView.SetColumnSortType(13, ListViewColumnSortType.Decimal); // Timeout period
            listView.SetColumnSortType(14, ListViewColumnSortType.Decimal); // Resource alternative index
            listView.SetColumnSortType(15, ListViewColumnSortType.Decimal); // Operation index
            
            listView.OptimizedGetColumnText = GetColumnText;   // This is optimized for speed for large quantity sorting
		}

        /// <summary>
        /// Subscribes to the component's updates, shares its action selection with the list, and
        /// builds the edit-menu adapter with this control's help topic.
        /// </summary>
        protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
        {
            ProfilerComponent.UpdateCallback += new ProfilerComponent.UpdateDelegate(ProfilerUpdate);
            listView.ConnectedSelection = ProfilerComponent.ActionSelection;
            IEditMenu = new ListControlMenuItemFunctionality(listView, HelpTopicId);
        }

        public ListView ListView
        {
            get
            {
                return listView;
            }
        }

        public override int HelpTopicId
        {
            get
            {
                return HelpTopicIds.EventList;
            }
        }

        void ProfilerUpdate(UpdateFlags updateFlags)
        {
            // The list size always follows the analyzer's action count. The second argument is
            // true only when data was replaced or appended. A NoChange update stops before
            // repainting, while any other flag invalidates the list so visible rows are read again
            // through GetColumnText.
            listView.SetVirtualListSize(EventAnalyzer.Actions.Count, updateFlags == UpdateFlags.AllDataChanged || updateFlags == UpdateFlags.NewDataAppended);
            if (updateFlags == UpdateFlags.NoChange)
                return;
            listView.Invalidate();
        }

        string GetColumnText(int columnIndex, int itemIndex, bool restrictToSingleLine)
        {
            // While the base control reports reentrancy, every cell is blank and the analyzer is
            // not read.
            if (GuardAgainstReentrancy)
                return string.Empty;
            
            // Column 0 is the row's position, so it needs no record.
            if (columnIndex == 0)
                return itemIndex.ToString();
            
            ActionRecord record = EventAnalyzer.Actions[itemIndex];
            switch (columnIndex)
            {
                case 1: // Event
                    return record.DisplayName;

                case 2:
                    return record.ProfilerStateDisplayName;
                   
                case 3: // Item name
                    return record.ItemRecord.DisplayName;
                    
                case 4:
                    // Without a connected component, times are relative to the first event. With
                    // the ApplicationStartup origin the record's own time is shown, and any other
                    // origin shows the time since the first event.
                    TimeOrigin timeOrigin = ProfilerComponent == null ? TimeOrigin.FirstEvent : ProfilerComponent.TimeOriginInTables;
                    return EventAnalyzer.FormatTime(timeOrigin == TimeOrigin.ApplicationStartup ? record.Time : record.TimeSinceFirstEvent);
                    
                case 5:
                    return record.ThreadRecord.SocketName;
                    
                case 6:
                    return record.ThreadRecord.DisplayName;
                    
                case 7: // Step name
                    return record.StepName;
                        
                case 8: // Step index
                    return record.StepIndexName;
                        
                case 9: // StepGroup
                    return record.StepGroupName;
                    
                case 10: // Sequence
                    return record.SequenceName;
                        
                case 11: // SeqFile
                    return record.FileDisplayName;

                case 12:
                    return record.TimeDisplayString;

                case 13:
                    // Records without a timeout leave this cell empty.
                    if (record.HasTimeout == false)
                        return string.Empty;
                    return EventAnalyzer.FormatTime(record.TimeoutPeriod);
                    
                case 14:
                    // Resource alternative index 
                    return record.ResourceAlternativeIndexText;
                    
                case 15:
                    // Operation index 
                    return record.OperationRecord.AnalyzerCollectionIndex.ToString();
                    
                default:
                    // Only reached if a column is added without a matching case. Debug.Assert is
                    // compiled out of release builds, which then show an empty cell.
                    Debug.Assert(false, "Unknown column index");
                    return string.Empty;
            }
        }
        
        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Each row the list asks for is built from its index by the list itself, which draws
            // on the same column-text delegate.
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
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.LabelWrap = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ShowGroups = false;
            this.listView.Size = new System.Drawing.Size(304, 234);
            this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.VirtualMode = true;
            this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
            // 
            // RawEventControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.DoubleBuffered = true;
            this.Name = "RawEventControl";
            this.Size = new System.Drawing.Size(304, 234);
            this.ResumeLayout(false);

        }
		#endregion
    }
}
