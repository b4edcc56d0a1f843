/*
 * Represents one profiler event taken from a TestStand OutputMessage and exposes its decoded
 * fields. The constructor unpacks the message into PackedProperties and decodes the mechanism,
 * operation and thread ids right away. It also registers the short thread id in the
 * EventAnalyzer's shared map. Most other properties are decoded through EventCracker on first read
 * and then cached. The "not yet read" marker is null, an unset nullable, int.MinValue or a
 * separate initialized flag. The Time setter writes straight into the OutputMessage, while the
 * Change methods and the Color setter edit the packed properties, which UpdateForSerialization
 * copies back into the message object.
 */
using System;

using NationalInstruments.TestStand.Interop.API;
using System.Drawing;

namespace NationalInstruments.TestStand.Profiler
{
    class ActionRecord
    {
        #region Members
        /// <summary>
        /// Shared analyzer that supplies the short-to-unique thread id map, the first event time,
        /// the end time for unterminated operations and the seconds-to-date conversion.
        /// </summary>
        private EventAnalyzer EventAnalyzer { get; set; }
        public int AnalyzerCollectionIndex = -1;
        public int RawActionRecordIndex = -1;

        /// <summary>
        /// Decoded view of OutputMessageObj that EventCracker reads and writes; edits made here are
        /// copied back to the message object by UpdateForSerialization.
        /// </summary>
        private PackedProperties mPackedProperties;

        public string ProfilerOperationDisplayName;
        public string ProfilerOperation;

        public OutputMessage OutputMessage;
        public PropertyObject OutputMessageObj;

        public OperationRecord OperationRecord;
        public ItemRecord ItemRecord;
        public ThreadRecord ThreadRecord;

        private ProfilerStates? mProfilerState;
        private TSSyncLib.BatchSyncType? mBatchSyncType;
        private string mItemName;
        private string mNameUniquification;
        private string mBatchSyncTypeDisplayName;
        private string mProfilerStateDisplayName;
        private double mTime;
        private double? mTimeoutPeriod;
        private bool? mHasTimeout;
        /// <summary>
        /// A separate flag is needed because null is a legitimate cached color, so a null mColor
        /// cannot mean "not yet read".
        /// </summary>
        private bool mColorInitialized;
        private Color? mColor;
        /// <summary>
        /// The same reasoning applies to both locations: null is a real result meaning the message
        /// has no location of that kind.
        /// </summary>
        private bool mExecutionLocationInitialized;
        private Location mExecutionLocation;
        private bool mFileLocationInitialized;
        private Location mFileLocation;
        private string mFileDisplayName;
        private string mSequenceName;
        private string mStepName;
        /// <summary>
        /// int.MinValue marks "not yet read" because negative values are real results, which
        /// StepIndexName and StepGroupName turn into empty strings.
        /// </summary>
        private int mStepIndex = int.MinValue;
        private int mStepGroupIndex = int.MinValue;
        private string mStepGroupName;
        private string mTimeDisplayString;
        private string mDisplayName;
        private bool? mFromProcessModel;
        public MechanismFlags Mechanism;
        public string MechanismDisplayName;
        private int? mResourceAlternativeIndex;
        private string mAdapterKeyName;

        /// <summary>
        /// Each presence test stays null until first read; the ModulePath, ModuleEnvironment and
        /// ModuleInputsAndOutputs setters and ChangeThreadDisplayName also set these flags
        /// directly.
        /// </summary>
        private bool? mHasExecutionId;
        private bool? mHasExecutionDisplayName;
        private bool? mHasThreadDisplayName;
        private bool? mHasModulePath;
        private bool? mHasModuleEnvironment;
        private bool? mHasModuleInputsAndOutputs;

        private int? mExecutionId;
        private string mExecutionDisplayName;
        private string mThreadDisplayName;
        private string mModulePath;
        private string mModuleEnvironment;
        private string mModuleInputsAndOutputs;

        private string mUseResourceStepDescription;

        private bool? mHasSocketCount;
        private int? mSocketCount;
        private int? mSocketIndex;

        #endregion Members

