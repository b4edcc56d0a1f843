/*
 * Bit flags naming mechanisms, each a distinct power of two, so values combine with bitwise OR to
 * hold any mix of them.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TestStand.Profiler
{
	[Flags]
	public enum MechanismFlags
	{
		None			= 0,

		Lock			= 0x00000001,
		AutoSchedule	= 0x00000002,
		BatchSynchronization = 0x00000004,
		Notification	= 0x00000008,
		Queue			= 0x00000010,
		Rendezvous		= 0x00000020,
		Semaphore		= 0x00000040,
		Wait			= 0x00000080,
		StepTypeModule	= 0x00000100,
		StepModule		= 0x00000200,
		Step			= 0x00000400,
		UUT				= 0x00000800,
		Batch			= 0x00001000,
		Lot				= 0x00002000,
		Custom			= 0x00004000,
		Suspension		= 0x00008000,

		/// <summary>
		/// All is -1, which in a 32-bit int sets every bit, so it also covers bits beyond
		/// Suspension.
		/// </summary>
		All = -1
	}
}
