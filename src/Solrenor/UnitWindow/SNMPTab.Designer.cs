namespace Solrenor.UnitWindow
{
    internal partial class SNMPTab
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmAddresses = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.cbEnableSnmp = new System.Windows.Forms.CheckBox();
            this.gbSnmp = new System.Windows.Forms.Panel();
            this.gbCommunity = new System.Windows.Forms.GroupBox();
            this.tbPrivateCommunityName = new System.Windows.Forms.TextBox();
            this.lPublicCommunityGroup = new System.Windows.Forms.Label();
            this.lPrivateCommunityName = new System.Windows.Forms.Label();
            this.lPublicCommunityName = new System.Windows.Forms.Label();
            this.lPrivateCommunityGroup = new System.Windows.Forms.Label();
            this.cbPrivateCommunityGroup = new System.Windows.Forms.ComboBox();
            this.tbPublicCommunityName = new System.Windows.Forms.TextBox();
            this.cbPublicCommunityGroup = new System.Windows.Forms.ComboBox();
            this.rbSecPriv = new System.Windows.Forms.RadioButton();
            this.rbSecAuth = new System.Windows.Forms.RadioButton();
            this.rbSecNone = new System.Windows.Forms.RadioButton();
            this.lRequiredSecurity = new System.Windows.Forms.Label();
            this.lVersionAccepted = new System.Windows.Forms.Label();
            this.cbEnableV3 = new System.Windows.Forms.CheckBox();
            this.cbEnableV2c = new System.Windows.Forms.CheckBox();
            this.cbEnableV1 = new System.Windows.Forms.CheckBox();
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
            // cbEnableSnmp
            // 
            this.cbEnableSnmp.AutoSize = true;
            this.cbEnableSnmp.Checked = true;
            this.cbEnableSnmp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEnableSnmp.Location = new System.Drawing.Point(313, 5);
            this.cbEnableSnmp.Name = "cbEnableSnmp";
            this.cbEnableSnmp.Size = new System.Drawing.Size(59, 17);
            this.cbEnableSnmp.TabIndex = 0;
            this.cbEnableSnmp.Text = "Enable";
            this.cbEnableSnmp.UseVisualStyleBackColor = true;
            this.cbEnableSnmp.CheckedChanged += new System.EventHandler(this.cbGrouped_CheckedChanged);
            // 
            // gbSnmp
            // 
            this.gbSnmp.Controls.Add(this.gbCommunity);
            this.gbSnmp.Controls.Add(this.rbSecPriv);
            this.gbSnmp.Controls.Add(this.rbSecAuth);
            this.gbSnmp.Controls.Add(this.rbSecNone);
            this.gbSnmp.Controls.Add(this.lRequiredSecurity);
            this.gbSnmp.Controls.Add(this.lVersionAccepted);
            this.gbSnmp.Controls.Add(this.cbEnableV3);
            this.gbSnmp.Controls.Add(this.cbEnableV2c);
            this.gbSnmp.Controls.Add(this.cbEnableV1);
            this.gbSnmp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbSnmp.Location = new System.Drawing.Point(0, 0);
            this.gbSnmp.Name = "gbSnmp";
            this.gbSnmp.Size = new System.Drawing.Size(397, 380);
            this.gbSnmp.TabIndex = 1;
            this.gbSnmp.Text = "SNMP Configuration";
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
            this.gbCommunity.Location = new System.Drawing.Point(34, 164);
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
            this.lPublicCommunityGroup.Location = new System.Drawing.Point(27, 100);
            this.lPublicCommunityGroup.Name = "lPublicCommunityGroup";
            this.lPublicCommunityGroup.Size = new System.Drawing.Size(77, 13);
            this.lPublicCommunityGroup.TabIndex = 23;
            this.lPublicCommunityGroup.Text = "Security Group";
            // 
            // lPrivateCommunityName
            // 
            this.lPrivateCommunityName.AutoSize = true;
            this.lPrivateCommunityName.Location = new System.Drawing.Point(69, 23);
            this.lPrivateCommunityName.Name = "lPrivateCommunityName";
            this.lPrivateCommunityName.Size = new System.Drawing.Size(35, 13);
            this.lPrivateCommunityName.TabIndex = 6;
            this.lPrivateCommunityName.Text = "Name";
            // 
            // lPublicCommunityName
            // 
            this.lPublicCommunityName.AutoSize = true;
            this.lPublicCommunityName.Location = new System.Drawing.Point(69, 76);
            this.lPublicCommunityName.Name = "lPublicCommunityName";
            this.lPublicCommunityName.Size = new System.Drawing.Size(35, 13);
            this.lPublicCommunityName.TabIndex = 22;
            this.lPublicCommunityName.Text = "Name";
            // 
            // lPrivateCommunityGroup
            // 
            this.lPrivateCommunityGroup.AutoSize = true;
            this.lPrivateCommunityGroup.Location = new System.Drawing.Point(27, 47);
            this.lPrivateCommunityGroup.Name = "lPrivateCommunityGroup";
            this.lPrivateCommunityGroup.Size = new System.Drawing.Size(77, 13);
            this.lPrivateCommunityGroup.TabIndex = 8;
            this.lPrivateCommunityGroup.Text = "Security Group";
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
            // rbSecPriv
            // 
            this.rbSecPriv.AutoSize = true;
            this.rbSecPriv.Location = new System.Drawing.Point(149, 61);
            this.rbSecPriv.Name = "rbSecPriv";
            this.rbSecPriv.Size = new System.Drawing.Size(140, 17);
            this.rbSecPriv.TabIndex = 2;
            this.rbSecPriv.TabStop = true;
            this.rbSecPriv.Text = "Authentication && Privacy";
            this.rbSecPriv.UseVisualStyleBackColor = true;
            this.rbSecPriv.CheckedChanged += new System.EventHandler(this.rbSecNone_CheckedChanged);
            // 
            // rbSecAuth
            // 
            this.rbSecAuth.AutoSize = true;
            this.rbSecAuth.Location = new System.Drawing.Point(149, 38);
            this.rbSecAuth.Name = "rbSecAuth";
            this.rbSecAuth.Size = new System.Drawing.Size(93, 17);
            this.rbSecAuth.TabIndex = 1;
            this.rbSecAuth.TabStop = true;
            this.rbSecAuth.Text = "Authentication";
            this.rbSecAuth.UseVisualStyleBackColor = true;
            this.rbSecAuth.CheckedChanged += new System.EventHandler(this.rbSecNone_CheckedChanged);
            // 
            // rbSecNone
            // 
            this.rbSecNone.AutoSize = true;
            this.rbSecNone.Location = new System.Drawing.Point(149, 15);
            this.rbSecNone.Name = "rbSecNone";
            this.rbSecNone.Size = new System.Drawing.Size(51, 17);
            this.rbSecNone.TabIndex = 0;
            this.rbSecNone.TabStop = true;
            this.rbSecNone.Text = "None";
            this.rbSecNone.UseVisualStyleBackColor = true;
            this.rbSecNone.CheckedChanged += new System.EventHandler(this.rbSecNone_CheckedChanged);
            // 
            // lRequiredSecurity
            // 
            this.lRequiredSecurity.AutoSize = true;
            this.lRequiredSecurity.Location = new System.Drawing.Point(43, 17);
            this.lRequiredSecurity.Name = "lRequiredSecurity";
            this.lRequiredSecurity.Size = new System.Drawing.Size(91, 13);
            this.lRequiredSecurity.TabIndex = 20;
            this.lRequiredSecurity.Text = "Required Security";
            // 
            // lVersionAccepted
            // 
            this.lVersionAccepted.AutoSize = true;
            this.lVersionAccepted.Location = new System.Drawing.Point(40, 97);
            this.lVersionAccepted.Name = "lVersionAccepted";
            this.lVersionAccepted.Size = new System.Drawing.Size(96, 13);
            this.lVersionAccepted.TabIndex = 15;
            this.lVersionAccepted.Text = "Versions Accepted";
            // 
            // cbEnableV3
            // 
            this.cbEnableV3.AutoSize = true;
            this.cbEnableV3.Location = new System.Drawing.Point(149, 142);
            this.cbEnableV3.Name = "cbEnableV3";
            this.cbEnableV3.Size = new System.Drawing.Size(70, 17);
            this.cbEnableV3.TabIndex = 5;
            this.cbEnableV3.Text = "Version 3";
            this.cbEnableV3.UseVisualStyleBackColor = true;
            this.cbEnableV3.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbEnableV2c
            // 
            this.cbEnableV2c.AutoSize = true;
            this.cbEnableV2c.Location = new System.Drawing.Point(149, 118);
            this.cbEnableV2c.Name = "cbEnableV2c";
            this.cbEnableV2c.Size = new System.Drawing.Size(76, 17);
            this.cbEnableV2c.TabIndex = 4;
            this.cbEnableV2c.Text = "Version 2c";
            this.cbEnableV2c.UseVisualStyleBackColor = true;
            this.cbEnableV2c.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbEnableV1
            // 
            this.cbEnableV1.AutoSize = true;
            this.cbEnableV1.Location = new System.Drawing.Point(149, 95);
            this.cbEnableV1.Name = "cbEnableV1";
            this.cbEnableV1.Size = new System.Drawing.Size(70, 17);
            this.cbEnableV1.TabIndex = 3;
            this.cbEnableV1.Text = "Version 1";
            this.cbEnableV1.UseVisualStyleBackColor = true;
            this.cbEnableV1.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // SNMPTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbEnableSnmp);
            this.Controls.Add(this.gbSnmp);
            this.Name = "SNMPTab";
            this.Size = new System.Drawing.Size(397, 380);
            this.gbSnmp.ResumeLayout(false);
            this.gbSnmp.PerformLayout();
            this.gbCommunity.ResumeLayout(false);
            this.gbCommunity.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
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

        private System.Windows.Forms.CheckBox cbEnableV3;
        private System.Windows.Forms.CheckBox cbEnableV2c;
        private System.Windows.Forms.CheckBox cbEnableV1;
        private System.Windows.Forms.CheckBox cbEnableSnmp;

        private System.Windows.Forms.RadioButton rbSecPriv;
        private System.Windows.Forms.RadioButton rbSecAuth;
        private System.Windows.Forms.RadioButton rbSecNone;
        private System.Windows.Forms.Label lRequiredSecurity;
        private System.Windows.Forms.Label lVersionAccepted;
        private System.Windows.Forms.Label lPublicCommunityGroup;
        private System.Windows.Forms.Label lPublicCommunityName;
        private System.Windows.Forms.GroupBox gbCommunity;
    }
}
