namespace ValvaVia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for MainWind.
	/// </summary>
	public partial class MainWind : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button pbDiscover;
		private System.Windows.Forms.Button pbConfigure;
		private System.Windows.Forms.Button pbQuit;
		private System.Windows.Forms.ListView lvUnit;
		private System.Windows.Forms.ColumnHeader lvName;
		private System.Windows.Forms.ColumnHeader lvAddress;
		private System.Windows.Forms.ColumnHeader lvStatus;
		private System.Windows.Forms.ContextMenuStrip lvUnit_ContextMenu;
		private System.Windows.Forms.ToolStripMenuItem tsmOpen;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem tsmAdd;
		private System.Windows.Forms.ToolStripMenuItem tsmRemove;
		private System.Windows.Forms.Button pbOffline;
		private Comms.DiscoveryHelper discoHelper;
		private System.Windows.Forms.ProgressBar pbProgress;
		private System.Windows.Forms.PictureBox pictMainLogo;
		private readonly int lvNameIndex;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addClockToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeClockToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveClockListToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openClockListToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private PictureBox pictLogo;
		private System.Windows.Forms.ColumnHeader lvModel;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		private ToolStripMenuItem saveClockListToolStripMenuItem1;
		private ToolStripMenuItem loadClockListToolStripMenuItem;
		private MenuStrip menuStrip1;
		private CommonForms.frmSimpleMessage timeoutForm;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWind));
			this.pbDiscover = new System.Windows.Forms.Button();
			this.pbConfigure = new System.Windows.Forms.Button();
			this.pbQuit = new System.Windows.Forms.Button();
			this.lvUnit = new System.Windows.Forms.ListView();
			this.lvName = new System.Windows.Forms.ColumnHeader();
			this.lvAddress = new System.Windows.Forms.ColumnHeader();
			this.lvModel = new System.Windows.Forms.ColumnHeader();
			this.lvStatus = new System.Windows.Forms.ColumnHeader();
			this.lvUnit_ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.saveClockListToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.loadClockListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pbOffline = new System.Windows.Forms.Button();
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.pictMainLogo = new System.Windows.Forms.PictureBox();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addClockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeClockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveClockListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openClockListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pictLogo = new System.Windows.Forms.PictureBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.lvUnit_ContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictMainLogo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			//
			// pbDiscover
			//
			this.pbDiscover.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(104)))));
			this.pbDiscover.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbDiscover.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pbDiscover.ForeColor = System.Drawing.Color.White;
			this.pbDiscover.Location = new System.Drawing.Point(13, 2);
			this.pbDiscover.Name = "pbDiscover";
			this.pbDiscover.Size = new System.Drawing.Size(87, 25);
			this.pbDiscover.TabIndex = 0;
			this.pbDiscover.Text = "Discover";
			this.pbDiscover.UseVisualStyleBackColor = false;
			//
			// pbConfigure
			//
			this.pbConfigure.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(104)))));
			this.pbConfigure.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbConfigure.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pbConfigure.ForeColor = System.Drawing.Color.White;
			this.pbConfigure.Location = new System.Drawing.Point(13, 36);
			this.pbConfigure.Name = "pbConfigure";
			this.pbConfigure.Size = new System.Drawing.Size(87, 25);
			this.pbConfigure.TabIndex = 1;
			this.pbConfigure.Text = "Configure";
			this.pbConfigure.UseVisualStyleBackColor = false;
			this.pbConfigure.Click += new System.EventHandler(this.pbConfigure_Click);
			//
			// pbQuit
			//
			this.pbQuit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(104)))));
			this.pbQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.pbQuit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbQuit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pbQuit.ForeColor = System.Drawing.Color.White;
			this.pbQuit.Location = new System.Drawing.Point(13, 104);
			this.pbQuit.Name = "pbQuit";
			this.pbQuit.Size = new System.Drawing.Size(87, 25);
			this.pbQuit.TabIndex = 4;
			this.pbQuit.Text = "Quit";
			this.pbQuit.UseVisualStyleBackColor = false;
			this.pbQuit.Click += new System.EventHandler(this.pbQuit_Click);
			//
			// lvUnit
			//
			this.lvUnit.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.lvName,
				this.lvAddress,
				this.lvModel,
				this.lvStatus});
			this.lvUnit.ContextMenuStrip = this.lvUnit_ContextMenu;
			this.lvUnit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvUnit.FullRowSelect = true;
			this.lvUnit.HideSelection = false;
			this.lvUnit.Location = new System.Drawing.Point(13, 1);
			this.lvUnit.Margin = new System.Windows.Forms.Padding(13, 1, 0, 13);
			this.lvUnit.MultiSelect = false;
			this.lvUnit.Name = "lvUnit";
			this.tableLayoutPanel1.SetRowSpan(this.lvUnit, 2);
			this.lvUnit.Size = new System.Drawing.Size(539, 333);
			this.lvUnit.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.lvUnit.TabIndex = 5;
			this.lvUnit.UseCompatibleStateImageBehavior = false;
			this.lvUnit.View = System.Windows.Forms.View.Details;
			this.lvUnit.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvUnit_ColumnClick);
			//
			// lvName
			//
			this.lvName.Text = "Name";
			this.lvName.Width = 150;
			//
			// lvAddress
			//
			this.lvAddress.Text = "Address";
			this.lvAddress.Width = 100;
			//
			// lvModel
			//
			this.lvModel.Text = "Model";
			this.lvModel.Width = 100;
			//
			// lvStatus
			//
			this.lvStatus.Text = "Status";
			this.lvStatus.Width = 185;
			//
			// lvUnit_ContextMenu
			//
			this.lvUnit_ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsmOpen,
				this.toolStripSeparator1,
				this.tsmAdd,
				this.tsmRemove,
				this.saveClockListToolStripMenuItem1,
				this.loadClockListToolStripMenuItem});
			this.lvUnit_ContextMenu.Name = "lvUnit_ContextMenu";
			this.lvUnit_ContextMenu.Size = new System.Drawing.Size(147, 120);
			this.lvUnit_ContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.lvUnit_ContextOpen);
			//
			// tsmOpen
			//
			this.tsmOpen.Name = "tsmOpen";
			this.tsmOpen.Size = new System.Drawing.Size(146, 22);
			this.tsmOpen.Text = "configure";
			this.tsmOpen.Click += new System.EventHandler(this.pbConfigure_Click);
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(143, 6);
			//
			// tsmAdd
			//
			this.tsmAdd.Name = "tsmAdd";
			this.tsmAdd.Size = new System.Drawing.Size(146, 22);
			this.tsmAdd.Text = "add";
			this.tsmAdd.Click += new System.EventHandler(this.addClockToolStripMenuItem_Click);
			//
			// tsmRemove
			//
			this.tsmRemove.Name = "tsmRemove";
			this.tsmRemove.Size = new System.Drawing.Size(146, 22);
			this.tsmRemove.Text = "remove";
			this.tsmRemove.Click += new System.EventHandler(this.removeClockToolStripMenuItem_Click);
			//
			// saveClockListToolStripMenuItem1
			//
			this.saveClockListToolStripMenuItem1.Name = "saveClockListToolStripMenuItem1";
			this.saveClockListToolStripMenuItem1.Size = new System.Drawing.Size(146, 22);
			this.saveClockListToolStripMenuItem1.Text = "save clock list";
			this.saveClockListToolStripMenuItem1.Click += new System.EventHandler(this.saveClockListToolStripMenuItem1_Click);
			//
			// loadClockListToolStripMenuItem
			//
			this.loadClockListToolStripMenuItem.Name = "loadClockListToolStripMenuItem";
			this.loadClockListToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.loadClockListToolStripMenuItem.Text = "load clock list";
			this.loadClockListToolStripMenuItem.Click += new System.EventHandler(this.loadClockListToolStripMenuItem_Click);
			//
			// pbOffline
			//
			this.pbOffline.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(104)))));
			this.pbOffline.Enabled = false;
			this.pbOffline.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbOffline.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pbOffline.ForeColor = System.Drawing.Color.White;
			this.pbOffline.Location = new System.Drawing.Point(13, 70);
			this.pbOffline.Name = "pbOffline";
			this.pbOffline.Size = new System.Drawing.Size(87, 25);
			this.pbOffline.TabIndex = 3;
			this.pbOffline.Text = "Offline";
			this.pbOffline.UseVisualStyleBackColor = false;
			this.pbOffline.Click += new System.EventHandler(this.OffLine_Click);
			//
			// pbProgress
			//
			this.tableLayoutPanel1.SetColumnSpan(this.pbProgress, 2);
			this.pbProgress.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pbProgress.Location = new System.Drawing.Point(0, 347);
			this.pbProgress.Margin = new System.Windows.Forms.Padding(0);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(664, 15);
			this.pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.pbProgress.TabIndex = 6;
			//
			// pictMainLogo
			//
			this.pictMainLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pictMainLogo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictMainLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictMainLogo.Image")));
			this.pictMainLogo.Location = new System.Drawing.Point(558, 252);
			this.pictMainLogo.Margin = new System.Windows.Forms.Padding(6, 2, 2, 13);
			this.pictMainLogo.MaximumSize = new System.Drawing.Size(100, 82);
			this.pictMainLogo.MinimumSize = new System.Drawing.Size(100, 82);
			this.pictMainLogo.Name = "pictMainLogo";
			this.pictMainLogo.Size = new System.Drawing.Size(100, 82);
			this.pictMainLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictMainLogo.TabIndex = 7;
			this.pictMainLogo.TabStop = false;
			//
			// fileToolStripMenuItem
			//
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.addClockToolStripMenuItem,
				this.removeClockToolStripMenuItem,
				this.saveClockListToolStripMenuItem,
				this.openClockListToolStripMenuItem,
				this.toolStripSeparator3,
				this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			//
			// addClockToolStripMenuItem
			//
			this.addClockToolStripMenuItem.Name = "addClockToolStripMenuItem";
			this.addClockToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.addClockToolStripMenuItem.Text = "Add Clock";
			this.addClockToolStripMenuItem.Click += new System.EventHandler(this.addClockToolStripMenuItem_Click);
			//
			// removeClockToolStripMenuItem
			//
			this.removeClockToolStripMenuItem.Name = "removeClockToolStripMenuItem";
			this.removeClockToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.removeClockToolStripMenuItem.Text = "Remove Clock";
			this.removeClockToolStripMenuItem.Click += new System.EventHandler(this.removeClockToolStripMenuItem_Click);
			//
			// saveClockListToolStripMenuItem
			//
			this.saveClockListToolStripMenuItem.Name = "saveClockListToolStripMenuItem";
			this.saveClockListToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.saveClockListToolStripMenuItem.Text = "Save Clock List";
			this.saveClockListToolStripMenuItem.Click += new System.EventHandler(this.saveClockListToolStripMenuItem_Click);
			//
			// openClockListToolStripMenuItem
			//
			this.openClockListToolStripMenuItem.Name = "openClockListToolStripMenuItem";
			this.openClockListToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.openClockListToolStripMenuItem.Text = "Open Clock List";
			this.openClockListToolStripMenuItem.Click += new System.EventHandler(this.openClockListToolStripMenuItem_Click);
			//
			// toolStripSeparator3
			//
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(154, 6);
			//
			// exitToolStripMenuItem
			//
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			//
			// pictLogo
			//
			this.pictLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pictLogo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictLogo.Image")));
			this.pictLogo.Location = new System.Drawing.Point(320, 273);
			this.pictLogo.Margin = new System.Windows.Forms.Padding(2);
			this.pictLogo.MaximumSize = new System.Drawing.Size(100, 100);
			this.pictLogo.MinimumSize = new System.Drawing.Size(100, 100);
			this.pictLogo.Name = "pictLogo";
			this.pictLogo.Size = new System.Drawing.Size(100, 100);
			this.pictLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictLogo.TabIndex = 7;
			this.pictLogo.TabStop = false;
			//
			// tableLayoutPanel1
			//
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 112F));
			this.tableLayoutPanel1.Controls.Add(this.pbProgress, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.lvUnit, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.pictMainLogo, 1, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 24);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 102F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(664, 362);
			this.tableLayoutPanel1.TabIndex = 9;
			//
			// panel1
			//
			this.panel1.AutoSize = true;
			this.panel1.Controls.Add(this.pbQuit);
			this.panel1.Controls.Add(this.pbConfigure);
			this.panel1.Controls.Add(this.pbDiscover);
			this.panel1.Controls.Add(this.pbOffline);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(552, 0);
			this.panel1.Margin = new System.Windows.Forms.Padding(0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(112, 245);
			this.panel1.TabIndex = 6;
			//
			// menuStrip1
			//
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.fileToolStripMenuItem });
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
			this.menuStrip1.Size = new System.Drawing.Size(664, 24);
			this.menuStrip1.TabIndex = 8;
			this.menuStrip1.Text = "menuStrip1";
			//
			// MainWind
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.CancelButton = this.pbQuit;
			this.ClientSize = new System.Drawing.Size(664, 386);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainWind";
			this.Text = "--ALPHA-- GPS Clock Confuration Tool";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormClosing);
			this.Load += new System.EventHandler(this.MainWindowLoad);
			this.lvUnit_ContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictMainLogo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
