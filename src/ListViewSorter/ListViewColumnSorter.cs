using System;
using System.Collections;
using System.Windows.Forms;

namespace ListViewSorter
{
	/// <summary>
	/// This class is an implementation of the 'IComparer' interface for a specific listview column.
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		private int ColumnToSort;
		private SortOrder OrderOfSort;
		private CaseInsensitiveComparer ObjectCompare;

		/// <summary>
		/// Class constructor. Initializes various elements
		/// </summary>
		public ListViewColumnSorter()  {
			ColumnToSort = 0;
			OrderOfSort = SortOrder.None;
			// Initialize the CaseInsensitiveComparer object
			ObjectCompare = new CaseInsensitiveComparer();
		}
 

		/// <summary>
		/// This method is inherited from the IComparer interface. It compares the two objects passed using a
		/// case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y'
		/// and positive if 'x' is greater than 'y'
		/// "add..." is special cased and is greater than everything else.
		/// </returns>
		public int Compare(object x, object y) 
		{
			int compareResult;
			ListViewItem listviewX, listviewY;
	
			// Cast the objects to be compared to ListViewItem objects
			listviewX = (ListViewItem)x;
			listviewY = (ListViewItem)y;

			//Try and special case things, "add..." is always bottom.
			bool isAddRowX = (listviewX.Text == "add...");
			bool isAddRowY = (listviewY.Text == "add...");

			// "add..." sorts after every other item whatever the sort order.
			if (isAddRowX || isAddRowY)
			{
				if (!isAddRowX)
					return -1;
    
				if (!isAddRowY)
					return 1;
    
				return 0;	// If they are the same, they are both "add...".

			}
			else
			{
 
 				// Items lacking the sort column compare as equal instead of failing.
 				if (listviewX.SubItems.Count <= ColumnToSort || listviewY.SubItems.Count <= ColumnToSort)
					return 0;

				// Compare the two items
				compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

				// Calculate correct return value based on object comparison
				if (OrderOfSort == SortOrder.Ascending) {
					// Ascending sort is selected, return normal result of compare operation
					return compareResult;
				} else if (OrderOfSort == SortOrder.Descending) {
					// Descending sort is selected, return negative result of compare operation
					return (-compareResult);
				} else {
					// Return '0' to indicate they are equal
					return 0;
				}
			}
		}
		

		/// <summary>
		/// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
		/// </summary>
		public int SortColumn {
			set {
				ColumnToSort = value;
			}
			get {
				return ColumnToSort;
			}
		}
		


		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		public SortOrder Order {
			set {
				OrderOfSort = value;
			}
			get {
				return OrderOfSort;
			}
		}
	
	}
}
