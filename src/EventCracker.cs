/*
 * Reads the profiler fields carried by TestStand output messages and writes back three of them:
 * thread id, thread display name and operation color. Most fields live in a PackedProperties
 * object built from the message's packed text, so callers build that first and pass it in. The
 * Profiler.* keys, such as batch type, name uniquification, resource alternative index and step
 * description, are read straight from the message's PropertyObject instead. Execution id and
 * display name are looked up in the packed text first and then on the message. Getters built on
 * GetNumber or GetString throw when their key is absent, which is why several have a matching Has
 * method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NationalInstruments.TestStand.Interop.API;
using System.Drawing;
using TSSyncLib;

namespace NationalInstruments.TestStand.Profiler
{
    internal class EventCracker
    {
        /// <summary>
        /// Holds the category name once GetEventCategory has fetched it; null means it has not been
        /// fetched yet.
        /// </summary>
        private static string sProfilerOutputMessageCategoryName;

        // An output message indicating the next output message is a synchronous message will look something like this:
        // <MessageValue>
        //   <Attributes>
        //     <NI.Profiler.SynchronizingCount>2</NI.Profiler.SynchronizingCount>
        //   </Attributes>
        // </MessageValue>
        public static long SynchronizationCount(OutputMessage outputMessage, out bool clear, out bool discardUnprocessedQueuedMessages)
        {
            // The out flags are cleared first because both early -1 returns leave them untouched,
            // so a caller that gets -1 can ignore the flags.
            clear = false;
            discardUnprocessedQueuedMessages = false;
            PropertyObject value = outputMessage.AsPropertyObject();
            // A message with no attributes, or with attributes but no count (checked next), is not
            // a synchronizing message and yields -1.
            if (!value.HasAttributes)
            {
                return -1;
            }
            PropertyObject attributes = value.Attributes;
            if (!attributes.Exists("NI.Profiler.SynchronizingCount", 0))
            {
                return -1;
            }
            // Only the presence of these two attributes matters; their values are never read. For
            // the XML example above neither attribute exists, so both flags are false and the
            // method returns 2.
            clear = attributes.Exists("NI.Profiler.Clear", 0);
            discardUnprocessedQueuedMessages = attributes.Exists("NI.Profiler.DiscardUnprocessedQueuedMessages", 0);
            return attributes.GetValInteger64("NI.Profiler.SynchronizingCount", 1);
        }

        // Determines the Profiler event-category name that identifies profiler output messages.
        public static string GetEventCategory()
        {
            // The engine is asked only on the first call, and later calls return the cached name.
            // Because null marks "not fetched", a null name from the engine would be fetched again
            // on every call.
            if (sProfilerOutputMessageCategoryName == null)
            {
                IEngine engine = EngineSingleton.Engine;
                sProfilerOutputMessageCategoryName = engine.ProfilerOutputMessageCategoryName;
            }
            return sProfilerOutputMessageCategoryName;
        }

        public static ProfilerStates GetProfilerState(PackedProperties packedProperties)
        {
            // The double from GetNumber is cast to int and then to the enum, so "2" in the packed
            // text becomes state value 2. A missing key throws.
            return (ProfilerStates)(int)packedProperties.GetNumber(PackedProperties.sProfilerOutputMessageSubProperty_State);
        }

        public static string GetFileDisplayName(PackedProperties packedProperties)
        {
            string result;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_FileDisplayName, out result) == false)
            {
                // A missing file name becomes an empty string instead of the null that
                // TryGetString leaves behind.
                result = string.Empty;
            }
            return result;
        }

        public static string GetSequence(PackedProperties packedProperties)
        {
            string result;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_Sequence, out result) == false)
            {
                result = string.Empty;
            }
            return result;
        }

        public static int GetStepGroup(PackedProperties packedProperties)
        {
            double result;
            if (packedProperties.TryGetNumber(PackedProperties.sProfilerOutputMessageSubProperty_StepGroup, out result) == false)
            {
                // A missing group gives -1. A present value is truncated by the int cast, so "3"
                // parses to 3.0 and returns 3. GetStepIndex below works the same way.
                result = -1;
            }
            return (int)result;
        }

        public static int GetStepIndex(PackedProperties packedProperties)
        {
            double result;
            if (packedProperties.TryGetNumber(PackedProperties.sProfilerOutputMessageSubProperty_StepIndex, out result) == false)
            {
                result = -1;
            }
            return (int)result;
        }

        public static string GetStep(PackedProperties packedProperties)
        {
            string result;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_Step, out result) == false)
            {
                result = string.Empty;
            }
            return result;
        }

        public static bool HasTimeout(PackedProperties packedProperties)
        {
            // Guard for GetTimeout, which throws when the period is absent.
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_TimeoutPeriod);
        }

        public static double GetTimeout(PackedProperties packedProperties)
        {
            return packedProperties.GetNumber(PackedProperties.sProfilerOutputMessageSubProperty_TimeoutPeriod);
        }

        internal static BatchSyncType GetBatchSyncType(PropertyObject outputMessageObj)
        {
            if (outputMessageObj.Exists(PackedProperties.sProfilerOutputMessageSubProperty_BatchType, 0))
            {
                // The number is read as a double, then narrowed through long to int before it
                // becomes the enum, so 1.0 becomes 1. Without the property, the enum's default
                // zero value is returned.
                return (BatchSyncType)(int)(long)outputMessageObj.GetValNumber(PackedProperties.sProfilerOutputMessageSubProperty_BatchType, 0);
            }
            return default(BatchSyncType);
        }

        public static void GetOperation(PackedProperties packedProperties, out string displayString, out string operation)
        {
            // Both outs start empty, but TryGetString sets operation to null when the key is
            // missing. In that case operation ends up null while displayString stays empty.
            operation = string.Empty;
            displayString = string.Empty;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_Operation, out operation))
            {
                // The raw operation text is passed both as the resource key and as the final
                // argument of the lookup in the PROFILER_OPERATIONS category.
                displayString = EngineSingleton.GetResourceString("PROFILER_OPERATIONS", operation, operation);
            }
        }

        public static void GetColor(PackedProperties packedProperties, out Color? color)
        {
            color = null;
            double value;
            if (packedProperties.TryGetNumber("Profiler.OperationColor", out value))
            {
                // SetColor stores the ARGB integer as a number. Opaque red has ToArgb() of -65536,
                // which is stored as "-65536", parsed back to -65536.0 and cast to int, so
                // FromArgb restores the same color. A missing key leaves color null.
                color = Color.FromArgb((int)value);
            }
        }

        public static void SetColor(PackedProperties packedProperties, Color? color)
        {
            if (color != null)
            {
                packedProperties.SetNumber("Profiler.OperationColor", color.Value.ToArgb());
            }
            else
            {
                // Clearing the color removes the key instead of storing a marker value, so a later
                // GetColor reports null. Deleting an absent key does nothing.
                packedProperties.Delete("Profiler.OperationColor");
            }
        }

        public static string GetUniqueThreadId(PackedProperties packedProperties)
        {
            return packedProperties.GetString(PackedProperties.sProfilerOutputMessageSubProperty_ThreadId);
        }

        public static void SetUniqueThreadId(PackedProperties packedProperties, string threadId)
        {
            // This changes only the packed dictionary; the message sees the new id once
            // PackedProperties.Serialize is called.
            packedProperties.SetString(PackedProperties.sProfilerOutputMessageSubProperty_ThreadId, threadId);
        }

        public static void SetThreadDisplayName(PackedProperties packedProperties, string threadDisplayName)
        {
            packedProperties.SetString(PackedProperties.sProfilerOutputMessageSubProperty_ThreadDisplayName, threadDisplayName);
        }

        public static string GetMechanism(PackedProperties packedProperties)
        {
            return packedProperties.GetString(PackedProperties.sProfilerOutputMessageSubProperty_ProfilerMechanism);
        }

        public static string GetName(PackedProperties packedProperties)
        {
            return packedProperties.GetString(PackedProperties.sProfilerOutputMessageSubProperty_Name);
        }

        public static bool GetFromProcessModel(PackedProperties packedProperties)
        {
            bool result;
            // A missing flag counts as false. A present value other than True or False, in any
            // letter case, makes ParseBoolean throw rather than return false.
            if (packedProperties.TryGetBoolean(PackedProperties.sProfilerOutputMessageSubProperty_FromProcessModel, out result))
            {
                return result;
            }
            else
            {
                return false;
            }
        }

        public static int GetResourceAlternativeIndex(PropertyObject outputMessageObj)
        {
            // Read from the message's own property, not from the packed text. -1 means no
            // alternative index is recorded, and a present value is truncated to int.
            if (outputMessageObj.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ResourceAlternativeIndex, 0))
            {
                return (int)outputMessageObj.GetValNumber(PackedProperties.sProfilerOutputMessageSubProperty_ResourceAlternativeIndex, 0);
            }
            else
            {
                return -1;
            }
        }

        public static bool HasSocketCount(PackedProperties packedProperties)
        {
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_SocketCount);
        }

        public static int GetSocketCount(PackedProperties packedProperties)
        {
            // Call HasSocketCount first, because GetNumber throws when the key is missing. The
            // dotted name is stored as a single packed key.
            return (int)packedProperties.GetNumber(PackedProperties.sProfilerOutputMessageSubProperty_SocketCount);
        }

        public static int GetSocketIndex(PackedProperties packedProperties)
        {
            return (int)packedProperties.GetNumber(PackedProperties.sProfilerOutputMessageSubProperty_SocketIndex);
        }

        public static string GetUseResourceStepDescription(PropertyObject outputMessageObj)
        {
            // Read directly from the message object, not from the packed text, without checking
            // that the property exists.
            return outputMessageObj.GetValString(PackedProperties.sProfilerOutputMessageSubProperty_UseResourceStepDescription, 0);
        }

        public static bool HasExecutionId(PackedProperties packedProperties, PropertyObject outputMessageObj)
        {
            // The id counts as present if it sits either in the packed text or in a
            // Profiler.ExecutionId property on the message object.
            if (packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ExecutionId))
            {
                return true;
            }
            return outputMessageObj.Exists("Profiler." + PackedProperties.sProfilerOutputMessageSubProperty_ExecutionId, 0);
        }

        public static int GetExecutionId(PackedProperties packedProperties, PropertyObject outputMessageObj)
        {
            double executionId;
            if (packedProperties.TryGetNumber(PackedProperties.sProfilerOutputMessageSubProperty_ExecutionId, out executionId))
            {
                return (int)executionId;
            }
            // The packed value wins, so a packed "7" returns 7. The fallback reads the message
            // property without checking it exists, so call HasExecutionId first when neither
            // source may hold it.
            return (int)outputMessageObj.GetValNumber("Profiler." + PackedProperties.sProfilerOutputMessageSubProperty_ExecutionId, 0);
        }

        public static bool HasExecutionDisplayName(PackedProperties packedProperties, PropertyObject outputMessageObj)
        {
            if (packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ExecutionDisplayName))
            {
                return true;
            }
            return outputMessageObj.Exists("Profiler." + PackedProperties.sProfilerOutputMessageSubProperty_ExecutionDisplayName, 0);
        }

        public static string GetExecutionDisplayName(PackedProperties packedProperties, PropertyObject outputMessageObj)
        {
            string displayName;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_ExecutionDisplayName, out displayName))
            {
                return displayName;
            }
            // Same order as GetExecutionId: the packed text first, then the
            // Profiler.ExecutionDisplayName property on the message.
            return outputMessageObj.GetValString("Profiler." + PackedProperties.sProfilerOutputMessageSubProperty_ExecutionDisplayName, 0);
        }

        public static bool HasThreadDisplayName(PackedProperties packedProperties)
        {
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ThreadDisplayName);
        }

        public static string GetThreadDisplayName(PackedProperties packedProperties)
        {
            return packedProperties.GetString(PackedProperties.sProfilerOutputMessageSubProperty_ThreadDisplayName);
        }

        public static bool HasModulePath(PackedProperties packedProperties)
        {
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ModulePath);
        }

        public static string GetModulePath(PackedProperties packedProperties)
        {
            string modulePath;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_ModulePath, out modulePath))
            {
                return modulePath;
            }
            // Unlike the file, sequence and step getters, an absent module path gives null rather
            // than an empty string. The environment and inputs-and-outputs getters below do the
            // same.
            return null;
        }

        public static bool HasModuleEnvironment(PackedProperties packedProperties)
        {
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ModuleEnvironment);
        }

        public static string GetModuleEnvironment(PackedProperties packedProperties)
        {
            string moduleEnvironment;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_ModuleEnvironment, out moduleEnvironment))
            {
                return moduleEnvironment;
            }
            return null;
        }

        public static bool HasModuleInputsAndOutputs(PackedProperties packedProperties)
        {
            return packedProperties.Exists(PackedProperties.sProfilerOutputMessageSubProperty_ModuleInputsAndOutputs);
        }

        public static string GetModuleInputsAndOutputs(PackedProperties packedProperties)
        {
            string moduleInOut;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_ModuleInputsAndOutputs, out moduleInOut))
            {
                // Each tab is widened to four spaces, so "a\tb" comes back as "a    b".
                return moduleInOut.Replace("\t", "    ");
            }
            return null;
        }

        public static MechanismFlags GetMechanismFlag(string mechanism)
        {
            // Comparisons are exact and case-sensitive. "queue", an empty string, null or any
            // unlisted name all fall through to Custom.
            if (mechanism == "AutoSchedule")
            {
                return MechanismFlags.AutoSchedule;
            }
            else if (mechanism == "BatchSynchronization")
            {
                return MechanismFlags.BatchSynchronization;
            }
            else if (mechanism == "Notification")
            {
                return MechanismFlags.Notification;
            }
            else if (mechanism == "Queue")
            {
                return MechanismFlags.Queue;
            }
            else if (mechanism == "Rendezvous")
            {
                return MechanismFlags.Rendezvous;
            }
            else if (mechanism == "Semaphore")
            {
                return MechanismFlags.Semaphore;
            }
            else if (mechanism == "Wait")
            {
                return MechanismFlags.Wait;
            }
            else if (mechanism == "Lock")
            {
                return MechanismFlags.Lock;
            }
            else if (mechanism == "StepTypeModule")
            {
                return MechanismFlags.StepTypeModule;
            }
            else if (mechanism == "StepModule")
            {
                return MechanismFlags.StepModule;
            }
            else if (mechanism == "Step")
            {
                return MechanismFlags.Step;
            }
            else if (mechanism == "UUT")
            {
                return MechanismFlags.UUT;
            }
            else if (mechanism == "Batch")
            {
                return MechanismFlags.Batch;
            }
            else if (mechanism == "Lot")
            {
                return MechanismFlags.Lot;
            }
            else if (mechanism == "Suspension")
            {
                return MechanismFlags.Suspension;
            }
            else
            {
                return MechanismFlags.Custom;
            }
        }

        // Returns mechanism displayed in GUI
        public static string GetMechanismDisplayName(string mechanism)
        {
            // The raw mechanism name is passed both as the key and as the final argument of the
            // PROFILER_MECHANISMS resource lookup.
            return EngineSingleton.GetResourceString("PROFILER_MECHANISMS", mechanism, mechanism);
        }

        public static string GetNameUniquification(PropertyObject outputMessageObj)
        {
            // Read from the message object rather than the packed text. An absent value gives an
            // empty string, not null.
            if (outputMessageObj.Exists(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 0))
            {
                return outputMessageObj.GetValString(PackedProperties.sProfilerOutputMessageSubProperty_NameUniquification, 0);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetAdapterKeyName(PackedProperties packedProperties)
        {
            string result;
            if (packedProperties.TryGetString(PackedProperties.sProfilerOutputMessageSubProperty_AdapterKeyName, out result) == false)
            {
                // An absent adapter key gives an empty string, matching the file, sequence and
                // step getters.
                result = string.Empty;
            }
            return result;
        }
    }

}
