using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KAV;
using Solrenor.Config;

namespace CommonForms
{
    /// <summary>
    /// Asks for the current password and a new one entered twice, checks the new one against the
    /// password policy in the set it gets, and writes "password.auth.current" and
    /// "password.auth.new" (or "password.priv.*" for the privacy password) into that set.
    /// </summary>
    internal class frmPasswordChange : Form
    {
        private Label lCurrent;
        private TextBox tbCurrent;
        private Label lNew;
        private TextBox tbNew;
        private Label lConfirm;
        private TextBox tbConfirm;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        private KavSet data;
        private string prefix;
        private bool checkPolicy;
        private bool askCurrent = true;

        /// <param name="data">the policy keys and "user.own.name"; receives the passwords</param>
        /// <param name="auth">true for the authentication password, false for the privacy one</param>
        /// <param name="checkPolicy">whether the new password must meet the policy</param>
        public frmPasswordChange(KavSet data, bool auth, bool checkPolicy)
        {
            InitializeComponent();
            this.data = data;
            this.checkPolicy = checkPolicy;
            prefix = auth ? "password.auth" : "password.priv";
            Text = auth ? "Change Password" : "Change Privacy Password";
        }

        /// <summary>
        /// Hides the current-password field: the new password is set without it.
        /// </summary>
        public void NoCurrent()
        {
            askCurrent = false;
            lCurrent.Visible = false;
            tbCurrent.Visible = false;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            string error = CheckNewPassword(data, tbNew.Text, tbConfirm.Text, checkPolicy);
            if (error != null)
            {
                lStatus.Text = error;
                tbNew.Focus();
                return;
            }
            if (askCurrent)
            {
                data.Set(prefix + ".current", tbCurrent.Text);
            }
            data.Set(prefix + ".new", tbNew.Text);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Checks a new password and its confirmation, and with checkPolicy the policy in data.
        /// Returns null when it is accepted, otherwise the reason.
        /// </summary>
        internal static string CheckNewPassword(KavSet data, string password, string confirm, bool checkPolicy)
        {
            if (password != confirm)
            {
                return "The new passwords do not match.";
            }
            return checkPolicy ? CheckPolicy(data, password) : null;
        }

        /// <summary>
        /// The password policy: minimum and maximum length, characters from at least n of the four
        /// kinds (upper case, lower case, numeric and other), and, when set, not containing the
        /// user name. A policy key that is absent does not apply.
        /// </summary>
        internal static string CheckPolicy(KavSet data, string password)
        {
            KavElement value;
            if ((value = Value(data, PasswordPolicy.F.minimumLength)) != null && password.Length < value.Int32)
            {
                return string.Format("The password must be at least {0} characters long.", value.Int32);
            }
            if ((value = Value(data, PasswordPolicy.F.maximumLength)) != null && value.Int32 > 0 && password.Length > value.Int32)
            {
                return string.Format("The password must be at most {0} characters long.", value.Int32);
            }
            if ((value = Value(data, PasswordPolicy.F.nOfFour)) != null)
            {
                int kinds = (password.Any(char.IsUpper) ? 1 : 0)
                    + (password.Any(char.IsLower) ? 1 : 0)
                    + (password.Any(char.IsDigit) ? 1 : 0)
                    + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
                if (kinds < value.Int32)
                {
                    return string.Format("The password must contain at least {0} of: upper case, lower case, numeric and other characters.", value.Int32);
                }
            }
            KavElement name = Value(data, "user.own.name");
            if ((value = Value(data, PasswordPolicy.F.cantContainUsername)) != null && value.Bool
                && name != null && name.String.Length > 0
                && password.IndexOf(name.String, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "The password must not contain the user name.";
            }
            return null;
        }

        /// <summary>
        /// The element of key when it holds a value. Its access does not matter: the dialog's
        /// callers add "user.own.name" themselves, without access.
        /// </summary>
        private static KavElement Value(KavSet data, string key)
        {
            KavElement element = data.Get(key);
            return element != null && element.IsSet() ? element : null;
        }

        private void InitializeComponent()
        {
            this.lCurrent = new Label();
            this.tbCurrent = new TextBox();
            this.lNew = new Label();
            this.tbNew = new TextBox();
            this.lConfirm = new Label();
            this.tbConfirm = new TextBox();
            this.lStatus = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lCurrent
            // 
            this.lCurrent.Location = new Point(12, 15);
            this.lCurrent.Name = "lCurrent";
            this.lCurrent.Size = new Size(140, 20);
            this.lCurrent.Text = "Current password:";
            // 
            // tbCurrent
            // 
            this.tbCurrent.Location = new Point(158, 12);
            this.tbCurrent.Name = "tbCurrent";
            this.tbCurrent.Size = new Size(170, 20);
            this.tbCurrent.TabIndex = 0;
            this.tbCurrent.UseSystemPasswordChar = true;
            // 
            // lNew
            // 
            this.lNew.Location = new Point(12, 41);
            this.lNew.Name = "lNew";
            this.lNew.Size = new Size(140, 20);
            this.lNew.Text = "New password:";
            // 
            // tbNew
            // 
            this.tbNew.Location = new Point(158, 38);
            this.tbNew.Name = "tbNew";
            this.tbNew.Size = new Size(170, 20);
            this.tbNew.TabIndex = 1;
            this.tbNew.UseSystemPasswordChar = true;
            // 
            // lConfirm
            // 
            this.lConfirm.Location = new Point(12, 67);
            this.lConfirm.Name = "lConfirm";
            this.lConfirm.Size = new Size(140, 20);
            this.lConfirm.Text = "Confirm new password:";
            // 
            // tbConfirm
            // 
            this.tbConfirm.Location = new Point(158, 64);
            this.tbConfirm.Name = "tbConfirm";
            this.tbConfirm.Size = new Size(170, 20);
            this.tbConfirm.TabIndex = 2;
            this.tbConfirm.UseSystemPasswordChar = true;
            // 
            // lStatus
            // 
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 93);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(316, 30);
            // 
            // bOK
            // 
            this.bOK.Location = new Point(172, 128);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 3;
            this.bOK.Text = "OK";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(253, 128);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            // 
            // frmPasswordChange
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(340, 165);
            this.Controls.Add(this.lCurrent);
            this.Controls.Add(this.tbCurrent);
            this.Controls.Add(this.lNew);
            this.Controls.Add(this.tbNew);
            this.Controls.Add(this.lConfirm);
            this.Controls.Add(this.tbConfirm);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPasswordChange";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
