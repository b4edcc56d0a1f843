/*
 * Public enums choosing a table, time origin, time units and graph, each starting at zero and
 * counting up implicitly.
 */
namespace NationalInstruments.TestStand.Profiler
{
	public enum ProfilerTable
	{
		Summary		= 0,
		Items,
		Executions,
		Threads,
		Operations,
		Events,
	}

    public enum TimeOrigin
    {
		FirstEvent	= 0,
		ApplicationStartup,
    }

    public enum TimeUnits
	{
		Seconds = 0,
		Milliseconds,
    }

    public enum ProfilerGraph
    {
	    ItemUsagePerThread = 0,
	    ThreadUsagePerItem,
    }
}