        /// <summary>
        /// Decoding order matters here: the mechanism is read before the operation, and
        /// BatchSyncType is read while the display name is built, so the batch synchronization
        /// suffix is fixed at construction.
        /// </summary>
        public ActionRecord (EventAnalyzer analyzer, OutputMessage outputMessage)
        {
            EventAnalyzer = analyzer;

            OutputMessage = outputMessage;
            OutputMessageObj = outputMessage.AsPropertyObject();

            mPackedProperties = new PackedProperties(OutputMessageObj);

            // Cache some potentially large but useful members
            mTime = outputMessage.TimeInSeconds;

            // EventCracker.GetMechanism and GetMechanismFlag should be called before EventCracker.GetOperation so that ProfilerOperation can be translated if necessary
            string mechanism = EventCracker.GetMechanism(mPackedProperties);
            Mechanism = EventCracker.GetMechanismFlag(mechanism);
            MechanismDisplayName = EventCracker.GetMechanismDisplayName(mechanism);

            EventCracker.GetOperation(mPackedProperties, out ProfilerOperationDisplayName, out ProfilerOperation);
            // For a batch synchronization event with a real sync type, a non-empty operation name
            // such as "Enter" becomes "Enter - " followed by the localized BatchSyncType name; an
            // empty operation name is left empty.
            if (ProfilerOperationDisplayName.Length > 0 && Mechanism == MechanismFlags.BatchSynchronization && BatchSyncType != TSSyncLib.BatchSyncType.NoneValue)
                ProfilerOperationDisplayName = ProfilerOperationDisplayName + " - " + BatchSyncTypeDisplayName;

            // This step runs last so that ThreadId and UniqueThreadId are set, and the short id is
            // claimed in the analyzer map, before the record is used.
            SetThreadIdsFromUniqueThreadId(EventCracker.GetUniqueThreadId(mPackedProperties));
        }

        /// <summary>
        /// Replaces the part before the first '|', e.g. "3|ab" with new short id "7" gives "7|ab".
        /// If there is no '|' or it sits at index 0, the whole id is kept after a new separator:
        /// "ab" becomes "7|ab".
        /// </summary>
        public static string ChangeUniqueThreadIdShortId(string uniqueThreadId, string newShortId)
        {
            int bar = uniqueThreadId.IndexOf('|');
            if (bar > 0)
                return newShortId + uniqueThreadId.Substring(bar, uniqueThreadId.Length - bar);

            // Fallback behavior for liveIds that weren't unique. This shouldn't happen anymore, but just in case
            return newShortId + "|" + uniqueThreadId;
        }

        /// <summary>
        /// Splits a unique id of the form short|rest. The short part becomes ThreadId if the
        /// analyzer map has no entry for it, or already maps it to this same unique id; the first
        /// unique id to claim a short part owns it. Otherwise ThreadId falls back to the full id,
        /// so "3|a" then "3|b" give ThreadIds "3" and "3|b". Ids with no '|' or a leading '|' also
        /// use the full id.
        /// </summary>
        private void SetThreadIdsFromUniqueThreadId(string uniqueThreadId)
        {
            UniqueThreadId = uniqueThreadId;
            int bar = UniqueThreadId.IndexOf('|');
            if (bar > 0)
            {
                ThreadId = UniqueThreadId.Substring(0, bar);
                if (EventAnalyzer.ShortThreadIdsToUniqueThreadIdsMap.ContainsKey(ThreadId))
                {
                    // If the shortened version of the id is in conflict with a different id...
                    if (EventAnalyzer.ShortThreadIdsToUniqueThreadIdsMap[ThreadId] != UniqueThreadId)
                        ThreadId = UniqueThreadId;
                }
                else
                    EventAnalyzer.ShortThreadIdsToUniqueThreadIdsMap[ThreadId] = UniqueThreadId;
            }
            else
                ThreadId = UniqueThreadId;
        }

        /// <summary>
        /// Updates both id properties, which may claim a new short id in the analyzer map. It also
        /// stores the id in the packed properties so UpdateForSerialization carries it into the
        /// message object.
        /// </summary>
        public void ChangeThreadUniqueId(string newUniqueId)
        {
            SetThreadIdsFromUniqueThreadId(newUniqueId);
            EventCracker.SetUniqueThreadId(mPackedProperties, newUniqueId);
        }

        /// <summary>
        /// Like ChangeThreadUniqueId, for the name the action gives its thread.
        /// </summary>
        public void ChangeThreadDisplayName(string newDisplayName)
        {
            // Marks the name as present, so HasThreadDisplayName returns true without querying
            // EventCracker.
            mHasThreadDisplayName = true;
            mThreadDisplayName = newDisplayName;
            EventCracker.SetThreadDisplayName(mPackedProperties, newDisplayName);
        }

