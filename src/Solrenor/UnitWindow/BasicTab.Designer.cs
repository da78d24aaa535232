using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

namespace Solrenor.UnitWindow
{
    internal class BasicTab : UserTabControl
    {
        #region Fields

        private bool v3Networking;

        #endregion Fields

        #region Constructors

        public BasicTab(string name, KAV.KavSet config, HasChanged changed) : base(config)
        {

            this.InitializeComponent();

            this.MyName = name;
            this.MyChangeFunct = changed;

            this.Enabled = true;
            this.MyTabPage = new System.Windows.Forms.TabPage(this.PanelName);
            this.MyTabPage.Controls.Add(this);

            this.v3Networking = config["system.protocol_version"].Int32 > 1;

            this.MyDynamicElements.Add("tbIPAddress", new UserElement(this.SetAddress, UserElement.pollSpeed.MEDIUM, new string[] { "ipv4.current.address" }, new System.Windows.Forms.Control[] { this.tbIPAddress }));

            if (config.ContainsKey("eth.sfp.vendor_name.1"))
            {
                this.gbSFP.Visible = true;
                this.MyDynamicElements.Add("tbSFP", new UserElement(this.SetSFPInfo, UserElement.pollSpeed.MEDIUM, new string[]{
                    "eth.sfp.vendor_name.1",
                    "eth.sfp.vendor_part.1",
                    "eth.sfp.vendor_serial.1",
                    "eth.sfp.connector.1",
                    "eth.sfp.vendor_name.2",
                    "eth.sfp.vendor_part.2",
                    "eth.sfp.vendor_serial.2",
                    "eth.sfp.connector.2"}, new System.Windows.Forms.Control[] { this.gbSFP }));
            }
            else
            {
                this.gbSFP.Visible = false;
            }

            this.MyStaticElements.Add("acIpAddress", new UserElement(new NewDispatcher(this.SetIPAddress), new NewFetcher(this.GetIPAddress),  new string[] { "ipv4.address" }, new string[]{"IPV4 Address"}, new System.Windows.Forms.Control[] { this.acIpAddress, this.lIpAddress }));
            this.MyStaticElements.Add("acNetmask", new UserElement(new NewDispatcher(this.SetIPAddress), new NewFetcher(this.GetIPAddress),  new string[] { "ipv4.mask" }, new string[] { "IPV4 Address Mask" }, new System.Windows.Forms.Control[] { this.acNetmask, this.lIpAddress }));
            this.MyStaticElements.Add("acGateway", new UserElement(new NewDispatcher(this.SetIPAddress), new NewFetcher(this.GetIPAddress),  new string[] { "ipv4.router" }, new string[] { "IPV4 Gateway" }, new System.Windows.Forms.Control[] { this.acGateway, this.lGateway }));
            this.MyStaticElements.Add("tbHostname", new UserElement(new NewDispatcher(this.SetText), new NewFetcher(this.GetText),                new string[] { "net.hostname" }, new string[] { "IPV4 Hostname" }, new System.Windows.Forms.Control[] { this.tbHostname, this.lHostname }));

            this.MyStaticElements.Add("rbDHCP", new UserElement(new NewDispatcher(this.SetDhcpEnable), new NewFetcher(this.GetDhcpEnable), new string[] { "ipv4.dhcp.enable", "ipv4.link_local_only" }, 
                                       new string[] { "IPV4 Enable DHCP", "IPV4 Enable Link Local Address"} ,  new System.Windows.Forms.Control[] { this.rbDHCP, this.rbLinkLocal, this.rbStatic, this.lMethod, this.gbIPv4 }));
            this.MyStaticElements.Add("nudDhcpRetries", new UserElement(new NewDispatcher(this.SetNumeric), new NewFetcher(this.GetNumeric), new string[] { "ipv4.dhcp.max_retries" }, new string[] { "IPV4 DHCP Maximum Retries" }, new System.Windows.Forms.Control[] { this.nudDhcpRetries, this.lDhcpRetries }));

            this.MyStaticElements.Add("cbLinkSettings", new UserElement(new NewDispatcher(this.SetLinkSettings), new NewFetcher(this.GetLinkSettings), new string[] { "eth.auto_neg", "eth.fast", "eth.full_duplex" }, new string[] { "Ethernet: Link Settings" }, new System.Windows.Forms.Control[] { this.cbLinkSettings, this.lLinkSettings, this.gbEthernet }));
            this.MyStaticElements.Add("cbRedundancy", new UserElement(new NewDispatcher(this.SetRedundancy), new NewFetcher(this.GetRedundancy), new string[] { "eth.redundancy_mode" }, new string[] { "Ethernet: Redundancy Settings" }, new System.Windows.Forms.Control[] { this.cbRedundancy, this.gbRedundancy }));

            this.MyStaticElements.Add("cbVlanEnable", new UserElement(new NewDispatcher(this.SetVlanEnable), null, new string[] { "eth.vlan.id", "eth.vlan.priority" }, new string[] { }, new System.Windows.Forms.Control[] { this.cbVlanEnable, this.gbVlan }));
            this.MyStaticElements.Add("nudVlanID", new UserElement(new NewDispatcher(this.SetNumeric), new NewFetcher(this.GetNumeric), new string[] { "eth.vlan.id" }, new string[] { "VLAN ID" }, new System.Windows.Forms.Control[] { this.nudVlanID, this.lVlanId }));
            this.MyStaticElements.Add("nudVlanPriority", new UserElement(new NewDispatcher(this.SetNumeric), new NewFetcher(this.GetNumeric), new string[] { "eth.vlan.priority" }, new string[] { "VLAN Priority" }, new System.Windows.Forms.Control[] { this.nudVlanPriority, this.lVlanPriority }));
            this.MyStaticElements.Add("cbBlockVlanZero", new UserElement(new NewDispatcher(this.SetBool), new NewFetcher(this.GetBool), new string[] { "eth.block_vlan_zero" }, new string[] { "VLAN Block VLAN(0)" }, new System.Windows.Forms.Control[] { this.cbBlockVlanZero }));
            this.MyStaticElements.Add("cbOtherVLAN", new UserElement(new NewDispatcher(this.SetBool), new NewFetcher(this.GetBool), new string[] { "eth.vlan.out.mask.other" }, new string[] { "VLAN Mask Other" }, new System.Windows.Forms.Control[] { this.cbOtherVLAN }));
            this.MyStaticElements.Add("cbNTP_VLAN", new UserElement(new NewDispatcher(this.SetBool), new NewFetcher(this.GetBool), new string[] { "eth.vlan.out.mask.ntp" }, new string[] { "VLAN Mask NTP" }, new System.Windows.Forms.Control[] { this.cbNTP_VLAN }));
            this.MyStaticElements.Add("cbPTP_VLAN", new UserElement(new NewDispatcher(this.SetBool), new NewFetcher(this.GetBool), new string[] { "eth.vlan.out.mask.ptp" }, new string[] { "VLAN Mask PTP" }, new System.Windows.Forms.Control[] { this.cbPTP_VLAN }));
        }



