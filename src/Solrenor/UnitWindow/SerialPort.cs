/*
 * Builds and drives a configuration tab where the user picks a serial time-string format, a time
 * source and, where supported, baud rate and parity. Each control is bound to configuration keys
 * through a UserElement entry in MyStaticElements. The constructor filters the format list by a
 * bit mask, then registers setter and getter pairs. Setters copy values from a KavSet into the
 * controls and record OldValue unless only updating. Getters write back only on FetchAll or when
 * the text has moved away from OldValue. Choosing a format, whether by the user or by a setter,
 * redraws the read-only rich text box with that format's description, colouring markup tokens and
 * notes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KAV;
using Solrenor;

namespace Solrenor.UnitWindow
{
    partial class SerialPort : UserTabControl
    {
        /// <summary>
        /// The stringMask bits choose which StringInfo entries are offered. hasRate decides whether
        /// the baud and parity controls are shown and bound.
        /// </summary>
        public SerialPort(string name, bool hasRate, uint stringMask, KavSet config, HasChanged changed)
            : base(config)
        {
            // Must run first, because every following step touches controls it creates.
            InitializeComponent();

            MyChangeFunct = changed;
            MyName = name;

            // Flags are tested in this fixed order, so list positions follow it rather than the
            // stored codes. A mask of 0 leaves only "No String".
            if ((STRING_RAW & stringMask) != 0)
            {
                strings.Add(StringGPS_RAW);
            }

            if ((STRING_NGTS & stringMask) != 0)
            {
                strings.Add(StringNGTS);
            }

            if ((STRING_IRIGJ17 & stringMask) != 0)
            {
                strings.Add(StringIRIG_J_17);
            }

            if ((STRING_A & stringMask) != 0)
            {
                strings.Add(StringA);
            }

            if ((STRING_B & stringMask) != 0)
            {
                strings.Add(StringB);
            }

            if ((STRING_C & stringMask) != 0)
            {
                strings.Add(StringC);
            }

            if ((STRING_D & stringMask) != 0)
            {
                strings.Add(StringD);
            }

            if ((STRING_E & stringMask) != 0)
            {
                strings.Add(StringE);
            }

            if ((STRING_F & stringMask) != 0)
            {
                strings.Add(StringF);
            }

            if ((STRING_G & stringMask) != 0)
            {
                strings.Add(StringG);
            }

            if ((STRING_H & stringMask) != 0)
            {
                strings.Add(StringH);
            }

            if ((STRING_ZDA & stringMask) != 0)
            {
                strings.Add(StringNMEA_ZDA);
            }

            if ((STRING_RMC & stringMask) != 0)
            {
                strings.Add(StringNMEA_RMC);
            }

            if ((STRING_MONITOR & stringMask) != 0)
            {
				strings.Add(StringClockMonitor);
            }

            // Names go in the same order as strings, keeping combo index equal to list index,
            // which GetSerStrings and SetSerStrings rely on.
            cbSerialStrings.Items.AddRange(strings.Select(x => x.name).ToArray());
            // Sentinel entry one past the last format. GetSerStrings stores it as code 15, and
            // SetSerStrings falls back to it for codes not offered.
            cbSerialStrings.Items.Add("No String");

            if (hasRate)
            {
                MyStaticElements.Add("cbBaud", new UserElement(
                    SetComboBox,
                    GetComboBox,
                    new string[] { "serial.baud_rate.1" },
                    new string[] { "Serial Baud Rate" },
                    cbBaud, lBaud));

                // The presence of the 9-bit key switches parity to a combined frame-format list.
                // GetSerialMode then writes its single selection to two keys.
                if (config.ContainsKey("serial.9bit.1"))
                {
                    MyStaticElements.Add("cbParitySerail", new UserElement(
                        SetSerialMode,
                        GetSerialMode,
                        new string[] { "serial.parity.1", "serial.9bit.1" },
                        new string[] { "Serial Parity", "Serial 9 Bit Operation" },
                        cbParitySerail));
                    // Replaces the designer's three parity items. Positions 0-2 are parity values
                    // 0-2 without 9-bit, and positions 3-4 are odd and even parity with 9-bit set.
                    cbParitySerail.Items.Clear();
                    cbParitySerail.Items.Add("8-N-1");
                    cbParitySerail.Items.Add("7-O-1");
                    cbParitySerail.Items.Add("7-E-1");
                    cbParitySerail.Items.Add("8-O-1");
                    cbParitySerail.Items.Add("8-E-1");
                    lParity.Text = "Format";
                }
                else
                {
                    cbParitySerail.Items.Clear();
                    cbParitySerail.Items.Add("None");
                    cbParitySerail.Items.Add("Odd");
                    cbParitySerail.Items.Add("Even");
                    lParity.Text = "Parity";
                    MyStaticElements.Add("cbParitySerail", new UserElement(
                        SetComboBox,
                        GetComboBox,
                        new string[] { "serial.parity.1" },
                        new string[] { "Serial Parity" },
                        cbParitySerail, lParity));
                }
            }
            else
            {
                // Without rate support, the baud and parity controls are hidden and never
                // registered, so no getter writes their keys.
                lParity.Visible = false;
                lBaud.Visible = false;
                cbBaud.Visible = false;
                cbParitySerail.Visible = false;
            }

            MyStaticElements.Add("cbTimeSelection", new UserElement(
                SetComboBool,
                GetComboBool,
                new string[] { "serial.string.use_utc_time.1" },
                new string[] { "Serial String uses UTC Time" },
                cbTimeSelection));

            // The rich text box is passed as a second control, but SetSerStrings and GetSerStrings
            // use only the first one, the combo box.
            MyStaticElements.Add("cbSerialStrings", new UserElement(
                SetSerStrings,
                GetSerStrings,
                new string[] { "serial.string.1"},
                new string[] { "Serial String"},
                cbSerialStrings, rtbSerialStrings));
        }

        /// <summary>
        /// Hides the tab when the host's bpa option is present, valid and true; otherwise the base
        /// class decides.
        /// </summary>
        public override bool CanShow()
        {
            KavElement host_bpa;

            if (
                configNew.TryGetValue("host.options.bpa", out host_bpa) &&
                host_bpa != null &&
                host_bpa.IsValid &&
                host_bpa.Bool)
            {
                return false;
            }
            
            return base.CanShow();
        }

        /// <summary>
        /// Writes only on FetchAll or when the shown text differs from OldValue, so an unchanged
        /// selection sends nothing.
        /// </summary>
        internal void GetSerialMode(UserElement me, KavSet data, bool FetchAll)
        {
            if (
                FetchAll ||
                (me.OldValue != null && me.OldValue != cbParitySerail.Text))
            {
                int selectedIndex = cbParitySerail.SelectedIndex;

                // More than three items means the combined format list is active. For example,
                // index 4 (8-E-1) stores parity 2 with 9-bit true, and index 1 (7-O-1) stores
                // parity 1 with 9-bit false.
                if (cbParitySerail.Items.Count > 3)
                {
                    if (selectedIndex > 2)
                    {
                        data.Set("serial.parity.1", (selectedIndex - 2));
                        data.Set("serial.9bit.1", true);
                    }
                    else
                    {
                        data.Set("serial.parity.1", selectedIndex);
                        data.Set("serial.9bit.1", false);
                    }
                }
                else
                {
                    // Plain parity list: the index is the parity value itself.
                    data.Set("serial.parity.1", selectedIndex);
                }
            }
        }

        /// <summary>
        /// Inverse of GetSerialMode: the parity value, plus 2 when 9-bit is set, gives the combo
        /// index. For example, parity 2 with 9-bit gives index 4 (8-E-1). A missing parity key
        /// counts as 0.
        /// </summary>
        private void SetSerialMode(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement value;
            int index = 0;

            if (NewData.TryGetValue("serial.parity.1", out value))
            {
                index = value.Int32;
            }

            if (NewData.TryGetValue("serial.9bit.1", out value) && value.Bool)
            {
                index += 2;
            }

            // OldValue is refreshed only on full loads, so an UpdateOnly call keeps the baseline
            // the getter compares against.
            if (!UpdateOnly)
            {
                me.OldValue = cbParitySerail.Items[index].ToString();
            }

            cbParitySerail.SelectedIndex = index;
            MyChangeFunct(me.GetVariableNames, me.OldValue, cbParitySerail.Text);
        }

        /// <summary>
        /// Finds the list position whose stored code matches the value. With mask STRING_BASE, code
        /// 11 lands on position 9 (String-G), and a code not offered selects "No String".
        /// </summary>
        private void SetSerStrings(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox cbBox = (ComboBox)me.Controls.First();
            int last = cbBox.Items.Count - 1;

            KavElement work;

            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                // Any exception while reading or applying the value is discarded, leaving the
                // selection as it was.
                try
                {
                    int index = strings.FindIndex(x => x.index == work.Int32);
                    if (index < 0 || index > last)
                    {
                        index = last;
                    }
                    if (!UpdateOnly)
                    {
                        me.OldValue = cbBox.Items[index].ToString();
                    }
                    cbBox.SelectedIndex = index;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cbBox.Text);
                }
                catch
                {
                }
            }
            // Runs even when the key is absent, redrawing the description for whatever is
            // currently selected.
            SetSerialString(cbBox.SelectedIndex);
        }

        /// <summary>
        /// Moves the caret to the end before colouring, so the text is appended rather than applied
        /// to a user selection. It then restores the colour for the plain text that follows.
        /// </summary>
        private void SerStringsAppend(string text, Color TextColor, Color ForeColor)
        {
            rtbSerialStrings.SelectionStart = rtbSerialStrings.TextLength;
            rtbSerialStrings.SelectionLength = 0;
            rtbSerialStrings.SelectionColor = TextColor;
            rtbSerialStrings.AppendText(text);
            rtbSerialStrings.SelectionColor = ForeColor;
        }

        /// <summary>
        /// Sets the colour only, relying on the caret already being at the end after a previous
        /// Clear or AppendText.
        /// </summary>
        private void SerStringsAppend(string text, Color ForeColor)
        {
            rtbSerialStrings.SelectionColor = ForeColor;
            rtbSerialStrings.AppendText(text);
        }

        private void SetSerialDefaults(int index)
        {
        }

        /// <summary>
        /// Positions at or past strings.Count, such as "No String", render an empty box.
        /// </summary>
        private void SetSerialString(int index)
        {
            string StringData = "";

            if (index < strings.Count)
            {
                StringData = strings[index].description;
            }
            rtbSerialStrings.Clear();
            Color ForeColor = rtbSerialStrings.ForeColor;
            // Apostrophes split the description: the first segment uses the box's fore colour and
            // each later segment uses Coment.
            string[] lines = StringData.Split('\'');
            int i, j, k;
            foreach (string line in lines)
            {
                i = 0; j = 0;
                do
                {
                    // Scans for the next '<' or '"' from j. Text before it is written plain, and
                    // the token runs to the matching '>' or the next quote.
                    i = line.IndexOfAny(new char[] { '<', '"' }, j);
                    if (i > 0)
                    {
                        SerStringsAppend(line.Substring(j, i - j), ForeColor);
                        j = i;
                        k = line.IndexOf(' ', j);
                        if (line[i] == '<')
                        {
                            i = line.IndexOf('>', j);
                        }
                        else
                        {
                            i = line.IndexOf('"', j + 1);
                        }
                        // A space before the closing character means this was not a token. In
                        // "error < 1uS", for example, the space after '<' comes before the next
                        // '>', so "< " is written plain and scanning resumes after the space.
                        if (k != -1 && k < i)
                        {
                            SerStringsAppend(line.Substring(j, k - j + 1), ForeColor);
                            j = k + 1;
                            i = k;
                        }
                        else if (i > 0)
                        {
                            // The whole token, including both delimiters (for example <CR>), is
                            // written in HiLite.
                            SerStringsAppend(line.Substring(j, i - j + 1), HiLite, ForeColor);
                            j = i + 1;
                        }
                        else
                        {
                            // No closing character: the rest of the segment is highlighted, and
                            // the loop ends because i is -1.
                            SerStringsAppend(line.Substring(j), HiLite, ForeColor);
                        }
                    }
                    else
                    {
                        // No further marker: the remaining text is written plain, and the loop
                        // ends because i is not positive.
                        SerStringsAppend(line.Substring(j), ForeColor);
                    }
                }
                while (i > 0);
                ForeColor = Coment;
            }
        }

        /// <summary>
        /// Converts the combo position back to a stored code. With no selection, only a full fetch
        /// writes, and it uses code 0.
        /// </summary>
        internal void GetSerStrings(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox cbBox = (ComboBox)me.Controls.First();

            if (cbBox.SelectedIndex == -1)
            {
                if (FetchAll)
                {
                    data.Set(me.VariableNames.First(), 0);
                }
            }
            else if (
                FetchAll ||
                (me.OldValue != null && me.OldValue != cbBox.Text))
            {
                int index = cbBox.SelectedIndex;

                if (index < strings.Count)
                {
                    index = strings[index].index;
                }
                else
                {
                    // A position past the list is "No String", stored as code 15.
                    index = 15;
                }

                data.Set(me.VariableNames.First(), index);
            }
        }

        /// <summary>
        /// Lets the base handler record the change first, then redraws the description for the new
        /// choice.
        /// </summary>
        private void cbSerialStrings_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            cbSelectedIndexChanged(sender, e);

            SetSerialString(combo.SelectedIndex);
            SetSerialDefaults(combo.SelectedIndex);
        }

        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Pairs the stored code with the combo label and the rendered description. SetSerStrings
        /// matches on the code and GetSerStrings writes it.
        /// </summary>
        private class StringInfo
        {
            public StringInfo(int index, string name, string description)
            {
                this.index = index;
                this.name = name;
                this.description = description;
            }

            public int index;
            public string name;
            public string description;
        }
    }
}
