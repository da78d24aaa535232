/*
 * Lays out three settings for a C37.238 slave and registers each as a UserElement over its
 * configuration variable: a TLV requirement, a grandmaster ID from 0 to 255, and a local-time TLV
 * requirement. The panel hosts itself in a TabPage of its own. The owning page can call SetProfile
 * to preset the TLV requirement.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using KAV;

namespace Solrenor.UnitWindow
{
  /// <summary>
  /// TLV section of the PTP page for clocks of the first protocol version: as a C37.238 slave
  /// the clock can require the C37.238 TLV from a given grandmaster, and the local time TLV.
  /// </summary>
  class PtpPanelC37238Slave : UserTabControl
  {
    private System.ComponentModel.IContainer components = null;

    public PtpPanelC37238Slave(string name, KavSet config, HasChanged changed)
      : base(config)
    {
      InitializeComponent();

      MyName = name;
      MyChangeFunct = changed;

      // Wrapped in a TabPage of its own so the panel can appear as one tab.
      MyTabPage = new TabPage(PanelName);
      MyTabPage.Controls.Add(this);

      MyStaticElements.Add("cbC37238Require", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.c37_238.require" }, new[] { "PTP C37.238 TLV Require" }, cbC37238Require));
      MyStaticElements.Add("nudGmIdentity", new UserElement(SetNumeric, GetNumeric, new[] { "ptp.c37_238.gm_identity" }, new[] { "PTP C37.238 Grandmaster ID" }, nudGmIdentity, lGmIdentity));
      MyStaticElements.Add("cbLocalTimeRequire", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.localtime.require" }, new[] { "PTP Local Time TLV Require" }, cbLocalTimeRequire));
    }

    /// <summary>
    /// The power profile (C37.238) requires its TLV; the other profiles do not.
    /// </summary>
    public void SetProfile(string profile)
    {
      // Skipped when CanSet refuses the element; otherwise "power" checks the box, and any other
      // profile name, an unknown one included, clears it.
      if (CanSet("cbC37238Require"))
        cbC37238Require.Checked = (profile == "power");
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
      this.gbC37238 = new System.Windows.Forms.GroupBox();
      this.cbC37238Require = new System.Windows.Forms.CheckBox();
      this.lGmIdentity = new System.Windows.Forms.Label();
      this.nudGmIdentity = new System.Windows.Forms.NumericUpDown();
      this.cbLocalTimeRequire = new System.Windows.Forms.CheckBox();
      this.gbC37238.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudGmIdentity)).BeginInit();
      this.SuspendLayout();
      // 
      // gbC37238
      // 
      this.gbC37238.Controls.Add(this.cbC37238Require);
      this.gbC37238.Controls.Add(this.lGmIdentity);
      this.gbC37238.Controls.Add(this.nudGmIdentity);
      this.gbC37238.Controls.Add(this.cbLocalTimeRequire);
      this.gbC37238.Location = new System.Drawing.Point(4, 9);
      this.gbC37238.Name = "gbC37238";
      this.gbC37238.Size = new System.Drawing.Size(291, 100);
      this.gbC37238.TabIndex = 0;
      this.gbC37238.TabStop = false;
      this.gbC37238.Text = "C37.238 Slave";
      // 
      // cbC37238Require
      // 
      this.cbC37238Require.AutoSize = true;
      this.cbC37238Require.Location = new System.Drawing.Point(9, 20);
      this.cbC37238Require.Name = "cbC37238Require";
      this.cbC37238Require.TabIndex = 0;
      this.cbC37238Require.Text = "Require C37.238 TLV";
      this.cbC37238Require.UseVisualStyleBackColor = true;
      this.cbC37238Require.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // lGmIdentity
      // 
      this.lGmIdentity.AutoSize = true;
      this.lGmIdentity.Location = new System.Drawing.Point(6, 46);
      this.lGmIdentity.Name = "lGmIdentity";
      this.lGmIdentity.Text = "Grandmaster ID";
      // 
      // nudGmIdentity
      // 
      this.nudGmIdentity.Location = new System.Drawing.Point(165, 44);
      this.nudGmIdentity.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
      this.nudGmIdentity.Name = "nudGmIdentity";
      this.nudGmIdentity.Size = new System.Drawing.Size(74, 20);
      this.nudGmIdentity.TabIndex = 1;
      this.nudGmIdentity.ValueChanged += new System.EventHandler(this.nudValueChanged);
      // 
      // cbLocalTimeRequire
      // 
      this.cbLocalTimeRequire.AutoSize = true;
      this.cbLocalTimeRequire.Location = new System.Drawing.Point(9, 72);
      this.cbLocalTimeRequire.Name = "cbLocalTimeRequire";
      this.cbLocalTimeRequire.TabIndex = 2;
      this.cbLocalTimeRequire.Text = "Require Local Time TLV";
      this.cbLocalTimeRequire.UseVisualStyleBackColor = true;
      this.cbLocalTimeRequire.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // PtpPanelC37238Slave
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.gbC37238);
      this.Name = "PtpPanelC37238Slave";
      this.Size = new System.Drawing.Size(300, 294);
      this.gbC37238.ResumeLayout(false);
      this.gbC37238.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudGmIdentity)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion

    private GroupBox gbC37238;
    private CheckBox cbC37238Require;
    private Label lGmIdentity;
    private NumericUpDown nudGmIdentity;
    private CheckBox cbLocalTimeRequire;
  }
}
