/*
 * Shows read-only PTP status on its own tab: the port state, the parent clock identity and port
 * number, and the grandmaster identity. Each text box is registered as a dynamic UserElement with
 * slow polling, one variable name and its label, and the element's setter writes the text from
 * each new data set. SetPortState turns a state number into a name through PortStates, while
 * SetIdentity copies the value's string form unchanged. Neither setter reads UpdateOnly.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using KAV;

namespace Solrenor.UnitWindow
{
  /// <summary>
  /// Status section of the PTP page: the port state and the parent and grandmaster clocks the
  /// port follows. The values are polled and only shown.
  /// </summary>
  class PtpPanelView : UserTabControl
  {
    /// <summary>
    /// The IEEE 1588 port states, by their number.
    /// </summary>
    static readonly string[] PortStates = { "", "Initializing", "Faulty", "Disabled", "Listening", "Pre-master", "Master", "Passive", "Uncalibrated", "Slave" };

    private System.ComponentModel.IContainer components = null;

    public PtpPanelView(string name, KavSet config, HasChanged changed)
      : base(config)
    {
      InitializeComponent();

      MyName = name;
      MyChangeFunct = changed;

      MyTabPage = new TabPage(PanelName);
      MyTabPage.Controls.Add(this);

      // Only the variable ptp.port.state.1 is read for the port state.
      MyDynamicElements.Add("tbPortState", new UserElement(SetPortState, UserElement.pollSpeed.Slow, new[] { "ptp.port.state.1" }, tbPortState, lPortState));
      MyDynamicElements.Add("tbParentClock", new UserElement(SetIdentity, UserElement.pollSpeed.Slow, new[] { "ptp.parent.clock_identity" }, tbParentClock, lParentClock));
      MyDynamicElements.Add("tbParentPort", new UserElement(SetIdentity, UserElement.pollSpeed.Slow, new[] { "ptp.parent.port_number" }, tbParentPort, lParentPort));
      MyDynamicElements.Add("tbGrandmaster", new UserElement(SetIdentity, UserElement.pollSpeed.Slow, new[] { "ptp.parent.gm_identity" }, tbGrandmaster, lGrandmaster));
    }

    /// <summary>
    /// A number outside the known states is shown as it is.
    /// </summary>
    private void SetPortState(UserElement me, KavSet NewData, bool UpdateOnly)
    {
      KavElement work;
      // A missing or invalid variable leaves the text untouched, so the last value shown stays
      // until a valid one arrives. VariableNames.First() is the single name registered in the
      // constructor.
      if (NewData.TryGetValue(me.VariableNames.First(), out work) && work.IsValid)
      {
        int state = work.Int32;
        // Index 0 is an empty entry, so state > 0 sends 0 to the numeric branch. For example, 6
        // shows "Master", while 0, 10 (PortStates.Length is 10) and any negative number show as
        // their digits.
        me.Controls.First().Text = (state > 0 && state < PortStates.Length) ? PortStates[state] : state.ToString();
      }
    }

    private void SetIdentity(UserElement me, KavSet NewData, bool UpdateOnly)
    {
      KavElement work;
      // The parent port number is shown through its String form like the identities, not read as
      // Int32.
      if (NewData.TryGetValue(me.VariableNames.First(), out work) && work.IsValid)
        me.Controls.First().Text = work.String;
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
      this.gbStatus = new System.Windows.Forms.GroupBox();
      this.lPortState = new System.Windows.Forms.Label();
      this.tbPortState = new System.Windows.Forms.TextBox();
      this.lParentClock = new System.Windows.Forms.Label();
      this.tbParentClock = new System.Windows.Forms.TextBox();
      this.lParentPort = new System.Windows.Forms.Label();
      this.tbParentPort = new System.Windows.Forms.TextBox();
      this.lGrandmaster = new System.Windows.Forms.Label();
      this.tbGrandmaster = new System.Windows.Forms.TextBox();
      this.gbStatus.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbStatus
      // 
      this.gbStatus.Controls.Add(this.lPortState);
      this.gbStatus.Controls.Add(this.tbPortState);
      this.gbStatus.Controls.Add(this.lParentClock);
      this.gbStatus.Controls.Add(this.tbParentClock);
      this.gbStatus.Controls.Add(this.lParentPort);
      this.gbStatus.Controls.Add(this.tbParentPort);
      this.gbStatus.Controls.Add(this.lGrandmaster);
      this.gbStatus.Controls.Add(this.tbGrandmaster);
      this.gbStatus.Location = new System.Drawing.Point(4, 9);
      this.gbStatus.Name = "gbStatus";
      this.gbStatus.Size = new System.Drawing.Size(291, 150);
      this.gbStatus.TabIndex = 0;
      this.gbStatus.TabStop = false;
      this.gbStatus.Text = "PTP Status";
      // 
      // lPortState
      // 
      this.lPortState.AutoSize = true;
      this.lPortState.Location = new System.Drawing.Point(6, 25);
      this.lPortState.Name = "lPortState";
      this.lPortState.Text = "Port State";
      // 
      // tbPortState
      // 
      this.tbPortState.Location = new System.Drawing.Point(110, 22);
      this.tbPortState.Name = "tbPortState";
      this.tbPortState.ReadOnly = true;
      this.tbPortState.Size = new System.Drawing.Size(170, 20);
      this.tbPortState.TabIndex = 1;
      // 
      // lParentClock
      // 
      this.lParentClock.AutoSize = true;
      this.lParentClock.Location = new System.Drawing.Point(6, 55);
      this.lParentClock.Name = "lParentClock";
      this.lParentClock.Text = "Parent Clock";
      // 
      // tbParentClock
      // 
      this.tbParentClock.Location = new System.Drawing.Point(110, 52);
      this.tbParentClock.Name = "tbParentClock";
      this.tbParentClock.ReadOnly = true;
      this.tbParentClock.Size = new System.Drawing.Size(170, 20);
      this.tbParentClock.TabIndex = 2;
      // 
      // lParentPort
      // 
      this.lParentPort.AutoSize = true;
      this.lParentPort.Location = new System.Drawing.Point(6, 85);
      this.lParentPort.Name = "lParentPort";
      this.lParentPort.Text = "Parent Port";
      // 
      // tbParentPort
      // 
      this.tbParentPort.Location = new System.Drawing.Point(110, 82);
      this.tbParentPort.Name = "tbParentPort";
      this.tbParentPort.ReadOnly = true;
      this.tbParentPort.Size = new System.Drawing.Size(170, 20);
      this.tbParentPort.TabIndex = 3;
      // 
      // lGrandmaster
      // 
      this.lGrandmaster.AutoSize = true;
      this.lGrandmaster.Location = new System.Drawing.Point(6, 115);
      this.lGrandmaster.Name = "lGrandmaster";
      this.lGrandmaster.Text = "Grandmaster";
      // 
      // tbGrandmaster
      // 
      this.tbGrandmaster.Location = new System.Drawing.Point(110, 112);
      this.tbGrandmaster.Name = "tbGrandmaster";
      this.tbGrandmaster.ReadOnly = true;
      this.tbGrandmaster.Size = new System.Drawing.Size(170, 20);
      this.tbGrandmaster.TabIndex = 4;
      // 
      // PtpPanelView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.gbStatus);
      this.Name = "PtpPanelView";
      this.Size = new System.Drawing.Size(300, 294);
      this.gbStatus.ResumeLayout(false);
      this.gbStatus.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    private GroupBox gbStatus;
    private Label lPortState;
    private TextBox tbPortState;
    private Label lParentClock;
    private TextBox tbParentClock;
    private Label lParentPort;
    private TextBox tbParentPort;
    private Label lGrandmaster;
    private TextBox tbGrandmaster;
  }
}
