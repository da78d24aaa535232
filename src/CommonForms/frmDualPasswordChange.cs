/*
 * Checks and collects new authentication and privacy passwords for a clock: bOK_Click decides
 * which pairs the user filled in, runs each through frmPasswordChange.CheckNewPassword, and only
 * when every chosen pair passes writes the entries into the shared KavSet and closes with OK. The
 * current-password fields are enabled only with askCurrent, and the caller reads the written keys
 * from data after the dialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using KAV;

namespace CommonForms
{
    /// <summary>
    /// The password change for clocks with separate authentication and privacy passwords: for
    /// each, the current password and a new one entered twice. A pair whose new fields are both
    /// left empty is not changed. Writes "password.auth.current"/"password.auth.new" and
    /// "password.priv.current"/"password.priv.new" into the set it gets.
    /// </summary>
    internal class frmDualPasswordChange : Form
    {
        private GroupBox gbAuth;
        private TextBox tbAuthCurrent;
        private TextBox tbAuthNew;
        private TextBox tbAuthConfirm;
        private GroupBox gbPriv;
        private TextBox tbPrivCurrent;
        private TextBox tbPrivNew;
        private TextBox tbPrivConfirm;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        private KavSet data;
        private bool askCurrent;
        private bool checkPolicy;

        /// <param name="data">the policy keys and "user.own.name"; receives the passwords</param>
        /// <param name="askCurrent">whether the current passwords are asked for</param>
        /// <param name="checkPolicy">whether the new passwords must meet the policy</param>
        public frmDualPasswordChange(KavSet data, bool askCurrent, bool checkPolicy)
        {
            InitializeComponent();
            this.data = data;
            this.askCurrent = askCurrent;
            this.checkPolicy = checkPolicy;
            // Disabled current fields are never read: bOK_Click writes the current keys only with
            // askCurrent.
            tbAuthCurrent.Enabled = askCurrent;
            tbPrivCurrent.Enabled = askCurrent;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            // A pair counts as changed when either of its new fields has text; a new password
            // typed with an empty confirmation still counts and then fails the match check.
            bool changeAuth = tbAuthNew.Text.Length > 0 || tbAuthConfirm.Text.Length > 0;
            bool changePriv = tbPrivNew.Text.Length > 0 || tbPrivConfirm.Text.Length > 0;
            string error = null;
            if (!changeAuth && !changePriv)
            {
                error = "Please enter a new password.";
            }
            else if (changeAuth)
            {
                error = frmPasswordChange.CheckNewPassword(data, tbAuthNew.Text, tbAuthConfirm.Text, checkPolicy);
            }
            // The privacy pair is checked only after the authentication pair passed, so at most
            // one error shows at a time.
            if (error == null && changePriv)
            {
                error = frmPasswordChange.CheckNewPassword(data, tbPrivNew.Text, tbPrivConfirm.Text, checkPolicy);
                if (error != null)
                {
                    error = "Privacy password: " + error;
                }
            }
            if (error != null)
            {
                lStatus.Text = error;
                // Nothing has been written to data yet, so a refused entry leaves the set as it
                // was and the dialog open.
                return;
            }
            if (changeAuth)
            {
                if (askCurrent)
                {
                    data.Set("password.auth.current", tbAuthCurrent.Text);
                }
                data.Set("password.auth.new", tbAuthNew.Text);
            }
            if (changePriv)
            {
                if (askCurrent)
                {
                    data.Set("password.priv.current", tbPrivCurrent.Text);
                }
                data.Set("password.priv.new", tbPrivNew.Text);
            }
            // bOK has no DialogResult of its own, so this is the only way the dialog closes with
            // OK.
            DialogResult = DialogResult.OK;
        }

        private static TextBox AddField(GroupBox box, string name, string label, int row)
        {
            Label l = new Label();
            // Rows sit 26 pixels apart: row 2 puts the label at y 74 and its text box at y 71.
            l.Location = new Point(8, 22 + row * 26);
            l.Size = new Size(140, 20);
            l.Text = label;
            TextBox tb = new TextBox();
            tb.Location = new Point(150, 19 + row * 26);
            tb.Name = name;
            tb.Size = new Size(160, 20);
            tb.TabIndex = row;
            tb.UseSystemPasswordChar = true;
            box.Controls.Add(l);
            box.Controls.Add(tb);
            return tb;
        }

        private void InitializeComponent()
        {
            this.gbAuth = new GroupBox();
            this.gbPriv = new GroupBox();
            this.lStatus = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // gbAuth
            // 
            this.gbAuth.Location = new Point(12, 12);
            this.gbAuth.Name = "gbAuth";
            this.gbAuth.Size = new Size(320, 100);
            this.gbAuth.TabIndex = 0;
            this.gbAuth.Text = "Authentication password";
            this.tbAuthCurrent = AddField(this.gbAuth, "tbAuthCurrent", "Current password:", 0);
            this.tbAuthNew = AddField(this.gbAuth, "tbAuthNew", "New password:", 1);
            this.tbAuthConfirm = AddField(this.gbAuth, "tbAuthConfirm", "Confirm new password:", 2);
            // 
            // gbPriv
            // 
            this.gbPriv.Location = new Point(12, 118);
            this.gbPriv.Name = "gbPriv";
            this.gbPriv.Size = new Size(320, 100);
            this.gbPriv.TabIndex = 1;
            this.gbPriv.Text = "Privacy password";
            this.tbPrivCurrent = AddField(this.gbPriv, "tbPrivCurrent", "Current password:", 0);
            this.tbPrivNew = AddField(this.gbPriv, "tbPrivNew", "New password:", 1);
            this.tbPrivConfirm = AddField(this.gbPriv, "tbPrivConfirm", "Confirm new password:", 2);
            // 
            // lStatus
            // 
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 224);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(320, 30);
            // 
            // bOK
            // 
            this.bOK.Location = new Point(176, 258);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 2;
            this.bOK.Text = "OK";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(257, 258);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 3;
            this.bCancel.Text = "Cancel";
            // 
            // frmDualPasswordChange
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(344, 295);
            this.Controls.Add(this.gbAuth);
            this.Controls.Add(this.gbPriv);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDualPasswordChange";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change Passwords";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
