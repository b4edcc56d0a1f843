using System;
using System.Collections.Generic;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Abstract base class for making working with list selections more type-independent.  Controls
	/// can use ListSelection to control their appearance and behavior.
	/// </summary>
	internal abstract class ListSelection
	{
		public Changed SelectionChanged;
		public Changed FocusChanged;
		public Changed SelectionOrFocusChanged;

		/// <summary>
		/// A delegate for referencing methods that take no arguments and return void.
		/// </summary>
		public delegate void Changed();

		public abstract List<int> SelectionIndices { get; set; }
		public abstract int Count { get; }
		public abstract void ClearSelection();
		public abstract void ClearSelectionAndFocus();
		public abstract int FocusIndex { get; set; }
		public abstract void BeginChange();
		public abstract void EndChange();
		public abstract void EndChange(bool forceSelectionChangeEvent, bool forceFocusChangeEvent);
		public abstract bool IsSelected(int index);
		public abstract void ToggleItemSelection(int index);
		public abstract void SelectItem(int index);
		public abstract void DeselectItem(int index);
		public abstract void SelectAll();
		public abstract bool CanSelectAll { get; }
		public abstract void SetFocusToSelection();

		/// <summary>
		/// Updates the selection to equal the current selection in the specified list view.
		/// </summary>
		/// <param name="listView">List view whose selection should be used to update this selection.</param>
		internal void SetSelectionByListView(SortableVirtualListView listView)
		{
			// Goes through the SelectionIndices setter, so the indices are validated, sorted and
			// deduplicated, and an event is raised only when they differ.
			this.SelectionIndices = listView.GetSelectedDataIndices();
		}

		/// <summary>
		/// Sets the focus to the specified list view's focused item.
		/// </summary>
		/// <param name="listView">List view whose focused item should be used to update this selection.</param>
		internal void SetFocusByListView(SortableVirtualListView listView)
		{
			this.FocusIndex = listView.LastFocusDataIndex;
		}

		/// <summary>
		/// Sorts a list of indices and removes duplicate indices from it.
		/// </summary>
		/// <param name="list">List to clean.</param>
		public static void Clean(List<int> list)
		{
			// Sorting first puts duplicates next to each other; the backward loop removes them
			// without shifting indices still to be checked. Example: {3,1,3} becomes {1,3}.
			list.Sort();
			for (int i = list.Count - 1; i > 0; i--)
			{
				if (list[i] == list[i - 1])
				{
					list.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// This class encapsulates a single selection use case in a list of ListItems.
	/// The selection is internally stored as a list of sorted indices into the list.
	/// Changing the list itself does not automatically change the selection; i.e., if a selected
	/// item is removed, its index is still retained and may go out of bounds, unless ValidateSelection or
	/// ValidateFocus are explicitly called to inform ListSelection of the list change.
	/// </summary>
	/// <typeparam name="T">The type of object contained by the list whose selection is to be represented.</typeparam>
	internal class ListSelection<T> : ListSelection where T : class
	{
		/// <summary>
		/// A delegate for referencing functions that return a list of items and take no parameters.
		/// </summary>
		/// <returns>Returns the items in the list.</returns>
		public delegate List<T> GetDataList();

		GetDataList mGetDataList;
		int mFocusIndex = -1;
		List<int> mSelectionIndices = new List<int>();
		/// <summary>
		/// Set when an event is raised during a batch, so EndChange can fire it once the outermost
		/// batch closes.
		/// </summary>
		bool mPostponedFocusChangedEvent = false;
		bool mPostponedSelectionChangedEvent = false;
		int mBatchChangeNestingLevel = 0;

		public ListSelection(GetDataList getDataList)
		{
			this.mGetDataList = getDataList;
		}

		public override void SelectAll()
		{
			var indices = new List<int>();
			var listSize = DataListSize;
			for (int i = 0; i < listSize; i++)
			{
				indices.Add(i);
			}
			SelectionIndices = indices;
		}

		public override bool CanSelectAll
		{
			get
			{
				return DataListSize > 0;
			}
		}

		public int DataListSize
		{
			get
			{
				if (mGetDataList == null)
				{
					// -1 means no data source is attached, so CanSelectAll is false and SelectAll
					// selects nothing.
					return -1;
				}
				else
				{
					return mGetDataList().Count;
				}
			}
		}

		public override int FocusIndex
		{
			get
			{
				return mFocusIndex;
			}
			set
			{
				if (mGetDataList != null)
				{
					// Only indices past the end are clamped, to the last item; -1 and other
					// negatives pass through unchanged.
					value = ValidateIndex(value, mGetDataList().Count);
				}
				if (value != mFocusIndex)
				{
					mFocusIndex = value;
					FireFocusChanged();
				}
			}
		}

		public override void ClearSelection()
		{
			this.SelectionIndices = new List<int>();
		}

		public override void ClearSelectionAndFocus()
		{
			// The batch makes the selection and focus events fire together in EndChange, not one
			// at a time in between.
			BeginChange();
			try
			{
				ClearSelection();
				FocusIndex = -1;
			}
			finally
			{
				EndChange();
			}
		}

		/// <summary>
		/// Raises the focus changed event, or postpones it while a batch change is in progress.
		/// </summary>
		void FireFocusChanged()
		{
			if (mBatchChangeNestingLevel > 0)
			{
				mPostponedFocusChangedEvent = true;
				return;
			}

			// Clearing the flag keeps EndChange from raising this event a second time.
			mPostponedFocusChangedEvent = false;
			if (FocusChanged != null)
			{
				FocusChanged();
			}
			if (SelectionOrFocusChanged != null)
			{
				SelectionOrFocusChanged();
			}
		}

		/// <summary>
		/// Raises the selection changed event, or postpones it while a batch change is in progress.
		/// </summary>
		void FireSelectionChanged()
		{
			if (mBatchChangeNestingLevel > 0)
			{
				mPostponedSelectionChangedEvent = true;
				return;
			}

			mPostponedSelectionChangedEvent = false;
			if (SelectionChanged != null)
			{
				SelectionChanged();
			}
			if (SelectionOrFocusChanged != null)
			{
				SelectionOrFocusChanged();
			}
		}

		public override void BeginChange()
		{
			mBatchChangeNestingLevel++;
		}

		public override void EndChange(bool forceSelectionChangeEvent, bool forceFocusChangeEvent)
		{
			mPostponedSelectionChangedEvent |= forceSelectionChangeEvent;
			mPostponedFocusChangedEvent |= forceFocusChangeEvent;
			EndChange();
		}

		public override void EndChange()
		{
			// Only the outermost EndChange fires the postponed events. Calls must pair with
			// BeginChange; an extra EndChange drives the level below zero.
			--mBatchChangeNestingLevel;
			if (mBatchChangeNestingLevel < 1)
			{
				if (mPostponedSelectionChangedEvent)
				{
					// Selection is raised before focus, so handlers see the new selection when
					// focus arrives.
					FireSelectionChanged();
				}
				if (mPostponedFocusChangedEvent)
				{
					FireFocusChanged();
				}
			}
		}

		public T FocusItem
		{
			get
			{
				int i = FocusIndex;
				if (i < 0)
				{
					return null;
				}
				else if (i >= mGetDataList().Count)
				{
					return null;
				}
				else
				{
					return mGetDataList()[i];
				}
			}
			set
			{
				List<T> list = mGetDataList();
				int c = list.Count;

				if (value == null)
				{
					// Null or an item not in the list clears the focus.
					this.FocusIndex = -1;
					return;
				}

				object target = value;
				for (int i = 0; i < c; i++)
				{
					// Matches by reference, not Equals, so an equal but distinct object is not
					// found.
					if (target == list[i])
					{
						this.FocusIndex = i;
						return;
					}
				}

				this.FocusIndex = -1;
			}
		}

		public void ValidateFocus(int listSize)
		{
			this.FocusIndex = ValidateIndex(this.FocusIndex, listSize);
		}

		private static int ValidateIndex(int focusIndex, int listSize)
		{
			// Same clamp as the FocusIndex setter. Example: focus 7 with listSize 5 becomes 4.
			// With listSize 0 the result is -1.
			if (focusIndex >= 0 && focusIndex >= listSize)
			{
				focusIndex = listSize - 1;
			}
			return focusIndex;
		}

		public void ValidateSelection(int listSize)
		{
			this.SelectionIndices = ValidateSelection(this.SelectionIndices, listSize);
		}

		private static List<int> ValidateSelection(List<int> selectedIndices, int listSize)
		{
			List<int> newSelectedIndices = CloneList(selectedIndices);
			// Removes only indices at or past listSize; iterating backward keeps RemoveAt from
			// skipping entries.
			for (int i = newSelectedIndices.Count - 1; i >= 0; i--)
			{
				if (newSelectedIndices[i] >= listSize)
				{
					newSelectedIndices.RemoveAt(i);
				}
			}
			return newSelectedIndices;
		}

		private static List<ElementType> CloneList<ElementType>(List<ElementType> list)
		{
			List<ElementType> clone = new List<ElementType>();
			clone.AddRange(list);
			return clone;
		}

		/// <summary>
		/// Gets the total number of items in the selection.
		/// </summary>
		public override int Count
		{
			get
			{
				return mSelectionIndices.Count;
			}
		}

		/// <summary>
		/// Gets or sets the indices that should be considered selected.
		/// </summary>
		public override List<int> SelectionIndices
		{
			get
			{
				// Returns a copy, so callers cannot change the selection without going through the
				// setter and its events.
				return CloneList(mSelectionIndices);
			}
			set
			{
				List<int> localClone;
				if (this.mGetDataList != null)
				{
					localClone = ValidateSelection(value, this.mGetDataList().Count);
				}
				else
				{
					localClone = CloneList(value);
				}
				Clean(localClone);

				// Skips the event when the cleaned list equals the current one; this comparison
				// depends on both lists being sorted.
				if (IntListsAreIdentical(this.mSelectionIndices, localClone))
				{
					return;
				}

				this.mSelectionIndices = localClone;
				FireSelectionChanged();
			}
		}

		/// <summary>
		/// Returns whether or not an item is selected.
		/// </summary>
		/// <param name="index">Index of the item to check.</param>
		/// <returns><b>true</b> if the specified index is selected.</returns>
		public override bool IsSelected(int index)
		{
			// BinarySearch depends on mSelectionIndices being kept sorted; the setter and the
			// insertions at ~i keep it that way.
			return mSelectionIndices.BinarySearch(index) >= 0;
		}

		/// <summary>
		/// Selects or deselects an item, depending on whether it's currently selected or not.
		/// </summary>
		/// <param name="index">The index to select or deselect.</param>
		public override void ToggleItemSelection(int index)
		{
			// binary search for item
			int i = mSelectionIndices.BinarySearch(index);
			if (i >= 0)
			{
				// item found so remove it
				mSelectionIndices.RemoveAt(i);
			}
			else
			{
				// item not found so insert it
				mSelectionIndices.Insert(~i, index);
			}

			// These single-item edits are not range-checked against the data list; bad indices are
			// dropped only by ValidateSelection or SelectedItems.
			FireSelectionChanged();
		}

		public override void SetFocusToSelection()
		{
			if (mSelectionIndices.Count == 0)
			{
				FocusIndex = -1;
			}
			else
			{
				FocusIndex = mSelectionIndices[0];
			}
		}

		/// <summary>
		/// Adds an item to the selection if it's not already selected.
		/// </summary>
		/// <param name="index">The item to select.</param>
		public override void SelectItem(int index)
		{
			int i = mSelectionIndices.BinarySearch(index);
			if (i < 0)
			{
				mSelectionIndices.Insert(~i, index);
				FireSelectionChanged();
			}
		}

		/// <summary>
		/// Deselects an item if it is selected in the current selection.
		/// </summary>
		/// <param name="index">The index to deselect.</param>
		public override void DeselectItem(int index)
		{
			int i = mSelectionIndices.BinarySearch(index);
			if (i >= 0)
			{
				mSelectionIndices.RemoveAt(i);
				FireSelectionChanged();
			}
		}

		/// <summary>
		/// Gets or sets all of the items that correspond to indices in the
		/// current selection.
		/// </summary>
		public List<T> SelectedItems
		{
			get
			{
				List<T> selItems = new List<T>();
				List<T> dataList = mGetDataList();
				// Indices past the end of the current data list are skipped rather than indexed.
				List<int> indices = ValidateSelection(mSelectionIndices, dataList.Count);

				foreach (int index in indices)
				{
					selItems.Add(dataList[index]);
				}
				return selItems;
			}
			set 
			{
				List<int> indices = new List<int>();
				List<T> dataList = mGetDataList();
				int thisCount = dataList.Count;

				// A single forward pass assumes value is in the same order as the data list. Any
				// item out of order or missing stops later items from matching.
				for (int thisIndex = 0, targetIndex = 0, targetCount = value.Count;
					thisIndex < thisCount && targetIndex < targetCount;
					thisIndex++)
				{
					if (dataList[thisIndex] == value[targetIndex])
					{
						indices.Add(thisIndex);
						targetIndex++;
					}
				}
				this.SelectionIndices = indices;
			}
		}

		/// <summary>
		/// Returns whether two index-sorted lists of indices contain the same set of items.
		/// </summary>
		/// <param name="listA">One set of indices to compare.</param>
		/// <param name="listB">The other set of indices to compare.</param>
		private static bool IntListsAreIdentical(List<int> listA, List<int> listB)
		{
			if (listA.Count != listB.Count)
			{
				return false;
			}

			int len = listA.Count;
			for (int i = 0; i < len; i++)
			{
				if (listA[i] != listB[i])
				{
					return false;
				}
			}

			return true;
		}

		public List<T> DataList
		{
			get
			{
				return mGetDataList();
			}
		}
	}
}
