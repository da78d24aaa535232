/*
 * Runs a modal dialog and turns its one text field into an IPv4 address: ShowDialog shows the base
 * dialog, and only an OK close (the Add button or Enter) leads to Parse checking the trimmed text.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CommonForms
{
    /// <summary>
    /// Asks for the IPv4 address of a clock to add.
    /// </summary>
    internal class IpAddressEntry : Form
    {
        private Label lAddress;
        private TextBox tbAddress;
        private Button bOK;
        private Button bCancel;

        public IpAddressEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog; gives the address entered, or null when it is cancelled or the entry
        /// is not an IPv4 address in dotted form.
        /// </summary>
        public new IPAddress ShowDialog()
        {
            // Hides Form.ShowDialog with new rather than overriding it, so a call through a Form
            // reference gets the plain DialogResult.
            if (base.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return Parse(tbAddress.Text);
        }

        private static IPAddress Parse(string text)
        {
            IPAddress address;
            text = text.Trim();
            // IPAddress.TryParse also takes short forms such as "10.1" (10.0.0.1); only the four
            // dotted parts are an address here.
            if (text.Split('.').Length == 4 && IPAddress.TryParse(text, out address) && address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address;
            }
            return null;
        }

        private void InitializeComponent()
        {
            this.lAddress = new Label();
            this.tbAddress = new TextBox();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lAddress
            // 
            this.lAddress.Location = new Point(12, 15);
            this.lAddress.Name = "lAddress";
            this.lAddress.Size = new Size(80, 20);
            this.lAddress.Text = "IP address:";
            // 
            // tbAddress
            // 
            this.tbAddress.Location = new Point(98, 12);
            this.tbAddress.Name = "tbAddress";
            this.tbAddress.Size = new Size(150, 20);
            this.tbAddress.TabIndex = 0;
            // 
            // bOK
            // 
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Location = new Point(92, 44);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 1;
            this.bOK.Text = "Add";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(173, 44);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            // 
            // IpAddressEntry
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(260, 81);
            this.Controls.Add(this.lAddress);
            this.Controls.Add(this.tbAddress);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IpAddressEntry";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Clock";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
