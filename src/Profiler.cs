using System;
using System.ComponentModel;
using System.Collections.Generic;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
    internal class Statistic
    {
        public string Label;
        public string Value;
        public Statistic(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }

	/// <summary>
	/// Represents an entity that can pass profiler data to clients such as the ProfilerControl and ProfilerSnapshotViewer.
	/// </summary>
    internal class ProfilerComponent : Component
	{
		#region Private Data

        Engine mEngine;

        /// <summary>TestStand engine object.</summary>
        public Engine Engine { get { return mEngine; } }

        object mLock = new object();
        EventCollector mEventCollector;
        List<ActionRecord> mNewActionRecords;
        OutputMessages mOutputMessages;
        System.Windows.Forms.Timer mProfilerUpdateTimer;

        /// <summary>Whether to collect data.</summary>
        public bool Enabled = true;

        /// <summary>How the client is keeping track of the display state.</summary>
        public UpdateDelegate UpdateCallback;
        public PostUpdateDelegate PostUpdateCallback;

        /// <summary>Various statistics.</summary>
        internal Dictionary<object, Statistic> Statistics = new Dictionary<object, Statistic>();

        /// <summary>Data model.</summary>
        public EventAnalyzer EventAnalyzer;
        public ListSelection<ActionRecord> ActionSelection;
        public ListSelection<OperationRecord> OperationSelection;
        public ListSelection<ItemRecord> ItemSelection;
        public ListSelection<ThreadRecord> ThreadSelection;
        public ListSelection<ExecutionRecord> ExecutionSelection;

        /// <summary>Nesting for data changes to the data model.</summary>
        int mDataChangeNestingLevel;

        /// <summary>Whether a data change included a clear.</summary>
        bool mDataChangeIncludedClear;

        /// <summary>Whether to refresh the display.</summary>
        bool mRefreshDisplay;

        /// <summary>Whether item sets are changing.</summary>
        bool mDataListsChanging;

        /// <summary>For synchronizing clears on connection.</summary>
        long mPendingSynchronizationCount = -1;
        long mLastReceivedSynchronizingCount = -1;

        /// <summary>For watching out for abnormally high discard rates that indicate a probable bug.</summary>
        double mLastDiscardTime;
        int mDiscardCount;

        /// <summary>For synchronizing clears.</summary>
		long mSynchronizingCount;

        /// <summary>Set to true to show waiting for synchronization events.</summary>
		bool mShowWaits = true;

        /// <summary>
        /// Whether to show synchronization waits.
        /// </summary>
        public bool ShowWaits
        {
            get { return mShowWaits; }
            set
            {
                if (value != mShowWaits)
                {
                    mShowWaits = value;
                    RefreshDisplay();
                }
            }
        }

        #region Options that customers can change

        /// <summary>
        /// Whether to limit the number of events collected.
        /// </summary>
        public bool LimitNumberOfEvents { get; set; }

        /// <summary>
        /// Maximum number of events to keep.
        /// </summary>
        public int NumberOfEventsLimit { get; set; }

        /// <summary>
        /// Whether to limit the duration of the collection.
        /// </summary>
        public bool LimitProfilerDuration { get; set; }

        /// <summary>
        /// Duration to keep profiler data before discarding it.
        /// </summary>
        public double ProfilerDurationLimit { get; set; }

        /// <summary>
        /// File used to log executions and operations for debugging.
        /// </summary>
        public string OperationsLogFile { get; set; }

        private TimeOrigin mTimeOriginInTables;

        /// <summary>
        /// What will be zero when displaying event times in tables.
        /// </summary>
        public TimeOrigin TimeOriginInTables
        {
            get { return mTimeOriginInTables; }
            set
            {
                mTimeOriginInTables = value;
                RefreshDisplay();
            }
        }

        #endregion // Options that customers can change

		#endregion // Private Data

		#region Public Data
        /// <summary>Delegate for updating.</summary>
        /// <param name="updateFlags">Description of the update since the last one.</param>
        public delegate void UpdateDelegate(UpdateFlags updateFlags);
        /// <summary>Delegate for post-update processing.</summary>
        /// <param name="updater">The Profiler.</param>
        /// <param name="updateFlags">Description of the update since the last one.</param>
        public delegate void PostUpdateDelegate(ProfilerComponent updater, UpdateFlags updateFlags);

		#endregion // Public Data

		#region ProfilerComponent constructors

        /// <summary>
        /// Creates a new Profiler instance.
        /// </summary>
		public ProfilerComponent() : base()
		{
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();
			Initialize(null);
		}

        /// <summary>
        /// Whether we're in the midst of processing a data change so no callback should change anything until the data change is finished.
        /// </summary>
        public bool GuardAgainstReentrancy
        {
            get
            {
                // Greater than zero between the outermost BeginDataChange and its matching
                // EndDataChange. It also stays true while EndDataChange runs the update callbacks.
                return mDataChangeNestingLevel > 0;
            }
        }

        /// <summary>
        /// Mark the beginning of data changes for nesting purposes.
        /// </summary>
        /// <param name="forClear">Whether the data changes are being caused by a clear.</param>
        public void BeginDataChange(bool forClear)
        {
            // Calls nest, so every BeginDataChange must be paired with one EndDataChange.
            mDataChangeNestingLevel++;
            if (forClear)
            {
                mDataChangeIncludedClear = true;
            }
        }

        /// <summary>
        /// Call to mark the end of data changes for nesting purposes.
        /// </summary>
        public void EndDataChange()
        {
            // Callbacks fire only when the outermost change ends. The level is still 1 while they
            // run, so GuardAgainstReentrancy is true inside them.
            if (mDataChangeNestingLevel == 1)
            {
                UpdateFlags updateFlags = UpdateFlags.AllDataChanged;
                // A clear anywhere in the nested changes is reported once, and the flag is reset
                // for the next outermost change.
                if (mDataChangeIncludedClear)
                {
                    updateFlags |= UpdateFlags.DataCleared;
                    mDataChangeIncludedClear = false;
                }
                if (UpdateCallback != null)
                {
                    // Each subscriber is invoked separately, in subscription order.
                    foreach (UpdateDelegate updaterDelegate in UpdateCallback.GetInvocationList())
                    {
                        updaterDelegate(updateFlags);
                    }
                }
            }
            mDataChangeNestingLevel--;
        }

        /// <summary>
        /// Creates a new Profiler instance.
        /// </summary>
        /// <param name="container">Auto-dispose mechanism for the Profiler.</param>
		public ProfilerComponent(IContainer container) : base()
		{
			container.Add(this);
            
            // Required for Windows.Forms Class Composition Designer support
			InitializeComponent();
            Initialize(container);
        }

		#endregion // Analyzer component constructors

		#region Public methods

        /// <summary>
        /// Invalidate data for re-analysis to find new structures and remove old structures for memory re-use.
        /// </summary>
		public void Invalidate()
		{
            if (EventAnalyzer != null)
            {
                EventAnalyzer.Invalidate();
            }
        }
        
        /// <summary>
        /// Request a display update callback and redisplay.
        /// </summary>
       	public void RefreshDisplay()
		{
			// Only sets a flag. The RefreshDisplay update flag goes out on the next DoUpdate.
			mRefreshDisplay = true;
		}

        /// <summary>
        /// Clear all selections and focuses.
        /// </summary>
		private void ClearAllSelectionsAndFocuses()
		{
            ActionSelection.ClearSelectionAndFocus();
            OperationSelection.ClearSelectionAndFocus();
            ItemSelection.ClearSelectionAndFocus();
            ThreadSelection.ClearSelectionAndFocus();
            ExecutionSelection.ClearSelectionAndFocus();
		}

        /// <summary>
        /// Used to find out whether we're updating because the display lists aren't going to show up-to-date values while updating.
        /// </summary>
        public bool DataListsChanging
        {
            get { return mDataListsChanging; }
        }

        /// <summary>
        /// Returns true if there is profiler data to clear.
        /// </summary>
        public bool CanClear()
        {
            return EventAnalyzer != null && EventAnalyzer.RawActionRecords.Count > 0;
        }


        /// <summary>
        /// True if data collection can be stopped/started.
        /// </summary>
        public bool DataCollectionEnabled
        {
			get
			{
				return mEventCollector != null && mEventCollector.DataCollectionEnabled;
			}
			set
			{
				if (mEventCollector != null)
				{
					mEventCollector.DataCollectionEnabled = value;
				}
			}
        }

        void Initialize(IContainer container)
        {
            // Both limits are off by default. If enabled, they keep 100000 events, or events from
            // the last 1e6 seconds.
            LimitNumberOfEvents = false;
            NumberOfEventsLimit = 100000;
            LimitProfilerDuration = false;
            ProfilerDurationLimit = 1e6;
            OperationsLogFile = String.Empty;

            mEngine = new Engine();
            mOutputMessages = mEngine.NewOutputMessages();
            mNewActionRecords = new List<ActionRecord>();
            EventAnalyzer = new EventAnalyzer(this);
            mEventCollector = new EventCollector();
            Disposed += new EventHandler(Profiler_Disposed);
            // EventAnalyzer must exist first because the collector is connected to it.
            mEventCollector.Connect(new EventCollector.NewMessagesAvailable(NewMessagesAvailableCallback), EventAnalyzer);

            // The timer only exists with a container, and it ticks every 250 ms. Without a
            // container the owner must call DoUpdate itself.
            if (container != null)
            {
                mProfilerUpdateTimer = new System.Windows.Forms.Timer(container);
                mProfilerUpdateTimer.Interval = 250;
                mProfilerUpdateTimer.Tick += new EventHandler(ProfilerUpdateTimer_Tick);
                mProfilerUpdateTimer.Start();
            }
            
            // The delegates read EventAnalyzer each time, so the selections follow the lists
            // rebuilt by re-analysis.
            ActionSelection = new ListSelection<ActionRecord>(delegate { return EventAnalyzer.Actions; });
            OperationSelection = new ListSelection<OperationRecord>(delegate { return EventAnalyzer.Operations; });
            ItemSelection = new ListSelection<ItemRecord>(delegate { return EventAnalyzer.Items; });
            ThreadSelection = new ListSelection<ThreadRecord>(delegate { return EventAnalyzer.Threads; });
            ExecutionSelection = new ListSelection<ExecutionRecord>(delegate { return EventAnalyzer.Executions; });

            // Every focus or selection change only marks the display for refresh on the next
            // update.
            ActionSelection.FocusChanged += new ListSelection.Changed(RefreshDisplay);
            ActionSelection.SelectionChanged += new ListSelection.Changed(RefreshDisplay);
            OperationSelection.FocusChanged += new ListSelection.Changed(RefreshDisplay);
            OperationSelection.SelectionChanged += new ListSelection.Changed(RefreshDisplay);
            ItemSelection.FocusChanged += new ListSelection.Changed(RefreshDisplay);
            ItemSelection.SelectionChanged += new ListSelection.Changed(RefreshDisplay);
            ThreadSelection.FocusChanged += new ListSelection.Changed(RefreshDisplay);
            ThreadSelection.SelectionChanged += new ListSelection.Changed(RefreshDisplay);
            ExecutionSelection.FocusChanged += new ListSelection.Changed(RefreshDisplay);
            ExecutionSelection.SelectionChanged += new ListSelection.Changed(RefreshDisplay);
        }

        private void ProfilerUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (EventAnalyzer != null)
            {
                DoUpdate(false);
            }
        }

        internal void AddStatistic(object key, string label, string value)
        {
            Statistics[key] = new Statistic(label, value);
        }

        private bool DiscardExcessData(List<ActionRecord> actions, bool discardNowForSure)
        {
            // mLastDiscardTime starts at 0, so the first throttled call is only skipped if the
            // engine has run for less than 2 seconds.
            double timeNow = EngineSingleton.Engine.SecondsSinceStart;

            if (!discardNowForSure && timeNow - mLastDiscardTime < 2.0) return false;  // only discard at most every 2 seconds
            mLastDiscardTime = timeNow;
            // Counted whenever the throttle lets a call through, even if nothing ends up removed.
            mDiscardCount++;

            int excessSize = 0;
            int indexOfFirstActionToKeepBecauseOfDuration = 0;
            int indexOfFirstActionToKeepBecauseOfNumber = 0;

            if (LimitProfilerDuration)
            {
                // Assumes the records are sorted by ascending time. The scan stops at the first
                // record that is within the limit.
                foreach (ActionRecord actionRecord in actions)
                {
                    if (timeNow - actionRecord.Time <= ProfilerDurationLimit) break;
                    ++indexOfFirstActionToKeepBecauseOfDuration;
                }
            }

            if (LimitNumberOfEvents)
            {
                // For example, 100500 records with a limit of 100000 gives 500 to drop from the
                // front. A count under the limit gives 0.
                indexOfFirstActionToKeepBecauseOfNumber = Math.Max(0, actions.Count - NumberOfEventsLimit);
            }

            // Taking the larger index makes both limits hold at once, because the oldest records
            // are at the front.
            excessSize = Math.Max(indexOfFirstActionToKeepBecauseOfDuration, indexOfFirstActionToKeepBecauseOfNumber); 
            
            if (excessSize > 0)
            {
                actions.RemoveRange(0, excessSize);
                // True tells the caller that records already analyzed were removed.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for pending messages and processes them.  Call at least every 100 milliseconds.
        /// </summary>
        /// <param name="forceDiscardingOfExcessData">Force discarding now.</param>
		public void DoUpdate(bool forceDiscardingOfExcessData)
		{
            if (EventAnalyzer == null)
            {
                return; // We've been disposed.
            }

            if (GuardAgainstReentrancy)
            {
                // Don't update when we're not in a state to handle it.  For instance, updating while we're updating means that
                // we'll process some data multiple times because the Update spawns a BeginEnd that spawns another Update.
                // That would cause some events to be analyzed more than once, when the timestamps of some of them have drifted
                // enough to cause a re-sort.
                return;
            }

            UpdateFlags updateFlags = UpdateFlags.NoChange;

			// The request is consumed here, so each RefreshDisplay call produces one flagged
			// update.
			if (mRefreshDisplay)
			{
				mRefreshDisplay = false;
				updateFlags |= UpdateFlags.RefreshDisplay;
			}

			// Moves queued messages into mNewActionRecords before anything is analyzed in this
			// tick.
			CheckPendingOutputMessages();

			// If Enabled, analyze new data.
			if (Enabled)
			{
                // Trimming the analyzed records means structures built from them are stale, so a
                // full re-analysis is requested.
                if (DiscardExcessData(EventAnalyzer.RawActionRecords, forceDiscardingOfExcessData))
                {
                    Invalidate();
                }

                if (mNewActionRecords.Count > 0)
                {
                    if (EventAnalyzer.Analyze(mNewActionRecords, null))
                    {
                        updateFlags |= UpdateFlags.NewDataAppended;
                    }
                    mNewActionRecords.Clear();
                }
            }
            else
            {
                // While disabled, nothing is analyzed, so the pending queue is trimmed instead and
                // is held to the same limits.
                DiscardExcessData(mNewActionRecords, forceDiscardingOfExcessData);
            }

            EventAnalyzer.CheckForOutOfOrderActions();

			// If analysis is invalidated, re-do it.
            if (EventAnalyzer.Invalidated)
			{
                // Display lists read DataListsChanging to tell that values are not up to date
                // during the rebuild.
                mDataListsChanging = true;
                // Remember any selections
				Selections selections = GetSelections();
				// Clear any selections to avoid references to objects that won't exist after reanalysis.
				ClearAllSelectionsAndFocuses();
				// Re-analyze
                Statistics.Clear();
                // Statistics were cleared just before this call, so only statistics added during
                // re-analysis remain.
                EventAnalyzer.ReAnalyze();
				updateFlags |= UpdateFlags.AllDataChanged;
				// Reset only after re-analysis, so an invalidation that comes during it is lost.
				EventAnalyzer.Invalidated = false;
				// Restore any selections, if possible.
				RestoreSelections(selections);
                mDataListsChanging = false;
			}

			// If analysis is on, not yet finished, and we're still receiving messages
			// update the end time (not necessarily permanently).
            if (Enabled && DataCollectionEnabled && EventAnalyzer.IncompleteOperations.Count > 0)
			{
                // The end time is temporary and is moved forward on each tick while operations are
                // still open.
                EventAnalyzer.EndTimeForUnterminatedOperations = mEngine.SecondsSinceStart;
				updateFlags |= UpdateFlags.NewEndTime;
			}

			// Tell everyone what changed. Gives them a chance to update their views.
			if (UpdateCallback != null)
			{
				foreach(UpdateDelegate updaterDelegate in UpdateCallback.GetInvocationList())
				{
                    // Each subscriber receives the same flags, gathered from every step above.
                    double beforeUpdate = EngineSingleton.Engine.SecondsSinceStart;
                    updaterDelegate(updateFlags);
                    double elapsed = EngineSingleton.Engine.SecondsSinceStart - beforeUpdate;
				}
			}

            // Tell everyone what just happened.  Gives them a chance to tell each other what was going on during the update.
            if (PostUpdateCallback != null)
            {
                PostUpdateCallback.Invoke(this, updateFlags);
            } 

            // Runs last, so HasSynchronized only turns true after subscribers have seen the data
            // up to the marker.
            ProcessingCompleteForThisTick();
        } // DoUpdate

        private void NewMessagesAvailableCallback(OutputMessages outputMessages)
        {
            // The collector may call this off the UI thread. mLock is shared with
            // CheckPendingOutputMessages, so copying and draining never overlap.
            lock(mLock)
            {
                outputMessages.CopyMessagesToCollection(mOutputMessages);
            }
        } // NewMessagesAvailableCallback

        /// <summary>
        /// For testing clears.
        /// </summary>
        public bool HasSynchronized(long synchronizingCount)
        {
            // True once a tick has fully processed a synchronization marker with this count or a
            // higher one.
            return mLastReceivedSynchronizingCount >= synchronizingCount;
        }

        /// <summary>
        /// Get the current count that is used to synchronize message processing.
        /// </summary>
        /// <param name="alsoClear">Whether this synchronization is part of a clear.</param>
        public long RequestSynchronization(bool alsoClear, bool discardUnprocessedQueuedMessages)
        {
            Engine engine = EngineSingleton.Engine;
            // The message is only a marker carrying attributes; its text is empty.
            OutputMessage outputMessage = engine.NewOutputMessage(String.Empty, engine.ProfilerOutputMessageCategoryName, OutputMessageSeverityTypes.OutputMessageSeverity_Information, null);

            // Increment in a non-locked way to allow multiple threads to increment and make the main thread clear at one time.
            long mySynchronizationCount = System.Threading.Interlocked.Increment(ref mSynchronizingCount);

            PropertyObject propertyObject = outputMessage.AsPropertyObject().Attributes;
            propertyObject.SetValInteger64("NI.Profiler.SynchronizingCount", 1, mySynchronizationCount);

            if (alsoClear)
            {
                propertyObject.SetValBoolean("NI.Profiler.Clear", 1, true);
            }

            if (discardUnprocessedQueuedMessages)
            {
                propertyObject.SetValBoolean("NI.Profiler.DiscardUnprocessedQueuedMessages", 1, true);
            }

            outputMessage.Post();

            // Pass this count to HasSynchronized to wait until the marker has been processed.
            return mySynchronizationCount;
        } // RequestSynchronization

        private void CheckPendingOutputMessages()
        {
            List<ActionRecord> actions = new List<ActionRecord>();
            lock (mLock)
            {
                int count = mOutputMessages.Count;
                for (int i = 0; i < count; i++)
                {
                    OutputMessage outputMessage = mOutputMessages[i];
                    if (outputMessage.Category == EventCracker.GetEventCategory())
                    {
                        bool clear;
                        bool discardUnprocessedMessages;
                        long synchronizationCount = EventCracker.SynchronizationCount(outputMessage, out clear, out discardUnprocessedMessages);
                        // A positive count marks a synchronization message. Any other message in
                        // the category becomes an action record.
                        if (synchronizationCount > 0)
                        {
                            // Keeps the highest count seen, so markers that arrive out of order
                            // never move it back.
                            if (synchronizationCount >= mPendingSynchronizationCount)
                            {
                                mPendingSynchronizationCount = synchronizationCount;
                            }

                            if (clear)
                            {
                                // A clear drops actions gathered earlier in this batch and all
                                // analyzed data. Actions after the marker in the same batch are
                                // kept.
                                actions.Clear();
                                EventAnalyzer.ClearData();
                            }

                            if (discardUnprocessedMessages)
                            {
                                // Records still queued from earlier ticks came before the marker.
                                mNewActionRecords.Clear();
                            }
                        }
                        else
                        {
                            actions.Add(new ActionRecord(EventAnalyzer, outputMessage));
                        }
                    }
                }
                // Messages from other categories are dropped here as well.
                mOutputMessages.Clear();

                mNewActionRecords.AddRange(actions);
                // The list is re-sorted as a whole, so records from earlier ticks still waiting,
                // and new ones, stay in time order. DiscardExcessData relies on that order.
                mNewActionRecords.Sort(ActionRecord.CompareTimes);
            }
        } // CheckPendingOutputMessages

        /// <summary>
        /// Call this after processing all pending messages for this tick.
        /// </summary>
        private void ProcessingCompleteForThisTick()
        {
            if (mLastReceivedSynchronizingCount < mPendingSynchronizationCount)
            {
                // Published only here, after the whole tick, so a waiter never sees the count
                // before the data was handled.
                mLastReceivedSynchronizingCount = mPendingSynchronizationCount;
            }
        } // ProcessingCompleteForThisTick

		void Profiler_Disposed(object sender, EventArgs e)
		{
            // Stopped first so no tick can run against the objects being torn down below.
            if (mProfilerUpdateTimer != null)
            {
                mProfilerUpdateTimer.Stop();
                mProfilerUpdateTimer.Dispose();
            }
            mProfilerUpdateTimer = null;
            
            if (mEventCollector != null)
            {
                // Disconnecting stops message callbacks before EventAnalyzer is cleared.
                mEventCollector.EndDataCollection();
                mEventCollector.Disconnect();
            }
            mEventCollector = null;


            if (EventAnalyzer != null)
            {
                EventAnalyzer.ClearData();
                EventAnalyzer.RawActionRecords = null; // Get rid of the reference so other stale references won't access it.
                if (mEngine != null)
                {
                    // Needs the engine, so it runs before mEngine is released.
                    EventAnalyzer.RestoreGCInterval(mEngine);
                }
                // DoUpdate checks for null here to detect disposal.
                EventAnalyzer = null;
            }

            mEngine = null;
        }

        /// <summary>
        /// Loads event data from the specified file, analyzes it, and causes display updates.
        /// </summary>
        /// <param name="path">Original event file.</param>
        public void Load(string path)
        {
            if (EventAnalyzer != null)
            {
                EventAnalyzer.Load(path);
            }
        } // Load

        /// <summary>
        /// Just load the action records.
        /// </summary>
        /// <param name="path">File to read event data from.</param>
        public List<ActionRecord> LoadActionRecords(string path)
        {
            if (EventAnalyzer != null)
            {
                return EventAnalyzer.LoadActionRecords(path);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Merge the specified actions into the display.
        /// </summary>
        /// <param name="newRecords">Actions to merge with existing actions.</param>
        /// <param name="mergeTimeOptions">How to shift times to best merge the records.</param>
        public void MergeActionRecords(List<ActionRecord> newRecords, MergeTimeOptions mergeTimeOptions)
        {
            if (EventAnalyzer != null)
            {
                EventAnalyzer.MergeActionRecords(newRecords, mergeTimeOptions);
            }
        } // MergeActionRecords

        /// <summary>
        /// Gets the overall start and end time of the selected operations.
        /// </summary>
        /// <param name="startTime">Start time.</param>
        /// <param name="endTime">End time.</param>
        /// <param name="relativeTimes">Whether to give the times as absolute or relative to EventAnalyzer.FirstEventTimeInSeconds.</param>
        public void GetSelectedOperationsInterval(out double startTime, out double endTime, bool relativeTimes)
        {
            // Both stay NaN when no operations are selected. Relative conversion keeps NaN.
            startTime = Double.NaN;
            endTime = Double.NaN;
            foreach (OperationRecord operationRecord in OperationSelection.SelectedItems)
            {
                if (Double.IsNaN(startTime))
                {
                    startTime = operationRecord.StartTime;
                }
                else
                {
                    startTime = Math.Min(operationRecord.StartTime, startTime);
                }
                if (Double.IsNaN(endTime))
                {
                    endTime = operationRecord.EndTime;
                }
                else
                {
                    endTime = Math.Max(operationRecord.EndTime, endTime);
                }
            }

            if (relativeTimes)
            {
                if (!Double.IsNaN(startTime))
                {
                    // For example, an absolute start of 12.5 with a first event at 10.0 gives 2.5.
                    startTime = startTime - EventAnalyzer.FirstEventTimeInSeconds;
                }

                if (!Double.IsNaN(endTime))
                {
                    endTime = endTime - EventAnalyzer.FirstEventTimeInSeconds;
                }
            }
        } // GetSelectedOperationsInterval

        public void SelectOperationsForSpecifiedActions(IEnumerable<ActionRecord> actionRecords)
        {
            // The set collapses actions that share an operation, so each operation's index is
            // added once.
            HashSet<OperationRecord> operationsToSelect = new HashSet<OperationRecord>();
            List<int> selectionIndices = new List<int>();

            foreach (ActionRecord action in actionRecords)
            {
                operationsToSelect.Add(action.OperationRecord);
            }

            int index = 0;
            foreach (OperationRecord operation in EventAnalyzer.Operations)
            {
                if (operationsToSelect.Contains(operation))
                {
                    selectionIndices.Add(index);
                }

                index++;
            }

            // Replaces any previous selection rather than adding to it.
            OperationSelection.SelectionIndices = selectionIndices;
        }

        public void UniquifyThreadNamesAndIds(List<ActionRecord> actionRecords)
        {
            // old to new
            Dictionary<string, string> mapOfThreadIdsToNewValues = new Dictionary<string, string>();
            // Seeded with the existing threads' ids, so imported threads never take an id already
            // present.
            HashSet<string> shortIdsStillInUse = new HashSet<string>();

            // Shared across all imported ids, so each new id tries the next numbers, skipping
            // those in use.
            int counter = 1;

            foreach (ThreadRecord threadRecord in EventAnalyzer.Threads)
            {
                shortIdsStillInUse.Add(threadRecord.Id);
            }

            foreach (ActionRecord actionRecord in actionRecords)
            {
                if (!mapOfThreadIdsToNewValues.ContainsKey(actionRecord.UniqueThreadId)) // only handle each once
                {
                    string newShortId;
                    do
                    {
                        newShortId = counter.ToString();
                        counter++;
                    } while (shortIdsStillInUse.Contains(newShortId));
                    shortIdsStillInUse.Add(newShortId);

                    mapOfThreadIdsToNewValues[actionRecord.UniqueThreadId] = ActionRecord.ChangeUniqueThreadIdShortId(actionRecord.UniqueThreadId, newShortId);
                }
            }

            // Now actually change them.
            foreach (ActionRecord actionRecord in actionRecords)
            {
                // Every id was mapped by the loop above, so this lookup can't miss.
                actionRecord.ChangeThreadUniqueId(mapOfThreadIdsToNewValues[actionRecord.UniqueThreadId]);
            }
        }

        /// <summary>
        /// Returns a collection of the current selections/focuses in the application state.
        /// </summary>
        private Selections GetSelections()
        {
            Selections selections = new Selections();

            foreach (ThreadRecord threadRecord in ThreadSelection.SelectedItems)
            {
                // Stored as keys or action records, not the record objects, because re-analysis
                // rebuilds threads, executions, items and operations.
                selections.SelectedThreads.Add(threadRecord.UniqueThreadId);
            }

            foreach (ExecutionRecord executionRecord in ExecutionSelection.SelectedItems)
            {
                selections.SelectedExecutions.Add(executionRecord.Id);
            }

            foreach (ItemRecord itemRecord in ItemSelection.SelectedItems)
            {
                selections.SelectedItems.Add(itemRecord.ItemName);
            }

            foreach (ActionRecord boundaryRecord in ActionSelection.SelectedItems)
            {
                selections.SelectedEvents.Add(boundaryRecord);
            }

            foreach (OperationRecord operationRecord in OperationSelection.SelectedItems)
            {
                // An operation is remembered through its action records, which survive
                // re-analysis.
                foreach (ActionRecord boundaryRecord in operationRecord.Actions)
                {
                    selections.SelectedOperations.Add(boundaryRecord);
                }
            }

            selections.FocusedEvent = ActionSelection.FocusItem;
            // The focused operation is remembered by its first action.
            selections.FocusedOperation = (OperationSelection.FocusItem != null) ? OperationSelection.FocusItem.FirstAction : null;
            selections.FocusedItem = ItemSelection.FocusItem != null ? ItemSelection.FocusItem.ItemName : null;
            selections.FocusedThread = ThreadSelection.FocusItem != null ? ThreadSelection.FocusItem.UniqueThreadId : null;
            selections.FocusedExecution = ExecutionSelection.FocusItem != null ? ExecutionSelection.FocusItem.Id : (Nullable<int>)null;

            return selections;
        }

        /// <summary>
        /// Restores the current selections/focuses in the application state based on the specified state.
        /// </summary>
        /// <param name="selections"></param>
        private void RestoreSelections(Selections selections)
        {   
            // BeginChange and EndChange wrap each list's changes so they are applied as one.
            ThreadSelection.BeginChange();
            // Focus is reset first, so it stays at none if the focused key no longer exists.
            ThreadSelection.FocusIndex = -1; // none
            List<int> selectionIndices = new List<int>();
            int index = 0;
            foreach (ThreadRecord threadRecord in ThreadSelection.DataList)
            {
                if (selections.SelectedThreads.Contains(threadRecord.UniqueThreadId))
                {
                    selectionIndices.Add(index);
                }
                if ((selections.FocusedThread != null) && (threadRecord.UniqueThreadId == selections.FocusedThread))
                {
                    ThreadSelection.FocusIndex = index;
                }
                index++;
            }
            ThreadSelection.SelectionIndices = selectionIndices;
            ThreadSelection.EndChange();

            ExecutionSelection.BeginChange();
            ExecutionSelection.FocusIndex = -1; // none
            selectionIndices = new List<int>();
            index = 0;
            foreach (ExecutionRecord executionRecord in ExecutionSelection.DataList)
            {
                if (selections.SelectedExecutions.Contains(executionRecord.Id))
                {
                    selectionIndices.Add(index);
                }
                if (selections.FocusedExecution.HasValue && (executionRecord.Id == selections.FocusedExecution.Value))
                {
                    ExecutionSelection.FocusIndex = index;
                }
                index++;
            }
            ExecutionSelection.SelectionIndices = selectionIndices;
            ExecutionSelection.EndChange();

            ItemSelection.BeginChange();
            ItemSelection.FocusIndex = -1;
            selectionIndices = new List<int>();
            index = 0;
            foreach (ItemRecord itemRecord in ItemSelection.DataList)
            {
                if (selections.SelectedItems.Contains(itemRecord.ItemName))
                {
                    selectionIndices.Add(index);
                }
                if ((selections.FocusedItem != null) && (itemRecord.ItemName == selections.FocusedItem))
                {
                    ItemSelection.FocusIndex = index;
                }
                index++;
            }
            ItemSelection.SelectionIndices = selectionIndices;
            ItemSelection.EndChange();

            ActionSelection.BeginChange();
            ActionSelection.FocusIndex = -1; // none
            selectionIndices = new List<int>();
            index = 0;
            foreach (ActionRecord boundaryRecord in ActionSelection.DataList)
            {
                if (selections.SelectedEvents.Contains(boundaryRecord))
                {
                    selectionIndices.Add(index);
                }
                if ((selections.FocusedEvent != null) && (boundaryRecord == selections.FocusedEvent))
                {
                    ActionSelection.FocusIndex = index;
                }
                index++;
            }
            ActionSelection.SelectionIndices = selectionIndices;
            ActionSelection.EndChange();

            OperationSelection.BeginChange();
            OperationSelection.FocusIndex = -1; // none
            selectionIndices = new List<int>();
            index = 0;
            foreach (OperationRecord operationRecord in OperationSelection.DataList)
            {
                foreach (ActionRecord boundaryRecord in operationRecord.Actions)
                {
                    // Any surviving action is enough to reselect its rebuilt operation. The break
                    // keeps its index from being added twice.
                    if (selections.SelectedOperations.Contains(boundaryRecord))
                    {
                        selectionIndices.Add(index);
                        break;
                    }
                }
                foreach (ActionRecord boundaryRecord in operationRecord.Actions)
                {
                    if ((selections.FocusedOperation != null) && (boundaryRecord == selections.FocusedOperation))
                    {
                        OperationSelection.FocusIndex = index;
                    }
                }
                index++;
            }
            OperationSelection.SelectionIndices = selectionIndices;
            OperationSelection.EndChange();
        } // RestoreSelections

        #endregion // Public methods

        #region Component support

        /// <summary>
        /// The containter for components, serialized with the object
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Release any resources used by the Profiler
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // If someone called Dispose() explicitly then deterministically
            // release the resources as a courtesy.  Otherwise, the object was
            // created with a container other than System.ComponentModel.Container
            // and that container's Dispose() method will release the resources.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
 
        /// <summary>
        /// Code generator interface supporting serialization and designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
	} // class Profiler

    /// <summary>
    /// Saved selections and focuses, used to restore them after re-analysis.
    /// </summary>
    internal class Selections
    {
        /// <summary>
        /// Keys that identify records across re-analysis. Operations are held as their action
        /// records.
        /// </summary>
        public ActionRecord FocusedEvent;
        public ActionRecord FocusedOperation;
        public string FocusedItem;
        public string FocusedThread;
        public Nullable<int> FocusedExecution;
        public HashSet<ActionRecord> SelectedEvents = new HashSet<ActionRecord>();
        public HashSet<ActionRecord> SelectedOperations = new HashSet<ActionRecord>();
        public HashSet<string> SelectedItems = new HashSet<string>();
        public HashSet<string> SelectedThreads = new HashSet<string>();
        public HashSet<int> SelectedExecutions = new HashSet<int>();
    }
}