        #endregion Constructors

        #region Methods

        public override bool CanShow()
        {

            foreach (KeyValuePair<string, UserElement> item in this.MyDynamicElements)
            {
                if (item.Key != "tbIPAddress")
                {
                    if (item.Value.AnyVisable)
                        return true;
                }
            }

            foreach (KeyValuePair<string, UserElement> item in this.MyStaticElements)
            {
                if (item.Value.AnyVisable)
                    return true;
            }

            return false;
        }

        public void SetSFPInfo(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            for (int i = 0; i < 2; i++)
            {
                KAV.KavElement data;
                string vendr=null;
                string part=null;
                string serial=null;
                string conn=null;

                if (NewData.TryGetValue(string.Format("eth.sfp.vendor_name.{0}", (i + 1)), out data))
                {
                    vendr = data.String;
                }

                if (NewData.TryGetValue(string.Format("eth.sfp.vendor_part.{0}", (i + 1)), out data))
                {
                    part = data.String;
                }

                if (NewData.TryGetValue(string.Format("eth.sfp.vendor_serial.{0}", (i + 1)), out data))
                {
                    serial = data.String;
                }

                if (NewData.TryGetValue(string.Format("eth.sfp.connector.{0}", (i + 1)), out data))
                {
                    conn = data.String;
                    
                }

                if (conn != null)
                {
                    string mess;
                    if (conn.StartsWith("Not"))
                    {
                        mess = conn??"Unknown"; 
                    }
                    else
                    {
                        mess = string.Format("{0},{1} [{2},{3}]", vendr??"Unknown", part??"Unknown", serial??"Unknown", conn);
                    }

                    if (i == 0)
                    {
                        this.lSFPEth1.Text = mess;
                    }
                    else
                    {
                        this.lSFPEth2.Text = mess;
                    }

                }
            }

        }

        public void SetAddress(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            KAV.KavElement temp;

            if (!this.rbStatic.Checked && NewData.TryGetValue(me.VariableNames.First(), out temp))
            {
                try
                {
                    byte[] set = temp.ByteArray;

                    if (!me.Controls.First().Visible) me.Controls.First().Visible = true;

                    // don't update it if it hasn't changed
                    string build = String.Format("{0}.{1}.{2}.{3}", set[0], set[1], set[2], set[3]);
                    if (((System.Windows.Forms.TextBox)me.Controls.First()).Text != build)
                        ((System.Windows.Forms.TextBox)me.Controls.First()).Text = build; 
                }
                catch { }
            }
        }

        private string IPv4MethodString()
        {
            if (this.rbDHCP.Checked) return "DHCP";
            if (this.rbLinkLocal.Checked) return "LinkLocal";
            return "Static";
        }

        private void SetDhcpEnable(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            KAV.KavElement dhcp;
            NewData.TryGetValue(me.VariableNames[0], out dhcp);

            KAV.KavElement linkLocal;
            NewData.TryGetValue(me.VariableNames[1], out linkLocal);

            if (dhcp != null && linkLocal != null && dhcp.IsValid && linkLocal.IsValid)
            {
                this.rbDHCP.Checked = dhcp.Bool;
                this.rbLinkLocal.Checked = linkLocal.Bool && !this.rbDHCP.Checked;
                this.rbStatic.Checked = !this.rbLinkLocal.Checked && !this.rbDHCP.Checked;
            }

            if (!UpdateOnly) me.OldValue = IPv4MethodString();// old value = what we think we are controlled by
            this.MyChangeFunct(me.GetVariableNames, me.OldValue, IPv4MethodString());
            IPAddressEnable(this.rbDHCP.Checked, this.rbLinkLocal.Checked);

            if (this.v3Networking && this.rbLinkLocal.Checked)
            {
                this.rbLinkLocal.Visible = true;
            }
        }

        private void GetDhcpEnable(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            if (FetchAll || (me.OldValue != null && IPv4MethodString() != me.OldValue))
            {
                data.Set(me.VariableNames[0], ((System.Windows.Forms.RadioButton)me.Controls[0]).Checked);
                data.Set(me.VariableNames[1], ((System.Windows.Forms.RadioButton)me.Controls[1]).Checked);
            }
        }

        private void SetRedundancy(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            KAV.KavElement temp;
            int value = 0;

            if (NewData.TryGetValue(me.VariableNames.First(), out temp))
            {
                value = temp.Int32;
            }

            this.cbRedundancy.SelectedIndex = value;

            if (!UpdateOnly) me.OldValue = this.cbRedundancy.SelectedItem.ToString();
            this.MyChangeFunct(me.GetVariableNames, me.OldValue, this.cbRedundancy.SelectedItem.ToString());

        }

        private void GetRedundancy(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            if (FetchAll || (me.OldValue != null && me.OldValue != this.cbRedundancy.SelectedItem.ToString()))
            {
                data.Set(me.VariableNames[0], this.cbRedundancy.SelectedIndex);
            }
        }

