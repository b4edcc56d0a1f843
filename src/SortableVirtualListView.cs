/*
 * Adds sorting to a virtual-mode list view by keeping two inverse index maps between displayed
 * rows ("list indices") and the caller's rows ("data indices"), so the data is never reordered. A
 * column click builds a chain of comparers, re-sorts the maps and puts back the selection. Row
 * text comes from OptimizedGetColumnText when it is set, or else from the RetrieveVirtualItem
 * event, which handlers receive with data indices. Selection and focus are mirrored both ways with
 * a connected ListSelection, and paired flags stop each side from echoing the other's change.
 * Focus and header icons go through raw Win32 messages on the control and its header.
 */
namespace NationalInstruments.TestStand.Profiler
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Windows.Forms;
	using Utility;

	#endregion

	[DesignTimeVisible(true)]
	internal class SortableVirtualListView : ListView
	{
		/// <summary>
		/// Header item layout that SetColumnHeaderImage marshals into unmanaged memory to set a
		/// column's format and image.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct HDITEM
		{
			public uint mask;
			public int cxy;
			public IntPtr pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public IntPtr lParam;
			public int iImage;
			public int iOrder;
		}

		// Messages sent by the Listview control's window.
		public enum ListViewMessages
		{
			LVM_FIRST = 0x1000,
			LVM_GETITEMCOUNT = LVM_FIRST + 4,
			LVM_SETCALLBACKMASK = LVM_FIRST + 11,
			LVM_GETNEXTITEM = LVM_FIRST + 12,
			LVM_SETITEMSTATE = LVM_FIRST + 43,      //  (LVM_FIRST + 43) 
			LVM_GETITEMSTATE = LVM_FIRST + 44,      //  (LVM_FIRST + 44) 
			LVM_SETITEMCOUNT = LVM_FIRST + 47,
			LVM_GETSUBITEMRECT = LVM_FIRST + 56,
			LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54,
			LVM_GETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 55,
			LVM_SETCOLUMNWIDTH = LVM_FIRST + 30,
			LVM_GETHEADER = LVM_FIRST + 31,
			LVM_SUBITEMHITTEST = LVM_FIRST + 57,     // (LVM_FIRST + 57) 
			LVM_GETCOUNTPERPAGE = LVM_FIRST + 40,
			LVM_GETTOPINDEX = LVM_FIRST + 39,
			LVM_ENSUREVISIBLE = LVM_FIRST + 19,   // (LVM_FIRST + 19) 
			LVM_SCROLL = LVM_FIRST + 20,          // (LVM_FIRST + 20) 
			LVM_REDRAWITEMS = LVM_FIRST + 21     // (LVM_FIRST + 21) 
		};

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>
		/// Item layout that SetItemState marshals to change one item's state bits.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LVITEM
		{
			public uint mask;
			public int iItem;
			public int iSubItem;
			public uint state;
			public uint stateMask;
			public IntPtr pszText;
			public int cchTextMax;
			public int iImage;
			public IntPtr lParam;
			public int iIndent;
			public int iGroupId;
			public uint cColumns;               // tile view columns
			public IntPtr puColumns;
		}


		// Possible settings for the LVITEM structure's mask member.
		public enum ListViewItemMask : short
		{
			LVIF_TEXT = 0x0001,
			LVIF_IMAGE = 0x0002,
			LVIF_PARAM = 0x0004,
			LVIF_STATE = 0x0008,
			LVIF_INDENT = 0x0010,
			LVIF_NORECOMPUTE = 0x0800,
			LVIF_GROUPID = 0x0100,
			LVIF_COLUMNS = 0x0200
		}

		// Possible flag values in the iChanged and uNewState fields of NMLISTVIEW.
		[FlagsAttribute()]
		public enum ListViewCallBackMask : uint
		{
			LVIS_FOCUSED = 0x0001,
			LVIS_SELECTED = 0x0002,
			LVIS_CUT = 0x0004,
			LVIS_DROPHILITED = 0x0008,
			LVIS_GLOW = 0x0010,
			LVIS_ACTIVATING = 0x0020,
			LVIS_OVERLAYMASK = 0x0F00,
			LVIS_STATEIMAGEMASK = 0xF000
		}

		/// <summary>
		/// Notification header that WndProc reads from a reflected notify message to learn the
		/// notification code.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct NMHDR
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			public int code;
		}

		/// <summary>
		/// Full list view change notification, read only after the header shows an item-changing or
		/// item-changed code.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct NMLISTVIEW
		{
			public NMHDR hdr;
			public int iItem;
			public int iSubItem;
			public uint uNewState;
			public uint uOldState;
			public uint uChanged;
			public POINT ptAction;
			public IntPtr lParam;
		}

		#region Fields

		IContainer components;
		TSUtils.TSToolTip mToolTip;

		/// <summary>
		/// Maps a displayed row to its data row. It holds every data index once, so it is a
		/// permutation of 0..VirtualListSize-1.
		/// </summary>
		int[] mDataIndicesByListPosition = new int[0];
		/// <summary>
		/// Inverse of the map above, rebuilt after each sort:
		/// mListIndicesByDataPosition[mDataIndicesByListPosition[k]] == k.
		/// </summary>
		int[] mListIndicesByDataPosition = new int[0];
		/// <summary>
		/// Sort type per column index; a column with no entry sorts as String in OnColumnClick.
		/// </summary>
		Dictionary<int, ListViewColumnSortType> mColumnSortTypes = new Dictionary<int, ListViewColumnSortType>();
		/// <summary>
		/// When set, sorting and copying read cell text directly through this delegate instead of
		/// building a ListViewItem for each row.
		/// </summary>
		public GetColumnText OptimizedGetColumnText;

		/// <summary>
		/// Kept here: Mono's ListView sorts its items when given a sorter, which a virtual list refuses.
		/// </summary>
		public new System.Collections.IComparer ListViewItemSorter { get; set; }

		/// <summary>
		/// Source of the reentrancy guard in OnRetrieveVirtualItem and of DataListsChanging, which
		/// suppresses scrolling while data is reloaded.
		/// </summary>
		ProfilerBaseControl mProfilerBaseControl;
		/// <summary>
		/// Holds the selection and focus across a re-sort or resize. RestoreSelection treats its
		/// indices as data indices and maps them to the new list positions.
		/// </summary>
		ListSelection<object> mSavedSelection = new ListSelection<object>(null);
		ListSelection mListSelection;
		/// <summary>
		/// Set while this list pushes its selection into the connected selection, so
		/// ConnectedSelectionChanged does not apply it back.
		/// </summary>
		bool mIgnoreConnectedSelectionEvents;
		/// <summary>
		/// Set while the connected selection is applied to this list, so SelectedIndexChanged does
		/// not push it back.
		/// </summary>
		bool mIgnoreListViewSelectionEvents;
		/// <summary>
		/// List index (not data index) of the focused row, or -1 when no row is focused.
		/// </summary>
		public int LastFocusIndex = -1;
		/// <summary>
		/// True from the moment a deferred selection push is queued until it runs, so a burst of
		/// SelectedIndexChanged events queues only one push.
		/// </summary>
		bool mDeferredSelectedIndexChangedCallbackPending;
		/// <summary>
		/// True only while base.WndProc handles a right button press, so a selection change raised
		/// during that click is pushed at once.
		/// </summary>
		bool ImmediatelyFireSelectionChangeEvent;
		/// <summary>
		/// Set while this list writes its focus into the connected selection, so the resulting
		/// FocusChanged event is ignored.
		/// </summary>
		bool mUpdatingConnectedFocus;
		/// <summary>
		/// Set while focus is moved on the list from outside, so OnFocusedItemChanged does not
		/// write it back to the connected selection.
		/// </summary>
		bool mUpdatingListViewFromConnectedFocus;

		#endregion

		#region Constructors

		/// <summary>
		/// Virtual mode is on and there is no sorter, so rows start in data order. The sort icons
		/// are loaded before any header image is set, and the tooltip asks QueryHasToolTip what to
		/// show.
		/// </summary>
		public SortableVirtualListView(ProfilerBaseControl parentProfilerBaseControl)
		{
			InitializeComponent();

			mProfilerBaseControl = parentProfilerBaseControl;

			this.DoubleBuffered = true;
			VirtualMode = true;
			ListViewItemSorter = null;

			AddSortIcons();
			UpdateColumnHeaderSortingIcons();

			mToolTip = new TSUtils.TSToolTip(this, components, QueryHasToolTip);
		}

		#endregion

		#region Non-Public Methods

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows a subitem's full text as a tooltip over that cell. It returns false when the point
		/// is over no item, no subitem, or a cell with empty text.
		/// </summary>
		private bool QueryHasToolTip(Point location, out Rectangle areaToFit, out string tipText, out TSUtils.TSToolTip.TSToolTipFlags toolTipFlags)
		{
			areaToFit = new Rectangle(0, 0, 0, 0);
			tipText = "";
			toolTipFlags = (TSUtils.TSToolTip.TSToolTipFlags)0;

			ListViewItem item = GetItemAt(location.X, location.Y);
			if (item == null)
			{
				return false;
			}
			ListViewItem.ListViewSubItem subItem = item.GetSubItemAt(location.X, location.Y);
			if (subItem == null)
			{
				return false;
			}
			tipText = subItem.Text;
			if (tipText == string.Empty)
			{
				return false;
			}
			areaToFit = subItem.Bounds;

			// make sure we tell the tooltip to adjust the left margin to the true starting position if it is first column
			Rectangle itemBounds = item.GetBounds(ItemBoundsPortion.Label);
			// A first-column subitem's bounds can start left of its label, for example over an
			// icon. In that case the label bounds are used instead, shifted left by the item's X
			// position.
			if (areaToFit.X < itemBounds.X && itemBounds.Width >= 0)
			{
				areaToFit = itemBounds;
				areaToFit.X = areaToFit.X - item.Position.X;
			}

			// offest to accommodate text in ListView (space inside cell border)
			areaToFit.X += 1;

			// Padding is based on the cell height so a single-line tip fits over the cell.
			mToolTip.SetVerticalPaddingBasedOnOneLineCellHeight(areaToFit.Height, true, false);
			return true;
		}

		#endregion

		/// <summary>
		/// Creates the specified ListViewItem without adding it to the ListView's Items collection.
		/// </summary>
		/// <param name="itemIndex">The item index.</param>
		public virtual ListViewItem CreateListViewItem(int itemIndex)
		{
			// The index is passed to OptimizedGetColumnText unchanged, so the caller chooses the
			// index space, and the delegate must be set. Column 0 fills item.Text and each further
			// column adds one subitem.
			ListViewItem item = new ListViewItem();
			item.Text = OptimizedGetColumnText(0, itemIndex, false);
			for (int i = 1, numCols = Columns.Count; i < numCols; i++)
			{
				ListViewItem.ListViewSubItem listViewSubItem = new ListViewItem.ListViewSubItem();
				listViewSubItem.Text = OptimizedGetColumnText(i, itemIndex, false);
				item.SubItems.Add(listViewSubItem);
			}
			return item;
		}

		public void AutoSizeAllColumns(ColumnHeaderAutoResizeStyle columnHeaderAutoResizeStyle)
		{
			// For HeaderSize the width is the header text's measured width plus 16 pixels; other
			// styles use the normal AutoResize.
			foreach (ColumnHeader colHeader in Columns)
			{
				// Mono defers AutoResize until the handle exists and then walks the items, which a
				// virtual list refuses; the header text is measured here instead.
				if (columnHeaderAutoResizeStyle == ColumnHeaderAutoResizeStyle.HeaderSize)
					colHeader.Width = TextRenderer.MeasureText(colHeader.Text, Font).Width + 16;
				else
					colHeader.AutoResize(columnHeaderAutoResizeStyle);
			}
		}

		/// <summary>
		/// Returns data indices in the order of SelectedIndices; an empty selection gives an empty
		/// list.
		/// </summary>
		public List<int> GetSelectedDataIndices()
		{
			List<int> selectedIndices = new List<int>();
			foreach (int listIndex in SelectedIndices)
			{
				selectedIndices.Add(GetDataIndexFromListIndex(listIndex));
			}
			return selectedIndices;
		}

		/// <summary>
		/// Data index of the focused row, or -1 when LastFocusIndex is negative.
		/// </summary>
		public int LastFocusDataIndex
		{
			get
			{
				if (LastFocusIndex < 0)
				{
					return -1;
				}
				return GetDataIndexFromListIndex(LastFocusIndex);
			}
		}

		#region SortableVirtualListView Link to ListSelection
		/// <summary>
		/// Assigning a new selection first unhooks both directions of the old link and then hooks
		/// the new one; assigning null just detaches. Selection flows out through
		/// SelectedIndexChanged and in through SelectionChanged and FocusChanged.
		/// </summary>
		public ListSelection ConnectedSelection
		{
			set
			{
				if (mListSelection != null)
				{
					this.SelectedIndexChanged -= new EventHandler(SortableVirtualListView_SelectedIndexChanged);
					mListSelection.FocusChanged -= ConnectedSelectionFocusChanged;
					mListSelection.SelectionChanged -= ConnectedSelectionChanged;
				}
				mListSelection = value;
				if (value != null)
				{
					this.SelectedIndexChanged += new EventHandler(SortableVirtualListView_SelectedIndexChanged);
					mListSelection = value;
					mListSelection.FocusChanged += ConnectedSelectionFocusChanged;
					mListSelection.SelectionChanged += ConnectedSelectionChanged;
				}
			}
			get
			{
				return mListSelection;
			}
		}

		/// <summary>
		/// Moves the list's focus to the selection's focused data row, converted to a list index; a
		/// negative FocusIndex removes focus instead. The flag is reset in finally so a failure
		/// cannot leave focus echoing off.
		/// </summary>
		private void ApplyFocus(ListSelection listSelection, bool showFocus)
		{
			try
			{
				mUpdatingListViewFromConnectedFocus = true;
				if (listSelection.FocusIndex >= 0)
				{
					int focusListIndex = GetListIndexFromDataIndex(listSelection.FocusIndex);
					FocusItem(focusListIndex, true);
					if (showFocus)
					{
						EnsureVisible(focusListIndex);
					}
				}
				else
				{
					FocusItem(-1, false);
				}
			}
			finally
			{
				mUpdatingListViewFromConnectedFocus = false;
			}
		}

		/// <summary>
		/// Skipped while this list is writing focus itself and before a handle exists;
		/// OnHandleCreated applies it later. EnsureVisible is skipped while the data lists are
		/// changing.
		/// </summary>
		private void ConnectedSelectionFocusChanged()
		{
			if (!mUpdatingConnectedFocus && mListSelection != null && IsHandleCreated)
			{
				ApplyFocus(mListSelection, !mProfilerBaseControl.ProfilerComponent.DataListsChanging);
			}
		}

		/// <summary>
		/// Replaces the list's selection with the given data indices, converted to list indices.
		/// BeginUpdate/EndUpdate keep the change to one repaint.
		/// </summary>
		private void ApplyListSelection(ListSelection listSelection, bool showSelection)
		{
			try
			{
				mIgnoreListViewSelectionEvents = true;
				BeginUpdate();
				SelectedIndices.Clear();
				List<int> newSelectionIndices = listSelection.SelectionIndices;
				int numNewSelectedItems = newSelectionIndices.Count;
				for (int i = 0; i < numNewSelectedItems; i++)
				{
					newSelectionIndices[i] = GetListIndexFromDataIndex(newSelectionIndices[i]);
				}
				// Sorting puts the top-most and bottom-most selected rows at the two ends, which
				// the scrolling check below needs.
				newSelectionIndices.Sort();
				for (int i = 0; i < numNewSelectedItems; i++)
				{
					SelectedIndices.Add(newSelectionIndices[i]);
				}

				// only ensure the last selected item is visible if we are not re-loading data (switching users, files, etc)
				if (showSelection && numNewSelectedItems > 0)
				{
					// Scrolls only when the whole selection is off screen. Example: top 10 and 20
					// rows per page give bottom 29; a selection [3,5] is above, so row 5 is shown.
					// A selection [25,40] that overlaps the view does not scroll.
					int topIndex = TopItem.Index;
					int bottomIndex = topIndex + CountPerPage - 1;
					int firstSelectedIndex = newSelectionIndices[0];
					int lastSelectedIndex = newSelectionIndices[numNewSelectedItems - 1];
					if (lastSelectedIndex < topIndex)
					{
						// ensureVisible instead of EnsurSUBItemVisible, to avoid delay incurred by Virtual item loading
						EnsureVisible(lastSelectedIndex);
					}
					else if (firstSelectedIndex > bottomIndex)
					{
						EnsureVisible(firstSelectedIndex);
					}
				}
			}
			finally
			{
				mIgnoreListViewSelectionEvents = false;
				EndUpdate();
			}
		}

		/// <summary>
		/// Skipped while this list is pushing its own selection out, and before a handle exists.
		/// </summary>
		private void ConnectedSelectionChanged()
		{
			if (!mIgnoreConnectedSelectionEvents && mListSelection != null && IsHandleCreated)
			{
				ApplyListSelection(mListSelection, !mProfilerBaseControl.ProfilerComponent.DataListsChanging);
			}
		}
		private delegate void DeferredSelectedIndexChangedDelegate();

		/// <summary>
		/// A virtual list ignores a selection added before its handle exists, and under Mono a
		/// handle created while the list is hidden leaves its header blank; so the connected
		/// selection and focus are applied once the list has its handle.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Both calls are queued, so they run after handle creation has finished, selection
			// first and then focus.
			BeginInvoke(new MethodInvoker(ConnectedSelectionChanged));
			BeginInvoke(new MethodInvoker(ConnectedSelectionFocusChanged));
		}

		/// <summary>
		/// Runs once, after a burst of SelectedIndexChanged events, and pushes the list's final
		/// selection to the connected selection.
		/// </summary>
		private void DeferredSelectedIndexChanged()
		{
			try
			{
				// Cleared first so any selection change from here on queues a new push.
				mDeferredSelectedIndexChangedCallbackPending = false;
				mIgnoreConnectedSelectionEvents = true;
				// Mono's list view sends no LVN_ITEMCHANGED, so the focused row is handed on here.
				if (FocusedItem != null && FocusedItem.Index != LastFocusIndex)
					OnFocusedItemChanged(FocusedItem.Index);
				mListSelection.SetSelectionByListView(this);
			}
			finally
			{
				mIgnoreConnectedSelectionEvents = false;
			}
		}

		/// <summary>
		/// Changes caused by ApplyListSelection are ignored. A right-click push happens at once and
		/// a deferred push is still queued, so focus is also handed on.
		/// </summary>
		private void SortableVirtualListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!mIgnoreListViewSelectionEvents && mListSelection != null)
			{
				if (ImmediatelyFireSelectionChangeEvent)
				{
					try
					{
						mIgnoreConnectedSelectionEvents = true;
						mListSelection.SetSelectionByListView(this);
					}
					finally
					{
						mIgnoreConnectedSelectionEvents = false;
					}
				}
				if (!mDeferredSelectedIndexChangedCallbackPending)
				{
					mDeferredSelectedIndexChangedCallbackPending = true;
					BeginInvoke(new DeferredSelectedIndexChangedDelegate(DeferredSelectedIndexChanged));
				}
			}
		}
		#endregion

		#region Select All and Copy with column headers

		/// <summary>
		/// Builds tab-separated text: one header line of column titles, then one line per selected
		/// row in displayed order, with no newline after the last row. For example, columns Name
		/// and Time with no selection give "Name\tTime" plus a newline.
		/// </summary>
		public string GetSelectionText()
		{
			StringBuilder clipboardText = new StringBuilder(1024);
			for (int i = 0, numCols = Columns.Count; i < numCols; i++)
			{
				ColumnHeader col = Columns[i];
				clipboardText.Append(col.Text);
				if (i < numCols - 1)
				{
					clipboardText.Append("\t");
				}
			}
			clipboardText.Append(Environment.NewLine);

			// With a delegate and a connected selection, rows come from the connected selection.
			// They are mapped to list indices, sorted into display order, mapped back, and read as
			// single-line text.
			if (OptimizedGetColumnText != null && ConnectedSelection != null)
			{
				int numCols = Columns.Count;
				List<int> newSelectionIndices = ConnectedSelection.SelectionIndices;
				int numNewSelectedItems = newSelectionIndices.Count;
				for (int i = 0; i < numNewSelectedItems; i++)
				{
					newSelectionIndices[i] = GetListIndexFromDataIndex(newSelectionIndices[i]);
				}
				newSelectionIndices.Sort();
				for (int j = 0; j < numNewSelectedItems; j++)
				{
					int dataIndex = GetDataIndexFromListIndex(newSelectionIndices[j]);
					for (int i = 0; i < numCols; i++)
					{
						clipboardText.Append(OptimizedGetColumnText(i, dataIndex, true));
						if (i < numCols - 1)
						{
							clipboardText.Append("\t");
						}
					}
					if (j < numNewSelectedItems - 1)
					{
						clipboardText.Append(Environment.NewLine);
					}
				}
			}
			else
			{
				// Otherwise rows follow SelectedIndices, and each item is built through the base
				// event with its data index, which sorts and formats nothing.
				int numSelections = SelectedIndices.Count;
				for (int i = 0; i < numSelections; i++)
				{
					// Needed to wrap with GetVirtualItem for Virtual Mode
					ListViewItem item = GetVirtualItem(GetDataIndexFromListIndex(SelectedIndices[i]));

					int itemSubItemCount = item.SubItems.Count;
					for (int j = 0; j < itemSubItemCount; j++)
					{
						// Add the subitem text to the clipboard text.
						clipboardText.Append(item.SubItems[j].Text);

						// Add a tab if it isn't the last subitem.
						if (j < itemSubItemCount - 1)
						{
							clipboardText.Append("\t");
						}
					}
					// Add a carriage return and linefeed if it isn't the last item.
					if (i < numSelections - 1)
					{
						clipboardText.Append(Environment.NewLine);
					}
				}
			}
			return clipboardText.ToString();
		}

		#endregion

		#region Sortable columns
		/// <summary>
		/// Returns a cell's text for a data row; restrictToSingleLine is true when copying.
		/// </summary>
		public delegate string GetColumnText(int columnIndex, int itemIndex, bool restrictToSingleLine);

		// Indices of the sort icons in the image lists, in the order they are added.
		private const int ArrowUpImageIndex = 0;
		private const int ArrowDownImageIndex = 1;
		private const int SmallArrowUpImageIndex = 2;
		private const int SmallArrowDownImageIndex = 3;

		/// <summary>
		/// Fills both image lists with the four arrows in the order the index constants above
		/// expect. Both lists are filled, so an arrow has the same index whichever list the header
		/// uses.
		/// </summary>
		private void AddSortIcons()
		{
			Assembly executingAssembly = Assembly.GetCallingAssembly();
			var ascSortIconStream = executingAssembly.GetManifestResourceStream("Profiler.sort_arrow_up.ico");
			var descSortIconStream = executingAssembly.GetManifestResourceStream("Profiler.sort_arrow_down.ico");
			var smallAscSortIconStream = executingAssembly.GetManifestResourceStream("Profiler.small_sort_arrow_up.ico");
			var smallDescSortIconStream = executingAssembly.GetManifestResourceStream("Profiler.small_sort_arrow_down.ico");

			if (SmallImageList == null)
			{
				SmallImageList = new ImageList();
			}
			SmallImageList.Images.Add(new Bitmap(ascSortIconStream));
			SmallImageList.Images.Add(new Bitmap(descSortIconStream));
			SmallImageList.Images.Add(new Bitmap(smallAscSortIconStream));
			SmallImageList.Images.Add(new Bitmap(smallDescSortIconStream));

			if (LargeImageList == null)
			{
				LargeImageList = new ImageList();
			}
			// Each stream was read to its end above.
			ascSortIconStream.Position = descSortIconStream.Position = smallAscSortIconStream.Position = smallDescSortIconStream.Position = 0;
			LargeImageList.Images.Add(new Bitmap(ascSortIconStream));
			LargeImageList.Images.Add(new Bitmap(descSortIconStream));
			LargeImageList.Images.Add(new Bitmap(smallAscSortIconStream));
			LargeImageList.Images.Add(new Bitmap(smallDescSortIconStream));
		}

		/// <summary>
		/// Overwrites any earlier sort type for the same column; None turns off sorting for that
		/// column.
		/// </summary>
		public void SetColumnSortType(int column, ListViewColumnSortType sortType)
		{
			mColumnSortTypes[column] = sortType;
		}

		/// <summary>
		/// Clicking a column sorts ascending, then descending, then removes sorting. A different
		/// column starts ascending and keeps the old sorter as its tie-breaker.
		/// </summary>
		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			int column = e.Column;

			ListViewColumnSortType columnSortType = ListViewColumnSortType.String;
			if (mColumnSortTypes.ContainsKey(column))
			{
				columnSortType = mColumnSortTypes[column];
			}

			ListViewItemComparer oldSorter = ListViewItemSorter as ListViewItemComparer;
			ListViewItemComparer comparer;
			if (columnSortType == ListViewColumnSortType.None)
			{
				comparer = null;
			}
			else if (oldSorter != null && oldSorter.Column == column)
			{
				// Only the third click on the same column drops the sorter, and with it the whole
				// tie-breaker chain.
				if (oldSorter.Ascending)
				{
					comparer = new ListViewItemComparer(e.Column, false, columnSortType);
				}
				else
				{
					comparer = null;
				}
			}
			else
			{
				comparer = new ListViewItemComparer(e.Column, true, columnSortType);
			}
			ListViewItemSorter = comparer;
			if (comparer != null)
			{
				// Chaining the old sorter lets ties on the new column fall back to the previous
				// order; CompareIndices walks this chain.
				comparer.PreviousSorter = oldSorter;
			}

			// The selection is saved before the maps are re-sorted and restored after, so the same
			// data rows stay selected at their new positions.
			UpdateColumnHeaderSortingIcons();
			SaveSelection();
			SortIndices();
			RestoreSelection(true);

			Invalidate();

			base.OnColumnClick(e);
		}

		/// <summary>
		/// Clears every header image, then walks the sorter chain. The primary sorter gets a large
		/// arrow and each earlier sorter a small one, each written to its column in chain order.
		/// </summary>
		private void UpdateColumnHeaderSortingIcons()
		{
			for (int i = 0; i < Columns.Count; i++)
			{
				SetColumnHeaderImage(i, -1);
			}

			ListViewItemComparer comparer = ListViewItemSorter as ListViewItemComparer;
			bool isFirst = true;
			while (comparer != null)
			{
				ColumnHeader column = Columns[comparer.Column];
				int imageIndex;
				if (isFirst)
				{
					if (comparer.Ascending)
					{
						imageIndex = ArrowUpImageIndex;
					}
					else
					{
						imageIndex = ArrowDownImageIndex;
					}
					isFirst = false;
				}
				else
				{
					if (comparer.Ascending)
					{
						imageIndex = SmallArrowUpImageIndex;
					}
					else
					{
						imageIndex = SmallArrowDownImageIndex;
					}
				}
				SetColumnHeaderImage(comparer.Column, imageIndex);
				comparer = comparer.PreviousSorter;
			}
		}

		#endregion

		#region Virtual mode and sorting

		/// <summary>
		/// Handlers of RetrieveVirtualItem receive data indices rather than display positions, so
		/// they never need to know the sort order.
		/// </summary>
		protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
		{
			// While the base control guards against reentrancy, a blank item with one empty slot
			// per column is returned and no handler is called.
			if (mProfilerBaseControl != null && mProfilerBaseControl.GuardAgainstReentrancy)
			{
				// During mouse movements & toolTips - we can get new ListViewItems created.
				// Give it an empty item.
				e.Item = new ListViewItem();
				for (int i = 1; i <= Columns.Count - 1; i++)
				{
					e.Item.SubItems.Add(new ListViewItem.ListViewSubItem());
				}
				return;
			}

			// Always initialize the item to the Item comparer's index (itemIndex).
			// The ItemIndex values get absorbed into the comparer via calls to GetDataIndexFromListIndex
			// If you wish to change the visual ordering, change the compare function.
			int itemIndex = e.ItemIndex;
			// A separate event args object carries the data index; its item is then copied back
			// into the list's request.
			RetrieveVirtualItemEventArgs virtualItem = new RetrieveVirtualItemEventArgs(GetDataIndexFromListIndex(itemIndex));

			base.OnRetrieveVirtualItem(virtualItem);

			e.Item = virtualItem.Item;
		}

		/// <summary>
		/// Throws IndexOutOfRangeException for an index outside 0..VirtualListSize-1.
		/// </summary>
		public int GetDataIndexFromListIndex(int listIndex)
		{
			return mDataIndicesByListPosition[listIndex];
		}

		/// <summary>
		/// Same range rule as above, for data indices.
		/// </summary>
		public int GetListIndexFromDataIndex(int dataIndex)
		{
			return mListIndicesByDataPosition[dataIndex];
		}

		/// <summary>
		/// Builds an item for a data index through the base event, bypassing the list-to-data
		/// mapping in OnRetrieveVirtualItem.
		/// </summary>
		private ListViewItem GetVirtualItem(int itemIndex)
		{
			RetrieveVirtualItemEventArgs virtualItem = new RetrieveVirtualItemEventArgs(itemIndex);

			base.OnRetrieveVirtualItem(virtualItem);

			return virtualItem.Item;
		}

		/// <summary>
		/// Compares two data indices; with no sorter the smaller data index comes first, which
		/// keeps the data order.
		/// </summary>
		private int CompareIndices(int x, int y)
		{
			ListViewItemComparer currentSorter = ListViewItemSorter as ListViewItemComparer;
			if (currentSorter == null)
			{
				// Default behavior - order by data index, will order the rows in the original order.
				if (x > y)
				{
					return 1;
				}
				if (x < y)
				{
					return -1;
				}
				return 0;
			}

			return CompareIndices(x, y, currentSorter);
		}

		/// <summary>
		/// Compares by the sorter's column text, from the delegate when it is set or else from full
		/// virtual items. A tie falls through to each earlier sorter in turn; a tie on the last one
		/// returns 0.
		/// </summary>
		private int CompareIndices(int x, int y, ListViewItemComparer currentSorter)
		{
			// This is how we tell which item is greater or lesser
			int result;
			if (OptimizedGetColumnText != null)
			{
				int column = currentSorter.Column;
				result = currentSorter.CompareText(OptimizedGetColumnText(column, x, false), OptimizedGetColumnText(column, y, false));
			}
			else
			{
				result = currentSorter.Compare(GetVirtualItem(x), GetVirtualItem(y));
			}

			// If we get a tie in one of the sorts, there might be another sorting criteria to use.
			if (result == 0 && currentSorter.PreviousSorter != null)
			{
				return CompareIndices(x, y, currentSorter.PreviousSorter);
			}

			// Use return value for final result
			return result;
		}

		/// <summary>
		/// Re-sorts the display order and rebuilds the inverse map.
		/// </summary>
		internal void SortIndices()
		{
			// Sorts data indices in place using CompareIndices.
			Array.Sort(mDataIndicesByListPosition, CompareIndices);
			int numIndices = mDataIndicesByListPosition.Length;
			mListIndicesByDataPosition = new int[numIndices];
			// Example: a sorted map [2,0,1] gives the inverse [1,2,0], since data row 2 is shown
			// first.
			for (int indexPos = 0; indexPos < numIndices; ++indexPos)
			{
				mListIndicesByDataPosition[mDataIndicesByListPosition[indexPos]] = indexPos;
			}
		}

		/// <summary>
		/// Records the current selection and focus in mSavedSelection.
		/// </summary>
		private void SaveSelection()
		{
			mSavedSelection.SetSelectionByListView(this);
			mSavedSelection.SetFocusByListView(this);
		}

		/// <summary>
		/// Saved entries are first checked against the current VirtualListSize, then applied. Focus
		/// is restored without scrolling to it.
		/// </summary>
		private void RestoreSelection(bool showSelection)
		{
			mSavedSelection.ValidateSelection(VirtualListSize);
			mSavedSelection.ValidateFocus(VirtualListSize);
			ApplyListSelection(mSavedSelection, showSelection);
			ApplyFocus(mSavedSelection, false);
		}

		/// <summary>
		/// Resets the map to the identity 0..n-1 and sorts it under the current sorter; n of 0
		/// gives empty maps.
		/// </summary>
		private void UpdateIndices(int newNumberOfIndices)
		{
			mDataIndicesByListPosition = new int[newNumberOfIndices];
			for (int i = 0; i < newNumberOfIndices; i++)
			{
				mDataIndicesByListPosition[i] = i;
			}

			SortIndices();
		}

		/// <summary>
		/// Rebuilds the index maps and resizes the list when the count changes or the caller says
		/// the data changed. The maps are always rebuilt before the base size is set, so rows
		/// requested at the new size can be mapped.
		/// </summary>
		public void SetVirtualListSize(int numberOfItems, bool dataChangedEvenIfNumberOfItemsDidNot)
		{
			if (base.VirtualListSize != numberOfItems || dataChangedEvenIfNumberOfItemsDidNot)
			{
				// Only need to save & restore selection if there are pre-existing items
				if (ListViewItemSorter != null)
				{
					// The selection is saved only under a sorter, since otherwise the list
					// positions of data rows do not move.
					SaveSelection();
				}
				UpdateIndices(numberOfItems);
				int focusIndexValidToRestore = -1;

				// When growing the list, move the focus to the top visible item if the last focused
				// item is not in view, and restore it after the size has been updated.
				if (numberOfItems > base.VirtualListSize && base.VirtualListSize > 0)
				{
					// Example: growing from 100 to 150 rows with focus on 5, top row 40 and 20
					// rows per page gives a window of 40..60. Focus is moved to 40 during the
					// resize and put back on 5 afterwards.
					focusIndexValidToRestore = LastFocusIndex;
					ListViewItem topItem = TopItem;
					if (topItem != null && focusIndexValidToRestore >= 0)
					{
						int topIndex = topItem.Index;
						int bottomIndex = topIndex + CountPerPage;
						// A focus already in view is left alone, and nothing is restored.
						if (focusIndexValidToRestore < topIndex || focusIndexValidToRestore > bottomIndex)
						{
							mUpdatingListViewFromConnectedFocus = true;
							FocusItem(topIndex, true);
							mUpdatingListViewFromConnectedFocus = false;
						}
						else
						{
							focusIndexValidToRestore = -1;
						}
					}
					else
					{
						focusIndexValidToRestore = -1;
					}
				}

				// A shrinking resize is wrapped so that an exception from the base setter does not
				// stop the method; growing is not wrapped.
				if (base.VirtualListSize > numberOfItems)
				{
					try
					{
						base.VirtualListSize = numberOfItems;
					}
					catch
					{
						// .Net ignores our attempts to update NT 4.0 List Views.  If it throws an error, keep going.
					}
				}
				else
				{
					base.VirtualListSize = numberOfItems;
				}

				// The focus is put back only when unsorted; under a sorter, RestoreSelection
				// restores the focus instead.
				if (focusIndexValidToRestore >= 0 && ListViewItemSorter == null)
				{
					mUpdatingListViewFromConnectedFocus = true;
					FocusItem(focusIndexValidToRestore, true);
					mUpdatingListViewFromConnectedFocus = false;
				}
				// This only needs to happen if there were items here in the first place.
				if (ListViewItemSorter != null)
				{
					RestoreSelection(false);
				}
			}
		}

		/// <summary>
		/// Hides the base property so every assignment goes through SetVirtualListSize and the
		/// index maps always match the list size.
		/// </summary>
		public int VirtualListSize
		{
			get
			{
				return base.VirtualListSize;
			}
			set
			{
				SetVirtualListSize(value, false);
			}
		}

		#endregion

		#region Sort Icons

		/// <summary>
		/// Sets or clears one column's header image. Nothing happens when the list has no header
		/// window.
		/// </summary>
		public void SetColumnHeaderImage(int colIndex, int imageIndex)
		{
			IntPtr pHeaderData = IntPtr.Zero;
			IntPtr pHeader = SendMessage((uint)ListViewMessages.LVM_GETHEADER, 0, 0);
			if (pHeader == IntPtr.Zero)
			{
				return;
			}
			try
			{
				HDITEM itemData = new HDITEM();
				// A negative image index writes a format with no image flag, which removes the
				// arrow.
				if (imageIndex < 0)
				{
					itemData.mask = 4;      // HDI_FORMAT = 4;
					itemData.fmt = 0x4000;  // HDF_OWNERDRAW = 0x4000
				}
				else
				{
					itemData.mask = 36;     // HDI_FORMAT:0x00000004 | HDI_IMAGE = 0x20;
					itemData.iImage = imageIndex;
					itemData.fmt = 0x5800;  // HDF_OWNERDRAW = 0x4000 | HDF_BITMAP_ON_RIGHT = 0x1000 | HDF_IMAGE = 0x0800;
				}
				// The header item is copied to unmanaged memory for the message and freed in
				// finally, even if sending fails.
				pHeaderData = Marshal.AllocHGlobal(Marshal.SizeOf(itemData));
				Marshal.StructureToPtr(itemData, pHeaderData, false);

				Win32.SendMessage(new HandleRef(this, pHeader), 4620, new IntPtr(colIndex), pHeaderData);
			}
			finally
			{
				if (pHeaderData != IntPtr.Zero)
				{
					Marshal.DestroyStructure(pHeaderData, typeof(HDITEM));
					Marshal.FreeHGlobal(pHeaderData);
				}
			}
		}

		#endregion

		#region Message processing and Focus management

		protected override void WndProc(ref Message m)
		{
			IntPtr a = new IntPtr(0);
			IntPtr b = new IntPtr(1);

			// When the list gains focus with no focused row, the connected selection's focused row
			// is focused before the base control handles the message.
			if (m.Msg == WM_SETFOCUS)
			{
				if (FocusedItem == null && Items.Count > 0 && ConnectedSelection != null)
				{
					int connectedFocusIndex = ConnectedSelection.FocusIndex;
					if (connectedFocusIndex >= 0)
					{
						FocusItem(GetListIndexFromDataIndex(connectedFocusIndex), true);
					}
				}
			}

			try
			{
				if (m.Msg == WM_RBUTTONDOWN)
				{
					// Depending on the specifics, you may not get selection changed events when you click on an already
					// selected item.  By hooking in to the button down message we can hit the processing code before .Net
					// and fire the selection changed event immediately.
					ImmediatelyFireSelectionChangeEvent = true;
				}
				// Within this call, SelectedIndexChanged can fire while
				// ImmediatelyFireSelectionChangeEvent is true; the flag is cleared in finally.
				base.WndProc(ref m);
			}
			finally
			{
				if (m.Msg == WM_RBUTTONDOWN)
				{
					ImmediatelyFireSelectionChangeEvent = false;
				}
			}

			// Reflected notifications are checked after base processing, for the moment an item
			// gains focus.
			if (m.Msg == OCM_NOTIFY)
			{
				if (m.LParam != IntPtr.Zero)
				{
					NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));

					if (nmhdr.code == LVN_ITEMCHANGING ||
					    nmhdr.code == LVN_ITEMCHANGED)
					{
						NMLISTVIEW message = (NMLISTVIEW)m.GetLParam(typeof(NMLISTVIEW));
						// Only a pure state change where the focused bit goes from clear to set
						// counts; losing focus and other state changes are ignored.
						if (message.uChanged == (uint)ListViewItemMask.LVIF_STATE &&
						    (message.uOldState & (uint)ListViewCallBackMask.LVIS_FOCUSED) == 0 &&
						    (message.uNewState & (uint)ListViewCallBackMask.LVIS_FOCUSED) != 0)
						{
							if (nmhdr.code == LVN_ITEMCHANGED)
							{
								OnFocusedItemChanged(message.iItem);
							}
							else
							{
								// For the changing notification, a nonzero result cancels the
								// change in the control, so a handler that sets Cancel keeps focus
								// where it was.
								CancelEventArgs e = new CancelEventArgs();
								OnFocusedItemChanging(message.iItem, e);
                                m.Result = e.Cancel ? b : a;
							}
						}
					}
				}
			}
			else if (m.Msg == WM_VSCROLL)
			{
				// Hack to fix a graphical problem where grid lines disappear.
				if (GridLines)
				{
					GridLines = false;
					GridLines = true;
				}
			}
		}

		protected virtual void OnFocusedItemChanging(int itemIndex, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Records the new focused row. Unless focus came from the connected selection, its data
		/// index is written there, with mUpdatingConnectedFocus set so that write does not come
		/// back.
		/// </summary>
		protected virtual void OnFocusedItemChanged(int itemIndex)
		{
			LastFocusIndex = itemIndex;
			if (!mUpdatingListViewFromConnectedFocus && mListSelection != null)
			{
				try
				{
					mUpdatingConnectedFocus = true;
					if (mListSelection != null)
					{
						mListSelection.FocusIndex = GetDataIndexFromListIndex(itemIndex);
					}
				}
				finally
				{
					mUpdatingConnectedFocus = false;
				}
			}
		}

		/// <summary>
		/// With a non-negative index, the focused bit is set or cleared on that row, and
		/// LastFocusIndex changes only when focusing. With a negative index, no item state is set:
		/// the callback mask is sent as 1 and then 0, and LastFocusIndex is reset to -1.
		/// </summary>
		public void FocusItem(int index, bool focused)
		{
			if (index < 0)
			{
				SendMessage((uint)ListViewMessages.LVM_SETCALLBACKMASK, 1, 0);
				SendMessage((uint)ListViewMessages.LVM_SETCALLBACKMASK, 0, 0);
				LastFocusIndex = -1;
			}
			else
			{
				if (focused)
				{
					LastFocusIndex = index;
				}
				uint state = (uint)(focused ? 1 : 0);
				SetItemState(index, state, (uint)ListViewCallBackMask.LVIS_FOCUSED);
			}
		}

		/// <summary>
		/// Changes only the bits named in mask on one item, by marshalling an item with the state
		/// flag and sending it to the control.
		/// </summary>
		private void SetItemState(int index, uint state, uint mask)
		{
			IntPtr pItem = IntPtr.Zero;
			try
			{
				LVITEM lvItem = new LVITEM();
				lvItem.mask = 8;    // LVIF_STATE = 0x0008;
				lvItem.iItem = index;
				lvItem.iSubItem = 0;
				lvItem.state = state;
				lvItem.stateMask = (uint)mask;

				pItem = Marshal.AllocHGlobal(Marshal.SizeOf(lvItem));
				Marshal.StructureToPtr(lvItem, pItem, false);

				if (pItem != IntPtr.Zero)
				{
					// We change the state by modifying the list and then sending a message.
					Win32.SendMessage(new HandleRef(this, Handle), (uint)ListViewMessages.LVM_SETITEMSTATE, new IntPtr(index), pItem);
				}
			}
			finally
			{
				// If memory has been allocated to pItem, free it
				if (pItem != IntPtr.Zero)
				{
					Marshal.DestroyStructure(pItem, typeof(LVITEM));
					Marshal.FreeHGlobal(pItem);
				}
			}
		}

		/// <summary>
		/// Number of rows that fit in the visible area, read from the control on each call.
		/// </summary>
		public int CountPerPage
		{
			get
			{
				return SendMessage((uint)ListViewMessages.LVM_GETCOUNTPERPAGE, 0, 0).ToInt32();
			}
		}

        #endregion

        #region Win32

		private const int WM_SETFOCUS = 0x0007;
		private const int WM_RBUTTONDOWN = 0x0204;
		private const int WM_VSCROLL = 0x0115;
		private const int OCM_NOTIFY = 0x204E;
		private const int LVN_ITEMCHANGING = -100;
		private const int LVN_ITEMCHANGED = -101;

        // Useful message wrapper
        private IntPtr SendMessage(uint message, int lParam, int wParam)
		{
			// Reading Handle creates the window if it does not exist yet.
			return Win32.SendMessage(new HandleRef(this, Handle), message, new IntPtr(lParam), new IntPtr(wParam));
		}

        #endregion
    }
}
