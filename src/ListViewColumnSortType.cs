/*
 * Sort kinds for list view columns; None is zero and so the default value.
 */
using System;

namespace NationalInstruments.TestStand.Profiler
{
	internal enum ListViewColumnSortType
	{
		None = 0,
		String,
		Decimal,
		Hexadecimal,
		Percent,
	}
}