        private void SetVlanEnable(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            System.Windows.Forms.CheckBox enabled = (System.Windows.Forms.CheckBox)me.Controls.First();

            bool state = false;

            foreach (string item in me.VariableNames)
            {
                KAV.KavElement temp;

                if (NewData.TryGetValue(item, out temp) && temp.IsValid)
                {
                    try
                    {
                        if (temp.Int32 > 0) state = true;
                    }
                    catch
                    {
                    }
                }
            }

            enabled.Checked = state;

            VlanEnable(state);

        }
        
        public override void AdvancedOptions(bool enable)
        {
            this.lLinkSettings.ControlVisible(enable);
            this.cbLinkSettings.ControlVisible(enable);
            this.cbLinkSettings.ControlTag(enable);
            this.rbLinkLocal.ControlVisible(this.v3Networking && (enable || this.rbLinkLocal.Checked));
            this.lDhcpRetries.ControlVisible(this.v3Networking && enable);
            this.nudDhcpRetries.ControlVisible(this.v3Networking && enable);

        }

        public override void CheckFieldAvailability(bool ShowStatic)
        {
            base.CheckFieldAvailability(ShowStatic);
            AdvancedOptions(false);
        }

        private void IPAddressEnable(bool dhcp, bool linklocal)
        {
            bool staticip = (!dhcp && !linklocal);

            this.SuspendLayout();
            {
                this.lIpAddress.ControlEnabled(staticip && this.rbStatic.Enabled);
                this.lNetMask.ControlEnabled(staticip && this.rbStatic.Enabled);
                this.lGateway.ControlEnabled(staticip && this.rbStatic.Enabled);

                this.acIpAddress.ControlVisible(staticip && this.rbStatic.Enabled);
                this.acIpAddress.ControlEnabled(staticip && this.rbStatic.Enabled);
                this.acNetmask.ControlEnabled(staticip && this.rbStatic.Enabled);
                this.acGateway.ControlEnabled(staticip && this.rbStatic.Enabled);

                this.tbIPAddress.ControlVisible(!staticip && this.rbDHCP.Enabled);

                this.lDhcpRetries.ControlEnabled(dhcp && this.rbDHCP.Enabled);
                this.nudDhcpRetries.ControlEnabled(dhcp && this.rbDHCP.Enabled);
            }
            this.ResumeLayout();
        }

        #endregion Methods

        private void rb_DhcpChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.RadioButton ctrl = (System.Windows.Forms.RadioButton)sender;

            UserElement me = MyStaticElements["rbDHCP"];

            bool dhcpEnabled = false;
            bool ll_only = false;

            if (ctrl.Checked)
            {
                switch (ctrl.Name)
                {
                    case "rbDHCP": dhcpEnabled = true; break;
                    case "rbLinkLocal": ll_only = true; break;
                }
            }

            MyChangeFunct(me.GetVariableNames, me.OldValue, IPv4MethodString());
            IPAddressEnable(dhcpEnabled, ll_only);
        }

        private void VlanEnable(bool enable)
        {
            this.cbBlockVlanZero.ControlVisible(this.v3Networking && enable);
            this.lVlanId.ControlVisible(enable);
            this.lVlanPriority.ControlVisible(enable);
            this.nudVlanID.ControlVisible(enable);
            this.nudVlanPriority.ControlVisible(enable);
            this.cbPTP_VLAN.ControlVisible(this.v3Networking && enable);
            this.cbNTP_VLAN.ControlVisible(this.v3Networking && enable);
            this.cbOtherVLAN.ControlVisible(this.v3Networking && enable);
            this.lTags.ControlVisible(this.v3Networking && enable);
        }

        private void cbVlanEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.CheckBox ctrl = (System.Windows.Forms.CheckBox)sender;
            UserElement IDElement = this.MyStaticElements["nudVlanID"];
            UserElement PriorElement = this.MyStaticElements["nudVlanPriority"];
            if (ctrl.Checked)
            {
                IDElement.Controls.First().Text = IDElement.OldValue;
                PriorElement.Controls.First().Text = PriorElement.OldValue;
            }
            else
            {
                IDElement.Controls.First().Text = "0";
                PriorElement.Controls.First().Text = "0";
            }

