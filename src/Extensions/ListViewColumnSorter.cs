using System.Collections;
using System.Windows.Forms;

namespace Extensions
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            int compareResult;
            System.Windows.Forms.ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (System.Windows.Forms.ListViewItem)x;
            // Both arguments must be ListViewItem, or the cast throws InvalidCastException.
            listviewY = (System.Windows.Forms.ListViewItem)y;

            // The placeholder row is recognised by exact, case-sensitive text.
            bool ix = listviewX.Text == "add...";
            bool iy = listviewY.Text == "add...";
            
            // The "add..." row always sorts after every other row, whatever Order is, so it stays
            // last even in a descending sort. Two "add..." rows compare equal. Other rows compare
            // their SortColumn subitems case-insensitively. SortColumn must be a valid subitem
            // index for both rows, or indexing throws. With Order None they compare equal.
            if (ix || iy)
            {
                // Only y is the "add..." row, so x goes before it.
                if (!ix)
                    return -1;
                // Only x is the "add..." row, so x goes after y.
                if (!iy)
                    return 1;
                else
                    return 0;
            }
            else
            {
                // Compare the two items
                compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

                // Calculate correct return value based on object comparison
                if (OrderOfSort == System.Windows.Forms.SortOrder.Ascending)
                {
                    // Ascending sort is selected, return normal result of compare operation
                    return compareResult;
                }
                else if (OrderOfSort == System.Windows.Forms.SortOrder.Descending)
                {
                    // Descending sort is selected, return negative result of compare operation
                    return (-compareResult);
                }
                else
                {
                    // Return '0' to indicate they are equal
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            set
            {
                // Changing the column does not re-sort the list. The caller must call
                // ListView.Sort afterwards.
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public System.Windows.Forms.SortOrder Order
        {
            set
            {
                // Setting Order to None makes all ordinary rows compare equal, and only the
                // "add..." row still moves to the end.
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }
    }
}
