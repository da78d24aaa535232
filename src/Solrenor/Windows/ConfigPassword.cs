/*
 * Collects one masked password in a modal dialog. The prompt and title come from the caller, or
 * default to asking for the clock's current password. The caller reads Password after ShowDialog
 * returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.Windows
{
    /// <summary>
    /// Asks for a password: the clock's configuration password, or the one that encrypts or
    /// decrypts the protected sections of a configuration file.
    /// </summary>
    internal class ConfigPassword : Form
    {
        private Label lPrompt;
        private TextBox tbPassword;
        private Button bOK;
        private Button bCancel;

        public ConfigPassword()
            : this("Please enter the current password of the clock.", "Password")
        {
        }

        public ConfigPassword(string prompt, string title)
        {
            InitializeComponent();
            lPrompt.Text = prompt;
            Text = title;
        }

        public string Password
        {
            // Returns the text exactly as typed, empty included. It is readable even after Cancel,
            // so callers must check DialogResult first.
            get { return tbPassword.Text; }
        }

        private void InitializeComponent()
        {
            this.lPrompt = new Label();
            this.tbPassword = new TextBox();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lPrompt
            // 
            this.lPrompt.Location = new Point(12, 12);
            this.lPrompt.Name = "lPrompt";
            this.lPrompt.Size = new Size(300, 44);
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new Point(12, 60);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new Size(300, 20);
            this.tbPassword.TabIndex = 0;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // bOK
            // 
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Location = new Point(156, 90);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 1;
            this.bOK.Text = "OK";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(237, 90);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            // 
            // ConfigPassword
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(324, 127);
            this.Controls.Add(this.lPrompt);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
