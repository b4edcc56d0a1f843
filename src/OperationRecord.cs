/*
 * Groups the ActionRecords that make up one profiled operation and derives its timing from them.
 * Actions are appended in call order through the constructor and AddAction. The first action fixes
 * the start time, and the last one's ProfilerState decides whether the operation is complete. The
 * gap between a state's action and the next action gives the time blocked or in use. Step,
 * sequence and file names are merged across actions and collapse to "..." when they disagree.
 * Static helpers turn a list of operations into OverlapCalculator intervals so totals can be
 * computed without double-counting overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
    class OperationRecord
    {
        private EventAnalyzer mAnalyzer;
        public ItemRecord ItemRecord;
        public ThreadRecord ThreadRecord;
        /// <summary>
        /// Holds at least one action once constructed, so FirstAction and LastAction are valid for
        /// the life of the record.
        /// </summary>
        public List<ActionRecord> Actions = new List<ActionRecord>();

        private string mStepName = string.Empty;
        private string mStepIndexName = string.Empty;
        private string mStepGroupName = string.Empty;
        private string mSequenceName = string.Empty;
        private string mFileDisplayName = string.Empty;

        /// <summary>
        /// int.MinValue marks "not yet found".
        /// </summary>
        private int mResourceAlternativeIndex = int.MinValue;

        public int AnalyzerCollectionIndex = -1;

        public OperationRecord(EventAnalyzer analyzer, ActionRecord actionRecord)
        {
            mAnalyzer = analyzer;
            // ItemRecord is set before AddAction so the FileDisplayName setter can forward the
            // first file name to it.
            ItemRecord = actionRecord.ItemRecord;
            AddAction(actionRecord);
        }

        public void AddAction(ActionRecord newAction)
        {
            // Names are merged before the action is appended; see SetNameProperty for the merge
            // rule.
            StepName = newAction.StepName;
            StepIndexName = newAction.StepIndexName;
            StepGroupName = newAction.StepGroupName;
            SequenceName = newAction.SequenceName;
            FileDisplayName = newAction.FileDisplayName;
            Actions.Add(newAction);
            // For a Load operation, module path and environment reported by later actions are
            // copied onto the first action, which then carries them.
            if (Actions.Count > 1)
                if (FirstAction.ProfilerOperation == "Load")
                {
                    if (newAction.HasModulePath)
                        FirstAction.ModulePath = newAction.ModulePath;
                    if (newAction.HasModuleEnvironment)
                        FirstAction.ModuleEnvironment = newAction.ModuleEnvironment;
                }
        }

        /// <summary>
        /// Merges a name into a field and returns true when the field changed. Examples: "" plus
        /// "A" gives "A"; "A" plus "A" leaves it; "A" plus "B" gives "..."; once "..." it stays; an
        /// empty new name never changes it.
        /// </summary>
        internal static bool SetNameProperty(string newName, ref string property)
        {
            // if property is "" then make it the new value
            if (property == string.Empty)
            {
                if (newName != string.Empty)
                {
                    property = newName;
                    return true;
                }
            }

            // else If property is the new value, then do nothing
            // else if property is a different value, then make it "..."
            else if (newName != string.Empty && newName != property && property != "...")
            {
                property = "...";
                return true;
            }

            return false;
        }

        public string StepName { get { return mStepName; } set { SetNameProperty(value, ref mStepName); } }
        public string StepIndexName { get { return mStepIndexName; } set { SetNameProperty(value, ref mStepIndexName); } }
        public string StepGroupName { get { return mStepGroupName; } set { SetNameProperty(value, ref mStepGroupName); } }
        public string SequenceName { get { return mSequenceName; } set { SetNameProperty(value, ref mSequenceName); } }
        /// <summary>
        /// Forwards to ItemRecord only when the field changed, and passes the incoming name rather
        /// than the merged one. So when the field becomes "...", the item still receives the new
        /// name.
        /// </summary>
        public string FileDisplayName { get { return mFileDisplayName; } set { if (SetNameProperty(value, ref mFileDisplayName)) if (ItemRecord != null) ItemRecord.FileDisplayName = value; } }

        public ActionRecord FirstAction { get { return Actions[0]; } }
        public ActionRecord LastAction { get { return Actions[Actions.Count - 1]; } }

        public int ResourceAlternativeIndex
        {
            get
            {
                // Uses the first action in the using-resource state. When there is none, -1 is
                // returned without being cached, so later calls scan again.
                if (mResourceAlternativeIndex == int.MinValue)
                {
                    foreach (ActionRecord action in Actions)
                        if (action.ProfilerState == ProfilerStates.ProfilerUsingResource)
                        {
                            return mResourceAlternativeIndex = action.ResourceAlternativeIndex;
                        }
                    return -1;
                }
                return mResourceAlternativeIndex;
            }
        }

        public string Events
        {
            get
            {
                // Produces text such as "Mech: Acquire/Release". Each later operation name is
                // appended after '/' only if it does not already appear anywhere in the text, so
                // repeats, substrings of earlier text and empty names are skipped.
                string first = FirstAction.MechanismDisplayName;
                if (!string.IsNullOrEmpty(first))
                    first += ": ";
                first += FirstAction.ProfilerOperationDisplayName;

                int n = Actions.Count;
                if (n > 1)
                    for (int i = 1; i < n; ++i)
                    {
                        string str = Actions[i].ProfilerOperationDisplayName;
                        if (!first.Contains(str))
                        {
                            if (!string.IsNullOrEmpty(first))
                                first += '/';
                            first += str;
                        }
                    }
                return first;
            }
        }

        public string ResourceAlternativeIndexText { get { return ResourceAlternativeIndex >= 0 ? ResourceAlternativeIndex.ToString() : String.Empty; } }

        /// <summary>
        /// Finds the first action in syncState and the action after it; nextAction stays null when
        /// that action is the last one.
        /// </summary>
        private void FindActions(ProfilerStates syncState, out ActionRecord action, out ActionRecord nextAction)
        {
            int n = Actions.Count;
            action = null;
            nextAction = null;
            for (int i = 0; i < n && action == null; ++i)
                if (Actions[i].ProfilerState == syncState)
                {
                    action = Actions[i];
                    if (i + 1 < n)
                        nextAction = Actions[i + 1];
                }
        }
        /// <summary>
        /// The state lasts until the next action, e.g. blocked at 2.0 and next action at 5.0 gives
        /// 3.0. If the state's action is the last one, the result is 0 for a complete operation;
        /// otherwise the time runs to the analyzer's EndTimeForUnterminatedOperations. A state that
        /// never occurs gives 0.
        /// </summary>
        public double GetElapsedActionTime(ProfilerStates synchronizationState)
        {
            ActionRecord action;
            ActionRecord nextAction;
            FindActions(synchronizationState, out action, out nextAction);

            if (action != null)
            {
                if (nextAction != null)
                    return nextAction.Time - action.Time;
                if (Complete)
                    return 0.0;
                return mAnalyzer.EndTimeForUnterminatedOperations - action.Time;
            }

            return 0.0;
        }
        public double TimeBlocked { get { return GetElapsedActionTime(ProfilerStates.ProfilerBlocked); } }
        public double TimeInUse { get { return GetElapsedActionTime(ProfilerStates.ProfilerUsingResource); } }
        /// <summary>
        /// Unfinished operations end at the analyzer's end time for unterminated operations, not at
        /// their last action.
        /// </summary>
        public double EndTime { get { if (!Complete) return mAnalyzer.EndTimeForUnterminatedOperations; return LastAction.Time; } }
        public double EndTimeSinceFirstEvent { get { return EndTime - mAnalyzer.FirstEventTimeInSeconds; } }
        public double Duration { get { return EndTime - StartTime; } }
        public bool Complete
        {
            get
            {
                // Canceled and aborted operations count as complete, along with normal completion.
                switch (LastAction.ProfilerState)
                {
                    case ProfilerStates.ProfilerCanceled:
                    case ProfilerStates.ProfilerAborted:
                    case ProfilerStates.ProfilerComplete:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public double StartTime { get { return FirstAction.Time; } }
        public double StartTimeSinceFirstEvent { get { return StartTime - mAnalyzer.FirstEventTimeInSeconds; } }
        public ProfilerStates GetLastSynchronizationState()
        {
            return LastAction.ProfilerState;
        }
        /// <summary>
        /// Each blocked interval is placed at the operation's start, as [StartTime, StartTime +
        /// TimeBlocked]; operations with no blocked time are left out.
        /// </summary>
        public static OverlapCalculator<OperationRecord> GetBlockedTimeCalculator(List<OperationRecord> operations)
        {
            OverlapCalculator<OperationRecord> calculator = new OverlapCalculator<OperationRecord>();
            foreach (OperationRecord record in operations)
            {
                double timeBlocked = record.TimeBlocked;
                if (timeBlocked > 0.0)
                {
                    double start = record.StartTime;
                    calculator.Add(record, start, start + timeBlocked);
                }
            }
            return calculator;
        }
        public static double GetBlockedTimeWithoutOverlaps(List<OperationRecord> operations)
        {
            return GetBlockedTimeCalculator(operations).TotalTimeWithoutOverlaps;
        }
        /// <summary>
        /// Each in-use interval is placed so that it ends at EndTime; e.g. EndTime 10 with
        /// TimeInUse 4 gives [6, 10]. Operations with no in-use time are left out.
        /// </summary>
        public static OverlapCalculator<OperationRecord> GetInUseTimeCalculator(List<OperationRecord> operations)
        {
            OverlapCalculator<OperationRecord> calculator = new OverlapCalculator<OperationRecord>();
            foreach (OperationRecord record in operations)
            {
                double timeInUse = record.TimeInUse;
                if (timeInUse > 0.0)
                {
                    double end = record.EndTime;
                    calculator.Add(record, end - timeInUse, end);
                }
            }
            return calculator;
        }
        /// <summary>
        /// With subtractOverlappingBlockages set, the in-use calculator goes first and the blocked
        /// one second to TotalTimeWithoutOverlapsOfAIntersectNotB. Otherwise only the in-use
        /// intervals are totaled.
        /// </summary>
        public static double GetInUseTimeWithoutOverlaps(List<OperationRecord> operations, bool subtractOverlappingBlockages)
        {
            OverlapCalculator<OperationRecord> inUseCalculator = GetInUseTimeCalculator(operations);
            if (subtractOverlappingBlockages)
            {
                OverlapCalculator<OperationRecord> blockedCalculator = GetBlockedTimeCalculator(operations);
                return OverlapCalculator<OperationRecord>.TotalTimeWithoutOverlapsOfAIntersectNotB(inUseCalculator, blockedCalculator);
            }
            return inUseCalculator.TotalTimeWithoutOverlaps;
        }
        /// <summary>
        /// Every operation contributes its full [StartTime, EndTime] span, with unterminated ones
        /// running to the analyzer's end time.
        /// </summary>
        public static OverlapCalculator<OperationRecord> GetOperationTimeCalculator(List<OperationRecord> operations)
        {
            OverlapCalculator<OperationRecord> calculator = new OverlapCalculator<OperationRecord>();
            foreach (OperationRecord record in operations)
                calculator.Add(record, record.StartTime, record.EndTime);
            return calculator;
        }
    }
}
