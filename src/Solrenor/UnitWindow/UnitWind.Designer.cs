namespace Solrenor.UnitWindow
{
  internal partial class UnitWind
  {
    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitWind));
      this.pbToolbar = new System.Windows.Forms.ToolStrip();
      this.pbRefresh = new System.Windows.Forms.ToolStripButton();
      this.pbStore = new System.Windows.Forms.ToolStripButton();
      this.pbSave = new System.Windows.Forms.ToolStripButton();
      this.pbLoad = new System.Windows.Forms.ToolStripDropDownButton();
      this.pbPassword = new System.Windows.Forms.ToolStripButton();
      this.pbPrint = new System.Windows.Forms.ToolStripButton();
      this.pbAbout = new System.Windows.Forms.ToolStripButton();
      this.logo = new System.Windows.Forms.ToolStripLabel();
      this.tcConfig = new System.Windows.Forms.TabControl();
      this.lOffline = new System.Windows.Forms.Label();
      this.lSupervisor = new System.Windows.Forms.Label();
      this.flowTags = new System.Windows.Forms.FlowLayoutPanel();
      this.pbToolbar.SuspendLayout();
      this.flowTags.SuspendLayout();
      this.SuspendLayout();
      // 
      // pbToolbar
      // 
      this.pbToolbar.AutoSize = false;
      this.pbToolbar.BackColor = System.Drawing.Color.White;
      this.pbToolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.pbToolbar.ImageScalingSize = new System.Drawing.Size(32, 32);
      this.pbToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pbRefresh,
            this.pbStore,
            this.pbSave,
            this.pbLoad,
            this.pbPassword,
            this.pbPrint,
            this.pbAbout,
            this.logo});
      this.pbToolbar.Location = new System.Drawing.Point(0, 0);
      this.pbToolbar.Name = "pbToolbar";
      this.pbToolbar.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
      this.pbToolbar.Size = new System.Drawing.Size(664, 67);
      this.pbToolbar.TabIndex = 0;
      this.pbToolbar.Text = "toolbar";
      this.pbToolbar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.pbToolbar_ItemClicked);
      // 
      // pbRefresh
      // 
      this.pbRefresh.BackColor = System.Drawing.Color.Transparent;
      this.pbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("pbRefresh.Image")));
      this.pbRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbRefresh.Name = "pbRefresh";
      this.pbRefresh.Padding = new System.Windows.Forms.Padding(0, 1, 0, 2);
      this.pbRefresh.Size = new System.Drawing.Size(69, 64);
      this.pbRefresh.Text = "Refresh";
      this.pbRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.pbRefresh.ToolTipText = "Reload configuration from clock. Any changes are lost.";
      this.pbRefresh.Click += new System.EventHandler(this.pbRefresh_Click);
      // 
      // pbStore
      // 
      this.pbStore.BackColor = System.Drawing.Color.Transparent;
      this.pbStore.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbStore.Enabled = false;
      this.pbStore.Image = ((System.Drawing.Image)(resources.GetObject("pbStore.Image")));
      this.pbStore.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbStore.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbStore.Name = "pbStore";
      this.pbStore.Size = new System.Drawing.Size(69, 64);
      this.pbStore.Text = "Store";
      this.pbStore.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.pbStore.ToolTipText = "Store configuration to clock.";
      this.pbStore.Click += new System.EventHandler(this.pbStore_Click);
      // 
      // pbSave
      // 
      this.pbSave.BackColor = System.Drawing.Color.Transparent;
      this.pbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbSave.Image = ((System.Drawing.Image)(resources.GetObject("pbSave.Image")));
      this.pbSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbSave.Name = "pbSave";
      this.pbSave.Size = new System.Drawing.Size(69, 64);
      this.pbSave.Text = "Save";
      this.pbSave.ToolTipText = "Save configuration to a file.";
      this.pbSave.Click += new System.EventHandler(this.pbSave_Click);
      // 
      // pbLoad
      // 
      this.pbLoad.BackColor = System.Drawing.Color.Transparent;
      this.pbLoad.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.pbLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbLoad.Image = ((System.Drawing.Image)(resources.GetObject("pbLoad.Image")));
      this.pbLoad.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbLoad.Name = "pbLoad";
      this.pbLoad.ShowDropDownArrow = false;
      this.pbLoad.Size = new System.Drawing.Size(69, 64);
      this.pbLoad.Text = "Load";
      this.pbLoad.ToolTipText = "Load configuration from a file. ";
      this.pbLoad.Click += new System.EventHandler(this.pbLoad_Click);
      // 
      // pbPassword
      // 
      this.pbPassword.BackColor = System.Drawing.Color.Transparent;
      this.pbPassword.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbPassword.Image = ((System.Drawing.Image)(resources.GetObject("pbPassword.Image")));
      this.pbPassword.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbPassword.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbPassword.Name = "pbPassword";
      this.pbPassword.Size = new System.Drawing.Size(69, 64);
      this.pbPassword.Text = "Change Password";
      this.pbPassword.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
      this.pbPassword.ToolTipText = "Change password.";
      this.pbPassword.Click += new System.EventHandler(this.pbPassword_Click);
      // 
      // pbPrint
      // 
      this.pbPrint.BackColor = System.Drawing.Color.Transparent;
      this.pbPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbPrint.Image = ((System.Drawing.Image)(resources.GetObject("pbPrint.Image")));
      this.pbPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbPrint.Name = "pbPrint";
      this.pbPrint.Size = new System.Drawing.Size(69, 64);
      this.pbPrint.Text = "Print";
      this.pbPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.pbPrint.ToolTipText = "Print clock configuration.";
      this.pbPrint.Click += new System.EventHandler(this.pbPrint_Click);
      // 
      // pbAbout
      // 
      this.pbAbout.BackColor = System.Drawing.Color.Transparent;
      this.pbAbout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.pbAbout.ForeColor = System.Drawing.SystemColors.ControlText;
      this.pbAbout.Image = ((System.Drawing.Image)(resources.GetObject("pbAbout.Image")));
      this.pbAbout.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.pbAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.pbAbout.Name = "pbAbout";
      this.pbAbout.Size = new System.Drawing.Size(69, 64);
      this.pbAbout.Text = "About";
      this.pbAbout.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.pbAbout.ToolTipText = "About";
      this.pbAbout.Click += new System.EventHandler(this.pbAbout_Click);
      // 
      // logo
      // 
      this.logo.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.logo.AutoSize = false;
      this.logo.BackgroundImage = global::ValvaVia.Properties.Resources.GE_82px;
      this.logo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.logo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.logo.Margin = new System.Windows.Forms.Padding(5, 1, 5, 2);
      this.logo.Name = "logo";
      this.logo.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.logo.Size = new System.Drawing.Size(160, 64);
      this.logo.Text = "toolStripLabel1";
      // 
      // tcConfig
      // 
      this.tcConfig.Location = new System.Drawing.Point(12, 69);
      this.tcConfig.Multiline = true;
      this.tcConfig.Name = "tcConfig";
      this.tcConfig.SelectedIndex = 0;
      this.tcConfig.Size = new System.Drawing.Size(640, 474);
      this.tcConfig.TabIndex = 1;
      this.tcConfig.SelectedIndexChanged += new System.EventHandler(this.tcConfig_SelectedIndexChanged);
      this.tcConfig.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MainTabClick);
      // 
      // lOffline
      // 
      this.lOffline.AutoSize = true;
      this.lOffline.ForeColor = System.Drawing.Color.Red;
      this.lOffline.Location = new System.Drawing.Point(101, 0);
      this.lOffline.Name = "lOffline";
      this.lOffline.Size = new System.Drawing.Size(37, 13);
      this.lOffline.TabIndex = 3;
      this.lOffline.Text = "Offline";
      this.lOffline.Visible = false;
      // 
      // lSupervisor
      // 
      this.lSupervisor.AutoSize = true;
      this.lSupervisor.ForeColor = System.Drawing.Color.Red;
      this.lSupervisor.Location = new System.Drawing.Point(8, 0);
      this.lSupervisor.Name = "lSupervisor";
      this.lSupervisor.Size = new System.Drawing.Size(87, 13);
      this.lSupervisor.TabIndex = 2;
      this.lSupervisor.Text = "Supervisor Mode";
      this.lSupervisor.Visible = false;
      // 
      // flowTags
      // 
      this.flowTags.AutoSize = true;
      this.flowTags.Controls.Add(this.lOffline);
      this.flowTags.Controls.Add(this.lSupervisor);
      this.flowTags.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      this.flowTags.Location = new System.Drawing.Point(517, 71);
      this.flowTags.Name = "flowTags";
      this.flowTags.Size = new System.Drawing.Size(141, 14);
      this.flowTags.TabIndex = 4;
      // 
      // UnitWind
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(664, 549);
      this.Controls.Add(this.flowTags);
      this.Controls.Add(this.tcConfig);
      this.Controls.Add(this.pbToolbar);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MaximumSize = new System.Drawing.Size(670, 577);
      this.Name = "UnitWind";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "UnitWindow";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UnitWind_Closing);
      this.Load += new System.EventHandler(this.UnitWindowLoad);
      this.pbToolbar.ResumeLayout(false);
      this.pbToolbar.PerformLayout();
      this.flowTags.ResumeLayout(false);
      this.flowTags.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.ToolStrip pbToolbar;
    private System.Windows.Forms.ToolStripButton pbRefresh;
    private System.Windows.Forms.ToolStripButton pbStore;
    private System.Windows.Forms.ToolStripButton pbPrint;
    private System.Windows.Forms.ToolStripButton pbAbout;
    private System.Windows.Forms.TabControl tcConfig;
    private System.Windows.Forms.ToolStripButton pbSave;
    private System.Windows.Forms.ToolStripButton pbPassword;
    private System.Windows.Forms.ToolStripDropDownButton pbLoad;
    private System.Windows.Forms.ToolStripLabel logo;
    private System.Windows.Forms.Label lOffline;
    private System.Windows.Forms.Label lSupervisor;
    private System.Windows.Forms.FlowLayoutPanel flowTags;
  }
}
