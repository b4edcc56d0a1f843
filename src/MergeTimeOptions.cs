/*
 * Four merge time options, numbered 0 to 3, with Absolute as default.
 */
namespace NationalInstruments.TestStand.Profiler
{
    internal enum MergeTimeOptions
    {
        Absolute = 0,
        Before,
        After,
        Overlap
    }
}
