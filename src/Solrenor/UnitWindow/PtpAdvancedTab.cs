/*
 * Edits advanced PTP settings as one tab of the unit window, mapping each on-screen control to a
 * named configuration variable in a KavSet. The constructor builds the controls, wraps the tab in
 * a TabPage and registers one UserElement per setting in MyStaticElements. Each element pairs a
 * setter, which loads a received value into its controls, with a fetcher, which writes the edited
 * value back. Setters store the loaded value in OldValue and pass it to the change callback.
 * Fetchers compare the control against OldValue, so only edited settings are written unless a full
 * fetch is requested. Signed 64-bit and 48-bit values travel as big-endian two's-complement byte
 * arrays and are converted here through BigInteger.
 */
using System;
using System.Windows.Forms;
using System.Numerics;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using KAV;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// Tab whose settings sit in the inherited element table; it adds degradation, offset-limit and
    /// wide-integer handlers to the inherited numeric, bool, combo and log-combo handlers.
    /// </summary>
    internal class PtpAdvancedTab : Solrenor.UnitWindow.UserTabControl
    {
        private IContainer components = null;
        private CheckBox cbAutoLeapSeconds;
        private NumericUpDown nudLeapEventExpiry;
        private NumericUpDown nudUtcOffsetNextLeapEvent;
        private NumericUpDown nudLatestLeapEvent;
        private Label lStateDecisionInterval;
        private Label lDelayAsymmetry;
        private Label lAnounceTimeout;
        private Label lOffsetFromMasterLimit;
        private Label lDegredationMode;
        private ValvaVia.Controls.LogComboBox lcbStateDecisionInterval;
        private CheckBox cbPadIpv4EventMessages;
        private Label lUtcOffsetNextLeapEvent;
        private Label lLatestLeapEvent;
        private Label lLeapEventExpiry;
        private Label lP2PDelayMethod;
        private NumericUpDown nudAnnounceTimeout;
        private NumericUpDown nudDelayAsymmetry;
        private ComboBox cbDegradationMode;
        private NumericUpDown nudOffsetFromMasterLimit;
        private ComboBox cbPeerDelayMethod;

        /// <summary>
        /// MyChangeFunct is stored before any element can be loaded, because every setter in this
        /// class calls it. Each registration is keyed by the control's field name, so keys must
        /// stay unique or Dictionary.Add throws. The setters and fetchers in this class act only on
        /// the first control and the first variable name of an element, so the value control has to
        /// stay first in each array.
        /// </summary>
        public PtpAdvancedTab(string name, KavSet config, UserTabControl.HasChanged changed)
          : base(config)
        {
            InitializeComponent();
            this.MyName = name;
            this.MyChangeFunct = changed;
            this.Enabled = false;
            // MyTabPage wraps this control in a page titled with PanelName.
            this.MyTabPage = new TabPage(this.PanelName);
            this.MyTabPage.Controls.Add((System.Windows.Forms.Control)this);
            this.lcbStateDecisionInterval.SetLogRange(-3, 5);
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements1 = this.MyStaticElements;
            string index1 = "cbAutoLeapSeconds";
            UserTabControl.NewDispatcher setter1 = new UserTabControl.NewDispatcher(this.SetGroupedBool);
            UserTabControl.NewFetcher fetcher1 = new UserTabControl.NewFetcher(((UserTabControl)this).GetBool);
            string[] strArray1 = new string[1] {"ptp.default.leap_second_auto"};
            string[] strArray2 = new string[1]{ "PTP Enable Automatic Leap Seconds" };
            // The grouped element lists the checkbox first, then the three leap-event boxes and
            // their labels, which InitializeComponent creates hidden. Each of those boxes also has
            // its own element below.
            myStaticElements1.Add(index1, new Solrenor.UnitWindow.UserElement(setter1, fetcher1, strArray1, strArray2,  new System.Windows.Forms.Control[7]
    {
      (System.Windows.Forms.Control) this.cbAutoLeapSeconds,
      (System.Windows.Forms.Control) this.nudLatestLeapEvent,
      (System.Windows.Forms.Control) this.nudUtcOffsetNextLeapEvent,
      (System.Windows.Forms.Control) this.nudLeapEventExpiry,
      (System.Windows.Forms.Control) this.lLeapEventExpiry,
      (System.Windows.Forms.Control) this.lLatestLeapEvent,
      (System.Windows.Forms.Control) this.lUtcOffsetNextLeapEvent
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements2 = this.MyStaticElements;
            string index2 = "nudLatestLeapEvent";
            // The latest leap event uses the 8-byte signed conversion in SetBigNum and GetBigNum.
            UserTabControl.NewDispatcher setter2 = new UserTabControl.NewDispatcher(this.SetBigNum);
            UserTabControl.NewFetcher fetcher2 = new UserTabControl.NewFetcher(this.GetBigNum);
            string[] strArray3 = new string[1] {"ptp.time.leapevent.latest"};
            string[] strArray4 = new string[1]{ "PTP Latest Leap Event" };
            myStaticElements2.Add(index2, new Solrenor.UnitWindow.UserElement(setter2, fetcher2, strArray3, strArray4, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudLatestLeapEvent,
      (System.Windows.Forms.Control) this.lLatestLeapEvent
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements3 = this.MyStaticElements;
            string index3 = "nudUtcOffsetNextLeapEvent";
            // The UTC offset uses the inherited numeric handlers rather than byte arrays; its box
            // spans -2147483646 to 2147483647.
            UserTabControl.NewDispatcher setter3 = new UserTabControl.NewDispatcher(this.SetNumeric);
            UserTabControl.NewFetcher fetcher3 = new UserTabControl.NewFetcher(this.GetNumeric);
            string[] strArray5 = new string[1]{ "ptp.time.leapevent.utc_offset_next" };
            string[] strArray6 = new string[1]{ "PTP UTC offset to next Leap Event" };
            myStaticElements3.Add(index3, new Solrenor.UnitWindow.UserElement(setter3, fetcher3, strArray5, strArray6, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudUtcOffsetNextLeapEvent,
      (System.Windows.Forms.Control) this.lUtcOffsetNextLeapEvent
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements4 = this.MyStaticElements;
            string index4 = "nudLeapEventExpiry";
            UserTabControl.NewDispatcher setter4 = new UserTabControl.NewDispatcher(this.SetBigNum);
            UserTabControl.NewFetcher fetcher4 = new UserTabControl.NewFetcher(this.GetBigNum);
            string[] strArray7 = new string[1]{ "ptp.time.leapevent.expiry" };
            string[] strArray8 = new string[1]{ "PTP Enable Leap Event Expiry" };
            myStaticElements4.Add(index4, new Solrenor.UnitWindow.UserElement(setter4, fetcher4, strArray7, strArray8, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudLeapEventExpiry,
      (System.Windows.Forms.Control) this.lLeapEventExpiry
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements5 = this.MyStaticElements;
            string index5 = "cbPeerDelayMethod";
            // The variable is handled by the inherited combo-bool pair, while the box itself
            // offers the two items "timestamp" and "correction".
            UserTabControl.NewDispatcher setter5 = new UserTabControl.NewDispatcher(this.SetComboBool);
            UserTabControl.NewFetcher fetcher5 = new UserTabControl.NewFetcher(this.GetComboBool);
            string[] strArray9 = new string[1]{ "ptp.default.pdelay_alt" };
            string[] strArray10 = new string[1] {"PTP Peer Delay Mechanism Method"};
            myStaticElements5.Add(index5, new Solrenor.UnitWindow.UserElement(setter5, fetcher5, strArray9, strArray10, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.cbPeerDelayMethod,
      (System.Windows.Forms.Control) this.lP2PDelayMethod
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements6 = this.MyStaticElements;
            string index6 = "lcbStateDecisionInterval";
            UserTabControl.NewDispatcher setter6 = new UserTabControl.NewDispatcher(this.SetLogComboBox);
            UserTabControl.NewFetcher fetcher6 = new UserTabControl.NewFetcher(this.GetLogComboBox);
            string[] strArray11 = new string[1]{ "ptp.default.log_state_decision_interval" };
            string[] strArray12 = new string[1]{ "PTP State Decision Interval" };
            myStaticElements6.Add(index6, new Solrenor.UnitWindow.UserElement(setter6, fetcher6, strArray11, strArray12, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.lcbStateDecisionInterval,
      (System.Windows.Forms.Control) this.lStateDecisionInterval
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements7 = this.MyStaticElements;
            string index7 = "cbPadIpv4EventMessages";
            UserTabControl.NewDispatcher setter7 = new UserTabControl.NewDispatcher(this.SetBool);
            UserTabControl.NewFetcher fetcher7 = new UserTabControl.NewFetcher(((UserTabControl)this).GetBool);
            string[] strArray13 = new string[1]{ "ptp.port.pad_ipv4_event_messages.1" };
            string[] strArray14 = new string[1]{ "PTP Pad UDP Messages" };
            // Only the checkbox is listed, because it carries its own text and has no separate
            // label.
            myStaticElements7.Add(index7, new Solrenor.UnitWindow.UserElement(setter7, fetcher7, strArray13, strArray14, new System.Windows.Forms.Control[1]
    {
      (System.Windows.Forms.Control) this.cbPadIpv4EventMessages
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements8 = this.MyStaticElements;
            string index8 = "nudAnnounceTimeout";
            UserTabControl.NewDispatcher setter8 = new UserTabControl.NewDispatcher(this.SetNumeric);
            UserTabControl.NewFetcher fetcher8 = new UserTabControl.NewFetcher(this.GetNumeric);
            string[] strArray15 = new string[1]{ "ptp.port.announce_receipt_timeout.1" };
            string[] strArray16 = new string[1]{ "PTP Announcment Timeout" };
            myStaticElements8.Add(index8, new Solrenor.UnitWindow.UserElement(setter8, fetcher8, strArray15, strArray16, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudAnnounceTimeout,
      (System.Windows.Forms.Control) this.lAnounceTimeout
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements9 = this.MyStaticElements;
            string index9 = "nudDelayAsymmetry";
            UserTabControl.NewDispatcher setter9 = new UserTabControl.NewDispatcher(this.SetBigNum);
            UserTabControl.NewFetcher fetcher9 = new UserTabControl.NewFetcher(this.GetBigNum);
            string[] strArray17 = new string[1]{ "ptp.port.delay_asymmetry.1" };
            string[] strArray18 = new string[1]{ "PTP Asymmetry Delay" };
            myStaticElements9.Add(index9, new Solrenor.UnitWindow.UserElement(setter9, fetcher9, strArray17, strArray18, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudDelayAsymmetry,
      (System.Windows.Forms.Control) this.lDelayAsymmetry
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements10 = this.MyStaticElements;
            string index10 = "cbDegradationMode";
            // Degradation mode uses this class's own pair, which maps between a received number
            // and the two fixed list items.
            UserTabControl.NewDispatcher setter10 = new UserTabControl.NewDispatcher(this.SetDegradation);
            UserTabControl.NewFetcher fetcher10 = new UserTabControl.NewFetcher(this.GetDegradation);
            string[] strArray19 = new string[1]{ "ptp.degredation_mode" };
            string[] strArray20 = new string[1]{ "PTP Degredation Mode" };
            myStaticElements10.Add(index10, new Solrenor.UnitWindow.UserElement(setter10, fetcher10, strArray19, strArray20, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.cbDegradationMode,
      (System.Windows.Forms.Control) this.lDegredationMode
    }));
            Dictionary<string, Solrenor.UnitWindow.UserElement> myStaticElements11 = this.MyStaticElements;
            string index11 = "nudOffsetFromMasterLimit";
            // The offset-from-master limit is encoded to 6 bytes by GetOffsetFromM, unlike the 8
            // bytes used for the other wide values.
            UserTabControl.NewDispatcher setter11 = new UserTabControl.NewDispatcher(this.SetOffsetFromM);
            UserTabControl.NewFetcher fetcher11 = new UserTabControl.NewFetcher(this.GetOffsetFromM);
            string[] strArray21 = new string[1]{ "ptp.offset_from_master_limit" };
            string[] strArray22 = new string[1] {"PTP Offset from Master Limit"};
            myStaticElements11.Add(index11, new Solrenor.UnitWindow.UserElement(setter11, fetcher11, strArray21, strArray22, new System.Windows.Forms.Control[2]
    {
      (System.Windows.Forms.Control) this.nudOffsetFromMasterLimit,
      (System.Windows.Forms.Control) this.lOffsetFromMasterLimit
    }));
        }

        /// <summary>
        /// Forwards unchanged; the UTC offset and announce timeout elements bind to this override.
        /// </summary>
        internal override void SetNumeric(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            base.SetNumeric(me, NewData, UpdateOnly);
        }

        /// <summary>
        /// Maps the received unsigned value onto the two-item list: 181 selects index 1 ("181"),
        /// and any other value selects index 0 ("46"). For example, 200 would be shown as "46". A
        /// missing variable leaves the box untouched. An exception, for example from reading
        /// UInt32, is swallowed and the remaining steps are skipped.
        /// </summary>
        internal void SetDegradation(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox control = (ComboBox)((IEnumerable<Control>)me.Controls).First<Control>();
            KavElement kavElement;
            if (!NewData.TryGetValue(((IEnumerable<string>)me.VariableNames).First<string>(), out kavElement))
                return;
            try
            {
                uint mode = kavElement.UInt32;
                int index = 0;
                if ((int)mode == 181)
                    index = 1;
                // OldValue is refreshed only on a full load. With UpdateOnly set, the earlier
                // baseline is kept, so the fetcher still measures edits against it.
                if (!UpdateOnly)
                    me.OldValue = control.Items[index].ToString();
                control.SelectedIndex = index;
                this.MyChangeFunct(me.GetVariableNames, me.OldValue, control.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the selected item's text ("46" or "181") as a string under the first variable
        /// name. It writes when FetchAll is set, or when OldValue is non-null and differs from the
        /// text. An element whose OldValue is null is skipped on a partial fetch.
        /// </summary>
        internal void GetDegradation(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox control = (ComboBox)((IEnumerable<Control>)me.Controls).First<Control>();
            if (!FetchAll && (me.OldValue == null || !(me.OldValue != control.Text)))
                return;
            new KavSet();
            data.Set(((IEnumerable<string>)me.VariableNames).First<string>(), (object)control.Text);
        }

        internal override void SetGroupedBool(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            base.SetGroupedBool(me, NewData, UpdateOnly);
        }

        /// <summary>
        /// BigInteger reads little-endian two's complement, so reversing the received bytes treats
        /// them as big-endian. For example, FF FE becomes FE FF and reads as -2. An empty array
        /// reads as 0. The box text is taken from OldValue, and any failure in lookup or conversion
        /// is swallowed.
        /// </summary>
        private void SetOffsetFromM(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement kavElement;
            if (!NewData.TryGetValue(((IEnumerable<string>)me.VariableNames).First<string>(), out kavElement))
                return;
            try
            {
                byte[] byteArray = kavElement.ByteArray;
                Array.Reverse((Array)byteArray);
                BigInteger bigInteger = new BigInteger(byteArray);
                if (!UpdateOnly)
                    me.OldValue = bigInteger.ToString();
                ((IEnumerable<Control>)me.Controls).First<Control>().Text = me.OldValue;
                this.MyChangeFunct(me.GetVariableNames, me.OldValue, bigInteger.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Encodes the box value as a 6-byte big-endian two's-complement array under the first
        /// variable name, using the same change test as GetDegradation.
        /// </summary>
        internal void GetOffsetFromM(UserElement me, KavSet data, bool FetchAll)
        {
            NumericUpDown upDown = (NumericUpDown)((IEnumerable<Control>)me.Controls).First<Control>();
            // The comparison is text against the decimal string of the box value, the same form
            // SetOffsetFromM stores in OldValue.
            if (!FetchAll && (me.OldValue == null || !(me.OldValue != upDown.Value.ToString())))
                return;
            new KavSet();
            // ToByteArray gives the shortest little-endian two's-complement form. For example, 300
            // gives 2C 01 and -1 gives FF, so length records how many bytes are real before
            // padding.
            byte[] byteArray = BigInteger.Parse(upDown.Value.ToString()).ToByteArray();
            int length = byteArray.Length;
            Array.Resize<byte>(ref byteArray, 6);
            // Resize pads with zero bytes, which would turn a negative value positive. Filling
            // from the original length with 0xFF extends the sign: -1 gives FF 00 00 00 00 00,
            // which becomes six FF bytes.
            if (upDown.Value < 0)
                for (int i = length; i < byteArray.Length; i++)
                    byteArray[i] = 0xFF;
            // Reversal produces big-endian order, mirroring the reversal in the setter. For
            // example, 300 is sent as 00 00 00 00 01 2C.
            Array.Reverse((Array)byteArray);
            data.Set(((IEnumerable<string>)me.VariableNames).First<string>(), (object)byteArray);
        }

        /// <summary>
        /// Decodes exactly as SetOffsetFromM does. BigInteger accepts any array length, so a 6-byte
        /// or an 8-byte array decodes the same way.
        /// </summary>
        private void SetBigNum(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement kavElement;
            if (!NewData.TryGetValue(((IEnumerable<string>)me.VariableNames).First<string>(), out kavElement))
                return;
            try
            {
                byte[] byteArray = kavElement.ByteArray;
                Array.Reverse((Array)byteArray);
                BigInteger bigInteger = new BigInteger(byteArray);
                if (!UpdateOnly)
                    me.OldValue = bigInteger.ToString();
                ((IEnumerable<Control>)me.Controls).First<Control>().Text = me.OldValue;
                this.MyChangeFunct(me.GetVariableNames, me.OldValue, bigInteger.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same encoding as GetOffsetFromM but widened to 8 bytes. This matches the range the wide
        /// boxes allow, -9223372036854775806 to 9223372036854775807, which fits in 8 bytes of two's
        /// complement. For example, -2 gives FE, is padded and sign-filled to FE followed by seven
        /// FF bytes, and is reversed to seven FF bytes followed by FE.
        /// </summary>
        private void GetBigNum(UserElement me, KavSet data, bool FetchAll)
        {
            NumericUpDown upDown = (NumericUpDown)((IEnumerable<Control>)me.Controls).First<Control>();
            if (!FetchAll && (me.OldValue == null || !(me.OldValue != upDown.Value.ToString())))
                return;
            new KavSet();
            byte[] byteArray = BigInteger.Parse(upDown.Value.ToString()).ToByteArray();
            int length = byteArray.Length;
            // A positive value with its top bit set gets an extra 00 sign byte from ToByteArray,
            // for example 128 gives 80 00. The boxes' maximum still keeps the result within 8
            // bytes.
            Array.Resize<byte>(ref byteArray, 8);
            if (upDown.Value < 0)
                for (int i = length; i < byteArray.Length; i++)
                    byteArray[i] = 0xFF;
            Array.Reverse((Array)byteArray);
            data.Set(((IEnumerable<string>)me.VariableNames).First<string>(), (object)byteArray);
        }

        /// <summary>
        /// These handler overrides only forward to the base. InitializeComponent subscribes the
        /// checkbox, combo box and numeric box events to them.
        /// </summary>
        internal override void cbGrouped_CheckedChanged(object sender, EventArgs e)
        {
            base.cbGrouped_CheckedChanged(sender, e);
        }

        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        internal override void nudValueChanged(object sender, EventArgs e)
        {
            base.nudValueChanged(sender, e);
        }

        /// <summary>
        /// components is disposed only when non-null. This class never assigns it, so disposal of
        /// the child controls is left to the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each NumericUpDown is wrapped in BeginInit and EndInit, so Minimum, Maximum and Value
        /// can be set in any order without clamping part-way, and layout stays suspended until all
        /// controls are added. The four wide boxes (latest leap event, leap event expiry, delay
        /// asymmetry and offset limit) get the range -9223372036854775806 to 9223372036854775807.
        /// The announce timeout runs from the default minimum 0 to 65535. The hidden leap-event
        /// boxes start at their maximum.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudOffsetFromMasterLimit = new NumericUpDown();
            this.cbDegradationMode = new ComboBox();
            this.nudDelayAsymmetry = new NumericUpDown();
            this.nudAnnounceTimeout = new NumericUpDown();
            this.lP2PDelayMethod = new Label();
            this.lLeapEventExpiry = new Label();
            this.lUtcOffsetNextLeapEvent = new Label();
            this.lLatestLeapEvent = new Label();
            this.cbPadIpv4EventMessages = new CheckBox();
            this.lcbStateDecisionInterval = new ValvaVia.Controls.LogComboBox();
            this.lOffsetFromMasterLimit = new Label();
            this.lDegredationMode = new Label();
            this.lDelayAsymmetry = new Label();
            this.lAnounceTimeout = new Label();
            this.lStateDecisionInterval = new Label();
            this.nudLeapEventExpiry = new NumericUpDown();
            this.nudUtcOffsetNextLeapEvent = new NumericUpDown();
            this.nudLatestLeapEvent = new NumericUpDown();
            this.cbAutoLeapSeconds = new CheckBox();
            this.cbPeerDelayMethod = new ComboBox();
            this.nudOffsetFromMasterLimit.BeginInit();
            this.nudDelayAsymmetry.BeginInit();
            this.nudAnnounceTimeout.BeginInit();
            this.nudLeapEventExpiry.BeginInit();
            this.nudUtcOffsetNextLeapEvent.BeginInit();
            this.nudLatestLeapEvent.BeginInit();
            this.SuspendLayout();
            this.nudOffsetFromMasterLimit.Location = new Point(304, 124);
            NumericUpDown numericUpDown1 = this.nudOffsetFromMasterLimit;
            int[] bits1 = new int[4];
            bits1[0] = -1;
            bits1[1] = int.MaxValue;
            numericUpDown1.Maximum = new Decimal(bits1);
            this.nudOffsetFromMasterLimit.Minimum = new Decimal(new int[4]
            {
    -2,
    int.MaxValue,
    0,
    int.MinValue
            });
            this.nudOffsetFromMasterLimit.Name = "nudOffsetFromMasterLimit";
            this.nudOffsetFromMasterLimit.Size = new Size(91, 20);
            this.nudOffsetFromMasterLimit.TabIndex = 26;
            this.nudOffsetFromMasterLimit.ValueChanged += new EventHandler(this.nudValueChanged);
            this.cbDegradationMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDegradationMode.Items.AddRange(new object[2]
            {
    (object) "46",
    (object) "181"
            });
            this.cbDegradationMode.Location = new Point(103, 124);
            this.cbDegradationMode.Name = "cbDegradationMode";
            this.cbDegradationMode.Size = new Size(70, 21);
            this.cbDegradationMode.TabIndex = 25;
            this.nudDelayAsymmetry.Location = new Point(304, 233);
            NumericUpDown numericUpDown2 = this.nudDelayAsymmetry;
            int[] bits2 = new int[4];
            bits2[0] = -1;
            bits2[1] = int.MaxValue;
            numericUpDown2.Maximum = new Decimal(bits2);
            this.nudDelayAsymmetry.Minimum = new Decimal(new int[4]
            {
    -2,
    int.MaxValue,
    0,
    int.MinValue
            });
            this.nudDelayAsymmetry.Name = "nudDelayAsymmetry";
            this.nudDelayAsymmetry.Size = new Size(91, 20);
            this.nudDelayAsymmetry.TabIndex = 24;
            this.nudDelayAsymmetry.ValueChanged += new EventHandler(this.nudValueChanged);
            this.nudAnnounceTimeout.Location = new Point(304, 204);
            NumericUpDown numericUpDown3 = this.nudAnnounceTimeout;
            int[] bits3 = new int[4];
            bits3[0] = (int)ushort.MaxValue;
            numericUpDown3.Maximum = new Decimal(bits3);
            this.nudAnnounceTimeout.Name = "nudAnnounceTimeout";
            this.nudAnnounceTimeout.Size = new Size(91, 20);
            this.nudAnnounceTimeout.TabIndex = 22;
            this.nudAnnounceTimeout.ValueChanged += new EventHandler(this.nudValueChanged);
            this.lP2PDelayMethod.AutoSize = true;
            this.lP2PDelayMethod.Location = new Point(147, 180);
            this.lP2PDelayMethod.Name = "lP2PDelayMethod";
            this.lP2PDelayMethod.Size = new Size(151, 13);
            this.lP2PDelayMethod.TabIndex = 21;
            this.lP2PDelayMethod.Text = "Peer delay mechanism method";
            this.lLeapEventExpiry.AutoSize = true;
            this.lLeapEventExpiry.Location = new Point(197, 80);
            this.lLeapEventExpiry.Name = "lLeapEventExpiry";
            this.lLeapEventExpiry.Size = new Size(101, 13);
            this.lLeapEventExpiry.TabIndex = 19;
            this.lLeapEventExpiry.Text = "leap event expiry (s)";
            this.lLeapEventExpiry.Visible = false;
            this.lUtcOffsetNextLeapEvent.AutoSize = true;
            this.lUtcOffsetNextLeapEvent.Location = new Point(138, 54);
            this.lUtcOffsetNextLeapEvent.Name = "lUtcOffsetNextLeapEvent";
            this.lUtcOffsetNextLeapEvent.Size = new Size(160, 13);
            this.lUtcOffsetNextLeapEvent.TabIndex = 18;
            this.lUtcOffsetNextLeapEvent.Text = "UTC offset to next leap event (s)";
            this.lUtcOffsetNextLeapEvent.Visible = false;
            this.lLatestLeapEvent.AutoSize = true;
            this.lLatestLeapEvent.Location = new Point(199, 28);
            this.lLatestLeapEvent.Name = "lLatestLeapEvent";
            this.lLatestLeapEvent.Size = new Size(99, 13);
            this.lLatestLeapEvent.TabIndex = 17;
            this.lLatestLeapEvent.Text = "latest leap event (s)";
            this.lLatestLeapEvent.Visible = false;
            this.cbPadIpv4EventMessages.AutoSize = true;
            this.cbPadIpv4EventMessages.Location = new Point(3, 3);
            this.cbPadIpv4EventMessages.Name = "cbPadIpv4EventMessages";
            this.cbPadIpv4EventMessages.Size = new Size(151, 17);
            this.cbPadIpv4EventMessages.TabIndex = 15;
            this.cbPadIpv4EventMessages.Text = "Pad IPV4 event messages";
            this.cbPadIpv4EventMessages.UseVisualStyleBackColor = true;
            this.cbPadIpv4EventMessages.CheckedChanged += new EventHandler(this.cbCheckedChanged);
            this.lcbStateDecisionInterval.DropDownStyle = ComboBoxStyle.DropDownList;
            this.lcbStateDecisionInterval.FormattingEnabled = true;
            this.lcbStateDecisionInterval.Location = new Point(305, 150);
            this.lcbStateDecisionInterval.Name = "lcbStateDecisionInterval";
            this.lcbStateDecisionInterval.Size = new Size(90, 21);
            this.lcbStateDecisionInterval.TabIndex = 14;
            this.lcbStateDecisionInterval.Value = (byte)127;
            this.lcbStateDecisionInterval.SelectedIndexChanged += new EventHandler(this.cbSelectedIndexChanged);
            this.lOffsetFromMasterLimit.AutoSize = true;
            this.lOffsetFromMasterLimit.Location = new Point(186, 126);
            this.lOffsetFromMasterLimit.Name = "lOffsetFromMasterLimit";
            this.lOffsetFromMasterLimit.Size = new Size(112, 13);
            this.lOffsetFromMasterLimit.TabIndex = 11;
            this.lOffsetFromMasterLimit.Text = "Offset from master limit";
            this.lDegredationMode.AutoSize = true;
            this.lDegredationMode.Location = new Point(3, 126);
            this.lDegredationMode.Name = "lDegredationMode";
            this.lDegredationMode.Size = new Size(94, 13);
            this.lDegredationMode.TabIndex = 10;
            this.lDegredationMode.Text = "Degradation mode";
            this.lDelayAsymmetry.AutoSize = true;
            this.lDelayAsymmetry.Location = new Point(213, 235);
            this.lDelayAsymmetry.Name = "lDelayAsymmetry";
            this.lDelayAsymmetry.Size = new Size(86, 13);
            this.lDelayAsymmetry.TabIndex = 9;
            this.lDelayAsymmetry.Text = "Delay asymmetry";
            this.lAnounceTimeout.AutoSize = true;
            this.lAnounceTimeout.Location = new Point(205, 206);
            this.lAnounceTimeout.Name = "lAnounceTimeout";
            this.lAnounceTimeout.Size = new Size(93, 13);
            this.lAnounceTimeout.TabIndex = 7;
            this.lAnounceTimeout.Text = "Announce timeout";
            this.lStateDecisionInterval.AutoSize = true;
            this.lStateDecisionInterval.Location = new Point(188, 153);
            this.lStateDecisionInterval.Name = "lStateDecisionInterval";
            this.lStateDecisionInterval.Size = new Size(111, 13);
            this.lStateDecisionInterval.TabIndex = 5;
            this.lStateDecisionInterval.Text = "State decision interval";
            this.nudLeapEventExpiry.Location = new Point(304, 78);
            NumericUpDown numericUpDown4 = this.nudLeapEventExpiry;
            int[] bits4 = new int[4];
            bits4[0] = -1;
            bits4[1] = int.MaxValue;
            numericUpDown4.Maximum = new Decimal(bits4);
            this.nudLeapEventExpiry.Minimum = new Decimal(new int[4]
            {
    -2,
    int.MaxValue,
    0,
    int.MinValue
            });
            this.nudLeapEventExpiry.Name = "nudLeapEventExpiry";
            this.nudLeapEventExpiry.Size = new Size(91, 20);
            this.nudLeapEventExpiry.TabIndex = 3;
            NumericUpDown numericUpDown5 = this.nudLeapEventExpiry;
            int[] bits5 = new int[4];
            bits5[0] = -1;
            bits5[1] = int.MaxValue;
            numericUpDown5.Value = new Decimal(bits5);
            this.nudLeapEventExpiry.Visible = false;
            this.nudLeapEventExpiry.ValueChanged += new EventHandler(this.nudValueChanged);
            this.nudUtcOffsetNextLeapEvent.Location = new Point(305, 52);
            NumericUpDown numericUpDown6 = this.nudUtcOffsetNextLeapEvent;
            int[] bits6 = new int[4];
            bits6[0] = int.MaxValue;
            numericUpDown6.Maximum = new Decimal(bits6);
            NumericUpDown numericUpDown7 = this.nudUtcOffsetNextLeapEvent;
            int[] bits7 = new int[4];
            bits7[0] = 2147483646;
            bits7[3] = int.MinValue;
            numericUpDown7.Minimum = new Decimal(bits7);
            this.nudUtcOffsetNextLeapEvent.Name = "nudUtcOffsetNextLeapEvent";
            this.nudUtcOffsetNextLeapEvent.Size = new Size(90, 20);
            this.nudUtcOffsetNextLeapEvent.TabIndex = 2;
            NumericUpDown numericUpDown8 = this.nudUtcOffsetNextLeapEvent;
            int[] bits8 = new int[4];
            bits8[0] = int.MaxValue;
            numericUpDown8.Value = new Decimal(bits8);
            this.nudUtcOffsetNextLeapEvent.Visible = false;
            this.nudUtcOffsetNextLeapEvent.ValueChanged += new EventHandler(this.nudValueChanged);
            this.nudLatestLeapEvent.Location = new Point(304, 26);
            NumericUpDown numericUpDown9 = this.nudLatestLeapEvent;
            int[] bits9 = new int[4];
            bits9[0] = -1;
            bits9[1] = int.MaxValue;
            numericUpDown9.Maximum = new Decimal(bits9);
            this.nudLatestLeapEvent.Minimum = new Decimal(new int[4]
            {
    -2,
    int.MaxValue,
    0,
    int.MinValue
            });
            this.nudLatestLeapEvent.Name = "nudLatestLeapEvent";
            this.nudLatestLeapEvent.Size = new Size(91, 20);
            this.nudLatestLeapEvent.TabIndex = 1;
            NumericUpDown numericUpDown10 = this.nudLatestLeapEvent;
            int[] bits10 = new int[4];
            bits10[0] = -1;
            bits10[1] = int.MaxValue;
            numericUpDown10.Value = new Decimal(bits10);
            this.nudLatestLeapEvent.Visible = false;
            this.nudLatestLeapEvent.ValueChanged += new EventHandler(this.nudValueChanged);
            this.cbAutoLeapSeconds.AutoSize = true;
            this.cbAutoLeapSeconds.CheckAlign = ContentAlignment.MiddleRight;
            this.cbAutoLeapSeconds.Location = new Point(256, 3);
            this.cbAutoLeapSeconds.Name = "cbAutoLeapSeconds";
            this.cbAutoLeapSeconds.Size = new Size(139, 17);
            this.cbAutoLeapSeconds.TabIndex = 0;
            this.cbAutoLeapSeconds.Text = "Automatic leap seconds";
            this.cbAutoLeapSeconds.UseVisualStyleBackColor = true;
            this.cbAutoLeapSeconds.CheckedChanged += new EventHandler(this.cbGrouped_CheckedChanged);
            this.cbPeerDelayMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPeerDelayMethod.FormattingEnabled = true;
            this.cbPeerDelayMethod.Items.AddRange(new object[2]
            {
    (object) "timestamp",
    (object) "correction"
            });
            this.cbPeerDelayMethod.Location = new Point(304, 177);
            this.cbPeerDelayMethod.Name = "cbPeerDelayMethod";
            this.cbPeerDelayMethod.Size = new Size(91, 21);
            this.cbPeerDelayMethod.TabIndex = 27;
            this.cbPeerDelayMethod.SelectedIndexChanged += new EventHandler(this.cbSelectedIndexChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add((Control)this.cbPeerDelayMethod);
            this.Controls.Add((Control)this.nudOffsetFromMasterLimit);
            this.Controls.Add((Control)this.cbDegradationMode);
            this.Controls.Add((Control)this.nudDelayAsymmetry);
            this.Controls.Add((Control)this.cbAutoLeapSeconds);
            this.Controls.Add((Control)this.nudLatestLeapEvent);
            this.Controls.Add((Control)this.nudAnnounceTimeout);
            this.Controls.Add((Control)this.nudUtcOffsetNextLeapEvent);
            this.Controls.Add((Control)this.lP2PDelayMethod);
            this.Controls.Add((Control)this.nudLeapEventExpiry);
            this.Controls.Add((Control)this.lStateDecisionInterval);
            this.Controls.Add((Control)this.lLeapEventExpiry);
            this.Controls.Add((Control)this.lAnounceTimeout);
            this.Controls.Add((Control)this.lUtcOffsetNextLeapEvent);
            this.Controls.Add((Control)this.lLatestLeapEvent);
            this.Controls.Add((Control)this.lDelayAsymmetry);
            this.Controls.Add((Control)this.cbPadIpv4EventMessages);
            this.Controls.Add((Control)this.lDegredationMode);
            this.Controls.Add((Control)this.lcbStateDecisionInterval);
            this.Controls.Add((Control)this.lOffsetFromMasterLimit);
            this.Name = "PtpAdvancedTab";
            this.Size = new Size(398, 293);
            this.nudOffsetFromMasterLimit.EndInit();
            this.nudDelayAsymmetry.EndInit();
            this.nudAnnounceTimeout.EndInit();
            this.nudLeapEventExpiry.EndInit();
            this.nudUtcOffsetNextLeapEvent.EndInit();
            this.nudLatestLeapEvent.EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
