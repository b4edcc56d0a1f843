/*
 * Zoom modes; Manual is zero, so it is the default value.
 */
namespace NationalInstruments.TestStand.Profiler
{
	public enum ZoomModes
	{
		Manual = 0,
		FitToWindow,
	}
}