        public string ThreadId { get;set; }
        public string UniqueThreadId { get; set; }
        public ProfilerStates ProfilerState { get { if (!mProfilerState.HasValue) mProfilerState = EventCracker.GetProfilerState(mPackedProperties); return mProfilerState.Value; } }
        /// <summary>
        /// Decoded from OutputMessageObj rather than the packed properties, as are
        /// NameUniquification, ResourceAlternativeIndex and UseResourceStepDescription.
        /// </summary>
        internal TSSyncLib.BatchSyncType BatchSyncType { get { if (!mBatchSyncType.HasValue) mBatchSyncType = EventCracker.GetBatchSyncType(OutputMessageObj); return mBatchSyncType.Value; } }
        public string ItemName { get { if (mItemName == null) mItemName = EventCracker.GetName(mPackedProperties); return mItemName; } }
        public string NameUniquification { get { if (mNameUniquification == null) mNameUniquification = EventCracker.GetNameUniquification(OutputMessageObj); return mNameUniquification; } }
        /// <summary>
        /// Both display names come from the engine's resource strings, looked up by category and by
        /// the enum value's name.
        /// </summary>
        public string BatchSyncTypeDisplayName { get { if (mBatchSyncTypeDisplayName == null) mBatchSyncTypeDisplayName = EngineSingleton.GetResourceString("BatchSyncType", BatchSyncType.ToString()); return mBatchSyncTypeDisplayName; } }
        public string ProfilerStateDisplayName { get { if (mProfilerStateDisplayName == null) mProfilerStateDisplayName = EngineSingleton.GetResourceString("PROFILER", ProfilerState.ToString()); return mProfilerStateDisplayName; } }
        public double Time
        {
            get { return mTime; }
            // Writes the new time into the message itself as well as the cache. It clears the
            // cached display string so TimeDisplayString is rebuilt from the new value.
            set
            {
                OutputMessage.TimeInSeconds = value;
                mTime = value;
                mTimeDisplayString = null;
            }
        }
        public double TimeoutPeriod
        {
            get
            {
                // Without a timeout the period is 0.0, and GetTimeout is never called.
                if (!mTimeoutPeriod.HasValue)
                    if (HasTimeout)
                        mTimeoutPeriod = EventCracker.GetTimeout(mPackedProperties);
                    else
                        mTimeoutPeriod = 0.0;
                return mTimeoutPeriod.Value;
            }
        }
        public bool HasTimeout
        {
            get
            {
                if (!mHasTimeout.HasValue)
                    mHasTimeout = EventCracker.HasTimeout(mPackedProperties);
                return mHasTimeout.Value;
            }
        }
        /// <summary>
        /// Seconds relative to the analyzer's first event; e.g. Time 105.5 with the first event at
        /// 100.0 gives 5.5.
        /// </summary>
        public double TimeSinceFirstEvent { get { return Time - EventAnalyzer.FirstEventTimeInSeconds; } }
        public Color? Color
        {
            get
            {
                if (!mColorInitialized)
                {
                    EventCracker.GetColor(mPackedProperties, out mColor);
                    mColorInitialized = true;
                }
                return mColor;
            }
            // Writes the new color, null included, through to the packed properties as well as the
            // cache.
            set
            {
                mColor = value;
                EventCracker.SetColor(mPackedProperties, mColor);
            }
        }
        /// <summary>
        /// Both Goto methods use location 0 of the message's list, the same entry the cached
        /// location property holds. They do nothing when the list is empty.
        /// </summary>
        public bool CanGotoExecutionLocation { get { return ExecutionLocation != null; } }
        public void GotoExecutionLocation()
        {
            if (CanGotoExecutionLocation)
                OutputMessage.ExecutionLocations.GotoLocation(0);
        }
        public bool CanGotoFileLocation { get { return FileLocation != null; } }
        public void GotoFileLocation()
        {
            if (CanGotoFileLocation)
                OutputMessage.FileLocations.GotoLocation(0);
        }
        /// <summary>
        /// Returns false early when a has no FilePath and the FileIds differ. When a has a
        /// FilePath, FileId is not compared and the paths decide instead. Every remaining field
        /// must then match exactly.
        /// </summary>
        public static bool LocationsAreIdentical(Location a, Location b)
        {
            // If the FilePath is specified, then need to compare using FilePath and not FileId because the locations may have different top-level file ids
            // The ExecutionId check serves a dual purpose; it enables us to get the right FileId if there is a dynamically loaded sequence file, and
            // it allows us to see when a sequence file is being dynamically loaded for different TestSockets, in which case we want to distinguish
            // the TestSocket executions. ExecutionId in this case handles both the in-TestStand and the out-of-TestStand cases (when profiling .ILLs for example)
            if (string.IsNullOrEmpty(a.FilePath) && a.FileId != b.FileId)
                return false;

            return a.FilePath == b.FilePath &&
                    a.ExecutionId == b.ExecutionId &&
                    a.SequenceName == b.SequenceName &&
                    a.StepId == b.StepId &&
                    a.ThreadId == b.ThreadId &&
                    a.PropertyPath == b.PropertyPath &&
                    a.Kind == b.Kind &&
                    a.Element == b.Element;
        }
        /// <summary>
        /// The initialized flag caches a null result too, so an empty location list is checked only
        /// once.
        /// </summary>
        public Location ExecutionLocation { get { if (!mExecutionLocationInitialized) { mExecutionLocation = OutputMessage.ExecutionLocations.Count > 0 ? OutputMessage.ExecutionLocations[0] : null; mExecutionLocationInitialized = true; } return mExecutionLocation; } }
        public Location FileLocation { get { if (!mFileLocationInitialized) { mFileLocation = OutputMessage.FileLocations.Count > 0 ? OutputMessage.FileLocations[0] : null; mFileLocationInitialized = true; } return mFileLocation; } }
        public string FileDisplayName { get { if (mFileDisplayName == null) mFileDisplayName = EventCracker.GetFileDisplayName(mPackedProperties); return mFileDisplayName; } }
        public string SequenceName { get { if (mSequenceName == null) mSequenceName = EventCracker.GetSequence(mPackedProperties); return mSequenceName; } }
        public string StepName { get { if (mStepName == null) mStepName = EventCracker.GetStep(mPackedProperties); return mStepName; } }
        public int StepIndex { get { if (mStepIndex == int.MinValue) mStepIndex = EventCracker.GetStepIndex(mPackedProperties); return mStepIndex; } }
        /// <summary>
        /// Negative indices, e.g. -1, give an empty string rather than "-1".
        /// </summary>
        public string StepIndexName { get { int index = StepIndex; return index >= 0 ? index.ToString() : string.Empty; } }
        public int StepGroupIndex { get { if (mStepGroupIndex == int.MinValue) mStepGroupIndex = EventCracker.GetStepGroup(mPackedProperties); return mStepGroupIndex; } }
        public string StepGroupName
        {
            get
            {
                // A group index of 1, for example, becomes the "EXECUTION PHASE" resource string
                // keyed "1". Negative indices give an empty name, which is cached like any other.
                if (mStepGroupName == null)
                {
                    int index = StepGroupIndex;
                    if (index < 0)
                        mStepGroupName = string.Empty;
                    else
                        mStepGroupName = EngineSingleton.GetResourceString("EXECUTION PHASE", index.ToString());
                }
                return mStepGroupName;
            }
        }
        /// <summary>
        /// Converted through the analyzer's SecondsToDateTime and cached until the Time setter
        /// clears it.
        /// </summary>
        public string TimeDisplayString { get { if (mTimeDisplayString == null) mTimeDisplayString = EventAnalyzer.SecondsToDateTime(Time).ToString(); return mTimeDisplayString; } }
        public string DisplayName
        {
            get
            {
                // Joins the two parts as "Mechanism: Operation", or uses whichever one alone is
                // non-empty. It is built from the public fields as they are at first read, so
                // later changes to those fields do not update it.
                if (mDisplayName == null)
                    if (string.IsNullOrEmpty(MechanismDisplayName))
                        mDisplayName = ProfilerOperationDisplayName;
                    else if (string.IsNullOrEmpty(ProfilerOperationDisplayName))
                        mDisplayName = MechanismDisplayName;
                    else
                        mDisplayName = MechanismDisplayName + ": " + ProfilerOperationDisplayName;
                return mDisplayName;
            }
        }
        public bool FromProcessModel
        {
            get
            {
                if (!mFromProcessModel.HasValue)
                    mFromProcessModel = EventCracker.GetFromProcessModel(mPackedProperties);
                return mFromProcessModel.Value;
            }
        }
        public int ResourceAlternativeIndex { get { if (!mResourceAlternativeIndex.HasValue) mResourceAlternativeIndex = EventCracker.GetResourceAlternativeIndex(OutputMessageObj); return mResourceAlternativeIndex.Value; } }
        public string ResourceAlternativeIndexText { get { return mResourceAlternativeIndex >= 0 ? mResourceAlternativeIndex.ToString() : String.Empty; } }
        public string AdapterKeyName { get { if (mAdapterKeyName == null) mAdapterKeyName = EventCracker.GetAdapterKeyName(mPackedProperties); return mAdapterKeyName; } }


