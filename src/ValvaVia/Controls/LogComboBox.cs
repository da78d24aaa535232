using System;
using System.Windows.Forms;

namespace ValvaVia.Controls
{
    /// <summary>
    /// A list of intervals that are powers of two seconds, 2^min to 2^max, chosen by their log2
    /// exponent. Value reads and writes the exponent; 127 stands for no value and selects nothing.
    /// </summary>
    class LogComboBox : ComboBox
    {
        #region Public Interface

        /// <summary>
        /// Fills the list with one entry per exponent from minExp to maxExp. The current Value is
        /// kept if the new range still holds it.
        /// </summary>
        public void SetLogRange(int minExp, int maxExp)
        {
            int value = Value;
            MyMin = minExp;
            MyMax = maxExp;
            Items.Clear();
            for (int exp = minExp; exp <= maxExp; exp++)
                Items.Add(GetString(exp));
            Value = value;
        }

        /// <summary>
        /// The exponent of the selected entry, or 127 when nothing is selected. An exponent outside
        /// the range clears the selection.
        /// </summary>
        public int Value
        {
            get
            {
                if (SelectedIndex == -1) return Unset;
                return MyMin + SelectedIndex;
            }
            set
            {
                if (value >= MyMin && value <= MyMax)
                    SelectedIndex = value - MyMin;
                else
                    SelectedIndex = -1;
            }
        }

        /// <summary>
        /// The text the list shows for an exponent: "16 s" for 4, "1/8 s" for -3. An exponent
        /// outside the range (127 among them) has no entry and gives "", the text of an empty
        /// selection.
        /// </summary>
        public string GetString(int value)
        {
            if (value < MyMin || value > MyMax)
                return "";
            if (value >= 0)
                return String.Format("{0} s", 1L << value);
            return String.Format("1/{0} s", 1L << -value);
        }

        #endregion

        const int Unset = 127;
        int MyMin = 0;
        int MyMax = -1;
    }
}
