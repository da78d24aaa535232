/*
 * A dialog that adds a named user to one group and can set its passwords at the same time. When
 * Add is pressed, each filled password pair is first checked against the stored password policy.
 * Only if every check passes is UserManager.addUser called, so a rejected password never leaves a
 * user half added. After a successful add, the user is looked up by name and given the non-empty
 * passwords, and the dialog closes with OK. Any failure keeps it open with one message in the
 * status label.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonForms;
using KAV;

namespace Solrenor.Config.View
{
    /// <summary>
    /// Adds a user to a group through the user manager's rules, with its password (and privacy
    /// password when the clock has two). A password may be left empty to be set later; one that is
    /// given must be entered twice and meet the password policy.
    /// </summary>
    internal class UserAdd : Form
    {
        private Label lName;
        private TextBox tbName;
        private Label lPassword;
        private TextBox tbPassword;
        private Label lConfirm;
        private TextBox tbConfirm;
        private Label lPrivPassword;
        private TextBox tbPrivPassword;
        private Label lPrivConfirm;
        private TextBox tbPrivConfirm;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        private UserManager um;
        private string groupName;
        private bool twoPasswords;
        private UserManager.User user;

        public UserAdd(UserManager um, string groupName, bool twoPasswords)
        {
            InitializeComponent();
            this.um = um;
            this.groupName = groupName;
            this.twoPasswords = twoPasswords;
            Text = string.Format("Add User to {0}", groupName);
            // The privacy rows are only hidden and stay in the layout; when twoPasswords is false
            // their text is ignored, because each later use also tests twoPasswords.
            lPrivPassword.Visible = twoPasswords;
            tbPrivPassword.Visible = twoPasswords;
            lPrivConfirm.Visible = twoPasswords;
            tbPrivConfirm.Visible = twoPasswords;
        }

        /// <summary>
        /// The user added, once the dialog closes with OK.
        /// </summary>
        public UserManager.User User
        {
            get { return user; }
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            string name = tbName.Text.Trim();
            // One policy set serves both checks; it carries the typed name under user.own.name
            // next to the stored policy fields.
            KavSet policy = Policy(name);
            string error = null;
            // A pair is checked when either box has text, so text in the confirm box alone is
            // still checked against an empty password; two empty boxes mean no password is set
            // now.
            if (tbPassword.Text.Length > 0 || tbConfirm.Text.Length > 0)
            {
                error = frmPasswordChange.CheckNewPassword(policy, tbPassword.Text, tbConfirm.Text, true);
            }
            // The privacy pair is checked only if the first pair passed, so at most one error is
            // shown, and the prefix tells which pair failed.
            if (error == null && twoPasswords && (tbPrivPassword.Text.Length > 0 || tbPrivConfirm.Text.Length > 0))
            {
                error = frmPasswordChange.CheckNewPassword(policy, tbPrivPassword.Text, tbPrivConfirm.Text, true);
                if (error != null)
                {
                    error = "Privacy password: " + error;
                }
            }
            if (error == null)
            {
                switch (um.addUser(groupName, name))
                {
                    case UserManager.Result.OK:
                        user = um.user(name);
                        // An empty box leaves that password as the new user has it; the confirm
                        // box is not read here because the check above already compared the two.
                        if (tbPassword.Text.Length > 0)
                        {
                            user.AuthPassword = tbPassword.Text;
                        }
                        if (twoPasswords && tbPrivPassword.Text.Length > 0)
                        {
                            user.PrivPassword = tbPrivPassword.Text;
                        }
                        DialogResult = DialogResult.OK;
                        return;
                    case UserManager.Result.ALREADY_EXISTS:
                        error = "A user with this name already exists.";
                        break;
                    case UserManager.Result.NO_SPACE:
                        error = "No more users can be added.";
                        break;
                    case UserManager.Result.NOT_FOUND:
                        error = "The group no longer exists.";
                        break;
                    default:
                        error = name.Length == 0 ? "Please enter a user name." : "Users cannot be changed.";
                        break;
                }
            }
            lStatus.Text = error;
        }

        /// <summary>
        /// The password policy of the configuration the users are kept in (every user reads and
        /// writes that one set), with the new user's name.
        /// </summary>
        private KavSet Policy(string name)
        {
            KavSet policy = new KavSet();
            // Flattens every group's names and takes the first user whose lookup is not null; all
            // users share the same policy fields, so any one of them serves. With no users, the
            // policy holds only the name.
            UserManager.User existing = um.getNames().SelectMany(x => x.Value).Select(x => um.user(x)).FirstOrDefault(x => x != null);
            if (existing != null)
            {
                // Only the PasswordPolicy fields are copied from that user's data, not the rest of
                // it.
                policy.Set(existing.data, PasswordPolicy.F.all());
            }
            policy.Set("user.own.name", name);
            return policy;
        }

        private Label AddLabel(string name, string text, int row)
        {
            Label l = new Label();
            // Rows are 26 pixels apart, with each box 3 pixels above its label to line up the
            // text; for example, row 2 puts the label at y 67 and the box at y 64.
            l.Location = new Point(12, 15 + row * 26);
            l.Name = name;
            l.Size = new Size(150, 20);
            l.Text = text;
            Controls.Add(l);
            return l;
        }

        private TextBox AddTextBox(string name, int row, bool password)
        {
            TextBox tb = new TextBox();
            tb.Location = new Point(168, 12 + row * 26);
            tb.Name = name;
            tb.Size = new Size(160, 20);
            // The tab order follows the rows 0 to 4, and the buttons continue it with 5 and 6.
            tb.TabIndex = row;
            tb.UseSystemPasswordChar = password;
            Controls.Add(tb);
            return tb;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.lName = AddLabel("lName", "User name:", 0);
            this.tbName = AddTextBox("tbName", 0, false);
            this.lPassword = AddLabel("lPassword", "Password:", 1);
            this.tbPassword = AddTextBox("tbPassword", 1, true);
            this.lConfirm = AddLabel("lConfirm", "Confirm password:", 2);
            this.tbConfirm = AddTextBox("tbConfirm", 2, true);
            this.lPrivPassword = AddLabel("lPrivPassword", "Privacy password:", 3);
            this.tbPrivPassword = AddTextBox("tbPrivPassword", 3, true);
            this.lPrivConfirm = AddLabel("lPrivConfirm", "Confirm privacy password:", 4);
            this.tbPrivConfirm = AddTextBox("tbPrivConfirm", 4, true);
            // 
            // lStatus
            // 
            this.lStatus = new Label();
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 145);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(316, 30);
            // 
            // bOK
            // 
            this.bOK = new Button();
            this.bOK.Location = new Point(172, 180);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 5;
            this.bOK.Text = "Add";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel = new Button();
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(253, 180);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 6;
            this.bCancel.Text = "Cancel";
            // 
            // UserAdd
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(340, 217);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserAdd";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
