using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// Edits one notification subscription. The types offered follow the mask of the caller:
    /// bit 0x01 allows the SNMP types and bit 0x20 the syslog types.
    /// </summary>
    internal class SubscriptionWind : Form
    {
        private const uint SnmpTypes = 0x01;
        private const uint SyslogTypes = 0x20;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Starts false and turns true only when OK passes its check, so closing from the title bar
        /// reports false.
        /// </summary>
        private bool MyResult;

        public SubscriptionWind(uint allowedTypeMask)
        {
            InitializeComponent();

            // List order is display order, SNMP types first. Mask 0x21 gives six entries: SNMPv1,
            // SNMPv2c, SNMPv3, HISTORIC, SYSLOG, SYSLOG_OLD. Bits other than 0x01 and 0x20 are
            // ignored, and a mask of 0 leaves the list empty.
            List<ChanSubscriptions.type> types = new List<ChanSubscriptions.type>();
            if ((allowedTypeMask & SnmpTypes) != 0)
                types.AddRange(new[] { ChanSubscriptions.type.SNMPv1, ChanSubscriptions.type.SNMPv2c, ChanSubscriptions.type.SNMPv3, ChanSubscriptions.type.HISTORIC });
            if ((allowedTypeMask & SyslogTypes) != 0)
                types.AddRange(new[] { ChanSubscriptions.type.SYSLOG, ChanSubscriptions.type.SYSLOG_OLD });
            foreach (ChanSubscriptions.type t in types)
                cbType.Items.Add(ChanSubscriptions.GetTypeString(t));
            // With no types offered, SelectedIndex stays -1 and OK refuses until Value supplies a
            // type.
            if (cbType.Items.Count > 0)
                cbType.SelectedIndex = 0;
        }

        /// <summary>
        /// True when the subscription was accepted with OK.
        /// </summary>
        public bool Result
        {
            get { return MyResult; }
        }

        /// <summary>
        /// Setting it shows the subscription; its own type stays selectable even if the mask
        /// leaves it out.
        /// </summary>
        public ChanSubscriptions Value
        {
            get
            {
                ChanSubscriptions sub = new ChanSubscriptions();
                // The combo holds display strings, so the type is turned back from the selected
                // text through TypeFromString.
                sub.TypeFromString(cbType.Text);
                // Builds a fresh IPAddress from the control's bytes each time Value is read.
                sub.IPV4Address = new IPAddress(ipAddress.GetAddressBytes());
                // Surrounding spaces are trimmed, and an empty box gives an empty security name.
                sub.SecurityName = tbSecurityName.Text.Trim();
                return sub;
            }
            set
            {
                // Appends a type the mask left out so an existing subscription can still show and
                // keep its own type.
                if (!cbType.Items.Contains(value.TypeString))
                    cbType.Items.Add(value.TypeString);
                cbType.SelectedItem = value.TypeString;
                // Both value and its IPV4Address must be non-null, since each is dereferenced
                // here.
                ipAddress.SetAddressBytes(value.IPV4Address.GetAddressBytes());
                tbSecurityName.Text = value.SecurityName;
            }
        }

        /// <summary>
        /// 0.0.0.0 marks an empty slot, so a subscription needs another address.
        /// </summary>
        private void bOK_Click(object sender, EventArgs e)
        {
            if (cbType.SelectedIndex == -1 || new IPAddress(ipAddress.GetAddressBytes()).Equals(IPAddress.Any))
            {
                MessageBox.Show(this, "Enter the type and the IPv4 address of the subscription.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Set before closing so Result is already true when ShowDialog returns.
            MyResult = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult.Cancel and makes it the
            // CancelButton, so Escape ends here too.
            MyResult = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lType = new System.Windows.Forms.Label();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.lAddress = new System.Windows.Forms.Label();
            this.ipAddress = new IPAddressControlLib.IPAddressControl();
            this.lSecurityName = new System.Windows.Forms.Label();
            this.tbSecurityName = new System.Windows.Forms.TextBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lType
            // 
            this.lType.AutoSize = true;
            this.lType.Location = new System.Drawing.Point(12, 15);
            this.lType.Name = "lType";
            this.lType.Text = "Type";
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.Location = new System.Drawing.Point(110, 12);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(170, 21);
            this.cbType.TabIndex = 0;
            // 
            // lAddress
            // 
            this.lAddress.AutoSize = true;
            this.lAddress.Location = new System.Drawing.Point(12, 44);
            this.lAddress.Name = "lAddress";
            this.lAddress.Text = "IPv4 Address";
            // 
            // ipAddress
            // 
            this.ipAddress.Location = new System.Drawing.Point(110, 41);
            this.ipAddress.Name = "ipAddress";
            this.ipAddress.Size = new System.Drawing.Size(170, 20);
            this.ipAddress.TabIndex = 1;
            // 
            // lSecurityName
            // 
            this.lSecurityName.AutoSize = true;
            this.lSecurityName.Location = new System.Drawing.Point(12, 73);
            this.lSecurityName.Name = "lSecurityName";
            this.lSecurityName.Text = "Security Name";
            // 
            // tbSecurityName
            // 
            this.tbSecurityName.Location = new System.Drawing.Point(110, 70);
            this.tbSecurityName.Name = "tbSecurityName";
            this.tbSecurityName.Size = new System.Drawing.Size(170, 20);
            this.tbSecurityName.TabIndex = 2;
            // 
            // bOK
            // 
            this.bOK.Location = new System.Drawing.Point(124, 104);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.TabIndex = 3;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(205, 104);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // SubscriptionWind
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(294, 139);
            this.Controls.Add(this.lType);
            this.Controls.Add(this.cbType);
            this.Controls.Add(this.lAddress);
            this.Controls.Add(this.ipAddress);
            this.Controls.Add(this.lSecurityName);
            this.Controls.Add(this.tbSecurityName);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SubscriptionWind";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Subscription";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lType;
        private System.Windows.Forms.ComboBox cbType;
        private System.Windows.Forms.Label lAddress;
        /// <summary>
        /// Address entry control whose GetAddressBytes and SetAddressBytes carry the four address
        /// bytes to and from Value.
        /// </summary>
        private IPAddressControlLib.IPAddressControl ipAddress;
        private System.Windows.Forms.Label lSecurityName;
        private System.Windows.Forms.TextBox tbSecurityName;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
    }
}
