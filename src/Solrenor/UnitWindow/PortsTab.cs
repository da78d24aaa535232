/*
 * Builds the ports page of the unit window: the port list, the IRIG-B/DCF77 sub-tabs and the sync
 * settings group. The constructor asks the product description for its port controls, counts IRIG
 * and pulse ports and builds one IRIG-B sub-tab per accessible binary-seconds output, plus a DCF77
 * sub-tab when pulse ports exist. It then links every IRIG port's digit handler to each IRIG-B
 * sub-tab and registers the four sync settings as static elements. CanShow later places the
 * visible sub-tabs and ports on screen, and selecting a port in the list moves its control into
 * the lower panel. The setter/getter pairs move values between the config set and the sync
 * controls and report each change through MyChangeFunct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using KAV;
using System.Drawing;
using Solrenor.ProductCodes;


namespace Solrenor.UnitWindow
{

    //Contains collections of similar ports grouped together via a list box and IRIG tabs
    internal class PortsTab : UserTabControl
    {
        #region Variables
        /// <summary>
        /// Port controls supplied by the product; each is also added to MySubTabs and, if it can
        /// show, to the list box.
        /// </summary>
        private List<UserTabControl> AllPortControls;
        /// <summary>
        /// IRIG-B and DCF77 sub-tabs built by BuildIrigDCF77, in that order.
        /// </summary>
        private List<UserTabControl> AllIrigControls = new List<UserTabControl>();
        /// <summary>
        /// Number of IRIG-B sub-tabs; it is pushed to every IRIG-using port as its MaxIRIG.
        /// </summary>
        private int MaxIrig;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbAdvanced;
        private System.Windows.Forms.Panel pPortContainer;
        private System.Windows.Forms.GroupBox gbSync;
        private System.Windows.Forms.CheckBox cbForceInSync;
        private System.Windows.Forms.CheckBox cbSuppressOutputs;
        private System.Windows.Forms.RadioButton rbSuppress_out_of_sync_indicators_On;
        private System.Windows.Forms.RadioButton rbSuppress_out_of_sync_indicators_Off;
        private System.Windows.Forms.TabControl tcIrig;
        private System.Windows.Forms.ListBox portlistBox;
        private System.Windows.Forms.GroupBox gbIoPorts;
        private System.Windows.Forms.Label lHoldoverTime;
        private System.Windows.Forms.NumericUpDown nudHoldoverTime;
        private System.Windows.Forms.Label lHoldoverTimeUnits;
        #endregion
        #region Constructor
        public PortsTab(string name, KavSet config, HasChanged changed) : base(config)
        {
            InitializeComponent();


            //The re-named base class' variablename is MyName
            MyName = name;
            MyChangeFunct = changed;

            //Port 1 (DCLS) outputsport Alarms.Active Output 1 fails validation check
            // if the input of port 1 is accessable but not readable
            //it has the same behaviour for port 2 (input Serial GPS)
            //excluding all alarms from current config is a workaround for this bug (There is no bug in the webserver.)
            MyPrintExclude.Add("alarms.active.");



            // The port set depends on the product read from the config.
            SpecificProduct Prod = SpecificProduct.GetProductInfo(config);
            AllPortControls = Prod.Get_Ports(changed, config);

            // irigs decides whether IRIG sub-tabs are built at all; pulses decides whether a DCF77
            // sub-tab is added.
            int irigs = 0;
            int pulses = 0;
            //Add User controls to Panel
            foreach (UserTabControl Port in AllPortControls)
            {
                MySubTabs.Add(Port);
                if (Port.UsesIrig)
                {
                    irigs++;
                }


                // The match is on the exact runtime type name, so a subclass of these port types
                // does not get the tab control.
                if (Port.GetType().Name == "PulsePort")
                {
                    pulses++;
                    // Pulse, IRIG and AM IRIG ports all receive the shared IRIG tab control
                    // through t1.
                    PulsePort temp = (PulsePort)Port;
                    temp.t1 = this.tcIrig;
                }

                if (Port.GetType().Name == "IRIGPort")
                {
                    IRIGPort temp = (IRIGPort)Port;
                    temp.t1 = this.tcIrig;
                }

                if (Port.GetType().Name == "AMIRIGPortNoConfig")
                {
                    AMIRIGPortNoConfig temp = (AMIRIGPortNoConfig)Port;
                    temp.t1 = this.tcIrig;
                }
            }

            if (irigs > 0)
            {
                // The field must be set before LinkIrig, which copies MaxIrig into each IRIG port.
                MaxIrig = BuildIrigDCF77((pulses > 0));
                LinkIrig();
            }
            else
            {
                MaxIrig = 0;
            }

            //add additional Panel controls here
            //Existance will depend on accessibility of items! ie. controls only get added to Existing Variable accessible.
            #region Additional Panel controls Here          
            MyStaticElements.Add("rbSuppressOutOfSyncInd", new UserElement(SetSyncOverride, GetSyncOverride, new string[] { "clock.suppress_out_of_sync_indicators" }, new string[] { "Suppress Out-of-sync Indicators" },
                                    new Control[] {  rbSuppress_out_of_sync_indicators_Off,
                                                     rbSuppress_out_of_sync_indicators_On,
                                                     cbSuppressOutputs}));

            // This element uses the base GetBool getter, while the other three use getters defined
            // here.
            MyStaticElements.Add("cbSuppressOutputs", new UserElement(SetSuppressOutputs, GetBool, new string[] { "clock.suppress_outputs_when_out_of_sync" }, new string[] { "Suppress Outputs when Out of Sync" },
                                    new Control[] {  cbSuppressOutputs }));


            MyStaticElements.Add("cbForceInSync", new UserElement(SetTestMode, GetTestMode, new string[] { "clock.force_in_sync" }, new string[] { "Test Mode" },
                                    new Control[] { cbForceInSync }));

            // The holdover control, its label and its unit label are grouped as one element.
            MyStaticElements.Add("nudHoldoverTime", new UserElement(SetHoldoverTime, GetHoldoverTime, new string[] { "clock.sync_alarm_holdoff" }, new string[] { "Holdover Time" },
                                    new Control[] { nudHoldoverTime, lHoldoverTime, lHoldoverTimeUnits }));

            #endregion

            //Advanced Checkbox
            cbAdvanced.Visible = false;
            cbAdvanced.Enabled = false;

            // Runs only after all static elements are registered.
            SetAccessRights();
            CheckFieldAvailability(false);
        }

        /// <summary>
        /// Adds the derived true-sync-state key, which no control on this page edits, to the
        /// printed object list.
        /// </summary>
        public override List<string> GetPrintObjects()
        {
            var RV = base.GetPrintObjects();

            RV.Add("clock.outputs_report_the_true_sync_state");

            return RV;
        }

        public override void GetAdditionalPrintConfig(KavSet config)
        {
            // The derived key is the inverse of the suppress flag, so a suppress value of true
            // prints as false for outputs_report_the_true_sync_state.
            if (config.Access("clock.suppress_out_of_sync_indicators") != KavElement.AccessType.NotAccessable)
                config.Set("clock.outputs_report_the_true_sync_state", !config.Get("clock.suppress_out_of_sync_indicators").Bool);

            base.GetAdditionalPrintConfig(config);
        }
        #endregion
        #region Fetchers/Dispatchers

        /// <summary>
        /// The two radio buttons are set to opposite values; each Checked change raises
        /// rbOutputsSyncState_CheckedChanged, which then updates the dependent check boxes.
        /// </summary>
        private void SetSyncOverride(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            if (NewData.TryGetValue(me.VariableNames.First(), out var FetchData))
            {
                try
                {
                    var UsableData = FetchData.Bool;

                    // OldValue is the baseline for change detection; an update-only load shows the
                    // value without moving that baseline.
                    if (!UpdateOnly)
                    {
                        me.OldValue = UsableData.ToString();
                    }


                    rbSuppress_out_of_sync_indicators_On.Checked = UsableData;
                    rbSuppress_out_of_sync_indicators_Off.Checked = !UsableData;

                    MyChangeFunct(me.GetVariableNames, me.OldValue, rbSuppress_out_of_sync_indicators_On.Checked.ToString());
                }
                catch { }
            }
            return;

        }


        /// <summary>
        /// A missing key leaves the control unchanged, and a value that cannot be read as bool is
        /// swallowed by the empty catch.
        /// </summary>
        private void SetSuppressOutputs(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement FetchData;
            if (NewData.TryGetValue(me.VariableNames.First(), out FetchData))
            {
                try
                {
                    var UsableData = FetchData.Bool;

                    if (!UpdateOnly)
                    {
                        me.OldValue = UsableData.ToString();
                    }


                    cbSuppressOutputs.Checked = UsableData;

                    MyChangeFunct(me.GetVariableNames, me.OldValue, cbSuppressOutputs.Checked.ToString());
                }
                catch { }
            }
            return;

        }


        /// <summary>
        /// Same pattern as SetSuppressOutputs, but it drives the force-in-sync check box.
        /// </summary>
        private void SetTestMode(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement FetchData;
            if (NewData.TryGetValue(me.VariableNames.First(), out FetchData))
            {
                try
                {
                    var UsableData = FetchData.Bool;

                    if (!UpdateOnly)
                    {
                        me.OldValue = UsableData.ToString();
                    }


                    cbForceInSync.Checked = UsableData;

                    MyChangeFunct(me.GetVariableNames, me.OldValue, cbForceInSync.Checked.ToString());
                }
                catch { }
            }
            return;

        }
        /// <summary>
        /// Reads the first control of the element; the value is written when FetchAll is set or
        /// when it differs from the recorded OldValue, and a null OldValue means nothing is written
        /// unless FetchAll is set.
        /// </summary>
        internal virtual void GetTestMode(UserElement me, KavSet data, bool FetchAll)
        {

            bool CheckValue = false;
            if (me.Controls.First().GetType() == typeof(CheckBox))
            {
                CheckValue = ((CheckBox)me.Controls.First()).Checked;
            }
            else if (me.Controls.First().GetType() == typeof(RadioButton))
            {
                CheckValue = ((RadioButton)me.Controls.First()).Checked;
            }

            if (FetchAll || (me.OldValue != null && me.OldValue != CheckValue.ToString()))
                data.Set(me.VariableNames.First(), CheckValue);
        }
        #endregion
        #region IRIG Setup linking and Dynamic AM IRIG Port Commands
        /// <summary>
        /// Gathers the last-digit handler of every IRIG port and gives the full list to each IRIG-B
        /// sub-tab; DCF77 sub-tabs are skipped by the type test.
        /// </summary>
        private void LinkIrig()
        {
            List<EventHandler> IrigPortEvents = new List<EventHandler>();
            foreach (UserTabControl Port in AllPortControls)
            {
                if (Port.UsesIrig)
                {
                    IrigPortEvents.Add(Port.MyLastIrigDigit);
                    Port.MaxIRIG = MaxIrig;

                }
            }
            //hook irig ports up.
            foreach (UserTabControl Irig in AllIrigControls)
            {
                if (Irig is IRIGB_SubTab)
                {
                    (Irig as IRIGB_SubTab).SetCallBack(IrigPortEvents);
                }
            }
        }

        /// <summary>
        /// The local MaxIrig shadows the field; the caller stores the returned count.
        /// </summary>
        private int BuildIrigDCF77(bool hasDCF77)
        {
            //Intelligently build IRIG ports
            int MaxIrig = 1;
            while (configNew.Accessable(string.Format("output.irig.binary_seconds.{0}", MaxIrig++))) ;
            MaxIrig -= 2;


            for (int x = 0; x < MaxIrig; x++)
            {
                string PanelName = "IRIG-B";
                // With two outputs the names are "IRIG-B (A)" and "IRIG-B (B)"; a single output is
                // just "IRIG-B".
                if (MaxIrig > 1)
                {
                    PanelName += string.Format(" ({0})", (char)('A' + x));
                }
                AllIrigControls.Add(new IRIGB_SubTab(PanelName, configNew, MyChangeFunct));
                MySubTabs.Add(AllIrigControls.Last());
            }

            if (hasDCF77)
            {
                AllIrigControls.Add(new DCF77_SubTab("DCF77", configNew, MyChangeFunct));
                MySubTabs.Add(AllIrigControls.Last());
            }

            return MaxIrig;
        }


        #endregion
        #region Rendering
        /// <summary>
        /// Returns true when at least one sub-tab or port is shown, and attaches the visible ones
        /// as it goes.
        /// </summary>
        public override bool CanShow()
        {
            Rectangle Display = tcIrig.DisplayRectangle;
            bool RV = false;
            foreach (UserTabControl irig in AllIrigControls)
            {
                if (irig.CanShow())
                {
                    RV = true;
                    //Add to IRIG tab control
                    TabPage NewTab = new TabPage(irig.PanelName);
                    NewTab.Tag = irig;
                    // Each sub-tab is sized to the tab control's client area so that it fills its
                    // page.
                    irig.Size = new Size(Display.Width, Display.Height);
                    NewTab.Controls.Add(irig);
                    tcIrig.Controls.Add(NewTab);
                }
            }

            foreach (UserTabControl Port in AllPortControls)
            {
                if (Port.CanShow())
                {
                    if (!(Port is AlarmOutputPort) || !(Port is AlarmNoConfigPort))
                    {
                        RV = true;
                    }

                    //Add to Port list box
                    portlistBox.BeginUpdate();
                    portlistBox.FormattingEnabled = false;
                    portlistBox.Items.Add(Port);
                    portlistBox.EndUpdate();
                    // The port calls ListItemsRefresh back so that the list text follows changes
                    // made in the port.
                    Port.SetCallbackParentWindow(ListItemsRefresh);

                }
            }
            // With no IRIG tab pages, the sync group takes the top position and height of the I/O
            // ports group.
            if (tcIrig.Controls.Count == 0)
            {
                tcIrig.Visible = false;
                gbSync.Top = gbIoPorts.Top;
                gbSync.Height = gbIoPorts.Height;
            }

            return RV;
        }


        /// <summary>
        /// Reassigning each item to itself makes the ListBox read its text again and redraw the
        /// entry.
        /// </summary>
        public void ListItemsRefresh()
        {
            for (int x = 0; x < portlistBox.Items.Count; x++)
            {
                portlistBox.Items[x] = portlistBox.Items[x];
            }
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// These four values match the designer layout and are the sizes restored for non-telecom
        /// ports.
        /// </summary>
        private Size portWindowMinSize = new Size(388, 219);
        private Size portWindowModSize = new Size(378, 195);
        private Point portContainerMinLocation = new Point(3, 251);
        private Size portContainerMinSize = new Size(394, 194);

        /// <summary>
        /// A telecom port takes 45 pixels from the list and gives them to the port panel.
        /// </summary>
        Size sizeModifierWhenMoreReadySpace = new Size(0, 45);

       

        private void cbPortSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbPortSelect = (ComboBox)sender;
            pPortContainer.Controls.Clear();
            ComboboxItem SelectedItem = (ComboboxItem)cbPortSelect.SelectedItem;


        }

        private void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        /// <summary>
        /// Only one port control sits in the panel at a time; the previous one is removed first.
        /// </summary>
        private void portlistBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            pPortContainer.Controls.Clear();
            UserTabControl Port = (UserTabControl)portlistBox.SelectedItem;

            // For a telecom port the group becomes 388x174, the list 378x150, and the panel moves
            // from (3,251) to (3,206) and grows to 394x239.
            if (Port is TelecomPort)
            {
                gbIoPorts.Size = Size.Subtract(portWindowMinSize, sizeModifierWhenMoreReadySpace);
                portlistBox.Size = Size.Subtract(portWindowModSize, sizeModifierWhenMoreReadySpace);
                pPortContainer.Location = Point.Subtract(portContainerMinLocation, sizeModifierWhenMoreReadySpace);
                pPortContainer.Size = Size.Add(portContainerMinSize, sizeModifierWhenMoreReadySpace);
            }
            else
            {
                gbIoPorts.Size = portWindowMinSize;
                portlistBox.Size = portWindowModSize;
                pPortContainer.Location = portContainerMinLocation;
                pPortContainer.Size = portContainerMinSize;
            }

            pPortContainer.Controls.Add(Port);

            // A pulse port has refreshGlobalSettingsDisplay called each time it is placed in the
            // panel.
            if (Port is PulsePort)
            {
                ((PulsePort)Port).refreshGlobalSettingsDisplay();
            }
        }

        /// <summary>
        /// Controls[1] is the "always report in sync" radio (the order is Off, On, check box), so
        /// its state is the value of clock.suppress_out_of_sync_indicators.
        /// </summary>
        public void GetSyncOverride(UserElement me, KavSet data, bool FetchAll)
        {

            bool CheckValue = false;
            if (me.Controls[1].GetType() == typeof(CheckBox))
            {
                CheckValue = ((CheckBox)me.Controls[1]).Checked;
            }
            else if (me.Controls[1].GetType() == typeof(RadioButton))
            {
                CheckValue = ((RadioButton)me.Controls[1]).Checked;
            }

            if (FetchAll || (me.OldValue != null && me.OldValue != CheckValue.ToString()))
                data.Set(me.VariableNames.First(), CheckValue);
        }

        #endregion
        
        #region Holdover time
        internal override void nudValueChanged(object sender, EventArgs e)
        {
            base.nudValueChanged(sender, e);
        }
        /// <summary>
        /// The config stores seconds and the control shows whole minutes; integer division drops
        /// any remainder, so 150 s shows as 2.
        /// </summary>
        public void SetHoldoverTime(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            if (NewData.TryGetValue(me.VariableNames.First(), out var FetchData))
            {
                try
                {
                    var UsableData = (FetchData.Int64 / 60);
                    var Target = (NumericUpDown)me.Controls.First();

                    // Out-of-range values are clamped to the control's range of 1 to 2400, and
                    // UpdateOnly is forced so that the clamped value does not become the baseline;
                    // 0 s therefore shows 1 minute while OldValue stays as before.
                    if (UsableData < (long)Target.Minimum)
                    {
                        UsableData = (long)Target.Minimum;
                        UpdateOnly = true;
                    }
                    else if (UsableData > (long)Target.Maximum)
                    {
                        UsableData = (long)Target.Maximum;
                        UpdateOnly = true;
                    }

                    if (!UpdateOnly)
                    {
                        me.OldValue = UsableData.ToString();
                    }


                    Target.Value = Convert.ToInt32(UsableData);

                    MyChangeFunct(me.GetVariableNames, me.OldValue, Target.Value.ToString());
                }
                catch { }
            }
            return;

        }

        /// <summary>
        /// Converts minutes back to seconds, so 2 minutes is written as 120.
        /// </summary>
        public void GetHoldoverTime(UserElement me, KavSet data, bool FetchAll)
        {
            var Target = (NumericUpDown)me.Controls.First();
            if (FetchAll || (me.OldValue != null && me.OldValue != Target.Value.ToString()))
                data.Set(me.VariableNames.First(), (int)(Target.Value * 60));

        }
        /// <summary>
        /// Blocks the decimal point and the minus sign, because the value is whole minutes with a
        /// minimum of 1.
        /// </summary>
        private void nudHoldoverTime_KeyPress(object sender, KeyPressEventArgs e)
        {
            //handles the .
            //http://stackoverflow.com/questions/8393394/preventing-decimal-entry-in-numericupdown
            if (e.KeyChar == '.' || e.KeyChar == '-') e.Handled = true;
        }

        #endregion


        /// <summary>
        /// Keeps the sync options consistent: "suppressed when out of sync" needs the true-state
        /// radio, and test mode needs the always-in-sync radio plus ReadWrite access to
        /// clock.force_in_sync.
        /// </summary>
        private void rbOutputsSyncState_CheckedChanged(object sender, EventArgs e)
        {
            UserElement me = MyStaticElements["rbSuppressOutOfSyncInd"];
            KavElement.AccessType forceinSync_Access = configNew.Access("clock.force_in_sync");

            RadioButton rbOutputsReportTrueSyncState = rbSuppress_out_of_sync_indicators_Off;
            RadioButton rbSuppressOutOfSyncInd = rbSuppress_out_of_sync_indicators_On;
            CheckBox cbSuppressOutOfSyncInd = cbSuppressOutputs;
            CheckBox cbForced = cbForceInSync;

            cbSuppressOutOfSyncInd.Enabled = rbOutputsReportTrueSyncState.Checked && rbOutputsReportTrueSyncState.Enabled;

            cbForced.Enabled = false;
            if (forceinSync_Access == KAV.KavElement.AccessType.ReadWrite)
                cbForced.Enabled = rbSuppressOutOfSyncInd.Checked && rbSuppressOutOfSyncInd.Enabled;

            // A disabled option is also unchecked, so it cannot stay set while it cannot be
            // edited.
            if (!cbSuppressOutOfSyncInd.Enabled)
                cbSuppressOutOfSyncInd.Checked = false;
            if (!cbForced.Enabled)
                cbForced.Checked = false;

            // A null baseline is treated as "False" so that the change report has an old value to
            // compare against.
            if (me.OldValue == null)
            {
                me.OldValue = "False";
            }
            MyChangeFunct(me.GetVariableNames, me.OldValue, rbSuppress_out_of_sync_indicators_On.Checked.ToString());
        }


        /// <summary>
        /// Disposes the designer component container when it exists, then lets the base class
        /// dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer gen code

        /// <summary>
        /// The two radio buttons share gbSync, which makes them mutually exclusive, and both are
        /// wired to rbOutputsSyncState_CheckedChanged. The holdover control allows 1 to 2400
        /// minutes and starts at 2400.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbIoPorts = new System.Windows.Forms.GroupBox();
            this.portlistBox = new System.Windows.Forms.ListBox();
            this.gbSync = new System.Windows.Forms.GroupBox();
            this.lHoldoverTimeUnits = new System.Windows.Forms.Label();
            this.nudHoldoverTime = new System.Windows.Forms.NumericUpDown();
            this.cbForceInSync = new System.Windows.Forms.CheckBox();
            this.lHoldoverTime = new System.Windows.Forms.Label();
            this.cbSuppressOutputs = new System.Windows.Forms.CheckBox();
            this.rbSuppress_out_of_sync_indicators_On = new System.Windows.Forms.RadioButton();
            this.rbSuppress_out_of_sync_indicators_Off = new System.Windows.Forms.RadioButton();
            this.tcIrig = new System.Windows.Forms.TabControl();
            this.pPortContainer = new System.Windows.Forms.Panel();
            this.cbAdvanced = new System.Windows.Forms.CheckBox();
            this.gbIoPorts.SuspendLayout();
            this.gbSync.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHoldoverTime)).BeginInit();
            this.SuspendLayout();
            // 
            // gbIoPorts
            // 
            this.gbIoPorts.Controls.Add(this.portlistBox);
            this.gbIoPorts.Location = new System.Drawing.Point(6, 26);
            this.gbIoPorts.Name = "gbIoPorts";
            this.gbIoPorts.Size = new System.Drawing.Size(388, 219);
            this.gbIoPorts.TabIndex = 13;
            this.gbIoPorts.TabStop = false;
            this.gbIoPorts.Text = "I/O Ports";
            // 
            // portlistBox
            // 
            this.portlistBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.portlistBox.FormattingEnabled = true;
            this.portlistBox.Location = new System.Drawing.Point(5, 18);
            this.portlistBox.Margin = new System.Windows.Forms.Padding(2);
            this.portlistBox.Name = "portlistBox";
            this.portlistBox.Size = new System.Drawing.Size(378, 195);
            this.portlistBox.TabIndex = 12;
            this.portlistBox.SelectedIndexChanged += new System.EventHandler(this.portlistBox_SelectedIndexChanged);
            // 
            // gbSync
            // 
            this.gbSync.Controls.Add(this.lHoldoverTimeUnits);
            this.gbSync.Controls.Add(this.nudHoldoverTime);
            this.gbSync.Controls.Add(this.cbForceInSync);
            this.gbSync.Controls.Add(this.lHoldoverTime);
            this.gbSync.Controls.Add(this.cbSuppressOutputs);
            this.gbSync.Controls.Add(this.rbSuppress_out_of_sync_indicators_On);
            this.gbSync.Controls.Add(this.rbSuppress_out_of_sync_indicators_Off);
            this.gbSync.Location = new System.Drawing.Point(403, 209);
            this.gbSync.Name = "gbSync";
            this.gbSync.Size = new System.Drawing.Size(220, 199);
            this.gbSync.TabIndex = 11;
            this.gbSync.TabStop = false;
            this.gbSync.Text = "Sync";
            // 
            // lHoldoverTimeUnits
            // 
            this.lHoldoverTimeUnits.AutoSize = true;
            this.lHoldoverTimeUnits.Location = new System.Drawing.Point(164, 138);
            this.lHoldoverTimeUnits.Name = "lHoldoverTimeUnits";
            this.lHoldoverTimeUnits.Size = new System.Drawing.Size(43, 13);
            this.lHoldoverTimeUnits.TabIndex = 6;
            this.lHoldoverTimeUnits.Text = "minutes";
            // 
            // nudHoldoverTime
            // 
            this.nudHoldoverTime.Location = new System.Drawing.Point(94, 136);
            this.nudHoldoverTime.Maximum = new decimal(new int[] {
            2400,
            0,
            0,
            0});
            this.nudHoldoverTime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudHoldoverTime.Name = "nudHoldoverTime";
            this.nudHoldoverTime.Size = new System.Drawing.Size(69, 20);
            this.nudHoldoverTime.TabIndex = 4;
            this.nudHoldoverTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudHoldoverTime.Value = new decimal(new int[] {
            2400,
            0,
            0,
            0});
            this.nudHoldoverTime.ValueChanged += new System.EventHandler(this.nudValueChanged);
            this.nudHoldoverTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nudHoldoverTime_KeyPress);
            // 
            // cbForceInSync
            // 
            this.cbForceInSync.AutoSize = true;
            this.cbForceInSync.Location = new System.Drawing.Point(24, 88);
            this.cbForceInSync.Name = "cbForceInSync";
            this.cbForceInSync.Size = new System.Drawing.Size(195, 17);
            this.cbForceInSync.TabIndex = 3;
            this.cbForceInSync.Text = "Sync relay is always on (Test Mode)";
            this.cbForceInSync.UseVisualStyleBackColor = true;
            this.cbForceInSync.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // lHoldoverTime
            // 
            this.lHoldoverTime.AutoSize = true;
            this.lHoldoverTime.Location = new System.Drawing.Point(17, 139);
            this.lHoldoverTime.Name = "lHoldoverTime";
            this.lHoldoverTime.Size = new System.Drawing.Size(72, 13);
            this.lHoldoverTime.TabIndex = 5;
            this.lHoldoverTime.Text = "Holdover time";
            // 
            // cbSuppressOutputs
            // 
            this.cbSuppressOutputs.AutoSize = true;
            this.cbSuppressOutputs.Location = new System.Drawing.Point(24, 42);
            this.cbSuppressOutputs.Name = "cbSuppressOutputs";
            this.cbSuppressOutputs.Size = new System.Drawing.Size(170, 17);
            this.cbSuppressOutputs.TabIndex = 2;
            this.cbSuppressOutputs.Text = "Suppressed when \'out of sync\'";
            this.cbSuppressOutputs.UseVisualStyleBackColor = true;
            this.cbSuppressOutputs.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // rbSuppress_out_of_sync_indicators_On
            // 
            this.rbSuppress_out_of_sync_indicators_On.AutoSize = true;
            this.rbSuppress_out_of_sync_indicators_On.Location = new System.Drawing.Point(7, 65);
            this.rbSuppress_out_of_sync_indicators_On.Name = "rbSuppress_out_of_sync_indicators_On";
            this.rbSuppress_out_of_sync_indicators_On.Size = new System.Drawing.Size(167, 17);
            this.rbSuppress_out_of_sync_indicators_On.TabIndex = 1;
            this.rbSuppress_out_of_sync_indicators_On.TabStop = true;
            this.rbSuppress_out_of_sync_indicators_On.Text = "Outputs always report \'in sync\'";
            this.rbSuppress_out_of_sync_indicators_On.UseVisualStyleBackColor = true;
            this.rbSuppress_out_of_sync_indicators_On.CheckedChanged += new System.EventHandler(this.rbOutputsSyncState_CheckedChanged);
            // 
            // rbSuppress_out_of_sync_indicators_Off
            // 
            this.rbSuppress_out_of_sync_indicators_Off.AutoSize = true;
            this.rbSuppress_out_of_sync_indicators_Off.Location = new System.Drawing.Point(7, 19);
            this.rbSuppress_out_of_sync_indicators_Off.Name = "rbSuppress_out_of_sync_indicators_Off";
            this.rbSuppress_out_of_sync_indicators_Off.Size = new System.Drawing.Size(182, 17);
            this.rbSuppress_out_of_sync_indicators_Off.TabIndex = 0;
            this.rbSuppress_out_of_sync_indicators_Off.TabStop = true;
            this.rbSuppress_out_of_sync_indicators_Off.Text = "Outputs report the true sync state";
            this.rbSuppress_out_of_sync_indicators_Off.UseVisualStyleBackColor = true;
            this.rbSuppress_out_of_sync_indicators_Off.CheckedChanged += new System.EventHandler(this.rbOutputsSyncState_CheckedChanged);
            // 
            // tcIrig
            // 
            this.tcIrig.Location = new System.Drawing.Point(403, 33);
            this.tcIrig.Name = "tcIrig";
            this.tcIrig.SelectedIndex = 0;
            this.tcIrig.Size = new System.Drawing.Size(219, 170);
            this.tcIrig.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tcIrig.TabIndex = 9;
            // 
            // pPortContainer
            // 
            this.pPortContainer.Location = new System.Drawing.Point(3, 251);
            this.pPortContainer.Name = "pPortContainer";
            this.pPortContainer.Size = new System.Drawing.Size(394, 194);
            this.pPortContainer.TabIndex = 8;
            // 
            // cbAdvanced
            // 
            this.cbAdvanced.AutoSize = true;
            this.cbAdvanced.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbAdvanced.Location = new System.Drawing.Point(518, 10);
            this.cbAdvanced.Name = "cbAdvanced";
            this.cbAdvanced.Size = new System.Drawing.Size(108, 17);
            this.cbAdvanced.TabIndex = 7;
            this.cbAdvanced.Text = "Advance Options";
            this.cbAdvanced.UseVisualStyleBackColor = true;
            // 
            // PortsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbIoPorts);
            this.Controls.Add(this.gbSync);
            this.Controls.Add(this.tcIrig);
            this.Controls.Add(this.pPortContainer);
            this.Controls.Add(this.cbAdvanced);
            this.Name = "PortsTab";
            this.Size = new System.Drawing.Size(632, 461);
            this.gbIoPorts.ResumeLayout(false);
            this.gbSync.ResumeLayout(false);
            this.gbSync.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHoldoverTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Designer gen code
    }
}
