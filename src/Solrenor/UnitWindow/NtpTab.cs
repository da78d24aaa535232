/*
 * Builds an NTP settings tab that hosts a server panel and, when it can be shown, a client panel
 * inside a fill-docked panel. The constructor creates both sub-panels and registers them as
 * sub-tabs, or else drops the client panel and adds its broadcast key prefix to PrintExclude. An
 * Enable checkbox bound to "ntp.enable" tracks the enabled state. While that box is checked and a
 * client panel exists, Server/Client radio buttons are shown, and checking one swaps which
 * sub-panel fills the area.
 */
namespace Solrenor.UnitWindow
{
    using KAV;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    
    class NtpTab : UserTabControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbEnableNTP;
        private System.Windows.Forms.Panel MyPanel;
        private System.Windows.Forms.RadioButton rbClient;
        private System.Windows.Forms.RadioButton rbServer;
        private NtpPanelServer panelServer;
        private NtpPanelClient panelClient;
        /// <summary>
        /// Returns the same key the Enable checkbox is bound to.
        /// </summary>
        internal override string CanBeVisableString { get { return "ntp.enable"; } }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbEnableNTP = new System.Windows.Forms.CheckBox();
            this.MyPanel = new System.Windows.Forms.Panel();
            this.rbServer = new System.Windows.Forms.RadioButton();
            this.rbClient = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // cbEnableNTP
            // 
            this.cbEnableNTP.AutoSize = true;
            this.cbEnableNTP.BackColor = System.Drawing.Color.White;
            this.cbEnableNTP.Checked = true;
            this.cbEnableNTP.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEnableNTP.Location = new System.Drawing.Point(313, 5);
            this.cbEnableNTP.Name = "cbEnableNTP";
            this.cbEnableNTP.Size = new System.Drawing.Size(59, 17);
            this.cbEnableNTP.TabIndex = 0;
            this.cbEnableNTP.Text = "Enable";
            this.cbEnableNTP.UseVisualStyleBackColor = false;
            this.cbEnableNTP.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
            // 
            // MyPanel
            // 
            this.MyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MyPanel.Location = new System.Drawing.Point(0, 0);
            this.MyPanel.Name = "MyPanel";
            this.MyPanel.Size = new System.Drawing.Size(397, 380);
            this.MyPanel.TabIndex = 1;
            // 
            // rbServer
            // 
            this.rbServer.AutoSize = true;
            this.rbServer.Checked = true;
            this.rbServer.Location = new System.Drawing.Point(313, 28);
            this.rbServer.Name = "rbServer";
            this.rbServer.Size = new System.Drawing.Size(56, 17);
            this.rbServer.TabIndex = 4;
            this.rbServer.TabStop = true;
            this.rbServer.Text = "Server";
            this.rbServer.UseVisualStyleBackColor = true;
            this.rbServer.Visible = false;
            this.rbServer.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbClient
            // 
            this.rbClient.AutoSize = true;
            this.rbClient.Location = new System.Drawing.Point(313, 51);
            this.rbClient.Name = "rbClient";
            this.rbClient.Size = new System.Drawing.Size(89, 17);
            this.rbClient.TabIndex = 5;
            this.rbClient.Text = "Client (SNTP)";
            this.rbClient.UseVisualStyleBackColor = true;
            this.rbClient.Visible = false;
            this.rbClient.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // NtpTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.rbServer);
            this.Controls.Add(this.rbClient);
            this.Controls.Add(this.cbEnableNTP);
            this.Controls.Add(this.MyPanel);
            this.Name = "NtpTab";
            this.Size = new System.Drawing.Size(397, 380);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public NtpTab(string name, KavSet config, HasChanged changed)
            : base(config)
        {
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;
            // The tab starts disabled with isEnabled false, so the radio buttons stay hidden until
            // the Enable checkbox is turned on.
            Enabled = false;
            isEnabled = false;

            MyTabPage = new TabPage(PanelName);
            MyTabPage.Controls.Add(this);

            panelServer = new NtpPanelServer(name, config, changed);
            panelClient = new NtpPanelClient(name, config, changed);

            // Only the server panel is placed at first, which matches rbServer being checked by
            // default in InitializeComponent.
            MyPanel.Controls.Add(panelServer);
            MySubTabs.Add(panelServer);
            if (panelClient.CanShow())
            {
                MySubTabs.Add(panelClient);
                panelClient.Enabled = true;
            }
            else
            {
                // When the client panel cannot be shown, its broadcast keys are excluded and the
                // panel is disposed; the null reference is what later handlers test for.
                PrintExclude.Add("ntp.key.broadcast.");
                panelClient.Dispose();
                panelClient = null;
            }

            // Binds the checkbox and the whole content panel to the "ntp.enable" setting through
            // SetEnableNTP and GetBool.
            MyStaticElements.Add("cbEnableNTP", new UserElement(SetEnableNTP, GetBool, new string[] { "ntp.enable" }, new string[] { "NTP Enable" }, new Control[] { cbEnableNTP, MyPanel }));
        }

        public override bool CanShow()
        {
            return base.CanShow();
        }

        public void SetEnableNTP(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            CheckBox cb = (CheckBox)me.Controls.First();
            // Sets isEnabled from the checkbox before the grouped setter runs.
            isEnabled = cb.Checked;
            SetGroupedBool(me, NewData, UpdateOnly);
        }

        #region Event Handling

        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            // we should have two radio buttons: Client and Server
            // they should also be mutually exclusive. Corresponding with panelClient and panelServer
            MyPanel.Controls.Clear();
            // Every event clears the panel first; only a button that is now checked adds its panel
            // back, and an unknown name leaves the panel empty.
            if (sender is RadioButton)
            {
                RadioButton rb = (RadioButton)sender;
                if (rb.Checked)
                {
                    switch (rb.Name)
                    {
                        case "rbServer":
                            MyPanel.Controls.Add(panelServer);
                            break;
                        case "rbClient":
                            MyPanel.Controls.Add(panelClient);
                            break;
                    }
                }
            }
        }

        public override void AdvancedOptions(bool enable)
        {
            base.AdvancedOptions(enable);
            panelServer.AdvancedOptions(enable);
            if (panelClient != null)
            {
                panelClient.AdvancedOptions(enable);

                // If the client panel is on show, the selection is switched back to Server.
                if (MyPanel.Controls.Contains(panelClient))
                    rbServer.Checked = true; // clientpanel shown
                // Advanced mode controls the radio buttons only while NTP is enabled, so a
                // disabled tab keeps them hidden.
                if (isEnabled)
                {
                    rbClient.Visible = enable;
                    rbServer.Visible = enable;
                }
            }
        }

        private void cbEnable_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            isEnabled = cb.Checked;
            // Switching needs both panels, so the buttons stay hidden when panelClient is null.
            rbServer.Visible = cb.Checked && panelClient != null;
            rbClient.Visible = cb.Checked && panelClient != null;
            // The optional owner callback runs before the base grouped-checkbox handling.
            if (MyEnableCheck != null)
                MyEnableCheck();
            cbGrouped_CheckedChanged(sender, e);
        }

        #endregion

        }
    }