        public bool HasExecutionId
        {
            get
            {
                // The execution id and execution display name checks consult both the packed
                // properties and the raw message object.
                if (!mHasExecutionId.HasValue)
                    mHasExecutionId = EventCracker.HasExecutionId(mPackedProperties, OutputMessageObj);
                return mHasExecutionId.Value;
            }
        }
        public bool HasExecutionDisplayName
        {
            get
            {
                if (!mHasExecutionDisplayName.HasValue)
                    mHasExecutionDisplayName = EventCracker.HasExecutionDisplayName(mPackedProperties, OutputMessageObj);
                return mHasExecutionDisplayName.Value;
            }
        }
        public bool HasThreadDisplayName
        {
            get
            {
                if (!mHasThreadDisplayName.HasValue)
                    mHasThreadDisplayName = EventCracker.HasThreadDisplayName(mPackedProperties);
                return mHasThreadDisplayName.Value;
            }
        }
        public bool HasModulePath
        {
            get
            {
                if (!mHasModulePath.HasValue)
                    mHasModulePath = EventCracker.HasModulePath(mPackedProperties);
                return mHasModulePath.Value;
            }
        }
        public bool HasModuleEnvironment
        {
            get
            {
                if (!mHasModuleEnvironment.HasValue)
                    mHasModuleEnvironment = EventCracker.HasModuleEnvironment(mPackedProperties);
                return mHasModuleEnvironment.Value;
            }
        }
        public bool HasModuleInputsAndOutputs
        {
            get
            {
                if (!mHasModuleInputsAndOutputs.HasValue)
                    mHasModuleInputsAndOutputs = EventCracker.HasModuleInputsAndOutputs(mPackedProperties);
                return mHasModuleInputsAndOutputs.Value;
            }
        }

