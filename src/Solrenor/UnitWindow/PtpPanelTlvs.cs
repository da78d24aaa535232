/*
 * Builds the TLV tab of the PTP settings from six check boxes. Each box is bound through a
 * UserElement to one boolean configuration variable and a readable name, and the base class's
 * SetBool and GetBool move the value between the variable and the box. The constructor builds the
 * controls, registers them, and wraps the panel in a TabPage titled by PanelName. SetProfile lets
 * the caller set the C37.238 requirement from a profile name.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using KAV;

namespace Solrenor.UnitWindow
{
  /// <summary>
  /// TLV section of the PTP page: the alternate time offset (local time) TLV, the C37.238 TLV and
  /// the moon phase TLV.
  /// </summary>
  class PtpPanelTlvs : UserTabControl
  {
    private System.ComponentModel.IContainer components = null;

    public PtpPanelTlvs(string name, KavSet config, HasChanged changed)
      : base(config)
    {
      // Must run first, because the UserElements below take the check box fields, which stay null
      // until the designer code creates them.
      InitializeComponent();

      MyName = name;
      MyChangeFunct = changed;

      MyTabPage = new TabPage(PanelName);
      MyTabPage.Controls.Add(this);

      // Each key is the control's name, and each entry pairs one configuration variable with its
      // display name and the box that shows it.
      MyStaticElements.Add("cbLocalTimeEnable", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.localtime.enable" }, new[] { "PTP Local Time TLV Enable" }, cbLocalTimeEnable));
      MyStaticElements.Add("cbLocalTimeRequire", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.localtime.require" }, new[] { "PTP Local Time TLV Require" }, cbLocalTimeRequire));
      MyStaticElements.Add("cbLocalTimeUtcRelative", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.localtime.utc_relative" }, new[] { "PTP Local Time TLV UTC Relative" }, cbLocalTimeUtcRelative));
      MyStaticElements.Add("cbLocalTimeUtcTime", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.localtime.utc_time" }, new[] { "PTP Local Time TLV UTC Time" }, cbLocalTimeUtcTime));
      MyStaticElements.Add("cbC37238Require", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.c37_238.require" }, new[] { "PTP C37.238 TLV Require" }, cbC37238Require));
      MyStaticElements.Add("cbMoonPhase", new UserElement(SetBool, GetBool, new[] { "ptp.tlv.approx_moon_phase_enable" }, new[] { "PTP Moon Phase TLV Enable" }, cbMoonPhase));
    }

    /// <summary>
    /// The power profile (C37.238) requires its TLV; the other profiles do not.
    /// </summary>
    public void SetProfile(string profile)
    {
      // Writes only when CanSet allows this element. Only the exact, case-sensitive string "power"
      // checks the box, and any other profile, null included, unchecks it. A real change raises
      // CheckedChanged, so this goes through cbCheckedChanged as a user edit would.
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
      this.gbLocalTime = new System.Windows.Forms.GroupBox();
      this.cbLocalTimeEnable = new System.Windows.Forms.CheckBox();
      this.cbLocalTimeRequire = new System.Windows.Forms.CheckBox();
      this.cbLocalTimeUtcRelative = new System.Windows.Forms.CheckBox();
      this.cbLocalTimeUtcTime = new System.Windows.Forms.CheckBox();
      this.gbOther = new System.Windows.Forms.GroupBox();
      this.cbC37238Require = new System.Windows.Forms.CheckBox();
      this.cbMoonPhase = new System.Windows.Forms.CheckBox();
      this.gbLocalTime.SuspendLayout();
      this.gbOther.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbLocalTime
      // 
      this.gbLocalTime.Controls.Add(this.cbLocalTimeEnable);
      this.gbLocalTime.Controls.Add(this.cbLocalTimeRequire);
      this.gbLocalTime.Controls.Add(this.cbLocalTimeUtcRelative);
      this.gbLocalTime.Controls.Add(this.cbLocalTimeUtcTime);
      this.gbLocalTime.Location = new System.Drawing.Point(4, 9);
      this.gbLocalTime.Name = "gbLocalTime";
      this.gbLocalTime.Size = new System.Drawing.Size(291, 112);
      this.gbLocalTime.TabIndex = 0;
      this.gbLocalTime.TabStop = false;
      this.gbLocalTime.Text = "Alternate Time Offset (Local Time) TLV";
      // 
      // cbLocalTimeEnable
      // 
      this.cbLocalTimeEnable.AutoSize = true;
      this.cbLocalTimeEnable.Location = new System.Drawing.Point(9, 20);
      this.cbLocalTimeEnable.Name = "cbLocalTimeEnable";
      this.cbLocalTimeEnable.TabIndex = 0;
      this.cbLocalTimeEnable.Text = "Send";
      this.cbLocalTimeEnable.UseVisualStyleBackColor = true;
      this.cbLocalTimeEnable.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // cbLocalTimeRequire
      // 
      this.cbLocalTimeRequire.AutoSize = true;
      this.cbLocalTimeRequire.Location = new System.Drawing.Point(9, 42);
      this.cbLocalTimeRequire.Name = "cbLocalTimeRequire";
      this.cbLocalTimeRequire.TabIndex = 1;
      this.cbLocalTimeRequire.Text = "Require";
      this.cbLocalTimeRequire.UseVisualStyleBackColor = true;
      this.cbLocalTimeRequire.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // cbLocalTimeUtcRelative
      // 
      this.cbLocalTimeUtcRelative.AutoSize = true;
      this.cbLocalTimeUtcRelative.Location = new System.Drawing.Point(9, 64);
      this.cbLocalTimeUtcRelative.Name = "cbLocalTimeUtcRelative";
      this.cbLocalTimeUtcRelative.TabIndex = 2;
      this.cbLocalTimeUtcRelative.Text = "Offset relative to UTC";
      this.cbLocalTimeUtcRelative.UseVisualStyleBackColor = true;
      this.cbLocalTimeUtcRelative.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // cbLocalTimeUtcTime
      // 
      this.cbLocalTimeUtcTime.AutoSize = true;
      this.cbLocalTimeUtcTime.Location = new System.Drawing.Point(9, 86);
      this.cbLocalTimeUtcTime.Name = "cbLocalTimeUtcTime";
      this.cbLocalTimeUtcTime.TabIndex = 3;
      this.cbLocalTimeUtcTime.Text = "Time is UTC";
      this.cbLocalTimeUtcTime.UseVisualStyleBackColor = true;
      this.cbLocalTimeUtcTime.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // gbOther
      // 
      this.gbOther.Controls.Add(this.cbC37238Require);
      this.gbOther.Controls.Add(this.cbMoonPhase);
      this.gbOther.Location = new System.Drawing.Point(4, 127);
      this.gbOther.Name = "gbOther";
      this.gbOther.Size = new System.Drawing.Size(291, 68);
      this.gbOther.TabIndex = 1;
      this.gbOther.TabStop = false;
      this.gbOther.Text = "Other TLVs";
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
      // cbMoonPhase
      // 
      this.cbMoonPhase.AutoSize = true;
      this.cbMoonPhase.Location = new System.Drawing.Point(9, 42);
      this.cbMoonPhase.Name = "cbMoonPhase";
      this.cbMoonPhase.TabIndex = 1;
      this.cbMoonPhase.Text = "Send approximate moon phase TLV";
      this.cbMoonPhase.UseVisualStyleBackColor = true;
      this.cbMoonPhase.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
      // 
      // PtpPanelTlvs
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.gbLocalTime);
      this.Controls.Add(this.gbOther);
      this.Name = "PtpPanelTlvs";
      this.Size = new System.Drawing.Size(300, 294);
      this.gbLocalTime.ResumeLayout(false);
      this.gbLocalTime.PerformLayout();
      this.gbOther.ResumeLayout(false);
      this.gbOther.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Designer-created controls, null until InitializeComponent runs.
    /// </summary>
    private GroupBox gbLocalTime;
    private CheckBox cbLocalTimeEnable;
    private CheckBox cbLocalTimeRequire;
    private CheckBox cbLocalTimeUtcRelative;
    private CheckBox cbLocalTimeUtcTime;
    private GroupBox gbOther;
    private CheckBox cbC37238Require;
    private CheckBox cbMoonPhase;
  }
}
