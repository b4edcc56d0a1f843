using System;
using System.Windows.Forms;
using System.Globalization;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Used by the OperationLog and OperationTable controls for column sorting functionality.
	/// </summary>
	class ListViewItemComparer : System.Collections.IComparer
	{
		/// <summary>
		/// Index into each ListViewItem's SubItems; it must be in range for every item compared, or
		/// Compare throws.
		/// </summary>
		public int Column;
		public ListViewColumnSortType SortType;

		/// <summary>
		/// This must be set each time Column is set to keep tiebreakers from
		/// being sorted after new sortings above them.
		/// </summary>
		ListViewItemComparer mPreviousSorter;
		public ListViewItemComparer PreviousSorter
		{
			get
			{
				return mPreviousSorter;
			}
			set
			{
				mPreviousSorter = value;
				// Setting a previous sorter on the same column would otherwise leave a stale
				// tiebreaker for the column now being sorted.
				RemovePreviousSortersForTheSameColumn();
			}
		}

		/// <summary>
		/// Removes any sorting levels that have the same sorted column as this particular comparer.
		/// </summary>
		public void RemovePreviousSortersForTheSameColumn()
		{
			ListViewItemComparer dupe = this;
			while (dupe != null)
			{
				// Unlinks the node instead of advancing, so two adjacent matches for this column
				// are both removed.
				if (dupe.mPreviousSorter != null && dupe.mPreviousSorter.Column == this.Column)
				{
					dupe.mPreviousSorter = dupe.mPreviousSorter.mPreviousSorter;
				}
				else
				{
					dupe = dupe.mPreviousSorter;
				}
			}
		}

		/// <summary>
		/// Determines whether an ascending or descending sorting is
		/// desired for the current column.
		/// </summary>
		public bool Ascending = true;

		/// <summary>
		/// Constructs a ListViewItemComparer.
		/// </summary>
		/// <param name="column">Which column is to be sorted.</param>
		/// <param name="ascending">Whether to sort ascending/descending alphabetically (string methods).</param>
		/// <param name="sortType">How to sort the items in the column (alphanumeric, number, time, etc.)</param>
		public ListViewItemComparer(int column, bool ascending, ListViewColumnSortType sortType)
		{
			this.Column = column;
			this.Ascending = ascending;
			this.SortType = sortType;
		}

		#region IComparer Members

		/// <summary>
		/// Compares ListItem(x) with ListItem(y) using the column and ascending/descending setting specified
		/// in the constructor, and returns a value based upon its accompanying string comparison.
		/// </summary>
		/// <param name="x">Object representing ListItem</param>
		/// <param name="y">Object representing ListItem</param>
		/// <returns>A value based upon the results of comparing the SubItems of items ListItem x and ListItem y.</returns>
		public int Compare(object x, object y)
		{
			return CompareText(((ListViewItem)x).SubItems[Column].Text, ((ListViewItem)y).SubItems[Column].Text);
		}

		private static bool ParseNumber(ListViewColumnSortType sortType, string text, out double number)
		{
			if (sortType == ListViewColumnSortType.Percent)
			{
				// Strips every "%" so that "12.5%" parses as 12.5.
				text = text.Replace("%", "");
			}
			else if (sortType == ListViewColumnSortType.Hexadecimal)
			{
				// Only a "0x" prefix is stripped; with "0X" or trailing text, TryParse fails and
				// the cell falls back to a string comparison.
				text = text.Replace("0x", "");
			}

			if (text == string.Empty)
			{
				// Empty cells parse as negative infinity so they sort before every number in
				// ascending order.
				number = Double.NegativeInfinity;
			}
			else if (sortType == ListViewColumnSortType.Hexadecimal)
			{
				int num_int;
				if (Int32.TryParse(text, NumberStyles.HexNumber, null, out num_int))
				{
					number = num_int;
				}
				else
				{
					number = 0.0;
					return false;
				}
			}
			else if (!Double.TryParse(text, out number))
			{
				return false;
			}

			return true;
		}

		public int CompareText(string x, string y)
		{
			// Swapping the operands reverses the order for descending sorts without touching the
			// comparison logic below.
			if (!this.Ascending)
			{
				string temp = x;
				x = y;
				y = temp;
			}

			if (SortType == ListViewColumnSortType.String)
				return String.Compare(x, y);

			double x_val, y_val;
			if (ParseNumber(SortType, x, out x_val) && ParseNumber(SortType, y, out y_val))
			{
				if (x_val > y_val)
					return 1;
				if (x_val < y_val)
					return -1;
				return 0;
			}

			// If either cell is not numeric, both are compared as strings, so mixed columns still
			// get a stable textual order.
			return string.Compare(x, y);
		}

		#endregion
	}
}
