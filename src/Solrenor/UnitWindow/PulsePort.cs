/*
 * Edits the settings of one output port: its output kind (user-defined pulse, DCF77 simulation or
 * IRIG-B by stream and modulation), inversion, pulse frequency, pulse duration and pulse offset.
 * The constructor registers UserElements in MyStaticElements, each tying a setting key to a setter
 * that loads a KavSet value into the controls and a getter that writes the control state back.
 * Setters record OldValue unless UpdateOnly is set, and getters write only when FetchAll is set or
 * the value differs from OldValue. UI event handlers keep the group-box visibility, field layout
 * and per-field maximums in step, and report each edit through MyChangeFunct. visualUpdate works
 * out the maximums and positions, and limitMaxValues then clamps the text boxes to those maximums.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
    internal partial class PulsePort : UserTabControl
    {
        /// <summary>
        /// The numeric values are what the output type setting holds: SetType casts the stored
        /// Int32 to this enum and GetType writes it back with (int). The two naming methods give
        /// text only for values 0 to 5.
        /// </summary>
        public enum OutputKind
        {
            PROGRAMMABLE_PULSE = 0,
            IRIGB_DCLS = 1,
            IRIGB_MM = 2,
            DCF77 = 3,
            IRIGB_ALT_DCLS = 4,
            IRIGB_ALT_MM = 5,
            STRING = 6,
            IRIGB_AM = 7,
            IRIGB_ALT_AM = 8,
        }

        /// <summary>
        /// The order matches the cbFrequencyBase items Day, Hour, Minute, Second, so SelectedIndex
        /// is cast directly. The &lt;= tests in the focus handlers rely on this coarse-to-fine
        /// order.
        /// </summary>
        public enum EveryInterval
        {
            DAY,
            HOUR,
            MINUTE,
            SECOND,
        }

        /// <summary>
        /// Unit header labels from hours (0) to hundredths (3), parallel to the first four controls
        /// of the offset and duration elements used in visualUpdate.
        /// </summary>
        private Label[] lUnit;
        private int PortIndex;
        ToolTip MyToolTipOutputKind = new ToolTip();
        /// <summary>
        /// Pixel gap that visualUpdate leaves after each visible time field.
        /// </summary>
        const int ControlSpacing = 14;
        /// <summary>
        /// Upper bounds enforced by limitMaxValues. They start at full clock ranges and
        /// visualUpdate recomputes them from the frequency base and pulse count.
        /// </summary>
        int maxHours = 23;
        int maxMinutes = 59;
        int maxSeconds = 59;
        int maxHundredths = 99;
        /// <summary>
        /// Must be assigned before refreshGlobalSettingsDisplay runs, because that method iterates
        /// its TabPages.
        /// </summary>
        public TabControl t1;  // so the windows form can refresh the display
        String portName;
        /// <summary>
        /// Set in TextBox_KeyDown and read by the KeyPress event that follows, so the decision made
        /// on the key code can suppress the character.
        /// </summary>
        bool nonNumberEntered = false;


        internal override void SetCallbackParentWindow(ParentWindowUpdate callthis)
        {
            WindowUpdater = callthis;   // used to request form size change
        }

        /// <summary>
        /// InitializeComponent must run first because every element's control array refers to
        /// designer-created controls. The order inside each control array matters, since other
        /// methods index into it.
        /// </summary>
        public PulsePort(string name, KavSet config, HasChanged changed, int index)
            : base(config)
        {            
            this.InitializeComponent();

            MyChangeFunct = changed;

            portName = name.Trim();

            MyName = name;
            MyUsesIrig = true;
            PortIndex = index;

            // Built after InitializeComponent so that it holds the created labels rather than
            // nulls.
            lUnit = new Label[4] { lUnit0, lUnit1, lUnit2, lUnit3 };

            // The ComboBox must stay first in this array because SetType and GetType cast
            // Controls.First() to ComboBox. The key equals the control's Name, which
            // cbOutputKind_SelectedIndexChanged uses for the lookup.
            MyStaticElements.Add("cbOutputKind",
                new UserElement(index, SetType, GetType, new string[1] { "output.type.{0}" },
                    new string[1] { "Output {0} Type" },
                    new Control[5]{ cbOutputKind, radioDCLS, radioManchester, lModulation, gbIRIB}));
            // There is no setter or getter here: the stream choice travels inside the output type
            // value through GetTypeFromRadio and SetType.
            MyStaticElements.Add("rbStream",
                new UserElement(index, (NewDispatcher)null, (NewFetcher)null, new string[1] { "output.irig.binary_seconds.2" },
                    new string[1] { "Output Payload" },
                    new Control[3] { radioStreamA, radioStreamB,
                    lPayload}));
            MyStaticElements.Add("cbInverted",
                new UserElement(index, SetBool, GetBool, new string[1] { "output.invert.{0}" },
                    new string[1] { "Output {0} Inverted" },
                    new Control[1] { cbInverted }));
            MyStaticElements.Add("cbFrequencyBase",
                new UserElement(index, SetComboBox, GetComboBox, new string[1] { "output.pulse.frequency_base.{0}" },
                    new string[1] { "Output {0} Pulse Frequency Base" },
                    new Control[1] { cbFrequencyBase }));
            // cbFrequency must stay first for GetFrequency's cast, and the key must equal its Name
            // for cbFrequency_SelectedIndexChanged.
            MyStaticElements.Add("cbFrequency",
                new UserElement(index, SetFrequency, GetFrequency, new string[1] { "output.pulse.frequency.{0}" },
                    new string[1] { "Output {0} Pulse Frequency" },
                    new Control[2] { cbFrequency, gbPulses }));
            // SetTimeInterval and visualUpdate rely on this order: hours, minutes, seconds and
            // hundredths at 0 to 3, then the three separators at 4 to 6 and the caption at 7.
            MyStaticElements.Add("tbDuration",
                new UserElement(index, SetTimeInterval, GetTimeInterval, new string[1] { "output.pulse.duration.{0}" },
                    new string[1] { "Output {0} Pulse Duration" },
                    new Control[8] { tbDurationHours, tbDurationMinutes, tbDurationSeconds, tbDurationHundredths, 
                        lDuration0, lDuration1, lDuration2, lDuration3
                    }));
            MyStaticElements.Add("tbOffset",
                new UserElement(index, SetTimeInterval, GetTimeInterval, new string[1] { "output.pulse.offset.{0}" },
                    new string[1] { "Output {0} Pulse Offset" },
                    new Control[8] { 
                        tbOffsetHours, tbOffsetMinutes, tbOffsetSeconds, tbOffsetHundredths, 
                        lOffset0, lOffset1, lOffset2, lOffset3
                    }));

            // The item texts must match the cases in GetOutputKind. The item positions 0, 1 and 2
            // are the indices that SetType selects and that cbOutputKind_SelectedIndexChanged
            // switches on.
            cbOutputKind.Items.Add(new IrigItem(0, "User defined pulse"));
            cbOutputKind.Items.Add(new IrigItem(0, "DCF-77 simulation"));
            cbOutputKind.Items.Add(new IrigItem(1, "IRIG-B"));
        }

        override internal void SetBool(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            base.SetBool(me, NewData, UpdateOnly);
        }


        /// <summary>
        /// Stores the event's last character on every item whose Index equals the event's Index.
        /// With the items added in the constructor, an Index of 0 updates the first two items. The
        /// cast means e must be an IrigChanged.
        /// </summary>
        override internal void MyLastIrigDigit(Object sender, System.EventArgs e)
        {
            IrigChanged iev = (IrigChanged)e;
            for (int i = 0; i < cbOutputKind.Items.Count; i++)
            {
                IrigItem n = (IrigItem)cbOutputKind.Items[i];
                if (n.Index == iev.Index)
                {
                    n.LastDigit = iev.LastChar;
                }
            }
        }

        /// <summary>
        /// The stored value is in hundredths of a second, split from the smallest unit upwards. For
        /// example, 366100 gives hundredths 00, then 3661 gives 1 second, then 61 gives 1 minute,
        /// leaving 1 hour, which reads 1:01:01.00. Any exception is swallowed, so bad data leaves
        /// the fields as they were.
        /// </summary>
        void SetTimeInterval(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            if (NewData.TryGetValue(me.VariableNames.First(), out KavElement part))
            {
                try
                {
                    uint value = part.UInt32;
                    // A zero duration is raised to one hundredth. The text comes from the key
                    // itself, so offsets keep a zero.
                    if (me.VariableNames.First().Contains("duration"))
                    {
                        if (value == 0)
                            value = 1;
                    }
                    // With UpdateOnly the earlier baseline stays, so GetTimeInterval still
                    // compares against the value first loaded.
                    if (!UpdateOnly)
                    {
                        me.OldValue = value.ToString();
                    }
                    me.Controls[3].Text = (value % 100).ToString("00");
                    value = value / 100;

                    me.Controls[2].Text = (value % 60).ToString();
                    value = value / 60;
                    me.Controls[1].Text = (value % 60).ToString();
                    value = value / 60;

                    me.Controls[0].Text = value.ToString();

                    MyChangeFunct(me.GetVariableNames, me.OldValue, me.OldValue);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This is the reverse of SetTimeInterval: hours*360000 + minutes*6000 + seconds*100 +
        /// hundredths. For example, 1, 1, 1 and 0 give 366100. A field beyond the uint range makes
        /// Convert throw OverflowException, which yields 1. Other exceptions are not handled here.
        /// </summary>
        void GetTimeInterval(UserElement me, KavSet data, bool FetchAll)
        {
            uint hundredths;
            try
            {
                hundredths = Convert.ToUInt32(me.Controls[0].Text) * 360000 + Convert.ToUInt32(me.Controls[1].Text) * 6000 + Convert.ToUInt32(me.Controls[2].Text) * 100 + Convert.ToUInt32(me.Controls[3].Text);
            }
            catch (OverflowException)
            {
                hundredths = 1;
            }
            // && binds tighter than ||. A null OldValue means the element was never loaded, so
            // nothing is written unless FetchAll is set.
            if (FetchAll || me.OldValue != null && me.OldValue != hundredths.ToString())
            {
                data.Set(me.VariableNames.First(), hundredths);
            }
        }

        /// <summary>
        /// Uses the same hundredths formula as GetTimeInterval, read directly from the duration
        /// boxes.
        /// </summary>
        UInt32 GetDuration()
        {
            return Convert.ToUInt32(tbDurationHours.Text) * 360000 + Convert.ToUInt32(tbDurationMinutes.Text) * 6000 + Convert.ToUInt32(tbDurationSeconds.Text) * 100 + Convert.ToUInt32(tbDurationHundredths.Text);
        }

        UInt32 GetOffset()
        {
            return Convert.ToUInt32(tbOffsetHours.Text) * 360000 + Convert.ToUInt32(tbOffsetMinutes.Text) * 6000 + Convert.ToUInt32(tbOffsetSeconds.Text) * 100 + Convert.ToUInt32(tbOffsetHundredths.Text);
        }

        /// <summary>
        /// Selects the first list entry whose number is at least the stored value, and falls back
        /// to index 0 when none is. With the Second list, a stored 3 selects 4 (index 2), and 2000
        /// runs past the end and selects 1. The list must already be filled for the base; if it is
        /// empty, Items[0] throws and the catch leaves the selection unchanged.
        /// </summary>
        void SetFrequency(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            if (NewData.TryGetValue(me.VariableNames.First(), out KavElement part))
            {
                try
                {
                    int value = part.Int32;
                    int newSelectedIndex = 0;
                    foreach(String s in cbFrequency.Items)
                    {
                        if(Convert.ToInt32(s) >= value)
                        {
                            break;
                        }
                        newSelectedIndex++;
                    }
                    if (newSelectedIndex >= cbFrequency.Items.Count)
                    {
                        newSelectedIndex = 0;
                    }

                    if (!UpdateOnly)
                    {
                        me.OldValue = cbFrequency.Items[newSelectedIndex].ToString();
                    }
                    cbFrequency.SelectedIndex = newSelectedIndex;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cbFrequency.Items[newSelectedIndex].ToString());

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// An empty selection writes nothing. Otherwise the text is converted to an int for the
        /// store.
        /// </summary>
        void GetFrequency(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox combo = (ComboBox)me.Controls.First();
            if (combo.Text != "")
            {
                if (FetchAll || me.OldValue != null && me.OldValue != combo.Text)
                {
                    data.Set(me.VariableNames.First(), Convert.ToInt32(combo.Text));
                }
            }
        }

        /// <summary>
        /// Each list holds pulse counts for its base: divisors of 60 for Minute and Hour, divisors
        /// of 24 for Day, and for Second divisors of 100 plus 1000. The 1000 entry makes
        /// visualUpdate hide every time field. The index must fall within the new list; the caller
        /// passes 0.
        /// </summary>
        void SetPulses(EveryInterval every, int index)
        {
            int[] values = null;
            switch (every)
            {
                case EveryInterval.SECOND:
                    values = new int[9] { 1, 2, 4, 5, 10, 20, 25, 50, 1000 };
                    break;
                case EveryInterval.MINUTE:
                case EveryInterval.HOUR:
                    values = new int[11] { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30 };
                    break;
                case EveryInterval.DAY:
                    values = new int[7] { 1, 2, 3, 4, 6, 8, 12 };
                    break;
            }
            if (values != null && cbFrequency.Items.Count != values.Length + 1)
            { 
                cbFrequency.Items.Clear();
                foreach (int i in values)
                {
                    cbFrequency.Items.Add(i.ToString());
                }
            }

            if (cbFrequency.Items.Count != 0)
                cbFrequency.SelectedIndex = index;
        }

        /// <summary>
        /// Casts the stored number to OutputKind and shows the matching group box. Any value other
        /// than pulse or DCF77, including STRING and the AM kinds, shows the IRIG-B box. Setting
        /// the radios raises rbCheckedChanged, and changing the SelectedIndex raises
        /// cbOutputKind_SelectedIndexChanged, so both handlers run during a load. Exceptions are
        /// swallowed.
        /// </summary>
        void SetType(UserElement me, KavSet NewData, bool UpdateOnly)
        {  
            if (NewData.TryGetValue(me.VariableNames.First(), out KavElement part))
            {
                try
                {
                    OutputKind value = (OutputKind)part.Int32;
                    if (!UpdateOnly)
                    {
                        me.OldValue = value.ToString();
                    }

                    gbDCF77.Visible = (value == OutputKind.DCF77);
                    gbPulses.Visible = (value == OutputKind.PROGRAMMABLE_PULSE);
                    gbIRIB.Visible = (value != OutputKind.PROGRAMMABLE_PULSE && value != OutputKind.DCF77);

                    // Each partner radio is set to the complement, so exactly one radio in each
                    // pair ends up checked. For example, IRIGB_ALT_MM gives Stream B and
                    // Manchester, and IRIGB_DCLS gives Stream A and DCLS.
                    radioStreamB.Checked = (value == OutputKind.IRIGB_ALT_DCLS || value == OutputKind.IRIGB_ALT_MM);
                    radioStreamA.Checked = !radioStreamB.Checked;
                    radioManchester.Checked = (value == OutputKind.IRIGB_MM || value == OutputKind.IRIGB_ALT_MM);
                    radioDCLS.Checked = !radioManchester.Checked;
                    ComboBox group = (ComboBox)me.Controls.First();
                    // Folds the six IRIG-B variants into the single "IRIG-B" entry at index 2; the
                    // radios hold the variant.
                    switch (value)
                    {
                        case OutputKind.PROGRAMMABLE_PULSE:
                            cbOutputKind.SelectedIndex = 0;
                            break;
                        case OutputKind.DCF77:
                            cbOutputKind.SelectedIndex = 1;
                            break;
                        default:
                            cbOutputKind.SelectedIndex = 2;
                            break;

                    }

                    MyName = GetTypeString(value);
                    WindowUpdater();
                    // The reported new value is derived from the combo text, and for IRIG-B that
                    // reads the radios just set.
                    MyChangeFunct(me.GetVariableNames, me.OldValue, GetOutputKind(cbOutputKind.Text).ToString());

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns null for any kind without a case, such as STRING or the AM variants.
        /// </summary>
        string GetShortTypeString(OutputKind value)
        {
            switch (value)
            {
                case OutputKind.PROGRAMMABLE_PULSE:
                    return "User Defined";
                case OutputKind.IRIGB_DCLS:
                    return "IRIG-B, Stream A, DCLS";
                case OutputKind.IRIGB_MM:
                    return "IRIG-B, Stream A, Manchester";
                case OutputKind.DCF77:
                    return "DCF 77";
                case OutputKind.IRIGB_ALT_DCLS:
                    return "IRIG-B, Stream B, DCLS";
                case OutputKind.IRIGB_ALT_MM:
                    return "IRIG-B, Stream B, Manchester";
                default:
                    return null;
            }        

        }

        /// <summary>
        /// Builds the port name plus a suffix. The stream letter appears only when MaxIRIG &gt; 1,
        /// so with one stream IRIGB_ALT_MM reads "&lt;port&gt; - IRIG-B - Manchester". Kinds
        /// without a case return the trimmed port name alone.
        /// </summary>
        string GetTypeString(OutputKind value)
        {
            StringBuilder sb = new StringBuilder(portName);
            switch (value)
            {
                case OutputKind.PROGRAMMABLE_PULSE:                    
                    sb.Append(" - User Defined Pulse");
                    break;
                case OutputKind.IRIGB_DCLS:     // 1
                    if (MaxIRIG > 1)
                    {
                        sb.Append(" - IRIG-B - Stream A - DCLS");
                    }
                    else
                    {
                        sb.Append(" - IRIG-B - DCLS");
                    }
                    break;                    
                case OutputKind.IRIGB_MM:
                    if (MaxIRIG > 1)
                    {
                        sb.Append(" - IRIG-B - Stream A - Manchester");
                    }
                    else
                    {
                        sb.Append(" - IRIG-B - Manchester");
                    }
                    break;                    
                case OutputKind.DCF77:
                    sb.Append(" - DCF 77");
                    break;
                case OutputKind.IRIGB_ALT_DCLS:
                    if (MaxIRIG > 1)
                    {
                        sb.Append(" - IRIG-B - Stream B - DCLS");
                    }
                    else
                    {
                        sb.Append(" - IRIG-B - DCLS");
                    }
                    break;                    
                case OutputKind.IRIGB_ALT_MM:
                    if (MaxIRIG > 1)
                    {
                        sb.Append(" - IRIG-B - Stream B - Manchester");
                    }
                    else
                    {
                        sb.Append(" - IRIG-B - Manchester");
                    }
                    break;                    
            }
            return sb.ToString();
        }

        /// <summary>
        /// The text must equal a cbOutputKind item. "IRIG-B" is resolved through the radios, and
        /// any other text, including empty text, gives IRIGB_DCLS.
        /// </summary>
        OutputKind GetOutputKind(String text)
        {

            switch (text)
            {
                case "User defined pulse":
                    return OutputKind.PROGRAMMABLE_PULSE;
                case "DCF-77 simulation":
                    return OutputKind.DCF77;
                case "IRIG-B":
                    return GetTypeFromRadio();
                default:
                    return OutputKind.IRIGB_DCLS;
            }
        }

        OutputKind GetTypeFromRadio()
        {
            if (radioStreamB.Checked)
            {
                if (radioManchester.Checked)
                {
                    return OutputKind.IRIGB_ALT_MM;
                }
                return OutputKind.IRIGB_ALT_DCLS;
            }
            else
            {
                if (radioManchester.Checked)
                {
                    return OutputKind.IRIGB_MM;
                }
                return OutputKind.IRIGB_DCLS;
            }
        }

        /// <summary>
        /// The comparison is by enum name because SetType stored value.ToString() as OldValue,
        /// while the store receives the number.
        /// </summary>
        void GetType(UserElement me, KavSet data, bool FetchAll)
        {

            ComboBox group = (ComboBox)me.Controls.First();
            OutputKind id = GetOutputKind(group.Text);

            if (FetchAll || me.OldValue != null && me.OldValue != id.ToString())
            {
                data.Set(me.VariableNames.First(), (int)id);
            }
        }
        
        /// <summary>
        /// Shows field i (0 = hours … 3 = hundredths) when i &gt;= the base index. Day shows all
        /// four fields and Second shows only hundredths; the selection "1000" hides them all. Each
        /// following field is then placed right after the previous field if that one is visible, or
        /// on top of it if hidden. For example, with Hour, minutes move to the hours position 191
        /// and seconds go to 191+22+14 = 227.
        /// </summary>
        private void visualUpdate()
        {
            Control[] offset = MyStaticElements["tbOffset"].Controls;
            Control[] duration = MyStaticElements["tbDuration"].Controls;

            bool show;
            if (cbFrequency.Items.Count != -1 && cbFrequency.SelectedIndex != -1)
            {
                show = cbFrequency.SelectedItem.ToString() != "1000";
            }
            else
            {
                show = true;
            }
            for (int i = 0; i <= 3; i++)
            {
                bool state;
                if (show == false)
                    state = false;
                else
                    state = i >= cbFrequencyBase.SelectedIndex;

                lUnit[i].Visible = state;
                offset[i + 4].Visible = state;
                offset[i].Visible = state;
                duration[i + 4].Visible = state;
                duration[i].Visible = state;
                if (i < 3)
                {
                    int pos = offset[i].Left;
                    
                    if (state == true)
                        pos += offset[i].Width + ControlSpacing;

                    if (i < 2)
                    {
                        // The first three unit labels are 36 wide and sit half a gap left of their
                        // box, while the wider "Hundredths" label aligns with its box.
                        lUnit[i + 1].Left = pos - ControlSpacing / 2;
                    }
                    else
                    {
                        lUnit[i + 1].Left = pos;
                    }
                    offset[i + 1].Left = pos;
                    duration[i + 1].Left = pos;
                    
                    // Centres each separator label in the gap before the field it precedes.
                    offset[i + 4].Left = pos - (ControlSpacing + offset[i+4].Width)/2;
                    duration[i + 4].Left = pos - (ControlSpacing + duration[i + 4].Width)/2;
                }
            }            

            // The maximums limit only the leading visible unit, to one pulse period minus one
            // unit. For example, Second with 4 pulses gives maxHundredths 24, Minute with 15 gives
            // maxSeconds 3, Hour with 12 gives maxMinutes 4, and Day with 8 gives maxHours 2. With
            // 1000 pulses, maxHundredths becomes -1, and limitMaxValues then sets the hundredths
            // to "-1" and on to "00". An interval of 0 keeps the previous maximums.
            int interval = 0;
            if (cbFrequency.Items.Count > 0 && cbFrequency.SelectedItem.ToString() != "")
                interval = Convert.ToInt32(cbFrequency.SelectedItem.ToString());
            if (interval != 0)
            {
                switch ((EveryInterval)cbFrequencyBase.SelectedIndex)
                {
                    case EveryInterval.SECOND:
                        maxHundredths = 100 / interval - 1;
                        maxMinutes = maxSeconds = maxHours = 0;
                        break;
                    case EveryInterval.MINUTE:
                        maxHundredths = 99;
                        maxSeconds = 60 / interval - 1;
                        maxMinutes = maxHours = 0;
                        break;
                    case EveryInterval.HOUR:
                        maxSeconds = 59;
                        maxHundredths = 99;
                        maxMinutes = 60 / interval - 1;
                        maxHours = 0;
                        break;
                    default:
                        maxHundredths = 99;
                        maxSeconds = 59;
                        maxMinutes = 59;
                        maxHours = 24 / interval - 1;
                        break;
                }
            }
            limitMaxValues();
        }

        /// <summary>
        /// Applies three rules to each of the eight boxes: empty becomes 0, above the maximum
        /// becomes the maximum, and negative becomes 0. Convert.ToInt32 needs digit text, which the
        /// key handlers enforce for typed input.
        /// </summary>
        private void limitMaxValues()
        {

            if (tbDurationHours.Text == "")
                tbDurationHours.Text = "0";
            if (Convert.ToInt32(tbDurationHours.Text) > maxHours)
                tbDurationHours.Text = maxHours.ToString();

            if (Convert.ToInt32(tbDurationHours.Text) < 0)
                tbDurationHours.Text = "0";

            if (tbOffsetHours.Text == "")
                tbOffsetHours.Text = "0";
            if (Convert.ToInt32(tbOffsetHours.Text) > maxHours)
                tbOffsetHours.Text = maxHours.ToString();

            if (Convert.ToInt32(tbOffsetHours.Text) < 0)
                tbOffsetHours.Text = "0";

            if (tbDurationMinutes.Text == "")
                tbDurationMinutes.Text = "0";
            if (Convert.ToInt32(tbDurationMinutes.Text) > maxMinutes)
                tbDurationMinutes.Text = maxMinutes.ToString();

            if (Convert.ToInt32(tbDurationMinutes.Text) < 0)
                tbDurationMinutes.Text = "0";

            if (tbOffsetMinutes.Text == "")
                tbOffsetMinutes.Text = "0";
            if (Convert.ToInt32(tbOffsetMinutes.Text) > maxMinutes)
                tbOffsetMinutes.Text = maxMinutes.ToString();

            if (Convert.ToInt32(tbOffsetMinutes.Text) < 0)
                tbOffsetMinutes.Text = "0";

            if (tbDurationSeconds.Text == "")
                tbDurationSeconds.Text = "0";
            if (Convert.ToInt32(tbDurationSeconds.Text) > maxSeconds)
                tbDurationSeconds.Text = maxSeconds.ToString();

            if (Convert.ToInt32(tbDurationSeconds.Text) < 0)
                tbDurationSeconds.Text = "0";

            if (tbOffsetSeconds.Text == "")
                tbOffsetSeconds.Text = "0";
            if (Convert.ToInt32(tbOffsetSeconds.Text) > maxSeconds)
                tbOffsetSeconds.Text = maxSeconds.ToString();

            if (Convert.ToInt32(tbOffsetSeconds.Text) < 0)
                tbOffsetSeconds.Text = "0";

            if (tbDurationHundredths.Text == "")
                tbDurationHundredths.Text = "0";
            if (Convert.ToInt32(tbDurationHundredths.Text) > maxHundredths)
                tbDurationHundredths.Text = maxHundredths.ToString();

            if (Convert.ToInt32(tbDurationHundredths.Text) < 0)
                tbDurationHundredths.Text = "00";

            if (tbOffsetHundredths.Text == "")
                tbOffsetHundredths.Text = "00";
            if (Convert.ToInt32(tbOffsetHundredths.Text) > maxHundredths)
                tbOffsetHundredths.Text = maxHundredths.ToString();

            if (Convert.ToInt32(tbOffsetHundredths.Text) < 0)
                tbOffsetHundredths.Text = "00";

        }

        /// <summary>
        /// A new base needs a new list, so the list is reloaded and its first entry selected before
        /// the layout and maximums are recomputed.
        /// </summary>
        private void cbFrequencyBase_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetPulses((EveryInterval)cbFrequencyBase.SelectedIndex, 0);
            visualUpdate();
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// The value is read from the text before the switch. The selected index decides the
        /// tooltip, the caption and which single group box is shown. After the change is reported,
        /// the settings tab is retargeted and the parent window is asked to resize.
        /// </summary>
        private void cbOutputKind_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb.Items.Count == 0)
            {
                return;
            }

            OutputKind value = GetOutputKind(cb.Text);

            switch (cb.SelectedIndex)
            {
                case 0:
                    MyToolTipOutputKind.SetToolTip(this.cbOutputKind, "The \"User-defined pulse\" option requires more information to fully specify the\noutput signals - namely: frequency, pulse duration and offset time." );
                    MyName = GetTypeString(OutputKind.PROGRAMMABLE_PULSE);
                    gbPulses.Visible = true;
                    gbDCF77.Visible = false;
                    gbIRIB.Visible = false;
                    break;
                case 1:
                    MyToolTipOutputKind.SetToolTip(this.cbOutputKind, "A time code based on a 1 PPS signal. The pulse width varies according to the data encoded.\n100 mS pulse width = \"0\",  200 mS pulse width=\"1\".\nThere is no pulse output during the 59th second of each minute.\nThe data encoded complies with the DCF-77 specification.");
                    MyName = GetTypeString(OutputKind.DCF77);
                    gbPulses.Visible = false;
                    gbDCF77.Visible = true;
                    gbIRIB.Visible = false;
                    break;
                case 2:
                    MyToolTipOutputKind.SetToolTip(this.cbOutputKind, "A time code output compliant with IRIG-B specification.\nThe content of the stream can be cutomized from the IRIG-B menu on the right.");
                    MyName = GetTypeString(GetTypeFromRadio());
                    gbPulses.Visible = false;
                    gbDCF77.Visible = false;
                    gbIRIB.Visible = true;

                    break;
            }

            UserElement element = MyStaticElements[cb.Name];
            MyChangeFunct(element.GetVariableNames, element.OldValue, value.ToString());

            refreshGlobalSettingsDisplay();

            WindowUpdater();           
        }

        /// <summary>
        /// Selects the first tab page whose text contains a filter: "DCF77", "(A)" or "(B)" for the
        /// checked stream, or "IRIG" when the stream radios are hidden. In pulse mode the filter is
        /// "Defualt", so a tab is selected only if its text contains that exact string.
        /// </summary>
        public void refreshGlobalSettingsDisplay()
        {
            string filter = "Defualt";
            if (gbDCF77.Visible)
            {
                filter = "DCF77";
            }
            else
            {
                if (gbIRIB.Visible)
                {
                    if (radioStreamA.Visible)
                    {
                        if (radioStreamA.Checked)
                            filter = "(A)";
                        else
                            filter = "(B)";
                    }
                    else
                    {
                        filter = "IRIG";
                    }
                }
            }

            foreach (TabPage tp in t1.TabPages)
            {
                if (tp.Text.Contains(filter))
                {
                    t1.SelectedTab = tp;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs for each radio whose state changes, so one click usually raises it twice. During
        /// SetType the radios change before the combo index, so cbOutputKind.Text may still show
        /// the previous kind here.
        /// </summary>
        private void rbCheckedChanged(object sender, EventArgs e)
        {
            if (cbOutputKind.Items.Count == 0)
            {
                return;
            }

            visualUpdate();

            UserElement baseObj = MyStaticElements["cbOutputKind"];
            if (baseObj != null)
            {
                if (cbOutputKind.Text.Contains("IRIG"))
                {
                    OutputKind value = GetTypeFromRadio();
                    MyChangeFunct(baseObj.GetVariableNames, baseObj.OldValue, value.ToString());
                    MyName = GetTypeString(value);
                    refreshGlobalSettingsDisplay();
                    WindowUpdater();
                }
                else
                {
                    MyChangeFunct(baseObj.GetVariableNames, baseObj.OldValue, cbOutputKind.Text);
                }
            }
        }


        /// <summary>
        /// Recomputes the layout and maximums for the new pulse count before reporting the chosen
        /// text.
        /// </summary>
        private void cbFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb.Items.Count == 0)
            {
                return;
            }

            visualUpdate();

            UserElement basecb = MyStaticElements[cb.Name];
            if (basecb.ToString() != "System.Object")
                MyChangeFunct(basecb.GetVariableNames, basecb.OldValue, cb.Text);
        }

        /// <summary>
        /// Flags any key that is neither a top-row or numpad digit nor Backspace, and Shift with
        /// any key except Backspace. Only KeyPress is suppressed, so keys that produce no
        /// character, such as arrows or Delete, still work. An accepted key turns the text red
        /// until Leave restores black.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Shift && e.KeyCode != Keys.Back) ||
                (e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) &&
                (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9) &&
                (e.KeyCode != Keys.Back))
            {
                nonNumberEntered = true;
            }
            else
            {
                nonNumberEntered = false;
                TextBox tb = (TextBox)sender;
                tb.ForeColor = Color.Red;
            }
        }

        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (nonNumberEntered)
                e.Handled = true;
        }

        /// <summary>
        /// After clamping, only the fields shown for the base are summed; hidden fields count as 0
        /// whatever they hold. For example, with Minute, 3 seconds and 50 hundredths give 350. A
        /// base index of -1 passes every test, so all four fields are read.
        /// </summary>
        private void Offset_LostFocus(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            
            tb.ForeColor = Color.Black;

            limitMaxValues();
            
            int hh = 0;
            int mm = 0;
            int ss = 0;
            int hb = 0;

            EveryInterval currentSelection = (EveryInterval)cbFrequencyBase.SelectedIndex;
            if (currentSelection <= EveryInterval.SECOND)
                hb = Convert.ToInt32(tbOffsetHundredths.Text);
            if (currentSelection <= EveryInterval.MINUTE)
                 ss = Convert.ToInt32(tbOffsetSeconds.Text);
            if (currentSelection <= EveryInterval.HOUR)
                mm = Convert.ToInt32(tbOffsetMinutes.Text);
            if (currentSelection <= EveryInterval.DAY)
                hh = Convert.ToInt32(tbOffsetHours.Text);

            int total = hh * 60 * 60 * 100 + mm * 60 * 100 + ss * 100 + hb;            

            UserElement baseObj = MyStaticElements["tbOffset"];
            MyChangeFunct(baseObj.GetVariableNames, baseObj.OldValue, total.ToString());
        }

        private void Duration_LostFocus(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            tb.ForeColor = Color.Black;

            limitMaxValues();

            int hh = 0;
            int mm = 0;
            int ss = 0;
            int hb = 0;

            EveryInterval currentSelection = (EveryInterval)cbFrequencyBase.SelectedIndex;
            if (currentSelection <= EveryInterval.SECOND)
                hb = Convert.ToInt32(tbDurationHundredths.Text);
            if (currentSelection <= EveryInterval.MINUTE)
                ss = Convert.ToInt32(tbDurationSeconds.Text);
            if (currentSelection <= EveryInterval.HOUR)
                mm = Convert.ToInt32(tbDurationMinutes.Text);
            if (currentSelection <= EveryInterval.DAY)
                hh = Convert.ToInt32(tbDurationHours.Text);

            int total = hh * 60 * 60 * 100 + mm * 60 * 100 + ss * 100 + hb;

            // Mirrors SetTimeInterval's rule that a duration is never zero, and shows "01" so the
            // field agrees with the reported value.
            if (total == 0)
            {
                total = 1;
                tbDurationHundredths.Text = "01";
            }

            UserElement baseObj = MyStaticElements["tbDuration"];
            MyChangeFunct(baseObj.GetVariableNames, baseObj.OldValue, total.ToString());
        }

        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }
    }   

}
