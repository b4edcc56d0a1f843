/*
 * Handles the profiler window's button, timer and menu events and exposes settings that mostly
 * forward to the profiler component or the operations control. Stopping data collection first
 * flushes pending output messages, then counts the incomplete operations and offers to delete
 * them. The two time-span handlers read the interval of the current operation selection and
 * replace that selection with indices into the event analyzer's operation list. The splitter
 * property converts between a percentage and a pixel distance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	internal partial class ProfilerForm : System.Windows.Forms.Form
	{
		#region Implementation

		#region High-level control by the user

		/// <summary>
		/// Flips the collection flag; the incomplete-operation check runs only when the flip has
		/// just turned collection off.
		/// </summary>
		private void collectDataButton_Click(object sender, System.EventArgs e) 
		{
			// toggle
			this.DataCollectionEnabled = !this.DataCollectionEnabled;
            // It's actually stopped.
			if( this.DataCollectionEnabled == false )
			{
				// Process any pending messages so that we can present an accurate count
				// of the incomplete operations.
				ProcessPendingOutputMessages(true);
				if( this.ProfilerComponent.EventAnalyzer.NumberOfIncompleteOperations > 0 )
				{
					// The %1 placeholder in the resource text receives the current
					// incomplete-operation count.
					string message = GetResourceString("STOP_COLLECTING_WITH_INCOMPLETE_OPERATIONS_MSG")
						.Replace("%1", this.ProfilerComponent.EventAnalyzer.NumberOfIncompleteOperations.ToString());
					// Answering No leaves the partial operations in the event analyzer.
					if( MessageBox.Show(message, GetResourceString("WARNING"), MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						// Remove partial operations from the event analyzer.
						DeleteIncompleteOperations();
					}
				}
			}
		}
        #endregion

        #region Automatic update

        /// <summary>
        /// Draws the current frame, then advances the index; after frame 15 is drawn the index
        /// reaches 16 and wraps back to 0.
        /// </summary>
        private void updateButtonAnimator_Tick(object sender, System.EventArgs e)
		{
			UpdateUpdateButton();
			mUpdateButtonAnimationIndex++;
			// 16 frames of animation, 0..15
			if( mUpdateButtonAnimationIndex > 15 ) 
			{
				mUpdateButtonAnimationIndex = 0;
			}
		}
		#endregion
		#region Ahnimations - menu item display functions


		
		/// <summary>
		/// Selects every operation that overlaps the selected interval at all.
		/// </summary>
		private void selectAllIntersectingTimeSpanMenuItem_Click(object sender, System.EventArgs e)
		{
			double selectionStartTime, selectionEndTime;
			this.ProfilerComponent.GetSelectedOperationsInterval(out selectionStartTime, out selectionEndTime, false);
			// A NaN start time means no operations are selected, so the selection is left as it
			// is.
			if( Double.IsNaN( selectionStartTime ) ) 
			{
				// Nothing is selected.
				return;
			}
			// If there is a selection, select all tests in the log that intersect the selection.
			// This requires a little thinking about how tests get ordered in the log.
			int index = 0;
			// The index counts every enumerated operation, matched or not, so each stored value is
			// the operation's position in the analyzer's list.
			List<int> intersectingOperations = new List<int>();
			foreach(OperationRecord operation in this.ProfilerComponent.EventAnalyzer.Operations)
			{
				// An operation is rejected only when it lies wholly after the interval or wholly
				// before it; with an interval of 2..5, operations 1..3 and 1..6 are kept, and 0..1
				// and 6..7 are dropped.
				if(!(operation.StartTime > selectionEndTime && operation.EndTime > selectionEndTime))
				{
					if(!(operation.StartTime < selectionStartTime && operation.EndTime < selectionStartTime))
					{
						intersectingOperations.Add(index);
					}
				}
				index++;
			}

			// Shows the Operations table and replaces the operation selection; if nothing matches,
			// the selection becomes empty.
			ActiveTable = ProfilerTable.Operations;
			this.ProfilerComponent.OperationSelection.SelectionIndices = intersectingOperations;
		}

		/// <summary>
		/// Selects only operations lying wholly inside the selected interval, with inclusive
		/// bounds.
		/// </summary>
		private void selectAllWithinTimespanMenuItem_Click(object sender, System.EventArgs e)
		{
			double selectionStartTime, selectionEndTime;
			this.ProfilerComponent.GetSelectedOperationsInterval(out selectionStartTime, out selectionEndTime, false);
			if( Double.IsNaN( selectionStartTime ) ) 
			{
				// Nothing is selected.
				return;
			}
			// If there is a selection, select all steps in the log that fall within the selection.
			// This requires a little thinking about how tests get ordered in the log.
			int index = 0;
			List<int> intersectingOperations = new List<int>();
			foreach(OperationRecord operation in this.ProfilerComponent.EventAnalyzer.Operations)
			{
				// With an interval of 2..5, an operation 2..5 is kept, while 1..3 and 4..6 are
				// dropped because one end falls outside.
				if(operation.StartTime >= selectionStartTime 
					&& operation.StartTime <= selectionEndTime
					&& operation.EndTime >= selectionStartTime
					&& operation.EndTime <= selectionEndTime)
				{
					intersectingOperations.Add(index);
				}
				index++;
			}

			ActiveTable = ProfilerTable.Operations;
			this.ProfilerComponent.OperationSelection.SelectionIndices = intersectingOperations;
		}

        private void millisecondsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.TimeUnits = TimeUnits.Milliseconds;
		}

		private void secondsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.TimeUnits = TimeUnits.Seconds;
		}

		/// <summary>
		/// Sets the check marks from the current units each time the menu opens, so they match
		/// changes made by other paths.
		/// </summary>
		private void timeUnitsToolStripMenuItem_DropDownOpening(object sender, System.EventArgs e)
		{
			secondsMenuItem.Checked = (this.TimeUnits == NationalInstruments.TestStand.Profiler.TimeUnits.Seconds);
			millisecondsMenuItem.Checked = (this.TimeUnits == NationalInstruments.TestStand.Profiler.TimeUnits.Milliseconds);
		}

		private void UpdateUIForSelectedTimeUnits()
		{
			// Puts the analyzer's unit display string into the label's %1 placeholder, then
			// refreshes the minimum-length control to match.
			string formatStr = GetResourceString("HIDE_OPERATIONS_SHORTER_THAN");
			hideShortOperationsLabel.Text = formatStr.Replace("%1", this.ProfilerComponent.EventAnalyzer.TimeUnitsDisplayString);
			UpdateMinimumOperationLengthControl();
		}

		
		public TimeUnits TimeUnits
		{
			get
			{
				return this.ProfilerComponent.EventAnalyzer.TimeUnits;
			}

			set
			{
				// Assigning the unit already in use does nothing, so the UI is not refreshed.
				if(value != this.TimeUnits)
				{
					this.ProfilerComponent.EventAnalyzer.TimeUnits = value;
					UpdateUIForSelectedTimeUnits();
				}
			}
		}

		private void moveSelectedOperationsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			global::Profiler.MoveOperationsDialog theDialog = new global::Profiler.MoveOperationsDialog(this.ProfilerComponent);
			theDialog.ShowDialog();
		}

		/// <summary>
		/// The context menu shares the main menu's dialog behavior.
		/// </summary>
		private void moveSelectedOperationsContextMenuItem_Click(object sender, System.EventArgs e)
		{
			moveSelectedOperationsToolStripMenuItem_Click(sender, e);
		}

		private void invertSelectionMenuItem_Click(object sender, EventArgs e)
		{
			// Does nothing when there is no active selection.
			ListSelection activeSelection = GetActiveSelection();
			if (activeSelection != null)
			{
				activeSelection.BeginChange();
				// Captures the current indices before SelectAll, then deselects them; with five
				// items and {1,3} selected, the result is {0,2,4}.
				List<int> deselectedIndices = activeSelection.SelectionIndices;
				activeSelection.SelectAll();
				foreach (int index in deselectedIndices)
				{
					activeSelection.DeselectItem(index);
				}
				activeSelection.EndChange();
			}
		}

		/// <summary>
		/// Joins the two notices with a blank line between them; if neither flag is set, no message
		/// box appears.
		/// </summary>
		private void DisplayDataLoadNotifications(bool disabledDataCollection, bool turnedOffHiddenEventDiscarding )
		{
			string message = string.Empty;
			if( disabledDataCollection )
			{
				message = GetResourceString("PAUSED_DUE_TO_DATA_LOAD");
			}
			if( turnedOffHiddenEventDiscarding ) 
			{ 
				string reason = GetResourceString("DISABLED_DATA_DISCARDING") ;
				if( !String.IsNullOrEmpty( message ) ) 
				{
					message += "\n\n";
				}
				message += reason;
			}
			if( !String.IsNullOrEmpty( message ) )
			{
				MessageBox.Show(message, GetResourceString("PLEASE_NOTE") );
			}
		}

		/// <summary>
		/// Any exception, from the dialog or from the merge itself, is reported in a message box,
		/// and the handler returns.
		/// </summary>
		private void mergeMenuItem_Click(object sender, System.EventArgs e)
		{
			try 
			{			
				string[] fileNames;
				string[] paths;
				object pFileExtensions = Type.Missing;
				object selectedExtension = Type.Missing;
                string dialogTitle = GetResourceString("MERGE_PROFILE");
				string buttonText = GetResourceString("MERGE");
				if(Engine.DisplayFileDialog(dialogTitle, buttonText, "",
					out paths, out fileNames, 131, GetResourceString("FILE_EXTENSION"), 4100, 
					GetResourceString("FILE_FILTER"), null, ref pFileExtensions, ref selectedExtension)) 
				{
					// Only the first chosen file is merged.
					MergeProfile(fileNames[0]);
				}
			}
			catch(Exception exception)
			{							
				MessageBox.Show(exception.Message,GetResourceString("UNABLE_TO_OPEN_PROFILE_FILE"));
				return;
			}
		}

		/// <summary>
		/// These four properties read and write the profiler component's limit settings directly.
		/// </summary>
		public bool LimitNumberOfEvents 
		{
			get { return this.ProfilerComponent.LimitNumberOfEvents;}
			set { this.ProfilerComponent.LimitNumberOfEvents = value;}
		}

		public int NumberOfEventsLimit
		{
			get { return this.ProfilerComponent.NumberOfEventsLimit; }
			set { this.ProfilerComponent.NumberOfEventsLimit = value;}
		}

		public bool LimitProfilerDuration
		{
			get {return this.ProfilerComponent.LimitProfilerDuration;}
			set {this.ProfilerComponent.LimitProfilerDuration = value;}
		}

		public double ProfilerDurationLimit
		{
			get {return this.ProfilerComponent.ProfilerDurationLimit; }
			set {this.ProfilerComponent.ProfilerDurationLimit = value;}
		}

		
		/// <summary>
		/// Expresses the splitter position as a percentage of the travel left once both panel
		/// minimums and the splitter width are removed.
		/// </summary>
		public double GraphsAndTablesSplitterPercentage
		{
			get
			{
				double minimum = graphsVersusListsSplitContainer.Panel1MinSize;
				// Example: Height 500, both minimums 50 and SplitterWidth 4 give a total of 396; a
				// distance of 248 gives (248-50)/396*100 = 50.
				double total = graphsVersusListsSplitContainer.Height - graphsVersusListsSplitContainer.Panel2MinSize-graphsVersusListsSplitContainer.SplitterWidth- minimum;
				return (((double)graphsVersusListsSplitContainer.SplitterDistance - minimum) / total)*100.0;
			}
			set
			{
				double minimum = graphsVersusListsSplitContainer.Panel1MinSize;
				double total = graphsVersusListsSplitContainer.Height - graphsVersusListsSplitContainer.Panel2MinSize-graphsVersusListsSplitContainer.SplitterWidth- minimum;
				// The inverse: 50 percent gives 50 + 396*0.5 = 248, and the cast truncates any
				// fraction.
				graphsVersusListsSplitContainer.SplitterDistance = (int)(minimum + total*(value/100.0));
			}
		}

		public string OperationsLogFile
		{
			get
			{
				return this.ProfilerComponent.OperationsLogFile;
			}
			set
			{	
				this.ProfilerComponent.OperationsLogFile = value;
			}
		}
	
		/// <summary>
		/// The log-file check and clearing are delegated to the operations control.
		/// </summary>
		internal bool OperationsLogFileCanBeCleared(string path)
		{
			return OperationsControl.OperationsLogFileCanBeCleared(path);
		}

		public void ClearOperationsLogFile(string path)
		{
			OperationsControl.ClearOperationsLogFile(path);
		}

		public void ClearOperationsLogFile()
		{
			// Clears whichever log file path the profiler component currently holds.
			ClearOperationsLogFile(this.ProfilerComponent.OperationsLogFile);
		}

		public TimeOrigin TimeOriginInTables
		{
			get
			{
				return this.ProfilerComponent.TimeOriginInTables;
			}
			set
			{
				this.ProfilerComponent.TimeOriginInTables = value;
			}
		}

		public bool IncludeOperationLevelInLogFile
		{
			get
			{
				return OperationsControl.IncludeOperationLevelInLogFile;
			}
			set
			{
				OperationsControl.IncludeOperationLevelInLogFile = value;
			}
		}

		#endregion
		private void diffSelectedThreadsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The diff dialog receives this form and runs modally.
			global::Profiler.DiffDialog theDialog = new global::Profiler.DiffDialog(this);
			theDialog.ShowDialog();
		}
		#endregion

		#region Code for Automatic and Forced Updates

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components are disposed only on explicit disposal, and the base class
			// is called in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion		
	}
}
