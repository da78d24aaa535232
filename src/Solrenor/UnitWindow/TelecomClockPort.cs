/*
 * Shows two clock output frequency selectors for a telecom port, each backed by a pair of combo
 * boxes, only one of which is shown for the current T1/J1 or E1 line mode. The constructor
 * registers each pair as a UserElement keyed by the combo name prefix, with SetBoundComboBox and
 * GetBoundComboBox as its delegates for loading from and writing to a KavSet. Set_T1J1E1 chooses
 * the mode. Both the visible combo and the combo that GetBoundComboBox reads depend on the stored
 * modeT1J1E1. Loaded values and user edits are both reported through MyChangeFunct as old and new
 * index strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using KAV;
using ValvaVia.Controls;
using static Solrenor.UnitWindow.TelecomPort;

namespace Solrenor.UnitWindow
{
    internal partial class TelecomClockPort : TelecomUserControl
    {
        public TelecomClockPort(string name, KavSet config, UserTabControl.HasChanged changed)
        {
            InitializeComponent();
            this.MyName = name;
            MyChangeFunct = changed;
            configNew = config;
            // The dictionary keys must equal the combo names up to the underscore, because
            // bcbSelectedIndexChanged finds the element that way.
            MyStaticElements.Add("cbFreq1", new UserElement(1, SetBoundComboBox, GetBoundComboBox, new[] { "telecoms.frequency.{0}" }, new[] { "Output {0} Frequency" }, new Control[] { cbFreq1_T1J1, cbFreq1_E1, lFreq1 }));
            MyStaticElements.Add("cbFreq2", new UserElement(2, SetBoundComboBox, GetBoundComboBox, new[] { "telecoms.frequency.{0}" }, new[] { "Output {0} Frequency" }, new Control[] { cbFreq2_T1J1, cbFreq2_E1, lFreq2 }));



            // T1J1 combos offer 1.544 and 10 MHz, and E1 combos offer 2.048 and 10 MHz. The 10 MHz
            // item, value 2, is shared, so it is valid in either mode.
            cbFreq1_T1J1.Items.AddRange(new object[] { F0, F2 });
            cbFreq1_E1.Items.AddRange(new object[] { F1, F2 });
            cbFreq2_T1J1.Items.AddRange(new object[] { F0, F2 });
            cbFreq2_E1.Items.AddRange(new object[] { F1, F2 });
			ttFreq.SetToolTip(cbFreq1_T1J1, "T1 mode: Either 1.544 or 10 MHz.");
			ttFreq.SetToolTip(cbFreq2_T1J1, "T1 mode: Either 1.544 or 10 MHz.");
		}

        public override void Set_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            modeT1J1E1 = mode;
            switch (mode)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                case TelecomPort.T1J1E1.J1_Mode:
                    // A combo is switched visible only when the element's first access right isn't
                    // NotPresent, so an absent output stays hidden.
                    if (MyStaticElements["cbFreq1"].AccessRights[0] != AccessLevels.NotPresent) { cbFreq1_T1J1.Visible = true; cbFreq1_E1.Visible = false; }
                    if (MyStaticElements["cbFreq2"].AccessRights[0] != AccessLevels.NotPresent) { cbFreq2_T1J1.Visible = true; cbFreq2_E1.Visible = false; }
					// RemoveAll drops the previous mode's tooltips, including those set in the
					// constructor, before the new mode's text is attached.
					ttFreq.RemoveAll();
					ttFreq.SetToolTip(cbFreq1_T1J1, "T1/J1 mode: Either 1.544 or 10 MHz.");
					ttFreq.SetToolTip(cbFreq2_T1J1, "T1/J1 mode: Either 1.544 or 10 MHz.");
					break;

				case TelecomPort.T1J1E1.E1_Mode:
                    if (MyStaticElements["cbFreq1"].AccessRights[0] != AccessLevels.NotPresent) { cbFreq1_E1.Visible = true; cbFreq1_T1J1.Visible = false; }
                    if (MyStaticElements["cbFreq2"].AccessRights[0] != AccessLevels.NotPresent) { cbFreq2_E1.Visible = true; cbFreq2_T1J1.Visible = false; }
					ttFreq.RemoveAll();
					ttFreq.SetToolTip(cbFreq1_E1, "E1 mode: Either 2.048 or 10 MHz.");
					ttFreq.SetToolTip(cbFreq2_E1, "E1 mode: Either 2.048 or 10 MHz.");
					break;
            }
        }

        private void SetBoundComboBox(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement ReceivedData;

            // Check the value from the instrument is reasonable.
            if (NewData.TryGetValue(me.VariableNames.First(), out ReceivedData))
            {
                try
                {
                    // A value that cannot be read as Int32 throws here, and the empty catch leaves
                    // the combos unchanged.
                    int index = ReceivedData.Int32;

                    // The T1J1 and E1 combos both get the same index, whichever one is visible, so
                    // a later mode switch still shows the loaded value. MyChangeFunct therefore
                    // runs once per combo, twice per element.
                    foreach (Control me_ctl in me.Controls)
                    {
                        // BoundComboBoxes are specific to this class.
                        if (me_ctl is BoundComboBox)
                        {
                            BoundComboBox cb = (BoundComboBox)me_ctl;

                            // A full load resets the baseline OldValue. An UpdateOnly load keeps
                            // the earlier baseline, so the difference stays reported as a change.
                            if (!UpdateOnly) { me.OldValue = index.ToString(); }

                            cb.MySelectedIndex = index;

                            MyChangeFunct(me.GetVariableNames, me.OldValue, index.ToString());
                        }
                    }
                }
                catch
                { }
            }
        }

        private void GetBoundComboBox(UserElement me, KavSet data, bool FetchAll)
        {
            // Falls back to "T1" for any mode value not listed in the switch.
            String mode = "T1";
			switch (modeT1J1E1)
			{
				case T1J1E1.T1_Mode: mode = "T1"; break;
				case T1J1E1.E1_Mode: mode = "E1"; break;
				case T1J1E1.J1_Mode: mode = "J1"; break;
			}
            foreach (Control me_ctl in me.Controls)
            {
                // BoundComboBoxes are specific to this class.
                if (me_ctl is BoundComboBox)
                {
                    BoundComboBox cb = (BoundComboBox)me_ctl;

                    // Only the combos for the current mode are read, matched by their name
                    // containing "T1", "E1" or "J1"; the combos named "T1J1" match both T1 and J1
                    // mode.
                    if (cb.Name.Contains(mode))
                    {
                        // Value not set or unavailable
                        if (cb.MySelectedIndex == -1)
                        {
                            if (FetchAll)
                            { 
                                // Set a value, so it can be validated (even it means 0)
                                data.Set(me.VariableNames.First(), 0);
                            }
                        }
                        else
                        {
                            if (!FetchAll)
                            {
                                // Outside FetchAll, only changed selections are written. A null
                                // OldValue, meaning nothing was loaded or selected yet, is also
                                // treated as no change.
                                if (me.OldValue == null || me.OldValue == cb.MySelectedIndex.ToString())
                                {
                                    continue;   // No change
                                }
                            }

                            data.Set(me.VariableNames.First(), cb.MySelectedIndex);
                        }
                    }
                }
            }
        }

        internal void bcbSelectedIndexChanged(object sender, EventArgs e)
        {
            BoundComboBox cb = (BoundComboBox)sender;

            // The handlers are wired in InitializeComponent before the constructor registers the
            // elements, so this guard keeps the dictionary lookup from failing on events raised
            // before then.
            if (MyStaticElements.Count != 0)
            {
                // For example, "cbFreq2_E1" splits to "cbFreq2", and so does "cbFreq2_T1J1".
                UserElement me = MyStaticElements[cb.Name.Split('_')[0]];

                // The first selection seen becomes the baseline, so that first report carries
                // equal old and new values.
                if (me.OldValue == null) { me.OldValue = cb.MySelectedIndex.ToString(); }

                MyChangeFunct(me.GetVariableNames, me.OldValue, cb.MySelectedIndex.ToString());
            }
        }
    }
}
