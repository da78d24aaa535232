/*
 * Edits PTP settings with an enable checkbox, a group of profile buttons, and radio buttons that
 * choose which of four child panels fills MyPanel. The constructor builds every panel once,
 * choosing the TLV panel's type by the system protocol version, and registers them as sub-tabs
 * that receive the same configuration and change callback. Visibility of the radio buttons and
 * profile group comes from update_radio_buttons, which reads isEnabled and each panel's Enabled
 * flag. SetUnicastSlave, AdvancedOptions and the enable checkbox handler call it after changing
 * those values. Profile buttons route through SetProfile, which switches to the config view before
 * applying the profile.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    class PtpTab : UserTabControl
    {
        /// <summary>
        /// Child panels built once in the constructor; rb_CheckedChanged places one of them at a
        /// time into MyPanel.
        /// </summary>
        private PtpPanelView panelView;
		private PtpPanelConfig panelConfig;
		/// <summary>
		/// Declared as the base type because it holds either a PtpPanelC37238Slave or a
		/// PtpPanelTlvs.
		/// </summary>
		private UserTabControl panelTLVs;
		private PtpPanelTelecom panelTelecom;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox cbEnablePTP;
		private System.Windows.Forms.Panel MyPanel;
		private System.Windows.Forms.RadioButton rbConfig;
		private System.Windows.Forms.RadioButton rbview;
		private System.Windows.Forms.RadioButton rbTLV;
		private System.Windows.Forms.GroupBox gbProfiles;
		private System.Windows.Forms.Button btnProfilePower;
		private System.Windows.Forms.Button btnProfileE2E;
		private System.Windows.Forms.Button btnProfileP2P;
        private System.Windows.Forms.Button btnProfileTelecom;
		private System.Windows.Forms.RadioButton rbTelecom;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panelSections;

        public PtpTab(string name, KAV.KavSet config, UserTabControl.HasChanged changed)
			: base(config)
        {
            this.InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;
            this.Enabled = false;
			// isEnabled stays false until SetEnablePTP or the checkbox handler sets it, which
			// keeps the section buttons and profiles hidden.
			isEnabled = false;
			MyTabPage = new TabPage(PanelName);
            MyTabPage.Controls.Add(this);

            panelView = new PtpPanelView("view", config, changed);
			panelConfig = new PtpPanelConfig("config", config, changed);
			// Protocol version 1 puts the C37.238 slave panel in the TLV slot and disables rbview,
			// which update_radio_buttons then keeps hidden.
			if (configNew["system.protocol_version"].UInt32 == 1)
			{
				panelTLVs = new PtpPanelC37238Slave("config", config, changed);
				rbview.Enabled = false;
			}
			else
			{
				panelTLVs = new PtpPanelTlvs("config", config, changed);
			}
			panelTelecom = new PtpPanelTelecom("telecom", config, changed);

			//Next we always have its config tab available
			// add .. it normally never goes away
			MyPanel.Controls.Add(panelConfig);

            MySubTabs.Add(panelView);
			MySubTabs.Add(panelConfig);
            MySubTabs.Add(panelTelecom);
			MySubTabs.Add(panelTLVs);

			// The enable element controls MyPanel and gbProfiles as a group together with the
			// checkbox.
			MyStaticElements.Add("cbEnablePTP", new UserElement(SetEnablePTP, GetBool, new[] { "ptp.enable" }, new[] { "PTP Enable" }, cbEnablePTP, MyPanel, gbProfiles));
            // Has no setter, fetcher or display name, and only ties ptp.telecom_slave to the
            // Telecom profile button.
            MyStaticElements.Add("btnTelecom", new UserElement((UserTabControl.NewDispatcher)null, (UserTabControl.NewFetcher)null, new[] { "ptp.telecom_slave" }, (string[])null, btnProfileTelecom));
        }
		/// <summary>
		/// Refreshing afterwards makes rbTelecom follow panelTelecom.Enabled.
		/// </summary>
		public void SetUnicastSlave(bool value)
		{
			panelTelecom.Enabled = value;
			update_radio_buttons();
		}
		public void SetEnablePTP(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
		{
			System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox)me.Controls.First();
			// Reads the checkbox before SetGroupedBool applies NewData.
			isEnabled = cb.Checked;
			base.SetGroupedBool(me, NewData, UpdateOnly);
		}
		public override void AdvancedOptions(bool enable)
		{
			base.AdvancedOptions(enable);
			//pass advanced to all child tabs
			panelConfig.AdvancedOptions(enable);
			// The TLV panel is enabled only in advanced mode, and rbTLV's visibility follows it.
			panelTLVs.Enabled = enable;
			panelTLVs.AdvancedOptions(enable);

			// Checking rbConfig makes rb_CheckedChanged swap in the config panel, so the TLV panel
			// does not stay displayed.
			if (MyPanel.Controls.Contains(panelTLVs))
			{
				rbConfig.Checked = true;
			}
			//show/hide the section tabs
			update_radio_buttons();
		}
        private void SetProfile(string profile)
        {
            // Ensures the config panel is showing before the profile is applied to it.
            if (!rbConfig.Checked)
            {
                rbConfig.Checked = true;
            }
			panelConfig.SetProfile(profile);
			// Cast to whichever TLV panel type the constructor built.
			if (panelTLVs is PtpPanelC37238Slave)
			{
				(panelTLVs as PtpPanelC37238Slave).SetProfile(profile);
			}
			else if (panelTLVs is PtpPanelTlvs)
			{
				(panelTLVs as PtpPanelTlvs).SetProfile(profile);
			}
        }

        private void btnProfileP2P_Click(object sender, EventArgs e)
        {
            SetProfile("default_p2p");
        }

        private void btnProfileE2E_Click(object sender, EventArgs e)
        {
            SetProfile("default_e2e");
        }

        private void btnProfilePower_Click(object sender, EventArgs e)
        {
            SetProfile("power");
        }

		private void btnTelecomProfile_Click(object sender, EventArgs e)
		{
			SetProfile("telecom");
		}

		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			//clear the panel and add what radio button said
			MyPanel.Controls.Clear();
			// The button being unchecked also raises this event; that call fails the test and only
			// clears. An unlisted name returns and leaves MyPanel empty.
			if (sender is System.Windows.Forms.RadioButton && ((System.Windows.Forms.RadioButton)sender).Checked)
			{
				switch (((System.Windows.Forms.RadioButton)sender).Name)
				{
					default:
						return;
					case "rbConfig":
						MyPanel.Controls.Add(panelConfig);
						break;
					case "rbview":
						MyPanel.Controls.Add(panelView);
						break;
					case "rbTLV":
						MyPanel.Controls.Add(panelTLVs);
						break;
					case "rbTelecom":
						MyPanel.Controls.Add(panelTelecom);
						break;
				}
			}
		}

		public void update_radio_buttons()
		{
			//this is only visible if enabled
			rbConfig.Visible = isEnabled;
			//only visible if the status view is enabled
			rbview.Visible = isEnabled & rbview.Enabled;
			//only visible if panel is enabled
			rbTLV.Visible = isEnabled & panelTLVs.Enabled;
			rbTelecom.Visible = isEnabled & panelTelecom.Enabled;
            gbProfiles.Visible = isEnabled;
        }

		private void cbEnable_CheckedChanged(object sender, EventArgs e)
		{
			System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox)sender;
			// Must be set before update_radio_buttons, which reads it.
			isEnabled = cb.Checked;

			//update any radio buttons
			update_radio_buttons();

			//Update any dependant tabs
            if (this.MyEnableCheck != null)
            {
                //tell others tabs of grouped change - who are expecting this unit tab to control
                //their functionality
                this.MyEnableCheck();
            }

            //then handle base grouped control
            base.cbGrouped_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.gbProfiles = new System.Windows.Forms.GroupBox();
			this.btnProfileTelecom = new System.Windows.Forms.Button();
			this.btnProfilePower = new System.Windows.Forms.Button();
			this.btnProfileE2E = new System.Windows.Forms.Button();
			this.btnProfileP2P = new System.Windows.Forms.Button();
			this.cbEnablePTP = new System.Windows.Forms.CheckBox();
			this.MyPanel = new System.Windows.Forms.Panel();
			this.rbConfig = new System.Windows.Forms.RadioButton();
			this.rbTelecom = new System.Windows.Forms.RadioButton();
			this.rbTLV = new System.Windows.Forms.RadioButton();
			this.rbview = new System.Windows.Forms.RadioButton();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.panelSections = new System.Windows.Forms.Panel();
			this.gbProfiles.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.panelSections.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbProfiles
			// 
			this.gbProfiles.Controls.Add(this.btnProfileTelecom);
			this.gbProfiles.Controls.Add(this.btnProfilePower);
			this.gbProfiles.Controls.Add(this.btnProfileE2E);
			this.gbProfiles.Controls.Add(this.btnProfileP2P);
			this.gbProfiles.Location = new System.Drawing.Point(305, 241);
			this.gbProfiles.Name = "gbProfiles";
			this.gbProfiles.Size = new System.Drawing.Size(88, 134);
			this.gbProfiles.TabIndex = 1;
			this.gbProfiles.TabStop = false;
			this.gbProfiles.Text = "Profiles";
			// 
			// btnProfileTelecom
			// 
			this.btnProfileTelecom.Location = new System.Drawing.Point(7, 102);
			this.btnProfileTelecom.Name = "btnProfileTelecom";
			this.btnProfileTelecom.Size = new System.Drawing.Size(75, 23);
			this.btnProfileTelecom.TabIndex = 3;
			this.btnProfileTelecom.Text = "Telecom";
			this.btnProfileTelecom.UseVisualStyleBackColor = true;
			this.btnProfileTelecom.Click += new System.EventHandler(this.btnTelecomProfile_Click);
			// 
			// btnProfilePower
			// 
			this.btnProfilePower.Location = new System.Drawing.Point(7, 73);
			this.btnProfilePower.Name = "btnProfilePower";
			this.btnProfilePower.Size = new System.Drawing.Size(75, 23);
			this.btnProfilePower.TabIndex = 2;
			this.btnProfilePower.Text = "Power";
			this.btnProfilePower.UseVisualStyleBackColor = true;
			this.btnProfilePower.Click += new System.EventHandler(this.btnProfilePower_Click);
			// 
			// btnProfileE2E
			// 
			this.btnProfileE2E.Location = new System.Drawing.Point(7, 46);
			this.btnProfileE2E.Name = "btnProfileE2E";
			this.btnProfileE2E.Size = new System.Drawing.Size(75, 23);
			this.btnProfileE2E.TabIndex = 1;
			this.btnProfileE2E.Text = "E2E";
			this.btnProfileE2E.UseVisualStyleBackColor = true;
			this.btnProfileE2E.Click += new System.EventHandler(this.btnProfileE2E_Click);
			// 
			// btnProfileP2P
			// 
			this.btnProfileP2P.Location = new System.Drawing.Point(6, 19);
			this.btnProfileP2P.Name = "btnProfileP2P";
			this.btnProfileP2P.Size = new System.Drawing.Size(75, 23);
			this.btnProfileP2P.TabIndex = 0;
			this.btnProfileP2P.Text = "P2P";
			this.btnProfileP2P.UseVisualStyleBackColor = true;
			this.btnProfileP2P.Click += new System.EventHandler(this.btnProfileP2P_Click);
			// 
			// cbEnablePTP
			// 
			this.cbEnablePTP.AutoSize = true;
			this.cbEnablePTP.Checked = true;
			this.cbEnablePTP.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbEnablePTP.Location = new System.Drawing.Point(313, 5);
			this.cbEnablePTP.Name = "cbEnablePTP";
			this.cbEnablePTP.Size = new System.Drawing.Size(59, 17);
			this.cbEnablePTP.TabIndex = 0;
			this.cbEnablePTP.Text = "Enable";
			this.cbEnablePTP.UseVisualStyleBackColor = true;
			this.cbEnablePTP.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
			// 
			// MyPanel
			// 
			this.MyPanel.AutoSize = true;
			this.MyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MyPanel.Location = new System.Drawing.Point(0, 0);
			this.MyPanel.Name = "MyPanel";
			this.MyPanel.Size = new System.Drawing.Size(397, 380);
			this.MyPanel.TabIndex = 2;
			// 
			// rbConfig
			// 
			this.rbConfig.AutoSize = true;
			this.rbConfig.Checked = true;
			this.rbConfig.Location = new System.Drawing.Point(9, 3);
			this.rbConfig.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
			this.rbConfig.Name = "rbConfig";
			this.rbConfig.Size = new System.Drawing.Size(55, 17);
			this.rbConfig.TabIndex = 0;
			this.rbConfig.TabStop = true;
			this.rbConfig.Text = "Config";
			this.rbConfig.UseVisualStyleBackColor = true;
			this.rbConfig.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbTelecom
			// 
			this.rbTelecom.AutoSize = true;
			this.rbTelecom.Location = new System.Drawing.Point(9, 49);
			this.rbTelecom.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
			this.rbTelecom.Name = "rbTelecom";
			this.rbTelecom.Size = new System.Drawing.Size(62, 17);
			this.rbTelecom.TabIndex = 1;
			this.rbTelecom.Text = "Masters";
			this.rbTelecom.UseVisualStyleBackColor = true;
			this.rbTelecom.Visible = false;
			this.rbTelecom.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbTLV
			// 
			this.rbTLV.AutoSize = true;
			this.rbTLV.Location = new System.Drawing.Point(9, 26);
			this.rbTLV.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
			this.rbTLV.Name = "rbTLV";
			this.rbTLV.Size = new System.Drawing.Size(78, 17);
			this.rbTLV.TabIndex = 2;
			this.rbTLV.Text = "TLV Config";
			this.rbTLV.UseVisualStyleBackColor = true;
			this.rbTLV.Visible = false;
			this.rbTLV.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbview
			// 
			this.rbview.AutoSize = true;
			this.rbview.Location = new System.Drawing.Point(9, 72);
			this.rbview.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
			this.rbview.Name = "rbview";
			this.rbview.Size = new System.Drawing.Size(55, 17);
			this.rbview.TabIndex = 3;
			this.rbview.Text = "Status";
			this.rbview.UseVisualStyleBackColor = true;
			this.rbview.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.rbConfig);
			this.flowLayoutPanel1.Controls.Add(this.rbTLV);
			this.flowLayoutPanel1.Controls.Add(this.rbTelecom);
			this.flowLayoutPanel1.Controls.Add(this.rbview);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(88, 114);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// panelSections
			// 
			this.panelSections.Controls.Add(this.flowLayoutPanel1);
			this.panelSections.Location = new System.Drawing.Point(305, 28);
			this.panelSections.Name = "panelSections";
			this.panelSections.Size = new System.Drawing.Size(88, 114);
			this.panelSections.TabIndex = 1;
			// 
			// PtpTab
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panelSections);
			this.Controls.Add(this.gbProfiles);
			this.Controls.Add(this.cbEnablePTP);
			this.Controls.Add(this.MyPanel);
			this.Name = "PtpTab";
			this.Size = new System.Drawing.Size(397, 380);
			this.gbProfiles.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.panelSections.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion
    }
}
