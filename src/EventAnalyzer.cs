/*
 * Turns profiler action records into cross-indexed threads, items, executions and operations,
 * hiding actions that the current filters exclude. Analyze passes each record to
 * AnalyzeOutputMessage. That method decides visibility, resolves the execution and thread, links
 * the action into every collection, and then either starts an operation or extends a matching
 * incomplete one. RawActionRecords keeps each record that is not discarded. Filter setters only
 * mark the analyzer Invalidated, and ReAnalyze, Load and MergeActionRecords clear the derived
 * state and rebuild it from that list. Change counters, cached row counts and a temporary engine
 * GC interval change for large event counts sit alongside the analysis.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
	internal class EventAnalyzer
	{
        TimeUnits mTimeUnits;

        /// <summary>
        /// A change only sets Invalidated; FormatTime and TimeUnitsDisplayString read the new unit
        /// directly on their next call.
        /// </summary>
        public TimeUnits TimeUnits
        {
            get
            {
                return mTimeUnits;
            }
            set
            {
                if (value != mTimeUnits)
                {
                    mTimeUnits = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A value of -1 means "not computed yet". The row-count getters compute the sum lazily and
        /// cache it, and IncrementChangeCount(false) or ClearDataInternal reset it to -1.
        /// </summary>
        int mNumRowsToDisplayThreadsWithoutOverlappingOperations = -1;
        int mNumRowsToDisplayItemsWithoutOverlappingOperations = -1;
        /// <summary>
        /// A value of -1 means no end time has been set, so EndTimeForUnterminatedOperations falls
        /// back to LastEventTimeInSeconds.
        /// </summary>
        double mEndTimeForUnterminatedOperations = -1;

        /// <summary>
        /// Starts with every mechanism bit set.
        /// </summary>
        MechanismFlags _mVisibleMechanisms = MechanismFlags.All;

        /// <summary>
        /// Adapter key names whose actions are hidden; AnalyzeOutputMessage compares them against
        /// each action's AdapterKeyName.
        /// </summary>
        HashSet<string> mHiddenAdapters = new HashSet<string>();

        /// <summary>
        /// By default module loads are shown, module unloads are hidden (the bool defaults to
        /// false) and process model events are ignored.
        /// </summary>
        public bool mShowModuleLoads = true;
        public bool mShowModuleUnloads;
        bool mIgnoreProcessModelEvents = true;

        /// <summary>
        /// Recreated empty by ClearDataInternal on every clear.
        /// </summary>
        public Dictionary<string, string> ShortThreadIdsToUniqueThreadIdsMap = new Dictionary<string, string>();

        /// <summary>
        /// ProfilerComponent must be assigned before ClearData, because ClearData calls
        /// BeginDataChange and EndDataChange on it. The engine's GC interval at construction is
        /// kept so UpdateGCInterval and RestoreGCInterval can return to it.
        /// </summary>
        public EventAnalyzer(ProfilerComponent profilerComponent)
        {
            ProfilerComponent = profilerComponent;
            mApplicationMgr = EngineSingleton.Engine.GetInternalOption(InternalOptions.InternalOptionAppMgr) as Interop.UI.ApplicationMgr;
            mInitialGCInterval = EngineSingleton.Engine.DotNetGarbageCollectionInterval;

            InitializeTimebase();

            ClearData();
		}

        /// <summary>
        /// Loaded together on the first TimeUnitsDisplayString read, so the single null check on
        /// the seconds suffix covers both.
        /// </summary>
        string sSecondsSuffix;
        string sMillisecondsSuffix;

        /// <summary>
        /// Always six decimals, and milliseconds scale by 1000. For example, 0.0125 s gives
        /// "0.012500" in seconds or "12.500000" in milliseconds, using the current culture's number
        /// format.
        /// </summary>
        public string FormatTime(double timeInSeconds)
        {
            if (TimeUnits == TimeUnits.Seconds)
                return timeInSeconds.ToString("F6");
            else
                return (1E3*timeInSeconds).ToString("F6");
        }

        public string FormatTimeWithUnits(double timeInSeconds)
        {
            return FormatTime(timeInSeconds) + " " + TimeUnitsDisplayString;
        }

        public string TimeUnitsDisplayString
        {
            get
            {
                if (sSecondsSuffix == null)
                {
                    sSecondsSuffix = EngineSingleton.GetResourceString("SECONDS_SUFFIX");
                    sMillisecondsSuffix = EngineSingleton.GetResourceString("MILLISECONDS_SUFFIX");
                }

                if (TimeUnits == TimeUnits.Seconds)
                    return sSecondsSuffix;
                else
                    return sMillisecondsSuffix;
            }
        }

        /// <summary>
        /// These lists hold visible records only, and each record's AnalyzerCollectionIndex is its
        /// position in its list.
        /// </summary>
        public List<ActionRecord> Actions;
        public List<ThreadRecord> Threads;
        public List<ItemRecord> Items;
        public List<OperationRecord> Operations;
        public List<ExecutionRecord> Executions;

        /// <summary>
        /// Operations from Operations that are not yet Complete. MatchingOperation searches this
        /// list, and an operation leaves it when an added action completes it.
        /// </summary>
        public List<OperationRecord> IncompleteOperations;

        /// <summary>
        /// Map a thread id, item name or execution id to the record's index in Threads, Items or
        /// Executions.
        /// </summary>
        Dictionary<string, int> ThreadIndicesById;
        Dictionary<string, int> ItemIndicesByName;
        Dictionary<int, int> ExecutionIndicesById;

        /// <summary>
        /// Minimum and maximum Time over visible actions. ClearDataInternal sets them to +infinity
        /// and -infinity so the first visible action sets both.
        /// </summary>
        public double FirstEventTimeInSeconds;
        public double LastEventTimeInSeconds;

        /// <summary>
        /// Every analyzed action, visible or hidden, except hidden ones dropped while
        /// DiscardHiddenEvents is on, in analysis order. ReAnalyze, Save and MergeActionRecords
        /// work from this list.
        /// </summary>
        public List<ActionRecord> RawActionRecords;

        public DateTime FirstEventTime
        {
            get
            {
                return SecondsToDateTime(FirstEventTimeInSeconds);
            }
        }

        public DateTime LastEventTime
        {
            get
            {
                return SecondsToDateTime(LastEventTimeInSeconds);
            }
        }

        /// <summary>
        /// Measured to EndTimeForUnterminatedOperations rather than the last event, so it can
        /// extend past the last event while incomplete operations are given a later end time.
        /// </summary>
        public double DurationInSeconds
        {
            get
            {
                return EndTimeForUnterminatedOperations - FirstEventTimeInSeconds;
            }
        }

        /// <summary>
        /// TimeSpan ticks are 100 ns, so seconds are multiplied by 1E7 and truncated; for example,
        /// 2.5 s becomes 25,000,000 ticks.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return new TimeSpan((long)(1E7 * DurationInSeconds));
            }
        }

        /// <summary>
        /// Sums NumberOfOperationLevels over all threads; for example, three threads with 1, 2 and
        /// 1 levels need 4 rows. The result is cached until a data change resets the field to -1.
        /// </summary>
        public int NumRowsToDisplayThreadsWithoutOverlappingOperations
        {
            get
            {
                if (mNumRowsToDisplayThreadsWithoutOverlappingOperations < 0)
                {
                    mNumRowsToDisplayThreadsWithoutOverlappingOperations = 0;
                    foreach (ThreadRecord t in Threads)
                        mNumRowsToDisplayThreadsWithoutOverlappingOperations += t.NumberOfOperationLevels;
                }
                return mNumRowsToDisplayThreadsWithoutOverlappingOperations;
            }
        }

        public int NumRowsToDisplayItemsWithoutOverlappingOperations
        {
            get
            {
                if (mNumRowsToDisplayItemsWithoutOverlappingOperations < 0)
                {
                    mNumRowsToDisplayItemsWithoutOverlappingOperations = 0;
                    foreach (ItemRecord item in Items)
                        mNumRowsToDisplayItemsWithoutOverlappingOperations += item.NumberOfOperationLevels;
                }
                return mNumRowsToDisplayItemsWithoutOverlappingOperations;
            }
        }

        /// <summary>
        /// The explicit end time applies only when it has been set and incomplete operations exist,
        /// and it is never earlier than the last event. For example, an end time of 10.0 with a
        /// last event at 12.0 returns 12.0, and with no incomplete operations the last event time
        /// is returned.
        /// </summary>
        public double EndTimeForUnterminatedOperations
        {
            get
            {
                if (mEndTimeForUnterminatedOperations >= 0 && IncompleteOperations.Count > 0)
                    return Math.Max(mEndTimeForUnterminatedOperations, LastEventTimeInSeconds);
                else
                    return LastEventTimeInSeconds;
            }
            // Counts as a time-only change, so DataChangeCount and the cached row counts stay as
            // they are.
            set
            {
                if (value != mEndTimeForUnterminatedOperations)
                {
                    mEndTimeForUnterminatedOperations = value;
                    IncrementChangeCount(true);
                }
            }
        }

        /// <summary>
        /// Completed operations shorter than this are hidden by ReAnalyze's second pass; 0 turns
        /// the check off.
        /// </summary>
        double mMinimumVisibleOperationLength = 0; 

        public double MinimumVisibleOperationLength
        {
            get { return mMinimumVisibleOperationLength; }
            set
            {
                if (value != mMinimumVisibleOperationLength)
                {
                    mMinimumVisibleOperationLength = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A bitmask ANDed with each action's Mechanism. Load and Unload actions are judged by
        /// ShowModuleLoads and ShowModuleUnloads instead.
        /// </summary>
        public MechanismFlags VisibleMechanisms
        {
            get
            {
                return _mVisibleMechanisms;
            }
            set
            {
                if (value != _mVisibleMechanisms)
                {
                    _mVisibleMechanisms = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// HashSet.Add and Remove return false when nothing changes, so adding a duplicate or
        /// removing an absent key does not invalidate.
        /// </summary>
        public void SetAdapterHidden(string adapterKeyName, bool hidden)
        {
            if (hidden)
            {
                if (mHiddenAdapters.Add(adapterKeyName))
                    Invalidate();
            }
            else
            {
                if (mHiddenAdapters.Remove(adapterKeyName))
                    Invalidate();
            }
        }

        public bool GetAdapterHidden(string adapterKeyName)
        {
            return mHiddenAdapters.Contains(adapterKeyName);
        }

        public bool ShowModuleLoads
        {
            get
            {
                return mShowModuleLoads;
            }
            set
            {
                if (value != mShowModuleLoads)
                {
                    mShowModuleLoads = value;
                    Invalidate();
                }
            }
        }

        public bool ShowModuleUnloads
        {
            get
            {
                return mShowModuleUnloads;
            }
            set
            {
                if (value != mShowModuleUnloads)
                {
                    mShowModuleUnloads = value;
                    Invalidate();
                }
            }
        }

        public bool IgnoreProcessModelEvents
        {
            get
            {
                return mIgnoreProcessModelEvents;
            }
            set
            {
                if (value != mIgnoreProcessModelEvents)
                {
                    mIgnoreProcessModelEvents = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Set by the filter setters, ClearDataInternal, CheckForOutOfOrderActions and Analyze. It
        /// marks that the derived data may no longer match the current settings or ordering.
        /// </summary>
        public bool Invalidated
        {
            get;
            set;
        }

        public void Invalidate()
        {
            Invalidated = true;
        }


        /// <summary>
        /// Shared by all instances: one pairing of engine seconds-since-start with wall-clock time,
        /// taken once. A value of -1.0 means not yet taken.
        /// </summary>
        static double sSecondsAtInit = -1.0;
        static DateTime sDateTimeAtInit;

        /// <summary>
        /// The lock on the type makes concurrent constructors capture both values once and
        /// together.
        /// </summary>
        static void InitializeTimebase()
        {
            lock (typeof(EventAnalyzer))
            {
                if (sSecondsAtInit == -1.0)
                {
                    sSecondsAtInit = EngineSingleton.Engine.SecondsSinceStart;
                    sDateTimeAtInit = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Adds the offset from the captured pairing. For example, with sSecondsAtInit at 100.0,
        /// 103.5 seconds adds 35,000,000 ticks (3.5 s) to sDateTimeAtInit.
        /// </summary>
        public DateTime SecondsToDateTime(double seconds)
        {
            return sDateTimeAtInit.Add(new TimeSpan((long)((seconds - sSecondsAtInit) * 1E7)));
        }

        public int NumberOfEvents
        {
            get
            {
                return Actions.Count;
            }
        }

        public int NumberOfIncompleteOperations
        {
            get
            {
                return IncompleteOperations.Count;
            }
        }

        /// <summary>
        /// Assigns fresh collections instead of clearing the old ones. A caller that saved a
        /// reference to the old RawActionRecords, as ReAnalyze and MergeActionRecords do, keeps its
        /// contents intact. Both change counters are bumped.
        /// </summary>
        void ClearDataInternal()
        {
            ShortThreadIdsToUniqueThreadIdsMap = new Dictionary<string, string>();
            
            Actions = new List<ActionRecord>();
            Threads = new List<ThreadRecord>();
            Items = new List<ItemRecord>();
            Operations = new List<OperationRecord>();
            IncompleteOperations = new List<OperationRecord>();
            Executions = new List<ExecutionRecord>();
            FirstEventTimeInSeconds = double.PositiveInfinity;
            LastEventTimeInSeconds = double.NegativeInfinity;

            RawActionRecords = new List<ActionRecord>();
            ThreadIndicesById = new Dictionary<string, int>();
            ItemIndicesByName = new Dictionary<string, int>();
            ExecutionIndicesById = new Dictionary<int, int>();
            VisibleEventCounts = new EventCounts();
            HiddenEventCounts = new EventCounts();
            NumberOfHiddenEvents = 0;

            mNumRowsToDisplayThreadsWithoutOverlappingOperations = -1;
            mNumRowsToDisplayItemsWithoutOverlappingOperations = -1;
            mEndTimeForUnterminatedOperations = -1;

            IncrementChangeCount(false);
            Invalidate();
        }

        /// <summary>
        /// Brackets the clear with BeginDataChange(true) and EndDataChange, and forces a collection
        /// so the dropped record graph is released. The finally block runs EndDataChange even if
        /// the clear throws.
        /// </summary>
        public void ClearData()
        {
            try
            {
                ProfilerComponent.BeginDataChange(true);
                ClearDataInternal();
                GC.Collect();
            }
            finally
            {
                ProfilerComponent.EndDataChange();
            }
        }

        /// <summary>
        /// Gathers the OutputMessage of every action in each completed operation shorter than the
        /// minimum. Incomplete operations never qualify, and the set is empty when the minimum is 0
        /// or less.
        /// </summary>
        HashSet<OutputMessage> DetermineWhichMessagesAreFromOperationsThatAreTooBriefToShow()
        {
            HashSet<OutputMessage> messagesFromOperationsThatAreTooBriefToShow = new HashSet<OutputMessage>();
            if (MinimumVisibleOperationLength > 0)
            {
                foreach (OperationRecord operationRecord in Operations)
                {
                    if (operationRecord.Complete)
                    {
                        if (operationRecord.Duration < MinimumVisibleOperationLength)
                        {
                            foreach (ActionRecord actionRecord in operationRecord.Actions)
                                messagesFromOperationsThatAreTooBriefToShow.Add(actionRecord.OutputMessage);
                        }
                    }
                }
            }
            return messagesFromOperationsThatAreTooBriefToShow;
        }

        Interop.UI.ApplicationMgr mApplicationMgr;

        /// <summary>
        /// Compares adjacent times and stops at the first inversion. The list is sorted and marked
        /// Invalidated only when an inversion exists, and a list with zero or one record skips the
        /// loop.
        /// </summary>
        internal void CheckForOutOfOrderActions()
        {
            bool outOfOrder = false;
            for(int count = RawActionRecords.Count, i = 1; !outOfOrder && i < count; i++)
            {
                if (RawActionRecords[i].Time < RawActionRecords[i-1].Time)
                    outOfOrder = true;
            }

            if (outOfOrder)
            {
                RawActionRecords.Sort(ActionRecord.CompareTimes);
                Invalidate();
            }
        }
        
        /// <summary>
        /// Because ClearDataInternal assigns a new RawActionRecords, Analyze refills it from the
        /// saved old list. Hidden actions already dropped under DiscardHiddenEvents cannot return.
        /// </summary>
        public void ReAnalyze()
        {
            // Save the information before clearing the analyzer data
            List<ActionRecord> unfilteredActionRecords = RawActionRecords;
            ClearDataInternal();
            Analyze(unfilteredActionRecords, null);

            // If too-brief operations are being filtered, need to re-do the analysis to get all of the actions that 
            // belong to those operations. (Can't just do it on the first pass because when actions are individually
            // filtered for being too short, we don't know at that time which other actions may belong to them.) It 
            // would be nice to avoid this second pass and even re-parsing the values of already analyzed actions,
            // but the performance impact shouldn't be too bad.
            HashSet<OutputMessage> messagesFromOperationsThatAreTooBriefToShow = DetermineWhichMessagesAreFromOperationsThatAreTooBriefToShow();
            if (messagesFromOperationsThatAreTooBriefToShow.Count > 0)
            {
                ClearDataInternal();
                Analyze(unfilteredActionRecords, messagesFromOperationsThatAreTooBriefToShow);
            }
        }

        /// <summary>
        /// DataChangeCount rises only on data changes, while TimeAndDataChangeCount also rises on
        /// time-only changes. A caller can compare both to tell whether only the end time moved.
        /// </summary>
        public long DataChangeCount
        {
            get
            {
                return mDataChangeCount;
            }
        }

        public long TimeAndDataChangeCount
        {
            get
            {
                return mTimeAndDataChangeCount;
            }
        }

        long mDataChangeCount;
        long mTimeAndDataChangeCount;

        /// <summary>
        /// A data change also resets both cached row counts so they are recomputed on the next
        /// read.
        /// </summary>
        void IncrementChangeCount(bool changeTimeOnly)
        {
            if (!changeTimeOnly)
            {
                ++mDataChangeCount;
                mNumRowsToDisplayThreadsWithoutOverlappingOperations = -1;
                mNumRowsToDisplayItemsWithoutOverlappingOperations = -1;
            }

            ++mTimeAndDataChangeCount;
        }

        ProfilerComponent ProfilerComponent
        {
            get;
            set;
        }

        /// <summary>
        /// Visible and hidden tallies by source. Hidden counts and NumberOfHiddenEvents include
        /// only hidden actions that were kept, not those discarded.
        /// </summary>
        public EventCounts VisibleEventCounts;
        public EventCounts HiddenEventCounts;
        public int NumberOfHiddenEvents;
        /// <summary>
        /// mGCIntervalReductionInEffect is true while the analyzer has set the engine interval to
        /// LargeDataGCInterval. mGCIntervalExternallyChanged latches once the engine value differs
        /// from what the analyzer expects, and it stops further automatic changes.
        /// </summary>
        int mInitialGCInterval;
        bool mGCIntervalReductionInEffect;
        bool mGCIntervalExternallyChanged;
        bool mDiscardHiddenEvents = false;

        /// <summary>
        /// The interval changes above 30000 total events and reverts below 20000. The gap keeps
        /// counts near a single threshold from toggling the setting back and forth.
        /// </summary>
        const int LargeDataGCInterval = 45000;
        const int EventCountToRestoreGCInterval = 20000;
        const int EventCountToChangeGCInterval = 30000;

        /// <summary>
        /// Restores the initial interval whenever the analyzer's change is in effect, without
        /// checking for an external change.
        /// </summary>
        public void RestoreGCInterval(Engine engine)
        {
            if (mGCIntervalReductionInEffect)
            {
                mGCIntervalReductionInEffect = false;
                engine.DotNetGarbageCollectionInterval = mInitialGCInterval;
            }
        }

        /// <summary>
        /// Example with an initial interval of 1000: at 35000 total events, if the engine still
        /// reports 1000, the interval is set to 45000. After a clear and 500 events, if the engine
        /// still reports 45000, 1000 is restored. A mismatch at either point latches the
        /// external-change flag instead. Nothing is done if the initial interval is 0 or less or
        /// already above 45000.
        /// </summary>
        void UpdateGCInterval()
        {
            if (mGCIntervalExternallyChanged || mInitialGCInterval <= 0 || mInitialGCInterval > LargeDataGCInterval)
                return;

            int totalEvents = NumberOfEvents + NumberOfHiddenEvents;
            if (mGCIntervalReductionInEffect)
            {
                if (totalEvents < EventCountToRestoreGCInterval)
                {
                    mGCIntervalReductionInEffect = false;
                    if (EngineSingleton.Engine.DotNetGarbageCollectionInterval != LargeDataGCInterval)
                        mGCIntervalExternallyChanged = true;
                    else
                        EngineSingleton.Engine.DotNetGarbageCollectionInterval = mInitialGCInterval;
                }
            }
            else if (totalEvents > EventCountToChangeGCInterval)
            {
                if (EngineSingleton.Engine.DotNetGarbageCollectionInterval != mInitialGCInterval)
                    mGCIntervalExternallyChanged = true;
                else
                {
                    mGCIntervalReductionInEffect = true;
                    EngineSingleton.Engine.DotNetGarbageCollectionInterval = LargeDataGCInterval;
                }
            }
        }

        /// <summary>
        /// Returns true if any record produced a visible operation. A completed operation shorter
        /// than the minimum marks the analyzer Invalidated, since only a second ReAnalyze pass can
        /// hide all its actions.
        /// </summary>
        public bool Analyze(List<ActionRecord> actionRecords, HashSet<OutputMessage> messagesFromOperationsThatAreTooBriefToShow)
        {
            bool anyVisibleOperations = false;
            try
            {
                ProfilerComponent.BeginDataChange(false);
                int count = actionRecords.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        OperationRecord operationRecord = AnalyzeOutputMessage(actionRecords[i], messagesFromOperationsThatAreTooBriefToShow);
                        if (operationRecord != null)
                        {
                            anyVisibleOperations = true;
                            if (operationRecord.Complete && operationRecord.Duration < MinimumVisibleOperationLength)
                                Invalidate();
                        }
                    }
                    // Display names are assigned once, after every item of this batch has been
                    // collected.
                    ItemRecord.AssignDisplayNames(Items);
                }
            }
            finally
            {
                ProfilerComponent.EndDataChange();
            }

            // Runs after EndDataChange, using the updated visible and hidden counts.
            UpdateGCInterval();
            return anyVisibleOperations;
        }

        /// <summary>
        /// Only turning it on invalidates, because turning it off cannot restore actions that were
        /// never stored.
        /// </summary>
        public bool DiscardHiddenEvents
        {
            get
            {
                return mDiscardHiddenEvents;
            }
            set
            {
                if (value != mDiscardHiddenEvents)
                {
                    mDiscardHiddenEvents = value;
                    if (value)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Visibility is decided first. Load and Unload actions follow their show flags, and other
        /// actions follow the mechanism mask. Then process model, briefness and hidden adapter are
        /// checked in that order, and the first match wins, so hiddenDueToBriefness is set only
        /// when no earlier check hid the action.
        /// </summary>
        OperationRecord AnalyzeOutputMessage(ActionRecord actionRecord, HashSet<OutputMessage> messagesFromOperationsThatAreTooBriefToShow)
        {
            bool hidden = false;
            bool hiddenDueToBriefness = false;
            if (actionRecord.ProfilerOperation == "Load")
            {
                hidden = !ShowModuleLoads;
            }
            else if (actionRecord.ProfilerOperation == "Unload")
            {
                hidden = !ShowModuleUnloads;
            }
            else
            {
                if ((VisibleMechanisms & actionRecord.Mechanism) == 0)
                    hidden = true;
            }

            if (!hidden)
            {
                if (IgnoreProcessModelEvents && actionRecord.FromProcessModel)
                    hidden = true;
                else if (messagesFromOperationsThatAreTooBriefToShow != null && messagesFromOperationsThatAreTooBriefToShow.Contains(actionRecord.OutputMessage))
                {
                    hidden = true;
                    hiddenDueToBriefness = true;
                }
                else if (mHiddenAdapters.Count > 0)
                {
                    hidden = mHiddenAdapters.Contains(actionRecord.AdapterKeyName);
                }
            }

            string itemName = ItemRecord.GetItemName(actionRecord);

            ItemRecord itemRecord;
            int itemIndex;
            // The item is looked up even for hidden actions, so every action gets an ItemRecord. A
            // new item joins Items and the name map only when its action turns out visible.
            if (ItemIndicesByName.TryGetValue(itemName, out itemIndex))
                itemRecord = Items[itemIndex];
            else
            {
                itemRecord = new ItemRecord(this, actionRecord);
                itemIndex = -1; // indicate new item record
            }

            actionRecord.ItemRecord = itemRecord;

            int executionId = 0;
            string executionDisplayName = string.Empty;
            string threadDisplayName = string.Empty;
            // Execution resolution runs only for visible actions, and failure to resolve hides the
            // action.
            if (!hidden)
            {
                if (!DetermineExecutionId(actionRecord, out executionId, out executionDisplayName, out threadDisplayName))
                    hidden = true;
            }

            // Kept for re-analysis unless it is hidden while DiscardHiddenEvents is on.
            if (!hidden || !DiscardHiddenEvents)
            {
                actionRecord.RawActionRecordIndex = RawActionRecords.Count;
                RawActionRecords.Add(actionRecord);
            }
            
            if (hidden)
            {
                if (!DiscardHiddenEvents)
                {
                    HiddenEventCounts.IncrementBySource(actionRecord.Mechanism);
                    if (hiddenDueToBriefness)
                        ++HiddenEventCounts.TooShort;
                    if (IgnoreProcessModelEvents && actionRecord.FromProcessModel)
                        ++HiddenEventCounts.ProcessModel;

                    ++NumberOfHiddenEvents;
                }

                // Hidden actions return here, so no thread, execution or operation is ever created
                // for them.
                return null;
            }

            VisibleEventCounts.IncrementBySource(actionRecord.Mechanism);
            if (actionRecord.FromProcessModel)
                ++VisibleEventCounts.ProcessModel;

            // Each visible action counts as a data change, which also drops the cached row counts.
            IncrementChangeCount(false);

            double time = actionRecord.Time;
            if (time < FirstEventTimeInSeconds)
                FirstEventTimeInSeconds = time;
            if (time > LastEventTimeInSeconds)
                LastEventTimeInSeconds = time;

            // An itemIndex of -1 marks an item created above; it is registered only now that the
            // action is known to be visible.
            if (itemIndex < 0)
            {
                itemRecord.AnalyzerCollectionIndex = Items.Count;
                ItemIndicesByName[itemRecord.ItemName] = itemRecord.AnalyzerCollectionIndex;
                Items.Add(itemRecord);
            }
            else
                ++itemRecord.DataChangeCount;

            actionRecord.AnalyzerCollectionIndex = Actions.Count;
            Actions.Add(actionRecord);

            ExecutionRecord executionRecord;
            int executionIndex;
            // Keyed by execution id; the dummy execution for unassociated actions has id 0 and is
            // shared.
            if (!ExecutionIndicesById.TryGetValue(executionId, out executionIndex))
            {
                executionRecord = new ExecutionRecord(executionId);
                executionRecord.Name = executionDisplayName;
                executionRecord.AnalyzerCollectionIndex = Executions.Count;
                ExecutionIndicesById[executionId] = executionRecord.AnalyzerCollectionIndex;
                Executions.Add(executionRecord);
            }
            else
                executionRecord = Executions[executionIndex];

            ThreadRecord threadRecord;
            int threadIndex;
            // The thread is keyed by ThreadId, and its display name comes from the first visible
            // action on that thread.
            if (!ThreadIndicesById.TryGetValue(actionRecord.ThreadId, out threadIndex))
            {
                threadRecord = new ThreadRecord(this, executionRecord, actionRecord.ThreadId, actionRecord.UniqueThreadId);
                threadRecord.DisplayName = threadDisplayName;
                threadRecord.AnalyzerCollectionIndex = Threads.Count;
                ThreadIndicesById[threadRecord.Id] = threadRecord.AnalyzerCollectionIndex;
                Threads.Add(threadRecord);
            }
            else
            {
                threadRecord = Threads[threadIndex];
                ++threadRecord.DataChangeCount;
            }

            threadRecord.UpdateTestSocketInformation(actionRecord);

            // Each of the four links below is added at most once, and its index map records the
            // position in the matching list.
            if (!executionRecord.ThreadIndicesById.ContainsKey(threadRecord.Id))
            {
                executionRecord.ThreadIndicesById[threadRecord.Id] = executionRecord.Threads.Count;
                executionRecord.Threads.Add(threadRecord);
            }

            if (!itemRecord.ThreadIndicesById.ContainsKey(threadRecord.Id))
            {
                itemRecord.ThreadIndicesById[threadRecord.Id] = itemRecord.Threads.Count;
                itemRecord.Threads.Add(threadRecord);
            }

            if (!threadRecord.ItemIndicesByName.ContainsKey(itemRecord.ItemName))
            {
                threadRecord.ItemIndicesByName[itemRecord.ItemName] = threadRecord.Items.Count;
                threadRecord.Items.Add(itemRecord);
            }

            if (!executionRecord.ItemIndicesByName.ContainsKey(itemRecord.ItemName))
            {
                executionRecord.ItemIndicesByName[itemRecord.ItemName] = executionRecord.Items.Count;
                executionRecord.Items.Add(itemRecord);
            }

            // ThreadRecord must be set before MatchingOperation, which compares it with the
            // candidates' threads.
            threadRecord.Actions.Add(actionRecord);
            actionRecord.ThreadRecord = threadRecord;

            // Without a match a new operation is registered with the thread, execution, item and
            // Operations. Otherwise the action is appended, and the operation leaves
            // IncompleteOperations if this action completes it.
            OperationRecord operationRecord = MatchingOperation(actionRecord);
            if (operationRecord == null)
            {
                operationRecord = new OperationRecord(this, actionRecord);
                threadRecord.Operations.Add(operationRecord);
                executionRecord.Operations.Add(operationRecord);
                itemRecord.AddOperation(operationRecord);
                
                operationRecord.AnalyzerCollectionIndex = Operations.Count;
                Operations.Add(operationRecord);
                if (!operationRecord.Complete)
                    IncompleteOperations.Add(operationRecord);

                operationRecord.ThreadRecord = threadRecord;
            }
            else
            {
                bool wasComplete = operationRecord.Complete;
                operationRecord.AddAction(actionRecord);
                if (!wasComplete && operationRecord.Complete)
                    IncompleteOperations.Remove(operationRecord);
            }

            actionRecord.OperationRecord = operationRecord;
            return operationRecord;
        }

        /// <summary>
        /// Each state lists the states the previous action may have for the new action to join its
        /// operation. Exec and Step always start a new operation. Cleanup and Release follow Step,
        /// and Setup and Resource follow Cleanup or Step. Candidates are searched newest first, and
        /// the first one on the same thread and item decides. For example, Step then Cleanup on one
        /// item join, and a following Release starts a new operation.
        /// </summary>
        OperationRecord MatchingOperation(ActionRecord actionRecord)
        {
            List<OperationRecord> candidates = IncompleteOperations;
            List<ProfilerStates> legalStates = new List<ProfilerStates>();
            switch (actionRecord.ProfilerState)
            {
                case ProfilerStates.ProfilerStateExec: return null;
                case ProfilerStates.ProfilerStateStep: return null;
                case ProfilerStates.ProfilerStateCleanup: legalStates.Add(ProfilerStates.ProfilerStateStep); break;
                case ProfilerStates.ProfilerStateSetup: legalStates.Add(ProfilerStates.ProfilerStateCleanup); legalStates.Add(ProfilerStates.ProfilerStateStep); break;
                case ProfilerStates.ProfilerStateRelease: legalStates.Add(ProfilerStates.ProfilerStateStep); break;
                case ProfilerStates.ProfilerStateResource: legalStates.Add(ProfilerStates.ProfilerStateCleanup); legalStates.Add(ProfilerStates.ProfilerStateStep); break;
                default: return null;
            }
            for (int i = candidates.Count - 1; i >= 0; --i)
            {
                OperationRecord incompleteOperation = candidates[i];
                if (incompleteOperation.ThreadRecord == actionRecord.ThreadRecord)
                {
                    // Found an operation on the right thread
                    ActionRecord lastActionRecord = incompleteOperation.Actions[incompleteOperation.Actions.Count - 1];
                    if (lastActionRecord.ItemRecord == actionRecord.ItemRecord)
                    {
                        // Found an operation on the right item 
                        if (legalStates.Contains(lastActionRecord.ProfilerState))
                            return incompleteOperation;
                        // else incomplete, but the state machine doesn't support new activities on this item, so the item has no more matches.
                        else
                            return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the action's own execution id first, except for Lock actions in the Resource
        /// state. It then tries the thread's earlier operations, and finally the dummy execution
        /// for module and Custom mechanisms.
        /// </summary>
        bool DetermineExecutionId(ActionRecord actionRecord, out int executionId, out string executionDisplayName, out string threadDisplayName)
        {
            bool result = false;
            executionDisplayName = null;
            threadDisplayName = null;
            executionId = 0;
			if (!(actionRecord.Mechanism == MechanismFlags.Lock && actionRecord.ProfilerState == ProfilerStates.ProfilerStateResource))
			{
                result = DetermineExecutionIdFromOutputMessage(actionRecord, out executionId, out executionDisplayName, out threadDisplayName);
			}

			if (!result)
                result = DetermineExecutionIdFromThreadOperation(actionRecord, out executionId, out executionDisplayName, out threadDisplayName);

            if (!result)
            {
                // Module events may have neither an execution id nor a thread id. In that case associate them
                // with a dummy execution.
                if (actionRecord.Mechanism == MechanismFlags.StepTypeModule || actionRecord.Mechanism == MechanismFlags.StepModule)
                    result = GetDummyExecutionForNonExecutionThreads(actionRecord, out executionId, out executionDisplayName, out threadDisplayName);
            }

            // The dummy execution is also used for custom events that could not be associated with an execution.
            if (!result && actionRecord.Mechanism == MechanismFlags.Custom)
                result = GetDummyExecutionForNonExecutionThreads(actionRecord, out executionId, out executionDisplayName, out threadDisplayName);

            return result;
        }

        /// <summary>
        /// Succeeds only for actions with a thread display name or of the Custom mechanism, and
        /// always yields execution id 0. For one engine major version the code supplies a fixed
        /// name when the resource string is empty.
        /// </summary>
        bool GetDummyExecutionForNonExecutionThreads(ActionRecord actionRecord, out int executionId, out string executionDisplayName, out string threadDisplayName)
        {
            executionDisplayName = null;
            threadDisplayName = null;
            executionId = 0;
            if (actionRecord.HasThreadDisplayName || actionRecord.Mechanism == MechanismFlags.Custom)
            {
                executionDisplayName = EngineSingleton.GetResourceString("NOT_AN_EXECUTION");
                if (string.IsNullOrEmpty(executionDisplayName) && EngineSingleton.Engine.MajorVersion == 14)
                    executionDisplayName = "<Not-An-Execution>";

                if (actionRecord.HasThreadDisplayName)
                    threadDisplayName = actionRecord.ThreadDisplayName;
                else
                    threadDisplayName = string.Empty;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both the id and the execution display name must be present; a missing thread display
        /// name becomes empty.
        /// </summary>
        bool DetermineExecutionIdFromOutputMessage(ActionRecord actionRecord, out int executionId, out string executionDisplayName, out string threadDisplayName)
        {
            if (actionRecord.HasExecutionId && actionRecord.HasExecutionDisplayName)
            {
                executionId = actionRecord.ExecutionId;
                executionDisplayName = actionRecord.ExecutionDisplayName;
                if (actionRecord.HasThreadDisplayName)
                    threadDisplayName = actionRecord.ThreadDisplayName;
                else
                    threadDisplayName = string.Empty;

                return true;
            }
            else
            {
                executionDisplayName = null;
                threadDisplayName = null;
                executionId = 0;
                return false;
            }
        }

        /// <summary>
        /// The thread must already exist under this ThreadId. Semaphore actions always take its
        /// execution. Other actions need an earlier operation on the same item, searched newest
        /// first, whose last action was Cleanup or Step; the action's ItemRecord is already set by
        /// then.
        /// </summary>
        bool DetermineExecutionIdFromThreadOperation(ActionRecord actionRecord, out int executionId, out string executionDisplayName, out string threadDisplayName)
        {
            int threadIndex;
            if (ThreadIndicesById.TryGetValue(actionRecord.ThreadId, out threadIndex))
            {
                ThreadRecord threadRecord = Threads[threadIndex];

                bool addToActionRecord = false;

                if (actionRecord.Mechanism == MechanismFlags.Semaphore)
                {
                    // Always associate a semaphore action with its thread.
                    addToActionRecord = true;
                }

                for (int i = threadRecord.Operations.Count-1; !addToActionRecord && i >= 0; --i)
                {
                    OperationRecord operation = threadRecord.Operations[i];
                    if (operation.ItemRecord == actionRecord.ItemRecord)
                    {
                        if (operation.LastAction.ProfilerState == ProfilerStates.ProfilerStateCleanup || operation.LastAction.ProfilerState == ProfilerStates.ProfilerStateStep)
                            addToActionRecord = true;
                    }
                }

                if (addToActionRecord)
                {
                    executionId = threadRecord.ExecutionRecord.Id;
                    executionDisplayName = threadRecord.ExecutionRecord.Name;
                    threadDisplayName = threadRecord.DisplayName;
                    return true;
                }
            }

            executionDisplayName = null;
            threadDisplayName = null;
            executionId = 0;
            return false;
        }

		/// <summary>
		/// Writes RawActionRecords, including hidden actions that were kept, as output messages
		/// under "ProfilerMessages" in a hierarchical XML property object file. Each record is
		/// prepared with UpdateForSerialization before it is added.
		/// </summary>
		public void Save(string path)
		{
			PropertyObjectFile pof = EngineSingleton.Engine.NewPropertyObjectFile(PropertyObjectFileTypes.PropertyObjectFileTypeXML);
            OutputMessages messages = EngineSingleton.Engine.NewOutputMessages();
            foreach (ActionRecord record in RawActionRecords)
            {
                record.UpdateForSerialization();
                messages.Add(record.OutputMessage);
            }
            pof.Data.SetPropertyObject("ProfilerMessages", (int)PropertyOptions.PropOption_InsertIfMissing, messages.ToPropertyObject(false));
			pof.FileWritingFormat = FileWritingFormats.FileWritingFormatHierarchical;
			pof.Path = path;
			pof.WriteFile(WriteFileFormat.WriteFileFormat_WriteToDisk);
		}

        /// <summary>
        /// A null result leaves the current data untouched. If the file cannot be read, the list is
        /// empty, so the data is cleared and nothing is analyzed.
        /// </summary>
        public void Load(string path)
        {
            List<ActionRecord> actionRecords = LoadActionRecords(path);
            if (actionRecords == null)
                return;
            
            ClearDataInternal();
            Analyze(actionRecords, null);
        }

        /// <summary>
        /// Both bounds stay NaN for an empty sequence. For example, times 5, 2 and 9 give start 2
        /// and end 9.
        /// </summary>
        public static void GetTimeBounds(IEnumerable<ActionRecord> actionRecords, out double start, out double end)
        {
            start = double.NaN;
            end = double.NaN;

            foreach (ActionRecord actionRecord in actionRecords)
            {
                if (double.IsNaN(start))
                    start = actionRecord.Time;
                else
                    start = Math.Min(start, actionRecord.Time);

                if (double.IsNaN(end))
                    end = actionRecord.Time;
                else
                    end = Math.Max(end, actionRecord.Time);
            }
        }

        /// <summary>
        /// With existing records at 100–200 and new ones at 10–30, Before shifts by 70 to give
        /// 80–100, After by 190 to give 200–220, and Overlap by 90 to give 100–120. Any other
        /// option leaves the times unchanged. The new records' Time values are changed in place.
        /// </summary>
        public void MergeActionRecords(List<ActionRecord> newRecords, MergeTimeOptions mergeTimeOptions)
        {
            // Save the information before clearing the analyzer data
            List<ActionRecord> unfilteredActionRecords = RawActionRecords;

            // With no visible existing events these are infinite, and the new records keep their
            // times.
            double startOfExistingRecords = FirstEventTimeInSeconds;
            double endOfExistingRecords = LastEventTimeInSeconds;
            double startOfNewRecords, endOfNewRecords;
            GetTimeBounds(newRecords, out startOfNewRecords, out endOfNewRecords);

            double timeAdjustmentInSeconds = 0.0;
            if (mergeTimeOptions == MergeTimeOptions.Before)
                timeAdjustmentInSeconds = startOfExistingRecords - endOfNewRecords;
            else if (mergeTimeOptions == MergeTimeOptions.After)
                timeAdjustmentInSeconds = endOfExistingRecords - startOfNewRecords;
            else if (mergeTimeOptions == MergeTimeOptions.Overlap)
                timeAdjustmentInSeconds = startOfExistingRecords - startOfNewRecords;

            if (timeAdjustmentInSeconds != 0.0 && !double.IsInfinity(startOfExistingRecords))
            {
                foreach (ActionRecord record in newRecords)
                    record.Time += timeAdjustmentInSeconds;
            }

            // The merged list is sorted by time so analysis sees the actions in order.
            unfilteredActionRecords.AddRange(newRecords);
            unfilteredActionRecords.Sort(ActionRecord.CompareTimes);

            ClearDataInternal();
            Analyze(unfilteredActionRecords, null);
        }

        /// <summary>
        /// Rejects a file that has an "OutputMessages" property by showing an exclamation box and
        /// returning null. Otherwise every message under "ProfilerMessages" becomes an ActionRecord
        /// bound to this analyzer.
        /// </summary>
        public List<ActionRecord> LoadActionRecords(string path)
        {
            List<ActionRecord> actionRecords = new List<ActionRecord>();
            Engine engine = EngineSingleton.Engine;
            PropertyObjectFile pof = engine.NewPropertyObjectFile(PropertyObjectFileTypes.PropertyObjectFileTypeXML);
            pof.Path = path;
            if (pof.ReadFile(TypeConflictHandlerTypes.ReplaceWithDefault))
            {
                OutputMessages messages = engine.NewOutputMessages();
                if (pof.Data.Exists("OutputMessages", (int)PropertyOptions.PropOption_NoOptions))
                {
                    // This is not the expected format, warn and return
                    MessageBox.Show(EngineSingleton.GetResourceString("OLD_RESOURCE_USAGE_PROFILER_FILE"), 
                                    EngineSingleton.GetResourceString("ERROR_TITLE"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return null;
                }
                messages.FromPropertyObject(pof.Data.GetPropertyObject("ProfilerMessages", (int)PropertyOptions.PropOption_NoOptions));
                foreach (OutputMessage message in messages)
                    actionRecords.Add(new ActionRecord(this, message));
            }
            return actionRecords;
        }
    }
}
