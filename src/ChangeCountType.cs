/*
 * Two change count kinds; Data is zero and so is the enum's default value.
 */
namespace NationalInstruments.TestStand.Profiler
{
    internal enum ChangeCountType
    {
        Data = 0,
        TimeAndData
    }
}
