namespace Solrenor.UnitWindow
{
    internal partial class SNMPNewTab
    {
        private System.ComponentModel.IContainer components = null;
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
            this.components = new System.ComponentModel.Container();
            this.cmAddresses = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.gbSnmp = new System.Windows.Forms.Panel();
            this.cbMaxUnAuthAccess = new System.Windows.Forms.ComboBox();
            this.cbMaxAuthAccess = new System.Windows.Forms.ComboBox();
            this.cbRequirePrivacy = new System.Windows.Forms.CheckBox();
            this.gbCommunity = new System.Windows.Forms.GroupBox();
            this.tbPrivateCommunityName = new System.Windows.Forms.TextBox();
            this.lPublicCommunityGroup = new System.Windows.Forms.Label();
            this.lPrivateCommunityName = new System.Windows.Forms.Label();
            this.lPublicCommunityName = new System.Windows.Forms.Label();
            this.lPrivateCommunityGroup = new System.Windows.Forms.Label();
            this.cbPrivateCommunityGroup = new System.Windows.Forms.ComboBox();
            this.tbPublicCommunityName = new System.Windows.Forms.TextBox();
            this.cbPublicCommunityGroup = new System.Windows.Forms.ComboBox();
            this.lMaxAuthAccess = new System.Windows.Forms.Label();
            this.lMaxUnauthAccess = new System.Windows.Forms.Label();
            this.gbSnmp.SuspendLayout();
            this.gbCommunity.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmAddresses
            // 
            this.cmAddresses.Name = "cmAddresses";
            this.cmAddresses.Size = new System.Drawing.Size(61, 4);
            // 
            // tsmEdit
            // 
            this.tsmEdit.Name = "tsmEdit";
            this.tsmEdit.Size = new System.Drawing.Size(32, 19);
            // 
            // tsmAdd
            // 
            this.tsmAdd.Name = "tsmAdd";
            this.tsmAdd.Size = new System.Drawing.Size(32, 19);
            // 
            // tsmRemove
            // 
            this.tsmRemove.Name = "tsmRemove";
            this.tsmRemove.Size = new System.Drawing.Size(32, 19);
            // 
            // gbSnmp
            // 
            this.gbSnmp.Controls.Add(this.cbMaxUnAuthAccess);
            this.gbSnmp.Controls.Add(this.cbMaxAuthAccess);
            this.gbSnmp.Controls.Add(this.cbRequirePrivacy);
            this.gbSnmp.Controls.Add(this.gbCommunity);
            this.gbSnmp.Controls.Add(this.lMaxAuthAccess);
            this.gbSnmp.Controls.Add(this.lMaxUnauthAccess);
            this.gbSnmp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbSnmp.Location = new System.Drawing.Point(0, 0);
            this.gbSnmp.Name = "gbSnmp";
            this.gbSnmp.Size = new System.Drawing.Size(397, 380);
            this.gbSnmp.TabIndex = 1;
            this.gbSnmp.Text = "SNMP Configuration";
            // 
            // cbMaxUnAuthAccess
            // 
            this.cbMaxUnAuthAccess.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMaxUnAuthAccess.FormattingEnabled = true;
            this.cbMaxUnAuthAccess.Items.AddRange(new object[] {
            "None",
            "Read Only",
            "Read/Write"});
            this.cbMaxUnAuthAccess.Location = new System.Drawing.Point(223, 99);
            this.cbMaxUnAuthAccess.Name = "cbMaxUnAuthAccess";
            this.cbMaxUnAuthAccess.Size = new System.Drawing.Size(121, 21);
            this.cbMaxUnAuthAccess.TabIndex = 28;
            this.cbMaxUnAuthAccess.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // cbMaxAuthAccess
            // 
            this.cbMaxAuthAccess.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMaxAuthAccess.FormattingEnabled = true;
            this.cbMaxAuthAccess.Items.AddRange(new object[] {
            "None",
            "Read Only",
            "Read/Write"});
            this.cbMaxAuthAccess.Location = new System.Drawing.Point(223, 30);
            this.cbMaxAuthAccess.Name = "cbMaxAuthAccess";
            this.cbMaxAuthAccess.Size = new System.Drawing.Size(121, 21);
            this.cbMaxAuthAccess.TabIndex = 27;
            this.cbMaxAuthAccess.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // cbRequirePrivacy
            // 
            this.cbRequirePrivacy.AutoSize = true;
            this.cbRequirePrivacy.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbRequirePrivacy.Location = new System.Drawing.Point(134, 66);
            this.cbRequirePrivacy.Name = "cbRequirePrivacy";
            this.cbRequirePrivacy.Size = new System.Drawing.Size(101, 17);
            this.cbRequirePrivacy.TabIndex = 26;
            this.cbRequirePrivacy.Text = "Require Privacy";
            this.cbRequirePrivacy.UseVisualStyleBackColor = true;
            this.cbRequirePrivacy.CheckedChanged += new System.EventHandler(this.cbRequirePrivacy_CheckedChanged);
            // 
            // gbCommunity
            // 
            this.gbCommunity.Controls.Add(this.tbPrivateCommunityName);
            this.gbCommunity.Controls.Add(this.lPublicCommunityGroup);
            this.gbCommunity.Controls.Add(this.lPrivateCommunityName);
            this.gbCommunity.Controls.Add(this.lPublicCommunityName);
            this.gbCommunity.Controls.Add(this.lPrivateCommunityGroup);
            this.gbCommunity.Controls.Add(this.cbPrivateCommunityGroup);
            this.gbCommunity.Controls.Add(this.tbPublicCommunityName);
            this.gbCommunity.Controls.Add(this.cbPublicCommunityGroup);
            this.gbCommunity.Location = new System.Drawing.Point(34, 152);
            this.gbCommunity.Name = "gbCommunity";
            this.gbCommunity.Size = new System.Drawing.Size(338, 127);
            this.gbCommunity.TabIndex = 24;
            this.gbCommunity.TabStop = false;
            this.gbCommunity.Text = "Community Strings (v1, v2c)";
            // 
            // tbPrivateCommunityName
            // 
            this.tbPrivateCommunityName.Location = new System.Drawing.Point(107, 19);
            this.tbPrivateCommunityName.Name = "tbPrivateCommunityName";
            this.tbPrivateCommunityName.Size = new System.Drawing.Size(173, 20);
            this.tbPrivateCommunityName.TabIndex = 6;
            this.tbPrivateCommunityName.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // lPublicCommunityGroup
            // 
            this.lPublicCommunityGroup.AutoSize = true;
            this.lPublicCommunityGroup.Location = new System.Drawing.Point(18, 100);
            this.lPublicCommunityGroup.Name = "lPublicCommunityGroup";
            this.lPublicCommunityGroup.Size = new System.Drawing.Size(86, 13);
            this.lPublicCommunityGroup.TabIndex = 23;
            this.lPublicCommunityGroup.Text = "Security Group 2";
            // 
            // lPrivateCommunityName
            // 
            this.lPrivateCommunityName.AutoSize = true;
            this.lPrivateCommunityName.Location = new System.Drawing.Point(60, 22);
            this.lPrivateCommunityName.Name = "lPrivateCommunityName";
            this.lPrivateCommunityName.Size = new System.Drawing.Size(44, 13);
            this.lPrivateCommunityName.TabIndex = 6;
            this.lPrivateCommunityName.Text = "Name 1";
            // 
            // lPublicCommunityName
            // 
            this.lPublicCommunityName.AutoSize = true;
            this.lPublicCommunityName.Location = new System.Drawing.Point(60, 76);
            this.lPublicCommunityName.Name = "lPublicCommunityName";
            this.lPublicCommunityName.Size = new System.Drawing.Size(44, 13);
            this.lPublicCommunityName.TabIndex = 22;
            this.lPublicCommunityName.Text = "Name 2";
            // 
            // lPrivateCommunityGroup
            // 
            this.lPrivateCommunityGroup.AutoSize = true;
            this.lPrivateCommunityGroup.Location = new System.Drawing.Point(18, 46);
            this.lPrivateCommunityGroup.Name = "lPrivateCommunityGroup";
            this.lPrivateCommunityGroup.Size = new System.Drawing.Size(86, 13);
            this.lPrivateCommunityGroup.TabIndex = 8;
            this.lPrivateCommunityGroup.Text = "Security Group 1";
            // 
            // cbPrivateCommunityGroup
            // 
            this.cbPrivateCommunityGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPrivateCommunityGroup.Location = new System.Drawing.Point(107, 43);
            this.cbPrivateCommunityGroup.Name = "cbPrivateCommunityGroup";
            this.cbPrivateCommunityGroup.Size = new System.Drawing.Size(173, 21);
            this.cbPrivateCommunityGroup.TabIndex = 7;
            this.cbPrivateCommunityGroup.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // tbPublicCommunityName
            // 
            this.tbPublicCommunityName.Location = new System.Drawing.Point(107, 73);
            this.tbPublicCommunityName.Name = "tbPublicCommunityName";
            this.tbPublicCommunityName.Size = new System.Drawing.Size(173, 20);
            this.tbPublicCommunityName.TabIndex = 8;
            this.tbPublicCommunityName.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // cbPublicCommunityGroup
            // 
            this.cbPublicCommunityGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPublicCommunityGroup.Location = new System.Drawing.Point(107, 97);
            this.cbPublicCommunityGroup.Name = "cbPublicCommunityGroup";
            this.cbPublicCommunityGroup.Size = new System.Drawing.Size(173, 21);
            this.cbPublicCommunityGroup.TabIndex = 9;
            this.cbPublicCommunityGroup.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // lMaxAuthAccess
            // 
            this.lMaxAuthAccess.AutoSize = true;
            this.lMaxAuthAccess.Location = new System.Drawing.Point(59, 33);
            this.lMaxAuthAccess.Name = "lMaxAuthAccess";
            this.lMaxAuthAccess.Size = new System.Drawing.Size(158, 13);
            this.lMaxAuthAccess.TabIndex = 20;
            this.lMaxAuthAccess.Text = "Maximum Authenticated Access";
            // 
            // lMaxUnauthAccess
            // 
            this.lMaxUnauthAccess.AutoSize = true;
            this.lMaxUnauthAccess.Location = new System.Drawing.Point(46, 102);
            this.lMaxUnauthAccess.Name = "lMaxUnauthAccess";
            this.lMaxUnauthAccess.Size = new System.Drawing.Size(171, 13);
            this.lMaxUnauthAccess.TabIndex = 15;
            this.lMaxUnauthAccess.Text = "Maximum Unauthenticated Access";
            // 
            // SNMPNewTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbSnmp);
            this.Name = "SNMPNewTab";
            this.Size = new System.Drawing.Size(397, 380);
            this.gbSnmp.ResumeLayout(false);
            this.gbSnmp.PerformLayout();
            this.gbCommunity.ResumeLayout(false);
            this.gbCommunity.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel gbSnmp;
        private System.Windows.Forms.ContextMenuStrip cmAddresses;
        private System.Windows.Forms.ToolStripMenuItem tsmEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmAdd;
        private System.Windows.Forms.ToolStripMenuItem tsmRemove;
        private System.Windows.Forms.ComboBox cbPublicCommunityGroup;
        private System.Windows.Forms.TextBox tbPublicCommunityName;
        private System.Windows.Forms.ComboBox cbPrivateCommunityGroup;
        private System.Windows.Forms.Label lPrivateCommunityGroup;
        private System.Windows.Forms.TextBox tbPrivateCommunityName;
        private System.Windows.Forms.Label lPrivateCommunityName;
        private System.Windows.Forms.Label lMaxAuthAccess;
        private System.Windows.Forms.Label lMaxUnauthAccess;
        private System.Windows.Forms.Label lPublicCommunityGroup;
        private System.Windows.Forms.Label lPublicCommunityName;
        private System.Windows.Forms.GroupBox gbCommunity;
        private System.Windows.Forms.ComboBox cbMaxAuthAccess;
        private System.Windows.Forms.CheckBox cbRequirePrivacy;
        private System.Windows.Forms.ComboBox cbMaxUnAuthAccess;
    }
}
