/*
 * Two packing policies; UseAnyEmptyRow is zero and thus the default value.
 */
namespace NationalInstruments.TestStand.Profiler
{
	internal enum PackingPolicy
	{
		UseAnyEmptyRow = 0,
		AddOnlyBeyondLastRow
	}
}