            VlanEnable(ctrl.Checked);
        }

        internal override void cbCheckedChanged(object sender, System.EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        internal override void nudValueChanged(object sender, System.EventArgs e)
        {
            base.nudValueChanged(sender, e);
        }

        internal override void acIpAddress_Click(object sender, System.EventArgs e)
        {
            base.acIpAddress_Click(sender, e);
        }

        private void tbHostname_TextChanged(object sender, System.EventArgs e)
        {
            base.ctrlTextChanged(sender, e);
        }
        private void tbHostname_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (!(char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '\b' || e.KeyChar == '-' || e.KeyChar == '.'))
            {
                e.Handled = true;
                System.Windows.Forms.MessageBox.Show("The Hostname can contain only letters, numbers and '-' .", "Ivalid Character");
            }

            if (e.KeyChar == '.')
            {
                e.Handled = true;
                System.Windows.Forms.MessageBox.Show("The Hostname can contain only letters, numbers and '-' .", "Ivalid Character");
            }
        }
        private void acIpAddress_TextChanged(object sender, System.EventArgs e)
        {
            IPAddressControlLib.IPAddressControl ctrl = (IPAddressControlLib.IPAddressControl) sender;
            UserElement me = this.MyStaticElements[ctrl.Name];
            if (me.OldValue == null)
            {
                me.OldValue = ctrl.ToString();
            }
            MyChangeFunct(me.GetVariableNames, me.OldValue, ctrl.ToString());
        }

        private void SetLinkSettings(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            // need to update all the elements of our combo box if any of them change

            bool Auto=false;
            bool Fast=false;
            bool FullDuplex=false;
            bool processed = false;

            foreach (string VarName in me.VariableNames)
            {
                KAV.KavElement temp;

                if (NewData.TryGetValue(VarName, out temp) && temp.IsValid)
                {
                    switch (new Comms.ObjectName(VarName).NameOnly)
                    {
                        case "eth.auto_neg":
                            Auto = temp.Bool;
                            processed = true;
                            break;

                        case "eth.fast":
                            Fast = temp.Bool;
                            processed = true;
                            break;

                        case "eth.full_duplex":
                            FullDuplex = temp.Bool;
                            processed = true;
                            break;
                        default:
                            break;
                    }

                }
            }
            if (processed)
            {
                int o = 0;

                System.Windows.Forms.ComboBox ctrl = (System.Windows.Forms.ComboBox)me.Controls.First();

                if (!Auto)
                {
                    if (Fast)
                        o = 3;
                    else
                        o = 1;

                    if (FullDuplex) o+= 1 ;
                }
                ctrl.SelectedIndex = o;

                if (!UpdateOnly) me.OldValue = ctrl.SelectedItem.ToString();
                this.MyChangeFunct(me.GetVariableNames, me.OldValue, ctrl.SelectedItem.ToString());
            }
        }

        private void GetLinkSettings(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            System.Windows.Forms.ComboBox ctrl = (System.Windows.Forms.ComboBox)me.Controls.First();
            if (FetchAll || (me.OldValue != null && me.OldValue != ctrl.Text))
            {
                // Auto=0, 10Mbps + Half Duplex=1, 10Mbps + Full Duplex=2, 100Mbps + Half Duplex=3, 100Mbps + Full Duplex=4

                bool Auto = false;
                bool Fast = false;
                bool FullDuplex = false;

                switch (ctrl.SelectedIndex)
                {
                    case -1:
                        return;

                    case 0:
                        Auto = true;
                        Fast = true;
                        FullDuplex = true;
                        break;

                    case 1:
                        Auto = false; Fast = false; FullDuplex = false;
                        break;

                    case 2:
                        Auto = false; Fast = false; FullDuplex = true;
                        break;

                    case 3:
                        Auto = false; Fast = true; FullDuplex = false;
                        break;

                    case 4:
                        Auto = false; Fast = true; FullDuplex = true;
                        break;

                    default:
                        break;
                }

                data.Set(me.VariableNames[0], Auto);
                data.Set(me.VariableNames[1], Fast);
                data.Set(me.VariableNames[2], FullDuplex);
            }
        }

        private void cbLinkSettings_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ComboBox ctrl = (System.Windows.Forms.ComboBox)sender;
            UserElement me = this.MyStaticElements[ctrl.Name];

            if (me.OldValue == null)
            {
                me.OldValue = ctrl.SelectedItem.ToString();
            }
            this.MyChangeFunct(me.GetVariableNames, me.OldValue, ctrl.SelectedItem.ToString());

        }

        private void cbRedundancy_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ComboBox ctrl = (System.Windows.Forms.ComboBox)sender;
            UserElement me = this.MyStaticElements[ctrl.Name];

            if (me.OldValue == null)
            {
                me.OldValue = ctrl.SelectedItem.ToString();
            }
            this.MyChangeFunct(me.GetVariableNames, me.OldValue, ctrl.SelectedItem.ToString());

        }


        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.gbIPv4 = new System.Windows.Forms.GroupBox();
            this.rbLinkLocal = new System.Windows.Forms.RadioButton();
            this.rbDHCP = new System.Windows.Forms.RadioButton();
            this.rbStatic = new System.Windows.Forms.RadioButton();
            this.lMethod = new System.Windows.Forms.Label();
            this.tbHostname = new System.Windows.Forms.TextBox();
            this.lHostname = new System.Windows.Forms.Label();
            this.lDhcpRetries = new System.Windows.Forms.Label();
            this.nudDhcpRetries = new System.Windows.Forms.NumericUpDown();
            this.acGateway = new IPAddressControlLib.IPAddressControl();
            this.acNetmask = new IPAddressControlLib.IPAddressControl();
            this.lGateway = new System.Windows.Forms.Label();
            this.lNetMask = new System.Windows.Forms.Label();
            this.lIpAddress = new System.Windows.Forms.Label();
            this.tbIPAddress = new System.Windows.Forms.TextBox();
            this.acIpAddress = new IPAddressControlLib.IPAddressControl();
            this.gbVlan = new System.Windows.Forms.GroupBox();
            this.lTags = new System.Windows.Forms.Label();
            this.cbOtherVLAN = new System.Windows.Forms.CheckBox();
            this.cbNTP_VLAN = new System.Windows.Forms.CheckBox();
            this.cbPTP_VLAN = new System.Windows.Forms.CheckBox();
            this.cbBlockVlanZero = new System.Windows.Forms.CheckBox();
            this.nudVlanPriority = new System.Windows.Forms.NumericUpDown();
            this.nudVlanID = new System.Windows.Forms.NumericUpDown();
            this.cbVlanEnable = new System.Windows.Forms.CheckBox();
            this.lVlanPriority = new System.Windows.Forms.Label();
            this.lVlanId = new System.Windows.Forms.Label();
            this.gbRedundancy = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbRedundancy = new System.Windows.Forms.ComboBox();
            this.gbSFP = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lSFPEth1 = new System.Windows.Forms.Label();
            this.lSFPEth2 = new System.Windows.Forms.Label();
            this.gbEthernet = new System.Windows.Forms.GroupBox();
            this.lLinkSettings = new System.Windows.Forms.Label();
            this.cbLinkSettings = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.gbIPv4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDhcpRetries)).BeginInit();
            this.gbVlan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudVlanPriority)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudVlanID)).BeginInit();
            this.gbRedundancy.SuspendLayout();
            this.gbSFP.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.gbEthernet.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.gbIPv4);
            this.flowLayoutPanel1.Controls.Add(this.gbVlan);
            this.flowLayoutPanel1.Controls.Add(this.gbRedundancy);
            this.flowLayoutPanel1.Controls.Add(this.gbSFP);
            this.flowLayoutPanel1.Controls.Add(this.gbEthernet);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(397, 380);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // gbIPv4
            // 
            this.gbIPv4.Controls.Add(this.rbLinkLocal);
            this.gbIPv4.Controls.Add(this.rbDHCP);
            this.gbIPv4.Controls.Add(this.rbStatic);
            this.gbIPv4.Controls.Add(this.lMethod);
            this.gbIPv4.Controls.Add(this.tbHostname);
            this.gbIPv4.Controls.Add(this.lHostname);
            this.gbIPv4.Controls.Add(this.lDhcpRetries);
            this.gbIPv4.Controls.Add(this.nudDhcpRetries);
            this.gbIPv4.Controls.Add(this.acGateway);
            this.gbIPv4.Controls.Add(this.acNetmask);
            this.gbIPv4.Controls.Add(this.lGateway);
            this.gbIPv4.Controls.Add(this.lNetMask);
            this.gbIPv4.Controls.Add(this.lIpAddress);
            this.gbIPv4.Controls.Add(this.tbIPAddress);
            this.gbIPv4.Controls.Add(this.acIpAddress);
            this.gbIPv4.Location = new System.Drawing.Point(3, 3);
            this.gbIPv4.Name = "gbIPv4";
            this.gbIPv4.Size = new System.Drawing.Size(391, 123);
            this.gbIPv4.TabIndex = 0;
            this.gbIPv4.TabStop = false;
            this.gbIPv4.Text = "IPv4";
            // 
            // rbLinkLocal
            // 
            this.rbLinkLocal.AutoSize = true;
            this.rbLinkLocal.Location = new System.Drawing.Point(92, 63);
            this.rbLinkLocal.Name = "rbLinkLocal";
            this.rbLinkLocal.Size = new System.Drawing.Size(74, 17);
            this.rbLinkLocal.TabIndex = 2;
            this.rbLinkLocal.TabStop = true;
            this.rbLinkLocal.Text = "Link Local";
            this.rbLinkLocal.UseVisualStyleBackColor = true;
            this.rbLinkLocal.CheckedChanged += new System.EventHandler(this.rb_DhcpChanged);
            // 
            // rbDHCP
            // 
            this.rbDHCP.AutoSize = true;
            this.rbDHCP.Location = new System.Drawing.Point(92, 40);
            this.rbDHCP.Name = "rbDHCP";
            this.rbDHCP.Size = new System.Drawing.Size(55, 17);
            this.rbDHCP.TabIndex = 1;
            this.rbDHCP.TabStop = true;
            this.rbDHCP.Text = "DHCP";
            this.rbDHCP.UseVisualStyleBackColor = true;
            this.rbDHCP.CheckedChanged += new System.EventHandler(this.rb_DhcpChanged);
            // 
            // rbStatic
            // 
            this.rbStatic.AutoSize = true;
            this.rbStatic.Location = new System.Drawing.Point(92, 17);
            this.rbStatic.Name = "rbStatic";
            this.rbStatic.Size = new System.Drawing.Size(52, 17);
            this.rbStatic.TabIndex = 0;
            this.rbStatic.TabStop = true;
            this.rbStatic.Text = "Static";
            this.rbStatic.UseVisualStyleBackColor = true;
            this.rbStatic.CheckedChanged += new System.EventHandler(this.rb_DhcpChanged);
            // 
            // lMethod
            // 
            this.lMethod.AutoSize = true;
            this.lMethod.Location = new System.Drawing.Point(43, 20);
            this.lMethod.Name = "lMethod";
            this.lMethod.Size = new System.Drawing.Size(43, 13);
            this.lMethod.TabIndex = 10;
            this.lMethod.Text = "Method";
            this.lMethod.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbHostname
            // 
            this.tbHostname.BackColor = System.Drawing.Color.White;
            this.tbHostname.Location = new System.Drawing.Point(255, 95);
            this.tbHostname.MaxLength = 15;
            this.tbHostname.Name = "tbHostname";
            this.tbHostname.Size = new System.Drawing.Size(111, 20);
            this.tbHostname.TabIndex = 7;
            this.tbHostname.TextChanged += new System.EventHandler(this.tbHostname_TextChanged);
            this.tbHostname.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbHostname_KeyPress);
            // 
            // lHostname
            // 
            this.lHostname.AutoSize = true;
            this.lHostname.Location = new System.Drawing.Point(193, 98);
            this.lHostname.Name = "lHostname";
            this.lHostname.Size = new System.Drawing.Size(55, 13);
            this.lHostname.TabIndex = 9;
            this.lHostname.Text = "Hostname";
            this.lHostname.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lDhcpRetries
            // 
            this.lDhcpRetries.AutoSize = true;
            this.lDhcpRetries.Location = new System.Drawing.Point(13, 98);
            this.lDhcpRetries.Name = "lDhcpRetries";
            this.lDhcpRetries.Size = new System.Drawing.Size(73, 13);
            this.lDhcpRetries.TabIndex = 8;
            this.lDhcpRetries.Text = "DHCP Retries";
            this.lDhcpRetries.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lDhcpRetries.Visible = false;
            // 
            // nudDhcpRetries
            // 
            this.nudDhcpRetries.Location = new System.Drawing.Point(92, 95);
            this.nudDhcpRetries.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDhcpRetries.Name = "nudDhcpRetries";
            this.nudDhcpRetries.Size = new System.Drawing.Size(60, 20);
            this.nudDhcpRetries.TabIndex = 8;
            this.nudDhcpRetries.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudDhcpRetries.Visible = false;
            this.nudDhcpRetries.ValueChanged += new System.EventHandler(this.nudValueChanged);
            // 
            // acGateway
            // 
            this.acGateway.AllowInternalTab = false;
            this.acGateway.AutoHeight = true;
            this.acGateway.BackColor = System.Drawing.SystemColors.Window;
            this.acGateway.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.acGateway.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.acGateway.Enabled = false;
            this.acGateway.Location = new System.Drawing.Point(255, 69);
            this.acGateway.Margin = new System.Windows.Forms.Padding(4);
            this.acGateway.MinimumSize = new System.Drawing.Size(87, 20);
            this.acGateway.Name = "acGateway";
            this.acGateway.ReadOnly = false;
            this.acGateway.Size = new System.Drawing.Size(111, 20);
            this.acGateway.TabIndex = 6;
            this.acGateway.Text = "...";
            this.acGateway.TextChanged += new System.EventHandler(this.acIpAddress_TextChanged);
            this.acGateway.Click += new System.EventHandler(this.acIpAddress_Click);
            // 
            // acNetmask
            // 
            this.acNetmask.AllowInternalTab = false;
            this.acNetmask.AutoHeight = true;
            this.acNetmask.BackColor = System.Drawing.SystemColors.Window;
            this.acNetmask.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.acNetmask.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.acNetmask.Enabled = false;
            this.acNetmask.Location = new System.Drawing.Point(255, 43);
            this.acNetmask.Margin = new System.Windows.Forms.Padding(4);
            this.acNetmask.MinimumSize = new System.Drawing.Size(87, 20);
            this.acNetmask.Name = "acNetmask";
            this.acNetmask.ReadOnly = false;
            this.acNetmask.Size = new System.Drawing.Size(111, 20);
            this.acNetmask.TabIndex = 5;
            this.acNetmask.Text = "...";
            this.acNetmask.TextChanged += new System.EventHandler(this.acIpAddress_TextChanged);
            // 
            // lGateway
            // 
            this.lGateway.AutoSize = true;
            this.lGateway.Location = new System.Drawing.Point(200, 72);
            this.lGateway.Name = "lGateway";
            this.lGateway.Size = new System.Drawing.Size(49, 13);
            this.lGateway.TabIndex = 3;
            this.lGateway.Text = "Gateway";
            this.lGateway.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lNetMask
            // 
            this.lNetMask.AutoSize = true;
            this.lNetMask.Location = new System.Drawing.Point(200, 46);
            this.lNetMask.Name = "lNetMask";
            this.lNetMask.Size = new System.Drawing.Size(49, 13);
            this.lNetMask.TabIndex = 2;
            this.lNetMask.Text = "Netmask";
            this.lNetMask.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lIpAddress
            // 
            this.lIpAddress.AutoSize = true;
            this.lIpAddress.Location = new System.Drawing.Point(191, 20);
            this.lIpAddress.Name = "lIpAddress";
            this.lIpAddress.Size = new System.Drawing.Size(58, 13);
            this.lIpAddress.TabIndex = 4;
            this.lIpAddress.Text = "IP Address";
            this.lIpAddress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbIPAddress
            // 
            this.tbIPAddress.BackColor = System.Drawing.Color.White;
            this.tbIPAddress.Location = new System.Drawing.Point(254, 17);
            this.tbIPAddress.Name = "tbIPAddress";
            this.tbIPAddress.ReadOnly = true;
            this.tbIPAddress.Size = new System.Drawing.Size(111, 20);
            this.tbIPAddress.TabIndex = 4;
            // 
            // acIpAddress
            // 
            this.acIpAddress.AllowInternalTab = false;
            this.acIpAddress.AutoHeight = true;
            this.acIpAddress.BackColor = System.Drawing.SystemColors.Window;
            this.acIpAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.acIpAddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.acIpAddress.Enabled = false;
            this.acIpAddress.Location = new System.Drawing.Point(254, 17);
            this.acIpAddress.Margin = new System.Windows.Forms.Padding(4);
            this.acIpAddress.MinimumSize = new System.Drawing.Size(87, 20);
            this.acIpAddress.Name = "acIpAddress";
            this.acIpAddress.ReadOnly = false;
            this.acIpAddress.Size = new System.Drawing.Size(111, 20);
            this.acIpAddress.TabIndex = 3;
            this.acIpAddress.Text = "...";
            this.acIpAddress.TextChanged += new System.EventHandler(this.acIpAddress_TextChanged);
            this.acIpAddress.Click += new System.EventHandler(this.acIpAddress_Click);
            // 
            // gbVlan
            // 
            this.gbVlan.Controls.Add(this.lTags);
            this.gbVlan.Controls.Add(this.cbOtherVLAN);
            this.gbVlan.Controls.Add(this.cbNTP_VLAN);
            this.gbVlan.Controls.Add(this.cbPTP_VLAN);
            this.gbVlan.Controls.Add(this.cbBlockVlanZero);
            this.gbVlan.Controls.Add(this.nudVlanPriority);
            this.gbVlan.Controls.Add(this.nudVlanID);
            this.gbVlan.Controls.Add(this.cbVlanEnable);
            this.gbVlan.Controls.Add(this.lVlanPriority);
            this.gbVlan.Controls.Add(this.lVlanId);
            this.gbVlan.Location = new System.Drawing.Point(3, 132);
            this.gbVlan.Name = "gbVlan";
            this.gbVlan.Size = new System.Drawing.Size(391, 95);
            this.gbVlan.TabIndex = 1;
            this.gbVlan.TabStop = false;
            this.gbVlan.Text = "VLAN";
            // 
            // lTags
            // 
            this.lTags.AutoSize = true;
            this.lTags.Location = new System.Drawing.Point(173, 18);
            this.lTags.Name = "lTags";
            this.lTags.Size = new System.Drawing.Size(77, 13);
            this.lTags.TabIndex = 7;
            this.lTags.Text = "Tagged Traffic";
            // 
            // cbOtherVLAN
            // 
            this.cbOtherVLAN.AutoSize = true;
            this.cbOtherVLAN.Location = new System.Drawing.Point(255, 67);
            this.cbOtherVLAN.Name = "cbOtherVLAN";
            this.cbOtherVLAN.Size = new System.Drawing.Size(52, 17);
            this.cbOtherVLAN.TabIndex = 6;
            this.cbOtherVLAN.Text = "Other";
            this.cbOtherVLAN.UseVisualStyleBackColor = true;
            this.cbOtherVLAN.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbNTP_VLAN
            // 
            this.cbNTP_VLAN.AutoSize = true;
            this.cbNTP_VLAN.Location = new System.Drawing.Point(255, 42);
            this.cbNTP_VLAN.Name = "cbNTP_VLAN";
            this.cbNTP_VLAN.Size = new System.Drawing.Size(48, 17);
            this.cbNTP_VLAN.TabIndex = 5;
            this.cbNTP_VLAN.Text = "NTP";
            this.cbNTP_VLAN.UseVisualStyleBackColor = true;
            this.cbNTP_VLAN.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbPTP_VLAN
            // 
            this.cbPTP_VLAN.AutoSize = true;
            this.cbPTP_VLAN.Location = new System.Drawing.Point(255, 17);
            this.cbPTP_VLAN.Name = "cbPTP_VLAN";
            this.cbPTP_VLAN.Size = new System.Drawing.Size(47, 17);
            this.cbPTP_VLAN.TabIndex = 4;
            this.cbPTP_VLAN.Text = "PTP";
            this.cbPTP_VLAN.UseVisualStyleBackColor = true;
            this.cbPTP_VLAN.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBlockVlanZero
            // 
            this.cbBlockVlanZero.AutoSize = true;
            this.cbBlockVlanZero.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbBlockVlanZero.Location = new System.Drawing.Point(14, 72);
            this.cbBlockVlanZero.Name = "cbBlockVlanZero";
            this.cbBlockVlanZero.Size = new System.Drawing.Size(93, 17);
            this.cbBlockVlanZero.TabIndex = 3;
            this.cbBlockVlanZero.Text = "Block zero ID ";
            this.cbBlockVlanZero.UseVisualStyleBackColor = true;
            this.cbBlockVlanZero.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // nudVlanPriority
            // 
            this.nudVlanPriority.Location = new System.Drawing.Point(92, 44);
            this.nudVlanPriority.Maximum = new decimal(new int[] {
            7,
            0,
            0,
            0});
            this.nudVlanPriority.Name = "nudVlanPriority";
            this.nudVlanPriority.Size = new System.Drawing.Size(60, 20);
            this.nudVlanPriority.TabIndex = 2;
            this.nudVlanPriority.ValueChanged += new System.EventHandler(this.nudValueChanged);
            // 
            // nudVlanID
            // 
            this.nudVlanID.Location = new System.Drawing.Point(92, 18);
            this.nudVlanID.Maximum = new decimal(new int[] {
            4095,
            0,
            0,
            0});
            this.nudVlanID.Name = "nudVlanID";
            this.nudVlanID.Size = new System.Drawing.Size(60, 20);
            this.nudVlanID.TabIndex = 1;
            this.nudVlanID.ValueChanged += new System.EventHandler(this.nudValueChanged);
            // 
            // cbVlanEnable
            // 
            this.cbVlanEnable.AutoSize = true;
            this.cbVlanEnable.Checked = true;
            this.cbVlanEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbVlanEnable.Location = new System.Drawing.Point(326, 13);
            this.cbVlanEnable.Name = "cbVlanEnable";
            this.cbVlanEnable.Size = new System.Drawing.Size(59, 17);
            this.cbVlanEnable.TabIndex = 0;
            this.cbVlanEnable.Text = "Enable";
            this.cbVlanEnable.UseVisualStyleBackColor = true;
            this.cbVlanEnable.CheckedChanged += new System.EventHandler(this.cbVlanEnable_CheckedChanged);
            // 
            // lVlanPriority
            // 
            this.lVlanPriority.AutoSize = true;
            this.lVlanPriority.Location = new System.Drawing.Point(47, 47);
            this.lVlanPriority.Name = "lVlanPriority";
            this.lVlanPriority.Size = new System.Drawing.Size(38, 13);
            this.lVlanPriority.TabIndex = 2;
            this.lVlanPriority.Text = "Priority";
            this.lVlanPriority.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lVlanId
            // 
            this.lVlanId.AutoSize = true;
            this.lVlanId.Location = new System.Drawing.Point(68, 21);
            this.lVlanId.Name = "lVlanId";
            this.lVlanId.Size = new System.Drawing.Size(18, 13);
            this.lVlanId.TabIndex = 1;
            this.lVlanId.Text = "ID";
            this.lVlanId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gbRedundancy
            // 
            this.gbRedundancy.AutoSize = true;
            this.gbRedundancy.Controls.Add(this.label1);
            this.gbRedundancy.Controls.Add(this.cbRedundancy);
            this.gbRedundancy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbRedundancy.Location = new System.Drawing.Point(3, 233);
            this.gbRedundancy.Name = "gbRedundancy";
            this.gbRedundancy.Size = new System.Drawing.Size(391, 57);
            this.gbRedundancy.TabIndex = 4;
            this.gbRedundancy.TabStop = false;
            this.gbRedundancy.Text = "Redundancy";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(42, 21);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Protocol";
            // 
            // cbRedundancy
            // 
            this.cbRedundancy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRedundancy.FormattingEnabled = true;
            this.cbRedundancy.Items.AddRange(new object[] {
            "None",
            "High-availability Seamless Redundancy (HSR)",
            "Parallel Redundancy Protocol (PRP)"});
            this.cbRedundancy.Location = new System.Drawing.Point(92, 18);
            this.cbRedundancy.Margin = new System.Windows.Forms.Padding(2);
            this.cbRedundancy.Name = "cbRedundancy";
            this.cbRedundancy.Size = new System.Drawing.Size(274, 21);
            this.cbRedundancy.TabIndex = 0;
            this.cbRedundancy.SelectedIndexChanged += new System.EventHandler(this.cbRedundancy_SelectedIndexChanged);
            // 
            // gbSFP
            // 
            this.gbSFP.AutoSize = true;
            this.gbSFP.Controls.Add(this.tableLayoutPanel1);
            this.gbSFP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbSFP.Location = new System.Drawing.Point(3, 296);
            this.gbSFP.Name = "gbSFP";
            this.gbSFP.Size = new System.Drawing.Size(391, 54);
            this.gbSFP.TabIndex = 5;
            this.gbSFP.TabStop = false;
            this.gbSFP.Text = "SFP";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 75F));
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lSFPEth1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lSFPEth2, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(385, 35);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(55, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "ETH 1";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(55, 19);
            this.label3.Margin = new System.Windows.Forms.Padding(3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "ETH 2";
            // 
            // lSFPEth1
            // 
            this.lSFPEth1.AutoSize = true;
            this.lSFPEth1.Location = new System.Drawing.Point(99, 3);
            this.lSFPEth1.Name = "lSFPEth1";
            this.lSFPEth1.Size = new System.Drawing.Size(53, 13);
            this.lSFPEth1.TabIndex = 2;
            this.lSFPEth1.Text = "Not Fitted";
            // 
            // lSFPEth2
            // 
            this.lSFPEth2.AutoSize = true;
            this.lSFPEth2.Location = new System.Drawing.Point(99, 19);
            this.lSFPEth2.Margin = new System.Windows.Forms.Padding(3);
            this.lSFPEth2.Name = "lSFPEth2";
            this.lSFPEth2.Size = new System.Drawing.Size(53, 13);
            this.lSFPEth2.TabIndex = 3;
            this.lSFPEth2.Text = "Not Fitted";
            // 
            // gbEthernet
            // 
            this.gbEthernet.AutoSize = true;
            this.gbEthernet.Controls.Add(this.lLinkSettings);
            this.gbEthernet.Controls.Add(this.cbLinkSettings);
            this.gbEthernet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbEthernet.Location = new System.Drawing.Point(400, 3);
            this.gbEthernet.Name = "gbEthernet";
            this.gbEthernet.Size = new System.Drawing.Size(237, 57);
            this.gbEthernet.TabIndex = 2;
            this.gbEthernet.TabStop = false;
            this.gbEthernet.Text = "Ethernet";
            // 
            // lLinkSettings
            // 
            this.lLinkSettings.AutoSize = true;
            this.lLinkSettings.Location = new System.Drawing.Point(17, 22);
            this.lLinkSettings.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lLinkSettings.Name = "lLinkSettings";
            this.lLinkSettings.Size = new System.Drawing.Size(68, 13);
            this.lLinkSettings.TabIndex = 1;
            this.lLinkSettings.Text = "Link Settings";
            // 
            // cbLinkSettings
            // 
            this.cbLinkSettings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLinkSettings.FormattingEnabled = true;
            this.cbLinkSettings.Items.AddRange(new object[] {
            "Auto",
            "10Mbps + Half Duplex",
            "10Mbps + Full Duplex",
            "100Mbps + Half Duplex",
            "100Mbps + Full Duplex"});
            this.cbLinkSettings.Location = new System.Drawing.Point(92, 18);
            this.cbLinkSettings.Margin = new System.Windows.Forms.Padding(2);
            this.cbLinkSettings.Name = "cbLinkSettings";
            this.cbLinkSettings.Size = new System.Drawing.Size(140, 21);
            this.cbLinkSettings.TabIndex = 0;
            this.cbLinkSettings.SelectedIndexChanged += new System.EventHandler(this.cbLinkSettings_SelectedIndexChanged);
            // 
            // BasicTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "BasicTab";
            this.Size = new System.Drawing.Size(397, 380);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.gbIPv4.ResumeLayout(false);
            this.gbIPv4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDhcpRetries)).EndInit();
            this.gbVlan.ResumeLayout(false);
            this.gbVlan.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudVlanPriority)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudVlanID)).EndInit();
            this.gbRedundancy.ResumeLayout(false);
            this.gbRedundancy.PerformLayout();
            this.gbSFP.ResumeLayout(false);
            this.gbSFP.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.gbEthernet.ResumeLayout(false);
            this.gbEthernet.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbIPv4;
        private IPAddressControlLib.IPAddressControl acGateway;
        private IPAddressControlLib.IPAddressControl acNetmask;
        private IPAddressControlLib.IPAddressControl acIpAddress;
        private System.Windows.Forms.Label lGateway;
        private System.Windows.Forms.Label lNetMask;
        private System.Windows.Forms.Label lIpAddress;

        private System.Windows.Forms.GroupBox gbVlan;
        private System.Windows.Forms.CheckBox cbOtherVLAN;
        private System.Windows.Forms.CheckBox cbNTP_VLAN;
        private System.Windows.Forms.CheckBox cbPTP_VLAN;
        private System.Windows.Forms.CheckBox cbBlockVlanZero;
        private System.Windows.Forms.NumericUpDown nudVlanPriority;
        private System.Windows.Forms.NumericUpDown nudVlanID;
        private System.Windows.Forms.CheckBox cbVlanEnable;
        private System.Windows.Forms.Label lVlanPriority;
        private System.Windows.Forms.Label lVlanId;
        private System.Windows.Forms.Label lDhcpRetries;
        private System.Windows.Forms.NumericUpDown nudDhcpRetries;
        private System.Windows.Forms.TextBox tbIPAddress;
        private System.Windows.Forms.Label lHostname;
        private System.Windows.Forms.TextBox tbHostname;
        private System.Windows.Forms.RadioButton rbLinkLocal;
        private System.Windows.Forms.RadioButton rbDHCP;
        private System.Windows.Forms.RadioButton rbStatic;
        private System.Windows.Forms.Label lMethod;
        private System.Windows.Forms.Label lTags;
        private System.Windows.Forms.GroupBox gbEthernet;
        private System.Windows.Forms.ComboBox cbLinkSettings;
        private System.Windows.Forms.Label lLinkSettings;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.GroupBox gbRedundancy;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbRedundancy;
        private System.Windows.Forms.GroupBox gbSFP;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lSFPEth1;
        private System.Windows.Forms.Label lSFPEth2;
    }
}
