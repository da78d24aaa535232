/*
 * Tracks which named values currently differ from their starting value. ChangeDetect keeps one
 * ChangeDetectItem per changed name, and Add both records a change and forgets it once the value
 * returns to its start, so Count is the number of outstanding changes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValvaVia
{
    class ChangeDetectItem
    {
        public ChangeDetectItem(string oldValue, string newValue)
        {
            MyOldValue = oldValue;
            MyNewValue = newValue;
        }

        public string OldValue
        {
            set { MyOldValue = value; }
        }
        public string NewValue
        {
            set { MyNewValue = value; }
        }

        /// <summary>
        /// True when both strings are equal, including when both are null.
        /// </summary>
        public bool Equal
        {
            get
            { return MyOldValue == MyNewValue; }
        }

        private string MyOldValue;
        private string MyNewValue;

    }


    class ChangeDetect
    {
        public bool Contains(string name)
        {
            return MyList.ContainsKey(name);
        }

        public int Count
        {
            get
            {
                return MyList.Count;
            }
        }

        /// <summary>
        /// A differing pair stores or replaces the entry, overwriting its old value as well; an
        /// equal pair removes any entry for name. The result tells whether any change is still
        /// pending.
        /// </summary>
        public bool Add(string name, string from, string too)
        {
            ChangeDetectItem myEntry;
            if (MyList.ContainsKey(name))
            {
                myEntry = MyList[name];
                if (from != too)
                {
                    myEntry.OldValue = from;
                    myEntry.NewValue = too;
                    MyList[name] = myEntry;
                }
                else
                {
                    MyList.Remove(name);
                }
            }
            else
            {
                if (from != too)
                {
                    myEntry = new ChangeDetectItem(from, too);
                    MyList.Add(name, myEntry);
                }
            }

            return MyList.Count != 0;
        }

        public void Clear()
        {
            MyList.Clear();
        }

        private Dictionary<string, ChangeDetectItem> MyList = new Dictionary<string, ChangeDetectItem>();
    }
}
