/*
 * Contract for a control's copy and select-all commands and its help topic id, where each Can
 * property pairs with its matching action.
 */
namespace NationalInstruments.TestStand.Profiler
{
	internal interface IControlMenuItemFunctionality
	{
		#region Copy

		bool CanCopy { get; }
		string Copy();

		#endregion

		#region SelectAll

		bool CanSelectAll { get; }
		void SelectAll();

		#endregion

		#region Help

		int HelpTopicId { get; }

		#endregion
	}
}