        public int ExecutionId
        {
            get
            {
                if (!mExecutionId.HasValue)
                    mExecutionId = EventCracker.GetExecutionId(mPackedProperties, OutputMessageObj);
                return mExecutionId.Value;
            }
        }
        public string ExecutionDisplayName { get { if (mExecutionDisplayName == null) mExecutionDisplayName = EventCracker.GetExecutionDisplayName(mPackedProperties, OutputMessageObj); return mExecutionDisplayName; } }
        public string ThreadDisplayName { get { if (mThreadDisplayName == null) mThreadDisplayName = EventCracker.GetThreadDisplayName(mPackedProperties); return mThreadDisplayName; } }
        public string ModulePath
        {
            get { if (mModulePath == null) mModulePath = EventCracker.GetModulePath(mPackedProperties); return mModulePath; }
            // Replaces only the cached value and its presence flag; the packed properties are left
            // unchanged. Assigning null marks the value absent and makes the next read decode it
            // again from the packed properties.
            set
            {
                mModulePath = value;
                mHasModulePath = (value != null);
            }
        }
        public string ModuleEnvironment
        {
            get { if (mModuleEnvironment == null) mModuleEnvironment = EventCracker.GetModuleEnvironment(mPackedProperties); return mModuleEnvironment; }
            set
            {
                mModuleEnvironment = value;
                mHasModuleEnvironment = (value != null);
            }
        }
        public string ModuleInputsAndOutputs
        {
            get { if (mModuleInputsAndOutputs == null) mModuleInputsAndOutputs = EventCracker.GetModuleInputsAndOutputs(mPackedProperties); return mModuleInputsAndOutputs; }
            set
            {
                mModuleInputsAndOutputs = value;
                mHasModuleInputsAndOutputs = (value != null);
            }
        }

        public string UseResourceStepDescription { get { if (mUseResourceStepDescription == null) mUseResourceStepDescription = EventCracker.GetUseResourceStepDescription(OutputMessageObj); return mUseResourceStepDescription; } }

        public bool HasSocketCount { get { if (!mHasSocketCount.HasValue) mHasSocketCount = EventCracker.HasSocketCount(mPackedProperties); return mHasSocketCount.Value; } }
        public int SocketCount { get { if (!mSocketCount.HasValue) mSocketCount = EventCracker.GetSocketCount(mPackedProperties); return mSocketCount.Value; } }
        public int SocketIndex { get { if (!mSocketIndex.HasValue) mSocketIndex = EventCracker.GetSocketIndex(mPackedProperties); return mSocketIndex.Value; } }

        /// <summary>
        /// Orders records by ascending Time for sorting; equal times compare as 0.
        /// </summary>
        public static int CompareTimes (ActionRecord a, ActionRecord b)
        {
            return a.Time > b.Time ? 1 : (a.Time < b.Time ? -1 : 0);
        }

        /// <summary>
        /// Copies the packed properties into OutputMessageObj, including edits made by
        /// ChangeThreadUniqueId, ChangeThreadDisplayName and the Color setter.
        /// </summary>
        public void UpdateForSerialization()
        {
            mPackedProperties.Serialize(OutputMessageObj);
        }
    }
}
