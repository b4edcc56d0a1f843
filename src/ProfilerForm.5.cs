/*
 * Handles the profiler form's UI events. Entering a tab page reports it as the new focus. Zoom
 * steps and graph updates keep the graphs and their numeric zoom controls in step. View-style
 * drop-downs stay open after an item click while their checkmarks refresh. Activating the form
 * returns focus to the graph. ListControlItem pairs a typed value with a display name so combo
 * boxes can be searched and selected by value.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Utility;

namespace NationalInstruments.TestStand.Profiler
{
	internal partial class ProfilerForm : System.Windows.Forms.Form
	{
		private void OnThreadsTabPageEnter(object sender, System.EventArgs args)
		{
			SelectionOrFocusChanged(threadsTabPage);
		}

		private void OnOperationsTabPageEnter(object sender, System.EventArgs args)
		{
			SelectionOrFocusChanged(operationsTabPage);
		}

		private void OnItemsTabPageEnter(object sender, System.EventArgs args)
		{
			SelectionOrFocusChanged(itemsTabPage);
		}

		private void OnExecutionsTabPageEnter(object sender, System.EventArgs args)
		{
			SelectionOrFocusChanged(executionsTabPage);
		}

		private void OnEventsTabPageEnter(object sender, System.EventArgs args)
		{
			SelectionOrFocusChanged(eventsTabPage);
		}

		/// <summary>
		/// A ComboBox shows each item's DisplayName through ToString, while GetItemIndex and
		/// SetSelectedItem find entries by Value rather than by text.
		/// </summary>
		public class ListControlItem<TValueType>
		{
			public TValueType Value;
			public string DisplayName;

			public ListControlItem(TValueType value, string displayName)
			{
				Value = value;
				DisplayName = displayName;
			}

			public override string ToString()
			{
				return DisplayName;
			}

			/// <summary>
			/// Sets the selected index to the item with specified value.
			/// </summary>
			public static void SetSelectedItem(
				ComboBox control,
				TValueType value)
			{
				// When no item matches, the current selection is left as it was rather than
				// cleared.
				int itemIndex = GetItemIndex(control, value);
				if (itemIndex >= 0)
				{
					control.SelectedIndex = itemIndex;
				}
			}

			/// <summary>
			/// Scans the items in order and returns the first index holding a ListControlItem of
			/// the same TValueType with an equal Value. Items of any other type are skipped, and -1
			/// means no match, including for an empty list.
			/// </summary>
			public static int GetItemIndex(
				ComboBox control,
				TValueType value)
			{
				int count = control.Items.Count;
				for (int index = 0; index < count; ++index)
				{
					ListControlItem<TValueType> item = control.Items[index] as ListControlItem<TValueType>;
					if (item != null && item.Value.Equals(value))
					{
						return index;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Steps the item graph zoom by one increment of its numeric control, up for a positive
		/// direction and down for zero or negative, then clamps it to the control's range. For
		/// example, 100 with increment 10 and maximum 105 gives 105. The work is done in decimal
		/// because the control's Increment, Minimum and Maximum are decimal.
		/// </summary>
		void ChangeItemGraphZoom(int direction)
		{
			decimal zoom = (decimal)itemGraph.ZoomPercent;

			if (direction > 0)
			{
				zoom += itemGraphZoomPercent.Increment;
			}
			else
			{
				zoom -= itemGraphZoomPercent.Increment;
			}

			zoom = Math.Min(Math.Max(zoom, itemGraphZoomPercent.Minimum), itemGraphZoomPercent.Maximum);
			ItemGraphZoomPercent = (double)zoom;
		}

		/// <summary>
		/// Does the same stepping and clamping as ChangeItemGraphZoom, using the thread graph's
		/// numeric control.
		/// </summary>
		void ChangeThreadGraphZoom(int direction)
		{
			decimal zoom = (decimal)threadGraph.ZoomPercent;
			
			if (direction > 0)
			{
				zoom += threadGraphZoomPercent.Increment;
			}
			else
			{
				zoom -= threadGraphZoomPercent.Increment;
			}

			zoom = Math.Min(Math.Max(zoom, threadGraphZoomPercent.Minimum), threadGraphZoomPercent.Maximum);
			ThreadGraphZoomPercent = (double)zoom;
		}

		private void OnThreadGraphUpdate(object sender, System.EventArgs args)
		{
			// After the graph updates, copies its current zoom into the numeric control so zoom
			// changes made on the graph show there too.
			SetThreadGraphZoomPercentNumericControl((decimal) threadGraph.ZoomPercent);
		}

		private void OnItemGraphUpdate(object sender, System.EventArgs args)
		{
			SetItemGraphZoomPercentNumericControl((decimal) itemGraph.ZoomPercent);
		}

		private double ItemGraphZoomPercents_Convert(double oldZoom, double newZoom)
		{
			// Remove margin of error
			newZoom = Math.Round(newZoom, 10);
			// Clamping goes through decimal so the control's decimal bounds apply directly; a
			// value such as 99.99999999999999 arrives here already rounded to 100.
			return (double)Math.Min(Math.Max((decimal)newZoom, threadGraphZoomPercent.Minimum), threadGraphZoomPercent.Maximum);
		}

		private double ItemGraphZoomPercents_ConvertBack(double oldZoom, double newZoom)
		{
			// Remove margin of error
			newZoom = Math.Round(newZoom, 10);
			return (double)Math.Min(Math.Max((decimal)newZoom, itemGraphZoomPercent.Minimum), itemGraphZoomPercent.Maximum);
		}

		private void OnItemsPane_Click(object sender, System.Windows.Forms.MouseEventArgs args)
		{
			// Only the right button refreshes the Edit menu enablement; other buttons do nothing.
			if (args.Button ==
					System.Windows.Forms.MouseButtons.Right)
			{
				UpdateEditMenuDimming();
			}
		}

		private void OnThreadsPane_Click(object sender, System.Windows.Forms.MouseEventArgs args)
		{
			if (args.Button ==
					System.Windows.Forms.MouseButtons.Right)
			{
				UpdateEditMenuDimming();
			}
		}

		void OnViewDropDownClosing(
			object sender,
			ToolStripDropDownClosingEventArgs args)
		{
			// An item click would normally close the drop-down, so cancelling keeps it open. The
			// two posted actions run after the click in the order they were posted: checkmarks
			// first, then the decision to close.
			if (args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				args.Cancel = true;
				BeginInvoke(new System.Action(() => { UpdateViewMenuCheckmarks(); }));
				// The menu closes unless mDoNotCloseMenu is true when this action runs. The
				// handler clears the flag at once, so only a value set after it returns keeps the
				// menu open, and the flag is cleared again here.
				BeginInvoke(new System.Action(() => { if (!mDoNotCloseMenu) { viewMenu.DropDown.Close(); } mDoNotCloseMenu = false; }));
			}

			mDoNotCloseMenu = false;
		}

		void OnSynchronizationDropDownClosing(
			object sender,
			ToolStripDropDownClosingEventArgs args)
		{
			if (args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				args.Cancel = true;
				BeginInvoke(new System.Action(() => { UpdateSyncronizationMenuCheckmarks(); }));
				BeginInvoke(new System.Action(() => { if (!mDoNotCloseMenu) { viewMenu.DropDown.Close(); } mDoNotCloseMenu = false; }));
			}

			mDoNotCloseMenu = false;
		}

		void OnCodeModuleDropDownClosing(
			object sender,
			ToolStripDropDownClosingEventArgs args)
		{
			if (args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				args.Cancel = true;
				BeginInvoke(new System.Action(() => { UpdateCodeModuleMenuCheckmarks(false); }));
				BeginInvoke(new System.Action(() => { if (!mDoNotCloseMenu) { viewMenu.DropDown.Close(); } mDoNotCloseMenu = false; }));
			}

			mDoNotCloseMenu = false;
		}

		private void OnFormActivated(object sender, System.EventArgs args)
		{
			// Whenever the form is activated, keyboard focus goes to whichever graph is active.
			ActiveGraphControl.Focus();
		}
	}
}
