/*
 * A tab panel for editing telecom PTP master entries, each with an IPv4 address and a priority.
 * The constructor counts how many numbered master address keys the configuration accepts. It then
 * shows that many address and priority control pairs and registers each with the inherited element
 * table, along with its config key template and its set and get delegates. Control events are
 * handed to the inherited change handlers, and the panel starts disabled inside its own TabPage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using KAV;

namespace Solrenor.UnitWindow
{
  class PtpPanelTelecom : UserTabControl
  {
    /// <summary>
    /// The number of masters found in the configuration, which is also how many control pairs are
    /// shown.
    /// </summary>
    int maxMasters;

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components = null;

    #endregion

    public void SetProfile(string profile)
    {
      switch (profile)
      {
        case "default_p2p":
        case "default_e2e":
        case "power":
        case "telecom":
          break;
      }
    }

    public PtpPanelTelecom(string name, KavSet config, HasChanged changed)
      : base(config)
    {
      InitializeComponent();

      MyName = name;         // MyName must be defined in the constructor for each inherited class

      MyChangeFunct = changed;

      Enabled = false;       // Default to disabled - PTP-clocks required

      MyTabPage = new TabPage(PanelName);
      MyTabPage.Controls.Add(this);
      maxMasters = 1;
      while (configNew.Accessable(string.Format("ptp.telecom.master.ipv4_address.{0}", maxMasters++))) ;
      // Subtracting two removes the failed probe and the extra increment, so 5 becomes 3. With no
      // keys present, the value becomes 0 and no pairs are enabled.
      maxMasters -= 2;
      for (int i = 1; i <= maxMasters; ++i)
      {
        string objName = string.Format("ipAddress{0}", i);
        // Find returns an empty array when no control has the name, so indexing it needs a
        // designer control for each counted master.
        Control c = gbMasters.Controls.Find(objName, false)[0];
        c.Enabled = c.Visible = true;
        MyStaticElements.Add(objName, new UserElement(i, new NewDispatcher(SetIPAddress), new NewFetcher(GetIPAddress), new string[] { "ptp.telecom.master.ipv4_address.{0}" }, new string[] { "Telecom Master {0} Address" }, new Control[] { c }));
        objName = string.Format("nudPriority{0}", i);
        c = gbMasters.Controls.Find(objName, false)[0];
        c.Enabled = c.Visible = true;
        MyStaticElements.Add(objName, new UserElement(i, new NewDispatcher(SetNumeric), new NewFetcher(GetNumeric), new string[] { "ptp.telecom.master.priority.{0}" }, new string[] { "Telecom Master {0} Priority" }, new Control[] { c }));
      }
    }

    /// <summary>
    /// Forwards address edits to the inherited handler.
    /// </summary>
    private void ipAddress_TextChanged(object sender, EventArgs e)
    {
      acIpAddress_Click(sender, e);
    }

    /// <summary>
    /// Forwards priority changes to the inherited handler.
    /// </summary>
    private void nudPriority_ValueChanged(object sender, EventArgs e)
    {
      nudValueChanged(sender, e);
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

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.gbMasters = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.nudPriority5 = new System.Windows.Forms.NumericUpDown();
      this.nudPriority4 = new System.Windows.Forms.NumericUpDown();
      this.nudPriority3 = new System.Windows.Forms.NumericUpDown();
      this.nudPriority2 = new System.Windows.Forms.NumericUpDown();
      this.nudPriority1 = new System.Windows.Forms.NumericUpDown();
      this.ipAddress5 = new IPAddressControlLib.IPAddressControl();
      this.ipAddress4 = new IPAddressControlLib.IPAddressControl();
      this.ipAddress3 = new IPAddressControlLib.IPAddressControl();
      this.ipAddress2 = new IPAddressControlLib.IPAddressControl();
      this.ipAddress1 = new IPAddressControlLib.IPAddressControl();
      this.gbMasters.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority5)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority4)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority3)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority1)).BeginInit();
      this.SuspendLayout();
      // 
      // gbMasters
      // 
      this.gbMasters.Controls.Add(this.label2);
      this.gbMasters.Controls.Add(this.label1);
      this.gbMasters.Controls.Add(this.nudPriority5);
      this.gbMasters.Controls.Add(this.nudPriority4);
      this.gbMasters.Controls.Add(this.nudPriority3);
      this.gbMasters.Controls.Add(this.nudPriority2);
      this.gbMasters.Controls.Add(this.nudPriority1);
      this.gbMasters.Controls.Add(this.ipAddress5);
      this.gbMasters.Controls.Add(this.ipAddress4);
      this.gbMasters.Controls.Add(this.ipAddress3);
      this.gbMasters.Controls.Add(this.ipAddress2);
      this.gbMasters.Controls.Add(this.ipAddress1);
      this.gbMasters.Location = new System.Drawing.Point(4, 9);
      this.gbMasters.Name = "gbMasters";
      this.gbMasters.Size = new System.Drawing.Size(291, 282);
      this.gbMasters.TabIndex = 0;
      this.gbMasters.TabStop = false;
      this.gbMasters.Text = "G8265.1 (Telecom) Masters";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(165, 38);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(38, 13);
      this.label2.TabIndex = 11;
      this.label2.Text = "Priority";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(46, 38);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(70, 13);
      this.label1.TabIndex = 10;
      this.label1.Text = "IPv4 Address";
      // 
      // nudPriority5
      // 
      this.nudPriority5.Location = new System.Drawing.Point(165, 164);
      this.nudPriority5.Name = "nudPriority5";
      this.nudPriority5.Size = new System.Drawing.Size(74, 20);
      this.nudPriority5.TabIndex = 9;
      this.nudPriority5.ValueChanged += new System.EventHandler(this.nudPriority_ValueChanged);
      // 
      // nudPriority4
      // 
      this.nudPriority4.Location = new System.Drawing.Point(165, 138);
      this.nudPriority4.Name = "nudPriority4";
      this.nudPriority4.Size = new System.Drawing.Size(74, 20);
      this.nudPriority4.TabIndex = 7;
      this.nudPriority4.ValueChanged += new System.EventHandler(this.nudPriority_ValueChanged);
      // 
      // nudPriority3
      // 
      this.nudPriority3.Location = new System.Drawing.Point(165, 112);
      this.nudPriority3.Name = "nudPriority3";
      this.nudPriority3.Size = new System.Drawing.Size(74, 20);
      this.nudPriority3.TabIndex = 5;
      this.nudPriority3.ValueChanged += new System.EventHandler(this.nudPriority_ValueChanged);
      // 
      // nudPriority2
      // 
      this.nudPriority2.Location = new System.Drawing.Point(165, 86);
      this.nudPriority2.Name = "nudPriority2";
      this.nudPriority2.Size = new System.Drawing.Size(74, 20);
      this.nudPriority2.TabIndex = 3;
      this.nudPriority2.ValueChanged += new System.EventHandler(this.nudPriority_ValueChanged);
      // 
      // nudPriority1
      // 
      this.nudPriority1.Location = new System.Drawing.Point(165, 60);
      this.nudPriority1.Name = "nudPriority1";
      this.nudPriority1.Size = new System.Drawing.Size(74, 20);
      this.nudPriority1.TabIndex = 1;
      this.nudPriority1.ValueChanged += new System.EventHandler(this.nudPriority_ValueChanged);
      // 
      // ipAddress5
      // 
      this.ipAddress5.AllowInternalTab = false;
      this.ipAddress5.AutoHeight = true;
      this.ipAddress5.BackColor = System.Drawing.SystemColors.Window;
      this.ipAddress5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ipAddress5.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.ipAddress5.Location = new System.Drawing.Point(45, 164);
      this.ipAddress5.MinimumSize = new System.Drawing.Size(87, 20);
      this.ipAddress5.Name = "ipAddress5";
      this.ipAddress5.ReadOnly = false;
      this.ipAddress5.Size = new System.Drawing.Size(114, 20);
      this.ipAddress5.TabIndex = 8;
      this.ipAddress5.Text = "...";
      this.ipAddress5.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
      // 
      // ipAddress4
      // 
      this.ipAddress4.AllowInternalTab = false;
      this.ipAddress4.AutoHeight = true;
      this.ipAddress4.BackColor = System.Drawing.SystemColors.Window;
      this.ipAddress4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ipAddress4.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.ipAddress4.Location = new System.Drawing.Point(45, 138);
      this.ipAddress4.MinimumSize = new System.Drawing.Size(87, 20);
      this.ipAddress4.Name = "ipAddress4";
      this.ipAddress4.ReadOnly = false;
      this.ipAddress4.Size = new System.Drawing.Size(114, 20);
      this.ipAddress4.TabIndex = 6;
      this.ipAddress4.Text = "...";
      this.ipAddress4.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
      // 
      // ipAddress3
      // 
      this.ipAddress3.AllowInternalTab = false;
      this.ipAddress3.AutoHeight = true;
      this.ipAddress3.BackColor = System.Drawing.SystemColors.Window;
      this.ipAddress3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ipAddress3.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.ipAddress3.Location = new System.Drawing.Point(45, 112);
      this.ipAddress3.MinimumSize = new System.Drawing.Size(87, 20);
      this.ipAddress3.Name = "ipAddress3";
      this.ipAddress3.ReadOnly = false;
      this.ipAddress3.Size = new System.Drawing.Size(114, 20);
      this.ipAddress3.TabIndex = 4;
      this.ipAddress3.Text = "...";
      this.ipAddress3.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
      // 
      // ipAddress2
      // 
      this.ipAddress2.AllowInternalTab = false;
      this.ipAddress2.AutoHeight = true;
      this.ipAddress2.BackColor = System.Drawing.SystemColors.Window;
      this.ipAddress2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ipAddress2.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.ipAddress2.Location = new System.Drawing.Point(45, 86);
      this.ipAddress2.MinimumSize = new System.Drawing.Size(87, 20);
      this.ipAddress2.Name = "ipAddress2";
      this.ipAddress2.ReadOnly = false;
      this.ipAddress2.Size = new System.Drawing.Size(114, 20);
      this.ipAddress2.TabIndex = 2;
      this.ipAddress2.Text = "...";
      this.ipAddress2.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
      // 
      // ipAddress1
      // 
      this.ipAddress1.AllowInternalTab = false;
      this.ipAddress1.AutoHeight = true;
      this.ipAddress1.BackColor = System.Drawing.SystemColors.Window;
      this.ipAddress1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ipAddress1.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.ipAddress1.Location = new System.Drawing.Point(45, 60);
      this.ipAddress1.MinimumSize = new System.Drawing.Size(87, 20);
      this.ipAddress1.Name = "ipAddress1";
      this.ipAddress1.ReadOnly = false;
      this.ipAddress1.Size = new System.Drawing.Size(114, 20);
      this.ipAddress1.TabIndex = 0;
      this.ipAddress1.Text = "...";
      this.ipAddress1.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
      // 
      // PtpPanelTelecom
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.gbMasters);
      this.Name = "PtpPanelTelecom";
      this.Size = new System.Drawing.Size(406, 294);
      this.gbMasters.ResumeLayout(false);
      this.gbMasters.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority5)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority4)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority3)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudPriority1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Designer fields; the constructor locates them by name rather than through these references.
    /// </summary>
    private GroupBox gbMasters;
    private Label label2;
    private Label label1;
    private NumericUpDown nudPriority5;
    private NumericUpDown nudPriority4;
    private NumericUpDown nudPriority3;
    private NumericUpDown nudPriority2;
    private NumericUpDown nudPriority1;
    private IPAddressControlLib.IPAddressControl ipAddress5;
    private IPAddressControlLib.IPAddressControl ipAddress4;
    private IPAddressControlLib.IPAddressControl ipAddress3;
    private IPAddressControlLib.IPAddressControl ipAddress2;
    private IPAddressControlLib.IPAddressControl ipAddress1;
  }
}
