/*
 * Shows a two-column statistic/value list summarizing the current profiler analysis in a
 * virtual-mode list view. Once connected, each post-analysis update from the profiler component
 * rebuilds a list of Statistic entries. The entries come from EventAnalyzer counts and times,
 * per-category visible and hidden event counts, and the component's own extra statistics. The
 * update then resets the virtual list size and repaints only when some row's text changed. The
 * list view pulls rows on demand through RetrieveVirtualItem, which indexes mStatistics directly,
 * so the virtual size must always match that list. Localized labels are looked up once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Summary control.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(true)]
	internal class SummaryControl : ProfilerBaseControl
	{
		/// <summary>
		/// Localized label texts are fetched once in the constructor; UpdateStatistics pairs each
		/// one with a value.
		/// </summary>
		string mNumberOfEventsLabel;
		string mNumberOfHiddenEventsLabel;
		string mNumberOfOperationsLabel;
		string mNumberOfIncompleteOperationsLabel;
		string mTimeSpanOfSelectedOperationsLabel;
		string mFirstEventTimeLabel;
		string mLastEventTimeLabel;
		string mTimespanLabel;
		string mNumberOfExecutionsLabel;
		string mNumberOfThreadsLabel;
		string mNumberOfItemsLabel;
		string mLockEvents;
		string mAutoscheduleUseResourceEvents;
		string mBatchSynchronizedSectionEvents;
		string mNotificationEvents;
		string mQueueEvents;
		string mRendezvousEvents;
		string mSemaphoreEvents;
		string mWaitEvents;
		string mStepTypeModuleEvents;
		string mStepModuleEvents;
		string mStepEvents;
		string mUUTEvents;
		string mBatchEvents;
		string mLotEvents;
		string mProcessModelEvents;
		string mSuspensionEvents;
		string mTooShortEvents;
		/// <summary>
		/// The word inserted by EventCounts after a category's hidden count.
		/// </summary>
		string mHidden;

		System.ComponentModel.IContainer components;
		SortableVirtualListView listView;

		/// <summary>
		/// The rows currently shown; each update replaces this list with a new one, and the virtual
		/// list view reads it by index.
		/// </summary>
		List<Statistic> mStatistics = new List<Statistic>();

		public SummaryControl()
		{
			InitializeComponent();

			listView.Columns.Add(EngineSingleton.GetResourceString("STATISTIC"));
			listView.Columns.Add(EngineSingleton.GetResourceString("VALUE"));
			listView.Columns[0].Width = 300;
			listView.Columns[1].Width = 300;

			mNumberOfEventsLabel = EngineSingleton.GetResourceString("VISIBLE_EVENTS");
			mNumberOfHiddenEventsLabel = EngineSingleton.GetResourceString("HIDDEN_EVENTS");
			mNumberOfOperationsLabel = EngineSingleton.GetResourceString("OPERATIONS");
			mNumberOfIncompleteOperationsLabel = EngineSingleton.GetResourceString("INCOMPLETE_OPERATIONS");
			mTimeSpanOfSelectedOperationsLabel = EngineSingleton.GetResourceString("TIMESPAN_OF_SELECTED_OPERATIONS");
			mFirstEventTimeLabel = EngineSingleton.GetResourceString("FIRST_EVENT_TIME");
			mLastEventTimeLabel = EngineSingleton.GetResourceString("LAST_EVENT_TIME");
			mTimespanLabel = EngineSingleton.GetResourceString("TIMESPAN");
			mNumberOfExecutionsLabel = EngineSingleton.GetResourceString("EXECUTIONS");
			mNumberOfThreadsLabel = EngineSingleton.GetResourceString("THREADS");
			mNumberOfItemsLabel = EngineSingleton.GetResourceString("ITEMS");
			mLockEvents = EngineSingleton.GetResourceString("LOCK_EVENTS");
			mAutoscheduleUseResourceEvents = EngineSingleton.GetResourceString("AUTO_SCHEDULE_USE_RESOURCE_EVENTS");
			mBatchSynchronizedSectionEvents = EngineSingleton.GetResourceString("BATCH_SYNCHRONIZED_SECTION_EVENTS");
			mNotificationEvents = EngineSingleton.GetResourceString("NOTIFICATION_EVENTS");
			mQueueEvents = EngineSingleton.GetResourceString("QUEUE_EVENTS");
			mRendezvousEvents = EngineSingleton.GetResourceString("RENDEZVOUS_EVENTS");
			mSemaphoreEvents = EngineSingleton.GetResourceString("SEMAPHORE_EVENTS");
			mWaitEvents = EngineSingleton.GetResourceString("WAIT_EVENTS");
			mStepTypeModuleEvents = EngineSingleton.GetResourceString("STEPTYPEMODULE_EVENTS");
			mStepModuleEvents = EngineSingleton.GetResourceString("STEPMODULE_EVENTS");
			mStepEvents = EngineSingleton.GetResourceString("STEP_EVENTS");
			mUUTEvents = EngineSingleton.GetResourceString("UUT_EVENTS");
			mBatchEvents = EngineSingleton.GetResourceString("BATCH_EVENTS");
			mLotEvents = EngineSingleton.GetResourceString("LOT_EVENTS");
			mProcessModelEvents = EngineSingleton.GetResourceString("PROCESS_MODEL_EVENTS");
			mSuspensionEvents = EngineSingleton.GetResourceString("SUSPENSION_EVENTS");
			mTooShortEvents = EngineSingleton.GetResourceString("TOO_SHORT_EVENTS");
			mHidden = EngineSingleton.GetResourceString("HIDDEN");
		}

		protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
		{
			// Subscribes to updates that arrive after analysis, so the statistics read finished
			// analyzer results; the list view and this control's help topic are handed to the edit
			// menu handler.
			ProfilerComponent.PostUpdateCallback += new ProfilerComponent.PostUpdateDelegate(PostAnalysisUpdate);

			this.IEditMenu = new ListControlMenuItemFunctionality(this.listView, this.HelpTopicId);
		}

		public override int HelpTopicId
		{
			get
			{
				return NationalInstruments.TestStand.Profiler.HelpTopicIds.Summary;
			}
		}

		private void PostAnalysisUpdate(ProfilerComponent updater, UpdateFlags updateFlags)
		{
			bool itemsChanged = UpdateStatistics();
			// The second argument is true only for AllDataChanged or NewDataAppended; the size is
			// reset on every update because the number of rows can change.
			this.listView.SetVirtualListSize(mStatistics.Count, updateFlags == UpdateFlags.AllDataChanged || updateFlags == UpdateFlags.NewDataAppended);
			// A repaint is forced only when some label or value differs, since the text can change
			// while the row count stays the same.
			if (itemsChanged)
			{
				this.listView.Invalidate();
			}
		}

		/// <summary>
		/// Called to provide the information needed to display/track an item in the virtual list.
		/// </summary>
		/// <remarks>
		/// It is not recommended that you throw an exception from this function.
		/// </remarks>
		private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			// e.ItemIndex is bounded by the virtual list size that PostAnalysisUpdate last set to
			// mStatistics.Count.
			var stat = mStatistics[e.ItemIndex];
			var listViewItem = new ListViewItem();
			listViewItem.Text = stat.Label;
			// The value is added as the second sub-item so it lines up with the VALUE column,
			// while the item's Text fills the STATISTIC column.
			var listViewSubItem = new ListViewItem.ListViewSubItem();
			listViewSubItem.Text = stat.Value;
			listViewItem.SubItems.Add(listViewSubItem);
			e.Item = listViewItem;
		}

		private void AddItem(string label, string value)
		{
			this.mStatistics.Add(new Statistic(label, value));
		}

		/// <summary>
		/// Appends the hidden count only when it is positive; 12 visible and 3 hidden gives "12 (3
		/// " plus the hidden label plus ")", while 0 hidden gives just "12".
		/// </summary>
		private string EventCounts(int numberVisible, int numberHidden)
		{
			String text = numberVisible.ToString();
			if (numberHidden > 0)
			{
				text += " (" + numberHidden + " " + mHidden + ")";
			}
			return text;
		}

		private TimeSpan CalculateTimespanOfSelectedOperations()
		{
			// Starting at the extremes lets the first selected operation set both bounds; with no
			// selection, start stays above end and the duration falls back to zero.
			double start = Double.MaxValue;
			double end = Double.MinValue;
			double duration;

			OperationRecord record; /* foreach iteration variable */
			// When waits are not shown, each operation's start moves past its blocked time; an
			// operation from 2.0 s to 5.0 s blocked for 1.5 s contributes a start of 3.5 s.
			var includeWaitDurationInOperationTime = this.ProfilerComponent.ShowWaits;
			foreach (var nsi in this.ProfilerComponent.OperationSelection.SelectedItems)
			{
				record = nsi;
				if (includeWaitDurationInOperationTime)
				{
					start = Math.Min(start, record.StartTime);
					end = Math.Max(end, record.EndTime);
				}
				else
				{
					start = Math.Min(start, record.StartTime + record.TimeBlocked);
					end = Math.Max(end, record.EndTime);
				}
			}

			if (start > end)
			{
				duration = 0.0;
			}
			else
			{
				duration = end - start;
			}

			// Durations are in seconds and a TimeSpan tick is 100 ns, so 0.25 s becomes 2,500,000
			// ticks; the cast drops any fractional tick.
			return new TimeSpan((long)(1.0e7 * duration));
		}

		/// <summary>
		/// Compares rows position by position, so the same rows in a different order count as a
		/// change.
		/// </summary>
		private static bool StatisticsAreEqual(List<Statistic> a, List<Statistic> b)
		{
			if (a.Count != b.Count)
			{
				return false;
			}

			var count = a.Count;
			for (int i = 0; i < count; i++)
			{
				if (a[i].Label != b[i].Label ||
					a[i].Value != b[i].Value)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Updates the list of <see cref="Statistic"/> objects to reflect the
		/// latest results from the analysis.
		/// </summary>
		/// <returns>True if the statistics have been changed since the previous update.</returns>
		private bool UpdateStatistics()
		{
			// The old list is kept only for the comparison at the end; AddItem appends to the new
			// list assigned here.
			var oldStatistics = this.mStatistics;
			this.mStatistics = new List<Statistic>();

			AddItem(mNumberOfItemsLabel, EventAnalyzer.Items.Count.ToString());
			AddItem(mNumberOfExecutionsLabel, EventAnalyzer.Executions.Count.ToString());
			AddItem(mNumberOfThreadsLabel, EventAnalyzer.Threads.Count.ToString());
			AddItem(mNumberOfOperationsLabel, EventAnalyzer.Operations.Count.ToString());
			AddItem(mNumberOfIncompleteOperationsLabel, EventAnalyzer.IncompleteOperations.Count.ToString());
			// Converted back to seconds for the analyzer's time formatter.
			AddItem(mTimeSpanOfSelectedOperationsLabel, EventAnalyzer.FormatTime(CalculateTimespanOfSelectedOperations().TotalSeconds));
			AddItem(mNumberOfEventsLabel, EventAnalyzer.Actions.Count.ToString());

			string numOfHiddenEventsText = EventAnalyzer.NumberOfHiddenEvents.ToString();
			// Adds a localized note to the hidden count when hidden events are being discarded.
			if (EventAnalyzer.DiscardHiddenEvents)
			{
				numOfHiddenEventsText += " " + EngineSingleton.GetResourceString("DISCARD_HIDDEN_INFORMATION_ENABLED");
			}
			AddItem(mNumberOfHiddenEventsLabel, numOfHiddenEventsText);

			// The three time rows appear only when there is at least one event, which is one
			// reason the row count can vary between updates.
			if (EventAnalyzer.Actions.Count > 0)
			{
				AddItem(mFirstEventTimeLabel, EventAnalyzer.FirstEventTime.ToString());
				AddItem(mLastEventTimeLabel, EventAnalyzer.LastEventTime.ToString());
				AddItem(mTimespanLabel, EventAnalyzer.FormatTime(EventAnalyzer.Duration.TotalSeconds));
			}

			AddItem(mLockEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Lock, EventAnalyzer.HiddenEventCounts.Lock));
			AddItem(mAutoscheduleUseResourceEvents, EventCounts(EventAnalyzer.VisibleEventCounts.AutoSchedule, EventAnalyzer.HiddenEventCounts.AutoSchedule));
			AddItem(mBatchSynchronizedSectionEvents, EventCounts(EventAnalyzer.VisibleEventCounts.BatchSynchronization, EventAnalyzer.HiddenEventCounts.BatchSynchronization));
			AddItem(mNotificationEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Notification, EventAnalyzer.HiddenEventCounts.Notification));
			AddItem(mQueueEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Queue, EventAnalyzer.HiddenEventCounts.Queue));
			AddItem(mRendezvousEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Rendezvous, EventAnalyzer.HiddenEventCounts.Rendezvous));
			AddItem(mSemaphoreEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Semaphore, EventAnalyzer.HiddenEventCounts.Semaphore));
			AddItem(mWaitEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Wait, EventAnalyzer.HiddenEventCounts.Wait));
			AddItem(mStepTypeModuleEvents, EventCounts(EventAnalyzer.VisibleEventCounts.StepTypeModule, EventAnalyzer.HiddenEventCounts.StepTypeModule));
			AddItem(mStepModuleEvents, EventCounts(EventAnalyzer.VisibleEventCounts.StepModule, EventAnalyzer.HiddenEventCounts.StepModule));
			AddItem(mStepEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Step, EventAnalyzer.HiddenEventCounts.Step));
			AddItem(mUUTEvents, EventCounts(EventAnalyzer.VisibleEventCounts.UUT, EventAnalyzer.HiddenEventCounts.UUT));
			AddItem(mBatchEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Batch, EventAnalyzer.HiddenEventCounts.Batch));
			AddItem(mLotEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Lot, EventAnalyzer.HiddenEventCounts.Lot));
			AddItem(mProcessModelEvents, EventCounts(EventAnalyzer.VisibleEventCounts.ProcessModel, EventAnalyzer.HiddenEventCounts.ProcessModel));
			AddItem(mSuspensionEvents, EventCounts(EventAnalyzer.VisibleEventCounts.Suspension, EventAnalyzer.HiddenEventCounts.Suspension));
			// Too-short events only ever have a hidden count, so they are shown as a plain number
			// without EventCounts formatting.
			AddItem(mTooShortEvents, EventAnalyzer.HiddenEventCounts.TooShort.ToString());

			// Extra statistics from the profiler component follow the fixed rows, in the order
			// Statistics.Values enumerates them.
			foreach (var statistic in this.ProfilerComponent.Statistics.Values)
			{
				AddItem(statistic.Label, statistic.Value);
			}

			// The result tells PostAnalysisUpdate whether to invalidate the list view.
			var dataWasChanged = !StatisticsAreEqual(this.mStatistics, oldStatistics);
			return dataWasChanged;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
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
			// SummaryControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listView);
			this.Name = "SummaryControl";
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
