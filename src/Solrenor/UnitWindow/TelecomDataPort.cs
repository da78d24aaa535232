/*
 * Provides a WinForms panel that edits one telecom output's line settings for T1, J1 or E1
 * operation: framing, encoding, waveform shaper, impedance matching, fill pattern and three on/off
 * flags. Each setting is registered as a UserElement keyed by a config variable template. Its set
 * and get callbacks move integer values between a KavSet and whichever combobox matches the
 * current mode. Both callbacks and the visibility helpers read the mode that Set_T1J1E1 stores,
 * and the helpers show that mode's stacked comboboxes while hiding the rest. The change handlers
 * report each edit through MyChangeFunct with the element's old and new value, and the framing and
 * long-haul handlers also re-run the dependent visibility rules.
 */
namespace Solrenor.UnitWindow
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using ValvaVia.Controls;

    /// <summary>
    /// Mode-dependent settings use one combobox per mode, with the mode tag in the control name
    /// after an underscore. The callbacks and handlers depend on that naming, so renaming a control
    /// changes which mode it serves and which element it reports to.
    /// </summary>
    internal class TelecomDataPort : TelecomUserControl
    {
        /// <summary>
        /// Tooltip texts for the visible combobox of each row; the mode helpers clear and reattach
        /// them whenever the mode changes.
        /// </summary>
        private const string FormatT1 = "Framing Formats: T1 Mode\n" +
                                        "    Disabled Framing\n" +
                                        "    Super Frame (SF)\n" +
                                        "    Extended Super Frame (ESF)\n" +
                                        "    Digital Multiplexer (DM)\n" +
                                        "    Switch Line Carrier - 96 (SLC-96)\n";
        private const string FormatJ1 = "Framing Formats: J1 Mode\n" +
                                        "    Disabled Framing\n" +
                                        "    Super Frame (SF)\n" +
                                        "    Extended Super Frame (ESF)\n";
        private const string FormatE1 = "Framing Formats: E1 Mode\n" +
                                        "    Disabled Framing\n" +
                                        "    Basic Frame\n" +
                                        "    CRC Multi-frame (CRC M-F)\n" +
                                        "    Modified CRC Multi-frame (Mod CRC M-F)\n" +
                                        "    Channel Associated Signaling Multi-frame (CAS M-F)\n";
        private const string EncodingT1J1 = "Encoding Format: T1/J1 Mode - (AMI, BZ8F)";
        private const string EncodingE1 = "Encoding Format: E1 Mode - (AMI, HDB3)";
        private const string WaveformT1 = "Output Waveform Shaper T1 mode\n" +
                                          "(Long haul disabled) - (0 ~ 133 ft; 133 ~ 266 ft; 266 ~ 399 ft; 399 ~ 533 ft; 533 - 655 ft),\n" +
                                          "(Long haul enabled) (0 dB LBO; -7.5 dB LBO; -15 dB LBO; -22.5 dB LBO),\n";
        private const string WaveformJ1 = "Output Waveform Shaper - J1 mode (Long haul disabled) - (0 ~ 655 ft)";
        private const string ImpedanceT1 = "Transmitter Impedance Matching Options:\n" +
                                           "T1 Mode - (Internal 100 Ω; External Resistor 9.4 Ω)";
        private const string ImpedanceJ1 = "Transmitter Impedance Matching Options:\n" +
                                           "J1 Mode - (Internal 110 Ω; External Resistor 9.4 Ω)";
        private const string ImpedanceE1 = "Transmitter Impedance Matching Options:\n" +
                                           "E1 Mode - (Internal 75 Ω, Internal 120 Ω, External Resistor 9.4 Ω)";

        /// <summary>
        /// Each setting row has its own ToolTip, so a helper can RemoveAll on its row without
        /// clearing another row's tip.
        /// </summary>
        private ToolTip ttFormat = new ToolTip();
        private ToolTip ttEncoding = new ToolTip();
        private ToolTip ttWaveform = new ToolTip();
        private ToolTip ttImpedance = new ToolTip();
        private ToolTip ttAllZeros = new ToolTip();

        private IContainer components;
        private CheckBox cbHiZ;
        private CheckBox cbLongHaul;
        private CheckBox cbSSM;
        private Label lFormat;
        private Label lEncoding;
        private Label lWaveform;
        private Label lImpedance;
        private Label lTestPattern;
        private BoundComboBox cbFormat_T1;
        private BoundComboBox cbEncoding_T1J1;
        private BoundComboBox cbWaveform_T1_NotLongHaul;
        private BoundComboBox cbImpedance_T1J1;
        private BoundComboBox cbTestPattern_T1E1J1;
        private BoundComboBox cbImpedance_E1;
        private BoundComboBox cbWaveform_T1_LongHaul;
        private BoundComboBox cbEncoding_E1;
        private BoundComboBox cbFormat_E1;
        private BoundComboBox cbWaveform_J1;
        private BoundComboBox cbFormat_J1;
        /// <summary>
        /// Last mode passed to Set_T1J1E1. The get/set callbacks read it to pick controls whose
        /// name contains "T1", "E1" or "J1", and cbLongHaulChanged and FramingSelectedIndexChanged
        /// also read it.
        /// </summary>
        private TelecomPort.T1J1E1 modeT1J1E1;

        /// <summary>
        /// Display text and value pairs, with the same instances added to several comboboxes;
        /// Framing0, for example, is in all three framing lists. Values are distinct within each
        /// group, so E1 framing uses 0, 5, 6, 7, 8 rather than 0 to 4.
        /// </summary>
        private ListItem Framing0 = new ListItem("None", 0);
        private ListItem Framing1 = new ListItem("Super Frame", 1);
        private ListItem Framing2 = new ListItem("Extended Super Frame", 2);
        private ListItem Framing3 = new ListItem("Digital Multiplexer", 3);
        private ListItem Framing4 = new ListItem("SLC-96", 4);
        private ListItem Framing5 = new ListItem("Basic Frame", 5);
        private ListItem Framing6 = new ListItem("CRC MultiFrame", 6);
        private ListItem Framing7 = new ListItem("Modified CRC Multiframe", 7);
        private ListItem Framing8 = new ListItem("CAS Multiframe", 8);
        private ListItem Encoding0 = new ListItem("AMI", 0);
        private ListItem Encoding1 = new ListItem("B8ZF", 1);
        private ListItem Encoding2 = new ListItem("HDB3", 2);
        private ListItem Waveform0 = new ListItem("0-133 ft", 0);
        private ListItem Waveform1 = new ListItem("133-266 ft", 1);
        private ListItem Waveform2 = new ListItem("266-399 ft", 2);
        private ListItem Waveform3 = new ListItem("399-533 ft", 3);
        private ListItem Waveform4 = new ListItem("533-655 ft", 4);
        private ListItem Waveform5 = new ListItem("0-655 ft", 5);
        private ListItem Waveform6 = new ListItem("0 db LBO", 6);
        private ListItem Waveform7 = new ListItem("-7.5 db LBO", 7);
        private ListItem Waveform8 = new ListItem("-15.0 dB LBO", 8);
        private ListItem Waveform9 = new ListItem("-22.5 dB LBO", 9);
        private ListItem impedance0 = new ListItem("Internal 75 Ω", 0);
        private ListItem impedance1 = new ListItem("Internal 100 Ω", 1);
        private ListItem impedance2 = new ListItem("Internal 110 Ω", 2);
        private ListItem impedance3 = new ListItem("Internal 120 Ω", 3);
        private ListItem impedance4 = new ListItem("External 9.4 Ω", 4);
        private ListItem test0 = new ListItem("None", 0);
        private ListItem test1 = new ListItem("All Zeros", 1);
        private ListItem test2 = new ListItem("All Ones", 2);

        /// <summary>
        /// InitializeComponent runs first so the combobox fields exist before they are captured in
        /// the UserElement control arrays. Each element gets the port index, a setter and getter, a
        /// config key template and a display-name template (both with a {0} placeholder), and its
        /// controls. The dictionary key is the control-name prefix before the first underscore,
        /// which the change handlers rebuild from sender names. Only the T1 tooltips are set here;
        /// Set_T1J1E1 replaces them per mode.
        /// </summary>
        public TelecomDataPort(string name, KAV.KavSet config, UserTabControl.HasChanged changed, int index)
        {
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;
            this.configNew = config;
            //Add Framing Controls
            MyStaticElements.Add("cbFormat", new UserElement(
                                                index,
                                                SetBoundComboBox,
                                                GetBoundComboBox,
                                                new[] { "telecoms.framing.{0}" },
                                                new[] { "Output {0} Frame Format" },
                                                new Control[] { cbFormat_T1, cbFormat_E1, cbFormat_J1, lFormat }
                                                ));
            MyStaticElements.Add("cbEncoding", new UserElement(
                                                index,
                                                SetBoundComboBox,
                                                GetBoundComboBox,
                                                new[] { "telecoms.encoding.{0}" },
                                                new[] { "Output {0} Encoding" },
                                                new Control[] { cbEncoding_T1J1, cbEncoding_E1, lEncoding }
                                                ));
            MyStaticElements.Add("cbWaveform", new UserElement(
                                                index,
                                                SetBoundComboBox,
                                                GetBoundComboBox,
                                                new[] { "telecoms.waveform_shaper.{0}" },
                                                new[] { "Output {0} Waveform Shaper" },
                                                new Control[] { cbWaveform_T1_NotLongHaul, cbWaveform_T1_LongHaul, cbWaveform_J1, lWaveform }
                                                ));
            MyStaticElements.Add("cbImpedance", new UserElement(
                                                index,
                                                SetBoundComboBox,
                                                GetBoundComboBox,
                                                new[] { "telecoms.transmitter_impedance_matching.{0}" },
                                                new[] { "Output {0} Transmitter Impedance Matching" },
                                                new Control[] { cbImpedance_T1J1, cbImpedance_E1, lImpedance }
                                                ));
            MyStaticElements.Add("cbTestPattern", new UserElement(
                                                index,
                                                SetBoundComboBox,
                                                GetBoundComboBox,
                                                new[] { "telecoms.fill_pattern.{0}" },
                                                new[] { "Output {0} Fill Pattern" },
                                                new Control[] { cbTestPattern_T1E1J1, lTestPattern }
                                                ));
            // The three flags are single checkboxes, so they use SetBool and GetBool instead of
            // the mode-aware combobox callbacks.
            MyStaticElements.Add("cbHiZ", new UserElement(
                                                index,
                                                SetBool,
                                                GetBool,
                                                new[] { "telecoms.high_impedance_output.{0}" },
                                                new[] { "Output {0} High Impedance" },
                                                new Control[] { cbHiZ }
                                                ));
            MyStaticElements.Add("cbLongHaul", new UserElement(
                                                index,
                                                SetBool,
                                                GetBool,
                                                new[] { "telecoms.long_haul.{0}" },
                                                new[] { "Output {0} Long Haul" },
                                                new Control[] { cbLongHaul }
                                                ));
            MyStaticElements.Add("cbSSM", new UserElement(
                                                index,
                                                SetBool,
                                                GetBool,
                                                new[] { "telecoms.synchronous_actions_status_messaging.{0}" },
                                                new[] { "Output {0} Synchronous Actions Status Messaging" },
                                                new Control[] { cbSSM }
                                                ));
            //Add framing items to framing comboboxes
            cbFormat_T1.Items.AddRange(new ListItem[] { Framing0, Framing1, Framing2, Framing3, Framing4 });
            // E1 framing shares only the None item with T1; its other items carry values 5 to 8.
            cbFormat_E1.Items.AddRange(new ListItem[] { Framing0, Framing5, Framing6, Framing7, Framing8 });
            cbFormat_J1.Items.AddRange(new ListItem[] { Framing0, Framing1, Framing2 });
            //Add Encoding items to encoding comboboxes
            cbEncoding_T1J1.Items.AddRange(new ListItem[] { Encoding0, Encoding1 });
            cbEncoding_E1.Items.AddRange(new ListItem[] { Encoding0, Encoding2 });
            //Add Waveform items to waveform comboboxes
            cbWaveform_T1_NotLongHaul.Items.AddRange(new ListItem[] { Waveform0, Waveform1, Waveform2, Waveform3, Waveform4 });
            cbWaveform_T1_LongHaul.Items.AddRange(new ListItem[] { Waveform6, Waveform7, Waveform8, Waveform9 });
            // J1 has a single waveform choice covering 0 to 655 ft.
            cbWaveform_J1.Items.AddRange(new ListItem[] { Waveform5 });
            //Add impedance items to impedance comboboxes
            cbImpedance_T1J1.Items.AddRange(new ListItem[] { impedance1, impedance2, impedance4 });
            cbImpedance_E1.Items.AddRange(new ListItem[] { impedance0, impedance1, impedance2, impedance3, impedance4 });
            //Add Fill pattern items toTestPattern comboboxes
            cbTestPattern_T1E1J1.Items.AddRange(new ListItem[] { test0, test1, test2 });
            //Add tool tips
            ttFormat.SetToolTip(cbFormat_T1, FormatT1);
            ttEncoding.SetToolTip(cbEncoding_T1J1, EncodingT1J1);
            ttWaveform.SetToolTip(cbWaveform_T1_NotLongHaul, WaveformT1);
            ttImpedance.SetToolTip(cbImpedance_T1J1, ImpedanceT1);
            ttAllZeros.SetToolTip(cbTestPattern_T1E1J1, "Selecting this option outputs All Ones or All Zeros on the output");
        }

        /// <summary>
        /// Displays/hides the appropriate framing format comboboxes based on selected mode
        /// </summary>
        /// <param name="mode">T1 mode typically</param>
        public override void Set_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            // Stored before the helpers run, because they and every later get/set callback read
            // modeT1J1E1.
            modeT1J1E1 = mode;

            // An element whose first access right is None is skipped, so its controls keep
            // whatever visibility they had. Fill pattern and the flags get no mode handling here.
            if (MyStaticElements["cbFormat"].AccessRights[0] != Solrenor.UnitWindow.UserTabControl.AccessLevels.None)
            {
                Format_T1J1E1(mode);
            }
            if (MyStaticElements["cbEncoding"].AccessRights[0] != Solrenor.UnitWindow.UserTabControl.AccessLevels.None)
            {
                Encoding_T1J1E1(mode);
            }
            if (MyStaticElements["cbWaveform"].AccessRights[0] != Solrenor.UnitWindow.UserTabControl.AccessLevels.None)
            {
                Waveform_T1J1E1(mode);
            }
            if (MyStaticElements["cbImpedance"].AccessRights[0] != Solrenor.UnitWindow.UserTabControl.AccessLevels.None)
            {
                Impedance_T1J1E1(mode);
            }
        }

        private void Format_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            // Clearing first leaves the framing tooltip only on the combobox shown for the new
            // mode.
            ttFormat.RemoveAll();
            switch (mode)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                    cbFormat_T1.Visible = true;
                    cbFormat_E1.Visible = false;
                    cbFormat_J1.Visible = false;
                    ttFormat.SetToolTip(cbFormat_T1, FormatT1);
                    // SSM is offered when the T1 or J1 framing is 2, or the E1 framing is 6; these
                    // numbers equal the values of Framing2 and Framing6. Any other selection,
                    // including -1, hides it.
                    cbSSM.Visible = cbFormat_T1.MySelectedIndex == 2;
                    break;
                case TelecomPort.T1J1E1.J1_Mode:
                    cbFormat_J1.Visible = true;
                    cbFormat_T1.Visible = false;
                    cbFormat_E1.Visible = false;
                    ttFormat.SetToolTip(cbFormat_J1, FormatJ1);
                    cbSSM.Visible = cbFormat_J1.MySelectedIndex == 2;
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    cbFormat_E1.Visible = true;
                    cbFormat_T1.Visible = false;
                    cbFormat_J1.Visible = false;
                    ttFormat.SetToolTip(cbFormat_E1, FormatE1);
                    cbSSM.Visible = cbFormat_E1.MySelectedIndex == 6;
                    break;
            }
        }

        private void Encoding_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            ttEncoding.RemoveAll();
            switch (mode)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                    cbEncoding_E1.Visible = false;
                    // Encoding is hidden when framing is 0 (None), and lEncoding follows the same
                    // rule. An unselected framing combobox (-1) still shows encoding.
                    cbEncoding_T1J1.Visible = cbFormat_T1.MySelectedIndex != 0;
                    lEncoding.Visible = cbFormat_T1.MySelectedIndex != 0;
                    ttEncoding.SetToolTip(cbEncoding_T1J1, EncodingT1J1);
                    break;
                case TelecomPort.T1J1E1.J1_Mode:
                    cbEncoding_E1.Visible = false;
                    cbEncoding_T1J1.Visible = cbFormat_J1.MySelectedIndex != 0;
                    lEncoding.Visible = cbFormat_J1.MySelectedIndex != 0;
                    ttEncoding.SetToolTip(cbEncoding_T1J1, EncodingT1J1);
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    cbEncoding_T1J1.Visible = false;
                    cbEncoding_E1.Visible = cbFormat_E1.MySelectedIndex != 0;
                    lEncoding.Visible = cbFormat_E1.MySelectedIndex != 0;
                    ttEncoding.SetToolTip(cbEncoding_E1, EncodingE1);
                    break;
            }
        }

        /// <summary>
        /// In T1 mode the long-haul checkbox chooses between the LBO list and the cable-length
        /// list. J1 shows its one-item list. E1 hides the whole waveform row, label included, and
        /// sets no tooltip.
        /// </summary>
        private void Waveform_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            ttWaveform.RemoveAll();
            switch (mode)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                    if (cbLongHaul.Checked)
                    {
                        cbWaveform_T1_LongHaul.Visible = true;
                        cbWaveform_T1_NotLongHaul.Visible = false;
                    }
                    else
                    {
                        cbWaveform_T1_NotLongHaul.Visible = true;
                        cbWaveform_T1_LongHaul.Visible = false;
                    }
                    cbWaveform_J1.Visible = false;
                    lWaveform.Visible = true;
                    // The T1 tooltip goes on the cable-length combobox whichever of the two T1
                    // lists is visible.
                    ttWaveform.SetToolTip(cbWaveform_T1_NotLongHaul, WaveformT1);
                    break;
                case TelecomPort.T1J1E1.J1_Mode:
                    cbWaveform_J1.Visible = true;
                    cbWaveform_T1_NotLongHaul.Visible = false;
                    cbWaveform_T1_LongHaul.Visible = false;
                    lWaveform.Visible = true;
                    ttWaveform.SetToolTip(cbWaveform_J1, WaveformJ1);
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    cbWaveform_J1.Visible = false;
                    cbWaveform_T1_NotLongHaul.Visible = false;
                    cbWaveform_T1_LongHaul.Visible = false;
                    lWaveform.Visible = false;
                    break;
            }
        }

        private void Impedance_T1J1E1(TelecomPort.T1J1E1 mode)
        {
            ttImpedance.RemoveAll();
            switch (mode)
            {
                // T1 and J1 share one combobox and the T1 tooltip text.
                case TelecomPort.T1J1E1.T1_Mode:
                case TelecomPort.T1J1E1.J1_Mode:
                    cbImpedance_T1J1.Visible = true;
                    cbImpedance_E1.Visible = false;
                    ttImpedance.SetToolTip(cbImpedance_T1J1, ImpedanceT1);
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    cbImpedance_E1.Visible = true;
                    cbImpedance_T1J1.Visible = false;
                    ttImpedance.SetToolTip(cbImpedance_E1, ImpedanceE1);
                    break;
            }
        }

        /// <summary>
        /// Standard change event handler for combobox changes
        /// </summary>
        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Standard change event handler for checkbox changes
        /// </summary>
        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            // The High Impedance and SSM checkboxes are wired to this handler; reporting is left
            // to the base class.
            base.cbCheckedChanged(sender, e);
        }


        /// <summary>
        /// Standard change event for the longhaul checkbox
        /// </summary>
        internal void cbLongHaulChanged(object sender, EventArgs e)
        {
            // Reports the checkbox change first, then redraws the waveform row so the LBO or
            // cable-length list appears. It uses the stored mode because the event carries none.
            base.cbCheckedChanged(sender, e);
            if (MyStaticElements["cbWaveform"].AccessRights[0] != Solrenor.UnitWindow.UserTabControl.AccessLevels.None)
            {
                Waveform_T1J1E1(modeT1J1E1);
            }
        }

        /// <summary>
        /// Call back function to set values on the comboboxes based on the passed in mode
        /// </summary>
        /// <param name="me">current userElement that is calling</param>
        /// <param name="NewData">values from the unit for our data</param>
        /// <param name="UpdateOnly">Should we just be updating or should the old data be modified as well</param>
        private void SetBoundComboBox(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            // The mode becomes the substring searched for in control names; an enum value outside
            // the three cases keeps "T1".
            string mode = "T1";
            switch (modeT1J1E1)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                    mode = "T1";
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    mode = "E1";
                    break;
                case TelecomPort.T1J1E1.J1_Mode:
                    mode = "J1";
                    break;
                default:
                    break;
            }
            KAV.KavElement tempOut;
            // Only the first variable name is read. If that key is absent, nothing changes,
            // including OldValue.
            if (NewData.TryGetValue(me.VariableNames.First(), out tempOut))
            {
                try
                {
                    // Any exception from the conversion or inside the loop is caught and
                    // discarded, and that ends the update.
                    int tempInt = tempOut.Int32;
                    foreach (var item in me.Controls)
                    {
                        if (item is BoundComboBox)
                        {
                            var tempCombo = (BoundComboBox)item;
                            // Matching is by substring. In T1 mode "cbEncoding_T1J1",
                            // "cbImpedance_T1J1", "cbTestPattern_T1E1J1" and both
                            // "cbWaveform_T1_..." combos match, so both waveform lists receive the
                            // same value. In E1 mode no waveform combobox matches.
                            if (tempCombo.Name.Contains(mode))
                            {
                                // With UpdateOnly false, the incoming value becomes the baseline,
                                // so MyChangeFunct sees old equal to new. With UpdateOnly true the
                                // earlier baseline is kept: OldValue "2" and incoming 3 report "2"
                                // to "3".
                                if (!UpdateOnly)
                                {
                                    me.OldValue = tempInt.ToString();
                                }
                                tempCombo.MySelectedIndex = tempInt;
                                MyChangeFunct(me.GetVariableNames, me.OldValue, tempInt.ToString());
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }
        /// <summary>
        /// fetches all values from the controls
        /// </summary>
        /// <param name="me">user element call us</param>
        /// <param name="data">kavset to append the values</param>
        /// <param name="FetchAll">Should we just collect the values where the old is different from the current</param>
        private void GetBoundComboBox(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            // Same name-tag mapping as SetBoundComboBox; in E1 mode nothing is written for the
            // waveform element, since no waveform combobox name contains "E1".
            string mode = "T1";
            switch (modeT1J1E1)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                    mode = "T1";
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    mode = "E1";
                    break;
                case TelecomPort.T1J1E1.J1_Mode:
                    mode = "J1";
                    break;
                default:
                    break;
            }
            foreach (var item in me.Controls)
            {
                if (item is BoundComboBox)
                {
                    var tempCombo = (BoundComboBox)item;
                    // Text after the last underscore: "LongHaul" or "NotLongHaul" for the two T1
                    // waveform lists, a mode tag such as "T1J1" for the others.
                    string lastItem = tempCombo.Name.Split('_').Last();
                    if (tempCombo.Name.Contains(mode))
                    {
                        // Of the two T1 waveform lists, only the one matching the long-haul
                        // checkbox contributes, so the hidden list's value is not written.
                        if (!(lastItem == "LongHaul" && !cbLongHaul.Checked))
                        {
                            if (!(lastItem == "NotLongHaul" && cbLongHaul.Checked))
                            {
                                // No selection (-1) writes 0, but only on a full fetch; a partial
                                // fetch leaves it out.
                                if (tempCombo.MySelectedIndex == -1)
                                {
                                    if (FetchAll)
                                    {
                                        data.Set(me.VariableNames.First(), 0);
                                    }
                                }
                                else
                                {
                                    // On a partial fetch, the value is left out when it equals
                                    // OldValue or while OldValue is still null. With OldValue "1"
                                    // and selection 2, the fetch writes 2; with OldValue "2", it
                                    // writes nothing. A full fetch writes the selection
                                    // regardless.
                                    if (!FetchAll && (me.OldValue == null || me.OldValue == tempCombo.MySelectedIndex.ToString()))
                                    {
                                        continue;
                                    }
                                    data.Set(me.VariableNames.First(), tempCombo.MySelectedIndex);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Standard change event for the framing comboboxes
        /// </summary>
        internal void FramingSelectedIndexChanged(object sender, EventArgs e)
        {
            // Shared by the three framing comboboxes; sender is whichever one changed.
            var temp = (BoundComboBox)sender;
            // Unlike Format_T1J1E1, this test ignores the mode, so either 2 or 6 shows SSM in any
            // mode.
            cbSSM.Visible = temp.MySelectedIndex == 2 || temp.MySelectedIndex == 6;
            lEncoding.Visible = temp.MySelectedIndex != 0;

            switch (modeT1J1E1)
            {
                case TelecomPort.T1J1E1.T1_Mode:
                case TelecomPort.T1J1E1.J1_Mode:
                    cbEncoding_T1J1.Visible = temp.MySelectedIndex != 0;
                    break;
                case TelecomPort.T1J1E1.E1_Mode:
                    cbEncoding_E1.Visible = temp.MySelectedIndex != 0;
                    break;
            }

            // Elements are registered only after InitializeComponent, so an event raised before
            // then finds an empty dictionary and skips reporting. The key is the name before the
            // first underscore, so "cbFormat_E1" gives "cbFormat".
            if (MyStaticElements.Count != 0)
            {
                UserElement tempelemnt = MyStaticElements[temp.Name.Split('_')[0]];
                // The first reported change sets the baseline to the current index, so it is
                // reported with old and new equal.
                if (tempelemnt.OldValue == null)
                {
                    tempelemnt.OldValue = temp.MySelectedIndex.ToString();
                }
                MyChangeFunct(tempelemnt.GetVariableNames, tempelemnt.OldValue, temp.MySelectedIndex.ToString());
            }
        }

        /// <summary>
        /// Standard change event for bound comboboxes
        /// </summary>
        internal void bcbSelectedIndexChanged(object sender, EventArgs e)
        {
            // Serves the encoding, waveform, impedance and fill pattern comboboxes, reporting like
            // FramingSelectedIndexChanged without touching visibility. "cbWaveform_T1_LongHaul"
            // gives "cbWaveform" and "cbTestPattern_T1E1J1" gives "cbTestPattern".
            var temp = (BoundComboBox)sender;
            if (MyStaticElements.Count != 0)
            {
                UserElement tempelemnt = MyStaticElements[temp.Name.Split('_')[0]];
                if (tempelemnt.OldValue == null)
                {
                    tempelemnt.OldValue = temp.MySelectedIndex.ToString();
                }
                MyChangeFunct(tempelemnt.GetVariableNames, tempelemnt.OldValue, temp.MySelectedIndex.ToString());
            }
        }

        /// <summary>
        /// Disposes the designer component container when one exists, then lets the base class
        /// release the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. Framing comboboxes go to
        /// FramingSelectedIndexChanged, the other comboboxes to bcbSelectedIndexChanged, Long Haul
        /// to cbLongHaulChanged, and High Impedance and SSM to cbCheckedChanged. The per-mode
        /// comboboxes of one setting share a location, such as (140, 4) for the three framing
        /// lists, so visibility alone decides which one the user sees. Control names must keep the
        /// prefix_mode pattern that the handlers and callbacks parse.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbHiZ = new System.Windows.Forms.CheckBox();
            this.cbLongHaul = new System.Windows.Forms.CheckBox();
            this.cbSSM = new System.Windows.Forms.CheckBox();
            this.lFormat = new System.Windows.Forms.Label();
            this.lEncoding = new System.Windows.Forms.Label();
            this.lWaveform = new System.Windows.Forms.Label();
            this.lImpedance = new System.Windows.Forms.Label();
            this.lTestPattern = new System.Windows.Forms.Label();
            this.cbFormat_T1 = new ValvaVia.Controls.BoundComboBox();
            this.cbEncoding_T1J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbWaveform_T1_NotLongHaul = new ValvaVia.Controls.BoundComboBox();
            this.cbImpedance_T1J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbTestPattern_T1E1J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbImpedance_E1 = new ValvaVia.Controls.BoundComboBox();
            this.cbWaveform_T1_LongHaul = new ValvaVia.Controls.BoundComboBox();
            this.cbEncoding_E1 = new ValvaVia.Controls.BoundComboBox();
            this.cbFormat_E1 = new ValvaVia.Controls.BoundComboBox();
            this.cbWaveform_J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbFormat_J1 = new ValvaVia.Controls.BoundComboBox();
            this.SuspendLayout();
            // 
            // cbHiZ
            // 
            this.cbHiZ.AutoSize = true;
            this.cbHiZ.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbHiZ.Location = new System.Drawing.Point(15, 139);
            this.cbHiZ.Name = "cbHiZ";
            this.cbHiZ.Size = new System.Drawing.Size(139, 17);
            this.cbHiZ.TabIndex = 15;
            this.cbHiZ.Text = "High Impedance Output";
            this.cbHiZ.UseVisualStyleBackColor = true;
            this.cbHiZ.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbLongHaul
            // 
            this.cbLongHaul.AutoSize = true;
            this.cbLongHaul.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbLongHaul.Location = new System.Drawing.Point(79, 160);
            this.cbLongHaul.Name = "cbLongHaul";
            this.cbLongHaul.Size = new System.Drawing.Size(75, 17);
            this.cbLongHaul.TabIndex = 16;
            this.cbLongHaul.Text = "Long Haul";
            this.cbLongHaul.UseVisualStyleBackColor = true;
            this.cbLongHaul.CheckedChanged += new System.EventHandler(this.cbLongHaulChanged);
            // 
            // cbSSM
            // 
            this.cbSSM.AutoSize = true;
            this.cbSSM.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbSSM.Location = new System.Drawing.Point(105, 181);
            this.cbSSM.Name = "cbSSM";
            this.cbSSM.Size = new System.Drawing.Size(49, 17);
            this.cbSSM.TabIndex = 17;
            this.cbSSM.Text = "SSM";
            this.cbSSM.UseVisualStyleBackColor = true;
            this.cbSSM.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // lFormat
            // 
            this.lFormat.AutoSize = true;
            this.lFormat.Location = new System.Drawing.Point(55, 8);
            this.lFormat.Name = "lFormat";
            this.lFormat.Size = new System.Drawing.Size(79, 13);
            this.lFormat.TabIndex = 18;
            this.lFormat.Text = "Framing Format";
            this.lFormat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lEncoding
            // 
            this.lEncoding.AutoSize = true;
            this.lEncoding.Location = new System.Drawing.Point(82, 35);
            this.lEncoding.Name = "lEncoding";
            this.lEncoding.Size = new System.Drawing.Size(52, 13);
            this.lEncoding.TabIndex = 19;
            this.lEncoding.Text = "Encoding";
            this.lEncoding.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lWaveform
            // 
            this.lWaveform.AutoSize = true;
            this.lWaveform.Location = new System.Drawing.Point(41, 61);
            this.lWaveform.Name = "lWaveform";
            this.lWaveform.Size = new System.Drawing.Size(93, 13);
            this.lWaveform.TabIndex = 20;
            this.lWaveform.Text = "Waveform Shaper";
            this.lWaveform.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lImpedance
            // 
            this.lImpedance.AutoSize = true;
            this.lImpedance.Location = new System.Drawing.Point(19, 82);
            this.lImpedance.Name = "lImpedance";
            this.lImpedance.Size = new System.Drawing.Size(115, 26);
            this.lImpedance.TabIndex = 21;
            this.lImpedance.Text = "Transmitter Impedance\r\nMatching";
            this.lImpedance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lTestPattern
            // 
            this.lTestPattern.AutoSize = true;
            this.lTestPattern.Location = new System.Drawing.Point(78, 116);
            this.lTestPattern.Name = "lTestPattern";
            this.lTestPattern.Size = new System.Drawing.Size(56, 13);
            this.lTestPattern.TabIndex = 22;
            this.lTestPattern.Text = "Fill Pattern";
            this.lTestPattern.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbFormat_T1
            // 
            this.cbFormat_T1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormat_T1.FormattingEnabled = true;
            this.cbFormat_T1.Location = new System.Drawing.Point(140, 4);
            this.cbFormat_T1.MySelectedIndex = -1;
            this.cbFormat_T1.Name = "cbFormat_T1";
            this.cbFormat_T1.Size = new System.Drawing.Size(150, 21);
            this.cbFormat_T1.TabIndex = 23;
            this.cbFormat_T1.SelectedIndexChanged += new System.EventHandler(this.FramingSelectedIndexChanged);
            // 
            // cbEncoding_T1J1
            // 
            this.cbEncoding_T1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEncoding_T1J1.FormattingEnabled = true;
            this.cbEncoding_T1J1.Location = new System.Drawing.Point(140, 31);
            this.cbEncoding_T1J1.MySelectedIndex = -1;
            this.cbEncoding_T1J1.Name = "cbEncoding_T1J1";
            this.cbEncoding_T1J1.Size = new System.Drawing.Size(150, 21);
            this.cbEncoding_T1J1.TabIndex = 24;
            this.cbEncoding_T1J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbWaveform_T1_NotLongHaul
            // 
            this.cbWaveform_T1_NotLongHaul.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWaveform_T1_NotLongHaul.FormattingEnabled = true;
            this.cbWaveform_T1_NotLongHaul.Location = new System.Drawing.Point(140, 58);
            this.cbWaveform_T1_NotLongHaul.MySelectedIndex = -1;
            this.cbWaveform_T1_NotLongHaul.Name = "cbWaveform_T1_NotLongHaul";
            this.cbWaveform_T1_NotLongHaul.Size = new System.Drawing.Size(150, 21);
            this.cbWaveform_T1_NotLongHaul.TabIndex = 25;
            this.cbWaveform_T1_NotLongHaul.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbImpedance_T1J1
            // 
            this.cbImpedance_T1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbImpedance_T1J1.FormattingEnabled = true;
            this.cbImpedance_T1J1.Location = new System.Drawing.Point(140, 85);
            this.cbImpedance_T1J1.MySelectedIndex = -1;
            this.cbImpedance_T1J1.Name = "cbImpedance_T1J1";
            this.cbImpedance_T1J1.Size = new System.Drawing.Size(150, 21);
            this.cbImpedance_T1J1.TabIndex = 26;
            this.cbImpedance_T1J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbTestPattern_T1E1J1
            // 
            this.cbTestPattern_T1E1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTestPattern_T1E1J1.FormattingEnabled = true;
            this.cbTestPattern_T1E1J1.Location = new System.Drawing.Point(140, 112);
            this.cbTestPattern_T1E1J1.MySelectedIndex = -1;
            this.cbTestPattern_T1E1J1.Name = "cbTestPattern_T1E1J1";
            this.cbTestPattern_T1E1J1.Size = new System.Drawing.Size(150, 21);
            this.cbTestPattern_T1E1J1.TabIndex = 27;
            this.cbTestPattern_T1E1J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbImpedance_E1
            // 
            this.cbImpedance_E1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbImpedance_E1.FormattingEnabled = true;
            this.cbImpedance_E1.Location = new System.Drawing.Point(140, 85);
            this.cbImpedance_E1.MySelectedIndex = -1;
            this.cbImpedance_E1.Name = "cbImpedance_E1";
            this.cbImpedance_E1.Size = new System.Drawing.Size(150, 21);
            this.cbImpedance_E1.TabIndex = 31;
            this.cbImpedance_E1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbWaveform_T1_LongHaul
            // 
            this.cbWaveform_T1_LongHaul.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWaveform_T1_LongHaul.FormattingEnabled = true;
            this.cbWaveform_T1_LongHaul.Location = new System.Drawing.Point(140, 58);
            this.cbWaveform_T1_LongHaul.MySelectedIndex = -1;
            this.cbWaveform_T1_LongHaul.Name = "cbWaveform_T1_LongHaul";
            this.cbWaveform_T1_LongHaul.Size = new System.Drawing.Size(150, 21);
            this.cbWaveform_T1_LongHaul.TabIndex = 30;
            this.cbWaveform_T1_LongHaul.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbEncoding_E1
            // 
            this.cbEncoding_E1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEncoding_E1.FormattingEnabled = true;
            this.cbEncoding_E1.Location = new System.Drawing.Point(140, 31);
            this.cbEncoding_E1.MySelectedIndex = -1;
            this.cbEncoding_E1.Name = "cbEncoding_E1";
            this.cbEncoding_E1.Size = new System.Drawing.Size(150, 21);
            this.cbEncoding_E1.TabIndex = 29;
            this.cbEncoding_E1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbFormat_E1
            // 
            this.cbFormat_E1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormat_E1.FormattingEnabled = true;
            this.cbFormat_E1.Location = new System.Drawing.Point(140, 4);
            this.cbFormat_E1.MySelectedIndex = -1;
            this.cbFormat_E1.Name = "cbFormat_E1";
            this.cbFormat_E1.Size = new System.Drawing.Size(150, 21);
            this.cbFormat_E1.TabIndex = 28;
            this.cbFormat_E1.SelectedIndexChanged += new System.EventHandler(this.FramingSelectedIndexChanged);
            // 
            // cbWaveform_J1
            // 
            this.cbWaveform_J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWaveform_J1.FormattingEnabled = true;
            this.cbWaveform_J1.Location = new System.Drawing.Point(140, 58);
            this.cbWaveform_J1.MySelectedIndex = -1;
            this.cbWaveform_J1.Name = "cbWaveform_J1";
            this.cbWaveform_J1.Size = new System.Drawing.Size(150, 21);
            this.cbWaveform_J1.TabIndex = 35;
            this.cbWaveform_J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbFormat_J1
            // 
            this.cbFormat_J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormat_J1.FormattingEnabled = true;
            this.cbFormat_J1.Location = new System.Drawing.Point(140, 4);
            this.cbFormat_J1.MySelectedIndex = -1;
            this.cbFormat_J1.Name = "cbFormat_J1";
            this.cbFormat_J1.Size = new System.Drawing.Size(150, 21);
            this.cbFormat_J1.TabIndex = 33;
            this.cbFormat_J1.SelectedIndexChanged += new System.EventHandler(this.FramingSelectedIndexChanged);
            // 
            // TelecomDataPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbFormat_J1);
            this.Controls.Add(this.cbImpedance_E1);
            this.Controls.Add(this.cbEncoding_E1);
            this.Controls.Add(this.cbFormat_E1);
            this.Controls.Add(this.cbTestPattern_T1E1J1);
            this.Controls.Add(this.cbImpedance_T1J1);
            this.Controls.Add(this.cbWaveform_T1_NotLongHaul);
            this.Controls.Add(this.cbEncoding_T1J1);
            this.Controls.Add(this.cbFormat_T1);
            this.Controls.Add(this.lTestPattern);
            this.Controls.Add(this.lImpedance);
            this.Controls.Add(this.lWaveform);
            this.Controls.Add(this.lEncoding);
            this.Controls.Add(this.lFormat);
            this.Controls.Add(this.cbSSM);
            this.Controls.Add(this.cbLongHaul);
            this.Controls.Add(this.cbHiZ);
            this.Controls.Add(this.cbWaveform_J1);
            this.Controls.Add(this.cbWaveform_T1_LongHaul);
            this.Name = "TelecomDataPort";
            this.Size = new System.Drawing.Size(385, 201);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
