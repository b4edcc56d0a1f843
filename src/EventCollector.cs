/*
 * Listens to the application manager's UI messages and turns them into profiler output. Batches of
 * output messages are passed to a callback. Model-state, end-of-execution and break/resume
 * messages make the engine log profiler actions for UUTs, batches, lots and thread suspensions.
 * Connect subscribes the handler and Disconnect unhooks it and drops the callback. Two
 * per-execution dictionaries pair each execution with its current serial number or lot id and a
 * uniquifier drawn from one shared counter, so a Began action and its later Ended action carry the
 * same name-uniquification value. Engine profiling is switched on and off through a separate call
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using Thread = NationalInstruments.TestStand.Interop.API.Thread;

namespace NationalInstruments.TestStand.Profiler
{
    /// <summary>
    /// This class collects data from TestStand.
    /// </summary>
    class EventCollector
    {
        /// <summary>
        /// Receives each batch delivered by a UIMsg_OutputMessages message. The argument is null
        /// when the message data is not an OutputMessages object.
        /// </summary>
        public delegate void NewMessagesAvailable(OutputMessages newMessages);

        ApplicationMgr mApplicationMgr;
        Engine mEngine;
        NewMessagesAvailable mNewMessagesAvailableCallback;
        /// <summary>
        /// Count of outstanding BeginDataCollection calls. Data collection counts as enabled only
        /// while this is above zero.
        /// </summary>
        int mProfilingCount;
        /// <summary>
        /// Set by Connect and cleared by Disconnect.
        /// </summary>
        EventAnalyzer mEventAnalyzer = null;
        /// <summary>
        /// Shared counter for the uniquifiers of every UUT, batch and lot record. Each
        /// pre-increment hands out a new value starting at 1, so records with the same serial
        /// number or lot id still get distinct values.
        /// </summary>
        int mUUTBatchAndLotUniquifier;
        
        /// <summary>
        /// These three resource strings are filled lazily by the static properties below and then
        /// reused.
        /// </summary>
        private static string sNoSerialNumberMessage;
        private static string sNoLotIdMessage;
        private static string sLotMessage;

        public void BeginDataCollection()
        {
            // Engine profiling begins on every call that leaves the count positive, such as the
            // call that raises it from 0 to 1.
            mProfilingCount++;
            if (mProfilingCount > 0)
                EngineSingleton.Engine.BeginProfiling();
        }

        public void EndDataCollection()
        {
            // The count is tested before it is decremented, so the call that lowers it from 1 to 0
            // still ends engine profiling. A call at 0 only drives the count to -1, and the next
            // BeginDataCollection then only brings it back to 0 without beginning profiling.
            if (mProfilingCount > 0)
                EngineSingleton.Engine.EndProfiling();
            mProfilingCount--;
        }

        public bool DataCollectionEnabled
        {
            get
            {
                return mProfilingCount > 0;
            }
            set
            {
                // Setting the current value does nothing. Otherwise exactly one Begin or End call
                // runs, so with a count of 2, setting false lowers it to 1 and collection stays
                // enabled.
                if (value != DataCollectionEnabled)
                {
                    if (DataCollectionEnabled)
                        EndDataCollection();
                    else
                        BeginDataCollection();
                }
            }
        }

        /// <summary>
        /// For each execution: the serial number shown for its current UUT or batch, and that
        /// record's uniquifier. Set by Identified, or by BeginTesting when none exists, and removed
        /// at TestingComplete.
        /// </summary>
        Dictionary<Execution, Tuple<string, int>> mExecutionSerialNumbers = new Dictionary<Execution, Tuple<string, int>>();
        /// <summary>
        /// For each lot-controller execution: the lot display name, its uniquifier and the thread
        /// that began the lot. These are kept so EndExecution can log the Ended action with the
        /// same thread, name and uniquifier.
        /// </summary>
        Dictionary<Execution, Tuple<string, int, Thread>> mExecutionLotIds = new Dictionary<Execution, Tuple<string, int, Thread>>();

        public EventCollector()
        {
            mEngine = EngineSingleton.Engine;
        }

        /// <summary>
        /// Starts receiving the engine's UI messages; the new output messages go to the callback.
        /// </summary>
        public void Connect(NewMessagesAvailable newMessagesAvailableCallback, EventAnalyzer eventAnalyzer)
        {
            mNewMessagesAvailableCallback = newMessagesAvailableCallback;
            mEventAnalyzer = eventAnalyzer;
            // The application manager is fetched through an engine internal option. If that is not
            // an ApplicationMgr, no handler is attached and no messages are received.
            mApplicationMgr = mEngine.GetInternalOption(InternalOptions.InternalOptionAppMgr) as ApplicationMgr;
            if (mApplicationMgr != null)
                mApplicationMgr.UIMessageEvent += appMgrEvents_UIMessageEvent;
        }

        public void Disconnect()
        {
            // When Disconnect runs twice, or without Connect, the unsubscribe is skipped and only
            // the fields are cleared.
            if (mApplicationMgr != null)
                mApplicationMgr.UIMessageEvent -= appMgrEvents_UIMessageEvent;
            mApplicationMgr = null;
            mNewMessagesAvailableCallback = null;
            mEventAnalyzer = null;
        }
        
        static bool IsLotControllerExecution(Execution execution)
        {
            // An execution is a lot controller only if its run-time variables carry attributes
            // with the IsLotController flag present and true. A missing attribute object or flag
            // means false.
            RunTimeVariables runTimeVariables = execution.RunTimeVariables;
            if (runTimeVariables.HasAttributes)
            {
                PropertyObject attributes = runTimeVariables.Attributes;
                if (attributes.Exists("NI.SemiconductorModule.IsLotController", 0))
                    return attributes.GetValBoolean("NI.SemiconductorModule.IsLotController", 0);
            }
            return false;
        }

        static SequenceContext GetContext(UIMessage uiMsg)
        {
            // For synchronous messages, the message's thread gives the context at index 0, or null
            // when there is no thread. For asynchronous messages, only the two model-state
            // messages return their ActiveXData as the context. Any other message gets null.
            if (uiMsg.IsSynchronous)
            {
                Thread thread = uiMsg.Thread;
                return thread != null ? thread.GetSequenceContext(0, out _) : null;
            }
            if (uiMsg.Event == UIMessageCodes.UIMsg_ModelState_TestingComplete || uiMsg.Event == UIMessageCodes.UIMsg_ModelState_BeginTesting)
                return uiMsg.ActiveXData as SequenceContext;
            return null;
        }

        /// <summary>
        /// Each of these three properties fetches its resource string on first use and keeps it in
        /// the matching static field.
        /// </summary>
        static string NoSerialNumberMessage
        {
            get
            {
                if (sNoSerialNumberMessage == null)
                    sNoSerialNumberMessage = EngineSingleton.GetResourceString("NO_SERIAL_NUMBER");
                return sNoSerialNumberMessage;
            }
        }


        static string NoLotIdMessage
        {
            get
            {
                if (sNoLotIdMessage == null)
                    sNoLotIdMessage = EngineSingleton.GetResourceString("NO_LOT_ID");
                return sNoLotIdMessage;
            }
        }


        static string LotMessage
        {
            get
            {
                if (sLotMessage == null)
                    sLotMessage = EngineSingleton.GetResourceString("LOT");
                return sLotMessage;
            }
        }

        /// <summary>
        /// Runs for each UI message from the application manager. Only the cases below are acted
        /// on, and the cancel flag is never changed.
        /// </summary>
        void appMgrEvents_UIMessageEvent(UIMessage uiMsg, ref bool cancel)
        {
            switch (uiMsg.Event)
            {
                case UIMessageCodes.UIMsg_OutputMessages:
                    // Output messages are forwarded as they are. With no callback, as after
                    // Disconnect, they are dropped.
                    if (mNewMessagesAvailableCallback != null)
                        mNewMessagesAvailableCallback(uiMsg.ActiveXData as OutputMessages);
                    break;

                case UIMessageCodes.UIMsg_EndExecution:
                    Execution execution = uiMsg.Execution;
                    // Only lot-controller executions that began a lot in BeginTesting have an
                    // entry. It is removed before logging, so the lot is ended at most once.
                    if (IsLotControllerExecution(execution))
                    {
                        Tuple<string, int, Thread> tuple;
                        if (mExecutionLotIds.TryGetValue(execution, out tuple))
                        {
                            mExecutionLotIds.Remove(execution);
                            Thread thread = tuple.Item3;
                            // Thread id, thread name and lot name come from the stored tuple, so
                            // this Ended action pairs with the Began action logged at
                            // BeginTesting.
                            OutputMessage endMessage = mEngine.LogProfilerAction(
                                "Lot",
                                string.Empty,
                                null, /* no context for the lot sequence */
                                thread.UniqueThreadId,
                                thread.DisplayName,
                                tuple.Item1,
                                ProfilerStates.ProfilerState_Ended,
                                "Execute",
                                0.0,
                                false,
                                null);
                            // LogProfilerAction can return null. In that case nothing is posted,
                            // but the entry is already gone.
                            if (endMessage != null)
                            {
                                endMessage.AsPropertyObject().SetValString(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 1, tuple.Item2.ToString());
                                endMessage.Post();
                            }
                        }
                    }
                    break;

                case UIMessageCodes.UIMsg_ModelState_BeginTesting:
                    // The numeric data chooses the action name below: a value of 0 or more logs a
                    // UUT, and a negative value logs a Batch.
                    int batchSize = (int)uiMsg.NumericData;
                    Thread t = uiMsg.Thread;
                    execution = uiMsg.Execution;
                    Tuple<string, int> prev;
                    SequenceContext context = GetContext(uiMsg);

                    // A lot is begun once per lot-controller execution. Later BeginTesting
                    // messages for the same execution skip this block while its entry exists.
                    if (IsLotControllerExecution(execution) && !mExecutionLotIds.ContainsKey(execution))
                    {
                        string lotId = string.Empty;
                        PropertyObject userPO = execution.RunTimeVariables;
                        if (userPO.Exists("NI.SemiconductorModule.LotSettings.Standard.LotId", 0))
                            lotId = userPO.GetValString("NI.SemiconductorModule.LotSettings.Standard.LotId", 0);
                        // A missing or empty lot id falls back to the no-lot-id text, and the lot
                        // prefix is then put in front of whichever text results.
                        if (lotId.Length == 0)
                            lotId = NoLotIdMessage;
                        lotId = LotMessage + lotId;
                        var lotMessage = mEngine.LogProfilerAction(
                            "Lot",
                            string.Empty,
                            context,
                            t.UniqueThreadId,
                            t.DisplayName,
                            lotId,
                            ProfilerStates.ProfilerState_Began,
                            "Execute",
                            0.0,
                            false,
                            null);
                        // The entry is stored even when LogProfilerAction returns null, so
                        // EndExecution will still find it. For example, with the counter at 4 the
                        // lot gets 5, and a placeholder serial record below would get 6.
                        int id = ++mUUTBatchAndLotUniquifier;
                        mExecutionLotIds[execution] = new Tuple<string, int, Thread>(lotId, id, t);
                        if (lotMessage != null)
                        {
                            lotMessage.AsPropertyObject().SetValString(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 1, id.ToString());
                            lotMessage.Post();
                        }
                            
                    }
                    // When no Identified message supplied a serial number, a placeholder with the
                    // no-serial-number text and a fresh uniquifier is stored, so a later
                    // TestingComplete for this execution finds an entry.
                    if (!mExecutionSerialNumbers.TryGetValue(execution, out prev))
                    {
                        string serialNumber = NoSerialNumberMessage;
                        prev = new Tuple<string, int>(serialNumber, ++mUUTBatchAndLotUniquifier);
                        mExecutionSerialNumbers[execution] = prev;
                    }
                    var message = mEngine.LogProfilerAction(
                                        batchSize >= 0 ? "UUT" : "Batch",
                                        string.Empty,
                                        context,
                                        t.UniqueThreadId,
                                        t.DisplayName,
                                        prev.Item1,  // serial number
                                        ProfilerStates.ProfilerState_Began,
                                        "Execute",
                                        0.0,
                                        false,
                                        null);
                    if (message != null)
                    {
                        // The same uniquifier is written again at TestingComplete, which lets the
                        // Began and Ended actions for this UUT or batch be matched.
                        message.AsPropertyObject().SetValString(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 1, prev.Item2.ToString());
                        message.Post();
                    }
                    break;

                case UIMessageCodes.UIMsg_ModelState_Identified:
                    // Each identification replaces the execution's entry with a new uniquifier,
                    // for example 7 when the counter is at 6, so the next BeginTesting uses this
                    // serial number. An empty string becomes the no-serial-number text.
                    string newSerialNumber = uiMsg.StringData;
                    if (newSerialNumber.Length == 0)
                        newSerialNumber = NoSerialNumberMessage;
                    mExecutionSerialNumbers[uiMsg.Execution] = new Tuple<string, int>(newSerialNumber, ++mUUTBatchAndLotUniquifier);
                    break;
                
                case UIMessageCodes.UIMsg_ModelState_TestingComplete:
                    batchSize = (int)uiMsg.NumericData;
                    t = uiMsg.Thread;
                    execution = uiMsg.Execution;
                    Tuple<string, int> current;
                    // Ended actions are logged only for executions with a stored serial number.
                    // The entry is then removed, so the next UUT starts from a placeholder or a
                    // new Identified message.
                    if (mExecutionSerialNumbers.TryGetValue(execution, out current))
                    {
                        var output = mEngine.LogProfilerAction(
                                        batchSize >= 0 ? "UUT" : "Batch",
                                        string.Empty,
                                        GetContext(uiMsg),
                                        t.UniqueThreadId,
                                        t.DisplayName,
                                        current.Item1,  // serial number
                                        ProfilerStates.ProfilerState_Ended,
                                        "Execute",
                                        0.0,
                                        false,
                                        null);
                        if (output != null)
                        {
                            output.AsPropertyObject().SetValString(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 1, current.Item2.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            output.Post();
                        }
                        mExecutionSerialNumbers.Remove(execution);
                    }
                    break;

                case UIMessageCodes.UIMsg_BreakOnBreakpoint:
                case UIMessageCodes.UIMsg_BreakOnRunTimeError:
                case UIMessageCodes.UIMsg_BreakOnUserRequest:
                    // Every thread of the breaking execution gets an instantaneous Suspension
                    // action with the Break operation, named after the thread and using that
                    // thread's context at index 0.
                    execution = uiMsg.Execution;
                    int threadCount = execution.NumThreads;
                    for (int i = 0; i < threadCount; ++i)
                    {
                        Thread thread = execution.GetThread(i);
                        int index;
                        SequenceContext runtime = thread.GetSequenceContext(0, out index);
                        mEngine.LogProfilerAction("Suspension", string.Empty, runtime, thread.UniqueThreadId, thread.DisplayName, thread.DisplayName, ProfilerStates.ProfilerState_Instantaneous, "Break", 0.0, /* force */ true, null);
                    }
                    break;

                case UIMessageCodes.UIMsg_ResumeFromBreak:
                    // Same per-thread loop as the break case, logging the Resume operation
                    // instead.
                    execution = uiMsg.Execution;
                    threadCount = execution.NumThreads;
                    for (int i = 0; i < threadCount; ++i)
                    {
                        Thread thread = execution.GetThread(i);
                        // As on break, each thread's instantaneous Suspension gets its own context.
                        mEngine.LogProfilerAction("Suspension", string.Empty, thread.GetSequenceContext(0, out _), thread.UniqueThreadId, thread.DisplayName, thread.DisplayName, ProfilerStates.ProfilerState_Instantaneous, "Resume", 0.0, /* force */ true, null);
                    }
                    break;
            }
        }
    }
} // namespace NationalInstruments.TestStand.Profiler
