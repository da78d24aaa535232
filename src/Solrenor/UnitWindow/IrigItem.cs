/*
 * Holds an index and a format string whose {0} is filled by a last digit and {1} by the index. For
 * example "A{0}{1} text" with digit '3' and index 2 gives "A32" from ShortString, which cuts at
 * the first space, and ToString puts "X" in place of the digit.
 */
using System;
using System.Collections.Generic;

namespace Solrenor.UnitWindow
{
    class IrigItem
    {
        string MyString;
        int MyIndex;
        char MyLastDigit = 'X';

        public int Index { get { return MyIndex; } }

        public char LastDigit { set { MyLastDigit = value; } }

        public string ShortString()
        {
            string full = string.Format(MyString, MyLastDigit, MyIndex);
            int i = full.IndexOf(' ');
            if (i > 0) { return full.Remove(i); }
            return full;
        }

        public override string ToString()
        {
            return string.Format(MyString, "X", MyIndex);
        }

        public IrigItem(int index, string text)
        {
            MyIndex = index;
            MyString = text;
        }
    }
}
