using System;

namespace NationalInstruments.TestStand.Profiler
{
	[Flags]
	internal enum UpdateFlags
	{
		/// <summary>
		/// Bit flags telling what changed, combinable with OR; NoChange is zero, meaning no bit is
		/// set.
		/// </summary>
		NoChange = 0,
		AllDataChanged	= 0x00000001,
		NewDataAppended	= 0x00000002,
		NewEndTime		= 0x00000004,
		RefreshDisplay	= 0x00000008,
		DataCleared		= 0x00000010,
	}
}
