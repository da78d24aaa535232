/*
 * Edits the PTP clock's domain, priorities and flags, and port 1's transport, delay mechanism and
 * logarithmic message intervals, each registered as a UserElement over its configuration variable.
 * SetProfile presets these fields through SetDefaults and Select, and each write is gated by
 * CanSet using the element's key. Checking Telecom slave, by hand or through the telecom profile,
 * walks up to the enclosing PtpTab and tells it to show its masters section; the same happens when
 * this panel gets a new parent.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using KAV;

namespace Solrenor.UnitWindow
{
  /// <summary>
  /// Config section of the PTP page: the clock's domain and priorities, the port's transport,
  /// delay mechanism and message intervals. A profile button fills these with the profile's
  /// values.
  /// </summary>
  class PtpPanelConfig : UserTabControl
  {
    private System.ComponentModel.IContainer components = null;

    public PtpPanelConfig(string name, KavSet config, HasChanged changed)
      : base(config)
    {
      InitializeComponent();

      MyName = name;
      MyChangeFunct = changed;

      MyTabPage = new TabPage(PanelName);
      MyTabPage.Controls.Add(this);

      // Intervals are log2 seconds.
      lcbAnnounceInterval.SetLogRange(-3, 4);
      // With bounds -7 and 4 the sync list spans 2^-7 = 1/128 s to 2^4 = 16 s; the delay request
      // list goes up to 2^5 = 32 s.
      lcbSyncInterval.SetLogRange(-7, 4);
      lcbPdelayInterval.SetLogRange(-7, 5);

      MyStaticElements.Add("nudDomain", new UserElement(SetNumeric, GetNumeric, new[] { "ptp.default.domain" }, new[] { "PTP Domain" }, nudDomain, lDomain));
      MyStaticElements.Add("nudPriority1", new UserElement(SetNumeric, GetNumeric, new[] { "ptp.default.priority_1" }, new[] { "PTP Priority 1" }, nudPriority1, lPriority1));
      MyStaticElements.Add("nudPriority2", new UserElement(SetNumeric, GetNumeric, new[] { "ptp.default.priority_2" }, new[] { "PTP Priority 2" }, nudPriority2, lPriority2));
      MyStaticElements.Add("cbTwoStep", new UserElement(SetBool, GetBool, new[] { "ptp.default.two_step" }, new[] { "PTP Two Step" }, cbTwoStep));
      MyStaticElements.Add("cbSlaveOnly", new UserElement(SetBool, GetBool, new[] { "ptp.default.slave_only" }, new[] { "PTP Slave Only" }, cbSlaveOnly));
      MyStaticElements.Add("cbTelecomSlave", new UserElement(SetBool, GetBool, new[] { "ptp.telecom_slave" }, new[] { "PTP Telecom Slave" }, cbTelecomSlave));
      // Transport 1 is Ethernet and 2 is UDP, delay mechanism 1 is E2E and 2 is P2P: both lists
      // are 1-based in the order of their items.
      MyStaticElements.Add("cbTransport", new UserElement(SetComboBoxInt, GetComboBoxInt, new[] { "ptp.port.transport.1" }, new[] { "PTP Transport" }, cbTransport, lTransport));
      MyStaticElements.Add("cbDelayMechanism", new UserElement(SetComboBoxInt, GetComboBoxInt, new[] { "ptp.port.delay_mechanism.1" }, new[] { "PTP Delay Mechanism" }, cbDelayMechanism, lDelayMechanism));
      MyStaticElements.Add("lcbAnnounceInterval", new UserElement(SetLogComboBox, GetLogComboBox, new[] { "ptp.port.log_announce_interval.1" }, new[] { "PTP Announce Interval" }, lcbAnnounceInterval, lAnnounceInterval));
      MyStaticElements.Add("lcbSyncInterval", new UserElement(SetLogComboBox, GetLogComboBox, new[] { "ptp.port.log_sync_interval.1" }, new[] { "PTP Sync Interval" }, lcbSyncInterval, lSyncInterval));
      MyStaticElements.Add("lcbPdelayInterval", new UserElement(SetLogComboBox, GetLogComboBox, new[] { "ptp.port.log_pdelay_req_interval.1" }, new[] { "PTP Delay Request Interval" }, lcbPdelayInterval, lPdelayInterval));
    }

    /// <summary>
    /// Fills the fields the profile fixes.
    /// </summary>
    public void SetProfile(string profile)
    {
      // Example: default_e2e sets domain 0, announce 1 (2 s), sync 0 and pdelay 0 (1 s each) and
      // selects E2E. The power profile keeps domain 0 but uses a 1 s announce, Ethernet and P2P.
      // Every case but telecom falls out of the switch and clears Telecom slave.
      switch (profile)
      {
        case "default_e2e":
          SetDefaults(0, 1, 0, 0);
          Select(cbDelayMechanism, 0);
          break;
        case "default_p2p":
          SetDefaults(0, 1, 0, 0);
          Select(cbDelayMechanism, 1);
          break;
        case "power":
          SetDefaults(0, 0, 0, 0);
          Select(cbTransport, 0);
          Select(cbDelayMechanism, 1);
          break;
        case "telecom":
          if (CanSet("nudDomain"))
            nudDomain.Value = 4;
          Select(cbTransport, 1);
          Select(cbDelayMechanism, 0);
          if (CanSet("cbTelecomSlave"))
            cbTelecomSlave.Checked = true;
          // The telecom profile leaves priorities and intervals alone and returns early, so the
          // box it just checked is not cleared below.
          return;
      }
      // An unknown profile name changes nothing but this box.
      if (CanSet("cbTelecomSlave"))
        cbTelecomSlave.Checked = false;
    }

    private void SetDefaults(int domain, int announce, int sync, int pdelay)
    {
      if (CanSet("nudDomain"))
        nudDomain.Value = domain;
      if (CanSet("lcbAnnounceInterval"))
        lcbAnnounceInterval.Value = announce;
      if (CanSet("lcbSyncInterval"))
        lcbSyncInterval.Value = sync;
      if (CanSet("lcbPdelayInterval"))
        lcbPdelayInterval.Value = pdelay;
    }

    /// <summary>
    /// CanSet is keyed by the control's Name, which matches the element key only because the
    /// designer names each combo as it is registered; renaming one would make the lookup use a key
    /// no element has.
    /// </summary>
    private void Select(ComboBox combo, int index)
    {
      if (CanSet(combo.Name))
        combo.SelectedIndex = index;
    }

    /// <summary>
    /// The masters section of the PTP page is shown while the port is a telecom slave.
    /// </summary>
    private void UpdateUnicastSlave()
    {
      // Walks up the parent chain to the nearest PtpTab; while the panel sits outside one, as
      // during construction when only its TabPage holds it, nothing happens.
      Control work = Parent;
      while ((work != null) && !(work is PtpTab))
        work = work.Parent;
      if (work != null)
        (work as PtpTab).SetUnicastSlave(cbTelecomSlave.Checked);
    }

    /// <summary>
    /// Pushes the current box state whenever this control's own parent changes.
    /// </summary>
    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      UpdateUnicastSlave();
    }

    /// <summary>
    /// Records the change through the shared handler first, then updates the masters section; the
    /// designer wires only this box to it, so it also runs when SetProfile sets Checked.
    /// </summary>
    private void cbTelecomSlave_CheckedChanged(object sender, EventArgs e)
    {
      cbCheckedChanged(sender, e);
      UpdateUnicastSlave();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.gbClock = new System.Windows.Forms.GroupBox();
      this.lDomain = new System.Windows.Forms.Label();
      this.nudDomain = new System.Windows.Forms.NumericUpDown();
      this.lPriority1 = new System.Windows.Forms.Label();
      this.nudPriority1 = new System.Windows.Forms.NumericUpDown();
      this.lPriority2 = new System.Windows.Forms.Label();
      this.nudPriority2 = new System.Windows.Forms.NumericUpDown();
      this.cbTwoStep = new System.Windows.Forms.CheckBox();
      this.cbSlaveOnly = new System.Windows.Forms.CheckBox();
      this.cbTelecomSlave = new System.Windows.Forms.CheckBox();
      this.gbPort = new System.Windows.Forms.GroupBox();
      this.lTransport = new System.Windows.Forms.Label();
      this.cbTransport = new System.Windows.Forms.ComboBox();
      this.lDelayMechanism = new System.Windows.Forms.Label();
      this.cbDelayMechanism = new System.Windows.Forms.ComboBox();
      this.lAnnounceInterval = new System.Windows.Forms.Label();
      this.lcbAnnounceInterval = new ValvaVia.Controls.LogComboBox();
      this.lSyncInterval = new System.Windows.Forms.Label();
      this.lcbSyncInterval = new ValvaVia.Controls.LogComboBox();
      this.lPdelayInterval = new System.Windows.Forms.Label();
      this.lcbPdelayInterval = new ValvaVia.Controls.LogComboBox();
      this.gbClock.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudDomain)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority2)).BeginInit();
      this.gbPort.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbClock
      // 
      this.gbClock.Controls.Add(this.lDomain);
      this.gbClock.Controls.Add(this.nudDomain);
      this.gbClock.Controls.Add(this.lPriority1);
      this.gbClock.Controls.Add(this.nudPriority1);
      this.gbClock.Controls.Add(this.lPriority2);
      this.gbClock.Controls.Add(this.nudPriority2);
      this.gbClock.Controls.Add(this.cbTwoStep);
      this.gbClock.Controls.Add(this.cbSlaveOnly);
      this.gbClock.Controls.Add(this.cbTelecomSlave);
      this.gbClock.Location = new System.Drawing.Point(4, 9);
      this.gbClock.Name = "gbClock";
      this.gbClock.Size = new System.Drawing.Size(291, 160);
      this.gbClock.TabIndex = 0;
      this.gbClock.TabStop = false;
      this.gbClock.Text = "Clock";
      // 
      // lDomain
      // 
      this.lDomain.AutoSize = true;
      this.lDomain.Location = new System.Drawing.Point(6, 22);
      this.lDomain.Name = "lDomain";
      this.lDomain.Text = "Domain";
      // 
      // nudDomain
      // 
      this.nudDomain.Location = new System.Drawing.Point(165, 20);
      this.nudDomain.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
      this.nudDomain.Name = "nudDomain";
      this.nudDomain.Size = new System.Drawing.Size(74, 20);
      this.nudDomain.TabIndex = 0;
      this.nudDomain.ValueChanged += new System.EventHandler(this.nudValueChanged);
      // 
      // lPriority1
      // 
      this.lPriority1.AutoSize = true;
      this.lPriority1.Location = new System.Drawing.Point(6, 48);
      this.lPriority1.Name = "lPriority1";
      this.lPriority1.Text = "Priority 1";
      // 
      // nudPriority1
      // 
      this.nudPriority1.Location = new System.Drawing.Point(165, 46);
      this.nudPriority1.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
      this.nudPriority1.Name = "nudPriority1";
      this.nudPriority1.Size = new System.Drawing.Size(74, 20);
      this.nudPriority1.TabIndex = 1;
      this.nudPriority1.ValueChanged += new System.EventHandler(this.nudValueChanged);
      // 
      // lPriority2
      // 
      this.lPriority2.AutoSize = true;
      this.lPriority2.Location = new System.Drawing.Point(6, 74);
      this.lPriority2.Name = "lPriority2";
      this.lPriority2.Text = "Priority 2";
      // 
      // nudPriority2
      // 
      this.nudPriority2.Location = new System.Drawing.Point(165, 72);
      this.nudPriority2.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
      this.nudPriority2.Name = "nudPriority2";
      this.nudPriority2.Size = new System.Drawing.Size(74, 20);
      this.nudPriority2.TabIndex = 2;
      this.nudPriority2.ValueChanged += new System.EventHandler(this.nudValueChanged);
      // 
      // cbTwoStep
      // 
      this.cbTwoStep.AutoSize = true;
      this.cbTwoStep.Location = new System.Drawing.Point(9, 98);
      this.cbTwoStep.Name = "cbTwoStep";
      this.cbTwoStep.TabIndex = 3;
      this.cbTwoStep.Text = "Two step";
      this.cbTwoStep.UseVisualStyleBackColor = true;
      this.cbTwoStep.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // cbSlaveOnly
      // 
      this.cbSlaveOnly.AutoSize = true;
      this.cbSlaveOnly.Location = new System.Drawing.Point(9, 119);
      this.cbSlaveOnly.Name = "cbSlaveOnly";
      this.cbSlaveOnly.TabIndex = 4;
      this.cbSlaveOnly.Text = "Slave only";
      this.cbSlaveOnly.UseVisualStyleBackColor = true;
      this.cbSlaveOnly.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // cbTelecomSlave
      // 
      this.cbTelecomSlave.AutoSize = true;
      this.cbTelecomSlave.Location = new System.Drawing.Point(9, 140);
      this.cbTelecomSlave.Name = "cbTelecomSlave";
      this.cbTelecomSlave.TabIndex = 5;
      this.cbTelecomSlave.Text = "Telecom (unicast) slave";
      this.cbTelecomSlave.UseVisualStyleBackColor = true;
      this.cbTelecomSlave.CheckedChanged += new System.EventHandler(this.cbTelecomSlave_CheckedChanged);
      // 
      // gbPort
      // 
      this.gbPort.Controls.Add(this.lTransport);
      this.gbPort.Controls.Add(this.cbTransport);
      this.gbPort.Controls.Add(this.lDelayMechanism);
      this.gbPort.Controls.Add(this.cbDelayMechanism);
      this.gbPort.Controls.Add(this.lAnnounceInterval);
      this.gbPort.Controls.Add(this.lcbAnnounceInterval);
      this.gbPort.Controls.Add(this.lSyncInterval);
      this.gbPort.Controls.Add(this.lcbSyncInterval);
      this.gbPort.Controls.Add(this.lPdelayInterval);
      this.gbPort.Controls.Add(this.lcbPdelayInterval);
      this.gbPort.Location = new System.Drawing.Point(4, 175);
      this.gbPort.Name = "gbPort";
      this.gbPort.Size = new System.Drawing.Size(291, 156);
      this.gbPort.TabIndex = 1;
      this.gbPort.TabStop = false;
      this.gbPort.Text = "Port";
      // 
      // lTransport
      // 
      this.lTransport.AutoSize = true;
      this.lTransport.Location = new System.Drawing.Point(6, 22);
      this.lTransport.Name = "lTransport";
      this.lTransport.Text = "Transport";
      // 
      // cbTransport
      // 
      this.cbTransport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbTransport.Items.AddRange(new object[] { "Ethernet (Layer 2)", "UDP (Layer 4)" });
      this.cbTransport.Location = new System.Drawing.Point(135, 19);
      this.cbTransport.Name = "cbTransport";
      this.cbTransport.Size = new System.Drawing.Size(145, 21);
      this.cbTransport.TabIndex = 0;
      this.cbTransport.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
      // 
      // lDelayMechanism
      // 
      this.lDelayMechanism.AutoSize = true;
      this.lDelayMechanism.Location = new System.Drawing.Point(6, 49);
      this.lDelayMechanism.Name = "lDelayMechanism";
      this.lDelayMechanism.Text = "Delay mechanism";
      // 
      // cbDelayMechanism
      // 
      this.cbDelayMechanism.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbDelayMechanism.Items.AddRange(new object[] { "End-to-End (E2E)", "Peer-to-Peer (P2P)" });
      this.cbDelayMechanism.Location = new System.Drawing.Point(135, 46);
      this.cbDelayMechanism.Name = "cbDelayMechanism";
      this.cbDelayMechanism.Size = new System.Drawing.Size(145, 21);
      this.cbDelayMechanism.TabIndex = 1;
      this.cbDelayMechanism.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
      // 
      // lAnnounceInterval
      // 
      this.lAnnounceInterval.AutoSize = true;
      this.lAnnounceInterval.Location = new System.Drawing.Point(6, 76);
      this.lAnnounceInterval.Name = "lAnnounceInterval";
      this.lAnnounceInterval.Text = "Announce interval";
      // 
      // lcbAnnounceInterval
      // 
      this.lcbAnnounceInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.lcbAnnounceInterval.Location = new System.Drawing.Point(190, 73);
      this.lcbAnnounceInterval.Name = "lcbAnnounceInterval";
      this.lcbAnnounceInterval.Size = new System.Drawing.Size(90, 21);
      this.lcbAnnounceInterval.TabIndex = 2;
      this.lcbAnnounceInterval.Value = (byte)127;
      this.lcbAnnounceInterval.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
      // 
      // lSyncInterval
      // 
      this.lSyncInterval.AutoSize = true;
      this.lSyncInterval.Location = new System.Drawing.Point(6, 103);
      this.lSyncInterval.Name = "lSyncInterval";
      this.lSyncInterval.Text = "Sync interval";
      // 
      // lcbSyncInterval
      // 
      this.lcbSyncInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.lcbSyncInterval.Location = new System.Drawing.Point(190, 100);
      this.lcbSyncInterval.Name = "lcbSyncInterval";
      this.lcbSyncInterval.Size = new System.Drawing.Size(90, 21);
      this.lcbSyncInterval.TabIndex = 3;
      this.lcbSyncInterval.Value = (byte)127;
      this.lcbSyncInterval.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
      // 
      // lPdelayInterval
      // 
      this.lPdelayInterval.AutoSize = true;
      this.lPdelayInterval.Location = new System.Drawing.Point(6, 130);
      this.lPdelayInterval.Name = "lPdelayInterval";
      this.lPdelayInterval.Text = "Delay request interval";
      // 
      // lcbPdelayInterval
      // 
      this.lcbPdelayInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.lcbPdelayInterval.Location = new System.Drawing.Point(190, 127);
      this.lcbPdelayInterval.Name = "lcbPdelayInterval";
      this.lcbPdelayInterval.Size = new System.Drawing.Size(90, 21);
      this.lcbPdelayInterval.TabIndex = 4;
      this.lcbPdelayInterval.Value = (byte)127;
      this.lcbPdelayInterval.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
      // 
      // PtpPanelConfig
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.gbClock);
      this.Controls.Add(this.gbPort);
      this.Name = "PtpPanelConfig";
      this.Size = new System.Drawing.Size(300, 360);
      this.gbClock.ResumeLayout(false);
      this.gbClock.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudDomain)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority2)).EndInit();
      this.gbPort.ResumeLayout(false);
      this.gbPort.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    private GroupBox gbClock;
    private Label lDomain;
    private NumericUpDown nudDomain;
    private Label lPriority1;
    private NumericUpDown nudPriority1;
    private Label lPriority2;
    private NumericUpDown nudPriority2;
    private CheckBox cbTwoStep;
    private CheckBox cbSlaveOnly;
    private CheckBox cbTelecomSlave;
    private GroupBox gbPort;
    private Label lTransport;
    private ComboBox cbTransport;
    private Label lDelayMechanism;
    private ComboBox cbDelayMechanism;
    private Label lAnnounceInterval;
    private ValvaVia.Controls.LogComboBox lcbAnnounceInterval;
    private Label lSyncInterval;
    private ValvaVia.Controls.LogComboBox lcbSyncInterval;
    private Label lPdelayInterval;
    private ValvaVia.Controls.LogComboBox lcbPdelayInterval;
  }
}
