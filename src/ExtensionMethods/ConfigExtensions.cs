/*
 * Extension helpers for comparing arrays element by element with EqualityComparer<T>.Default,
 * setting single Windows Forms control properties, adding list view items and finding characters
 * by predicate. The whole-array Compare checks nulls and lengths, then hands the element loop to
 * the offset overload with offset 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ExtensionMethods
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// Compare two whole arrays item by item
        /// </summary>
        public static bool Compare<T>(this T[] c, T[] c2)
        {
            // Two nulls compare equal and one null does not; otherwise lengths must match before
            // the elements are compared.
            return (c == null || c2 == null) ? c == c2 : c.Length == c2.Length && c.Compare(c2, 0);
        }

        public static void ControlVisible(this Control c, bool visible) { c.Visible = visible; }

        public static void ControlEnabled(this Control c, bool enabled) { c.Enabled = enabled; }

        /// <summary>
        /// The bool is stored boxed in Tag, replacing whatever object Tag held.
        /// </summary>
        public static void ControlTag(this Control c, bool tag) { c.Tag = tag; }

        public static void ControlText(this Control c, string text) { c.Text = text; }

        public static void AddItem(this ListView list, ListViewItem item) { list.Items.Add(item); }

        /// <summary>
        /// Compare an array section against another array section
        /// </summary>
        public static bool Compare<T>(this T[] c, T[] c2, int offset)
        {
            if (c2 == null && c == null) { return true; }
            if (c2 == null || c == null) { return false; }

            // Requires c2 to hold all of c from offset onward, so an empty c matches any non-null
            // c2 when offset is at most c2.Length.
            if (c2.Length < (offset + c.Length)) { return false; }

            for (int i = 0; i < c.Length; i++)
            {
                // Example: c {2,3}, c2 {1,2,3}, offset 1 compares 2 with c2[1] and 3 with c2[2],
                // giving true.
                if (!EqualityComparer<T>.Default.Equals(c[i], c2[offset + i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Compare one array with upto some limit of items from another array
        /// </summary>
        public static bool Compare<T>(this T[] c, T[] c2, int offset, int max)
        {
            // Only the first max items of c are compared; a max of zero or less skips the loop and
            // returns true.
            if (max > c.Length) { return false; }
            if (max + offset > c2.Length) { return false; }

            for (int i = 0; i < max; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(c[i], c2[offset + i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Returns the zero-based position of the first character the predicate accepts, or -1 when
        /// none does or the string is empty.
        /// </summary>
        public static int IndexOf(this string source, Func<char, bool> predicate)
        {
            int c = 0;
            foreach (char chr in source)
            {
                if (predicate(chr))
                {
                    return c;
                }
                c++;
            }
            return -1;
        }
    }
}
