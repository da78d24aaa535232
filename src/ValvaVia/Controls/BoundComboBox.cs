/*
 * Shows one of several named lists of ListItem entries in a combo box, switching between them with
 * SetRange. MySelectedIndex works with each item's own Index rather than its position, so callers
 * keep stable ids across lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValvaVia.Controls 
{
    class BoundComboBox : ComboBox
    {
        #region Public Interface

        public void AddRange(string key, ListItem[] value)
        {
            // Dictionary.Add throws on a duplicate key. The first list added is shown straight
            // away.
            Data.Add(key, value);
            if (Data.Count == 1) SetRange(key);
        }

        public bool SetRange(string key)
        {
            if (Data.ContainsKey(key))
            {
                Items.Clear();
                Items.AddRange(Data[key]);
                SelectedIndex = 0;
                return true;
            }
            return false;
        }

        public int MySelectedIndex
        {
            get
            {
                int ind = SelectedIndex;
                if (ind == -1) return -1;
                // Returns the stored Index of the selected item, not its position in the list.
                return ((ListItem)Items[ind]).Index;
            }
            set
            {
                if (Items != null && Items.Count > 0)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (((ListItem)Items[i]).Index == value)
                        {
                            SelectedIndex = i;
                            return;
                        }
                    }
                    // When no item carries the requested Index, the first item is selected; on an
                    // empty list nothing changes.
                    SelectedIndex = 0;
                }
            }
        }

        Dictionary<string,ListItem[]> Data = new Dictionary<string,ListItem[]>();

        #endregion
    }

    class ListItem
    {
        public int Index { get { return MyIndex; } }
        int MyIndex = -1;
        string MyName = "";

        public ListItem(string name, int index) 
        { 
            MyName = name;
            MyIndex = index;
        }

        /// <summary>
        /// The combo box shows this text; a null name displays as empty.
        /// </summary>
        public override string ToString()
        {
            if (MyName == null) return "";
            else return MyName;
        }
    }
}
