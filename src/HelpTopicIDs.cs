/*
 * Maps each profiler view to its help topic id, choosing between two numbers by the running
 * engine's major version. The list and graph controls report these ids through their HelpTopicId
 * overrides and pass them to their edit-menu adapters. The version is read from the engine every
 * time a property is read, so there is no cached value to go stale.
 */
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Every property uses the same version test, so a new topic needs a number for each side of
	/// it.
	/// </summary>
	internal static class HelpTopicIds
	{
        public static int ItemUsagePerThreadGraph
        {
            get
            {
                // A major version of 15 or lower gives the first number, for example 8527, and 16
                // or higher gives the second, 9921.
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8527;
                return 9921;
            }
        }

        public static int ThreadUsagePerItemGraph
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8528;
                return 9922;
            }
        }

        public static int Summary
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8529;
                return 9923;
            }
        }
        public static int ResourceList
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8530;
                return 9924;
            }
        }
        public static int ExecutionList
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8531;
                return 9925;
            }
        }
        public static int ThreadList
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8532;
                return 9926;
            }
        }
        public static int OperationList
        {
            get
            {
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8533;
                return 9927;
            }
        }
        public static int EventList
        {
            get
            {
                // Same test as above: below 16 gives 8534, and otherwise 9928.
                if (EngineSingleton.Engine.MajorVersion < 16)
                    return 8534;
                return 9928;
            }
        }
    }
} // namespace NationalInstruments.TestStand.Profiler
