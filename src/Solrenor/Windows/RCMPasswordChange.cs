/*
 * Lets the user turn a unit password on or off and type a new one twice. The checkbox enables the
 * two boxes, OK refuses to close until they match, and the caller then reads PasswordEnabled and
 * NewPassword.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.Windows
{
    /// <summary>
    /// The unit password of a legacy clock: whether it is enabled, and a new password entered
    /// twice (left empty to keep the current one).
    /// </summary>
    internal class RCMPasswordChange : Form
    {
        private CheckBox cbEnabled;
        private Label lNew;
        private TextBox tbNew;
        private Label lConfirm;
        private TextBox tbConfirm;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        public RCMPasswordChange(bool currentlyEnabled)
        {
            InitializeComponent();
            cbEnabled.Checked = currentlyEnabled;
            // Called by hand because Checked starts false. Setting it to false raises no
            // CheckedChanged, so without this call the boxes would stay enabled.
            cbEnabled_CheckedChanged(cbEnabled, EventArgs.Empty);
        }

        public string NewPassword
        {
            // Empty whenever protection is off, so text left in the disabled boxes is never passed
            // on.
            get { return cbEnabled.Checked ? tbNew.Text : string.Empty; }
        }

        public bool PasswordEnabled
        {
            get { return cbEnabled.Checked; }
        }

        private void cbEnabled_CheckedChanged(object sender, EventArgs e)
        {
            tbNew.Enabled = cbEnabled.Checked;
            tbConfirm.Enabled = cbEnabled.Checked;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            // bOK has no preset DialogResult, so returning here keeps the dialog open with the
            // mismatch message shown.
            if (cbEnabled.Checked && tbNew.Text != tbConfirm.Text)
            {
                lStatus.Text = "The new passwords do not match.";
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.cbEnabled = new CheckBox();
            this.lNew = new Label();
            this.tbNew = new TextBox();
            this.lConfirm = new Label();
            this.tbConfirm = new TextBox();
            this.lStatus = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // cbEnabled
            // 
            this.cbEnabled.Location = new Point(12, 12);
            this.cbEnabled.Name = "cbEnabled";
            this.cbEnabled.Size = new Size(300, 20);
            this.cbEnabled.TabIndex = 0;
            this.cbEnabled.Text = "Password protection enabled";
            this.cbEnabled.CheckedChanged += new EventHandler(this.cbEnabled_CheckedChanged);
            // 
            // lNew
            // 
            this.lNew.Location = new Point(12, 43);
            this.lNew.Name = "lNew";
            this.lNew.Size = new Size(140, 20);
            this.lNew.Text = "New password:";
            // 
            // tbNew
            // 
            this.tbNew.Location = new Point(158, 40);
            // The unit holds a password of up to 20 characters.
            this.tbNew.MaxLength = 20;
            this.tbNew.Name = "tbNew";
            this.tbNew.Size = new Size(154, 20);
            this.tbNew.TabIndex = 1;
            this.tbNew.UseSystemPasswordChar = true;
            // 
            // lConfirm
            // 
            this.lConfirm.Location = new Point(12, 69);
            this.lConfirm.Name = "lConfirm";
            this.lConfirm.Size = new Size(140, 20);
            this.lConfirm.Text = "Confirm new password:";
            // 
            // tbConfirm
            // 
            this.tbConfirm.Location = new Point(158, 66);
            this.tbConfirm.MaxLength = 20;
            this.tbConfirm.Name = "tbConfirm";
            this.tbConfirm.Size = new Size(154, 20);
            this.tbConfirm.TabIndex = 2;
            this.tbConfirm.UseSystemPasswordChar = true;
            // 
            // lStatus
            // 
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 94);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(300, 20);
            // 
            // bOK
            // 
            this.bOK.Location = new Point(156, 118);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 3;
            this.bOK.Text = "OK";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(237, 118);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            // 
            // RCMPasswordChange
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(324, 155);
            this.Controls.Add(this.cbEnabled);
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
            this.Name = "RCMPasswordChange";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Unit Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
