/*
 * A dialog that asks for a group name and, when Add is pressed, passes it to UserManager.addGroup.
 * On success it looks the group up by the same name, keeps it for the Group property and closes
 * with OK. On any other result it stays open and shows the reason in red in the status label.
 * Cancel closes through the button's own DialogResult and adds nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.Config.View
{
    /// <summary>
    /// Adds a group through the user manager's rules.
    /// </summary>
    internal class GroupAdd : Form
    {
        private Label lName;
        private TextBox tbName;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        private UserManager um;
        private UserManager.Group group;

        public GroupAdd(UserManager um)
        {
            InitializeComponent();
            this.um = um;
        }

        /// <summary>
        /// The group added, once the dialog closes with OK.
        /// </summary>
        public UserManager.Group Group
        {
            get { return group; }
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            // The trimmed name is both added and looked up, so the two calls use the same key.
            string name = tbName.Text.Trim();
            switch (um.addGroup(name))
            {
                case UserManager.Result.OK:
                    group = um.group(name);
                    // The group is set before the dialog closes, so the caller can read Group
                    // right after ShowDialog returns OK.
                    DialogResult = DialogResult.OK;
                    return;
                case UserManager.Result.ALREADY_EXISTS:
                    lStatus.Text = "A group with this name already exists.";
                    break;
                case UserManager.Result.NO_SPACE:
                    lStatus.Text = "No more groups can be added.";
                    break;
                default:
                    // Any other result is reported by the name: an empty trimmed name gets a
                    // prompt, and a non-empty one gets the unchangeable message.
                    lStatus.Text = name.Length == 0 ? "Please enter a group name." : "Groups cannot be changed.";
                    break;
            }
        }

        private void InitializeComponent()
        {
            this.lName = new Label();
            this.tbName = new TextBox();
            this.lStatus = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lName
            // 
            this.lName.Location = new Point(12, 15);
            this.lName.Name = "lName";
            this.lName.Size = new Size(80, 20);
            this.lName.Text = "Group name:";
            // 
            // tbName
            // 
            this.tbName.Location = new Point(98, 12);
            this.tbName.Name = "tbName";
            this.tbName.Size = new Size(170, 20);
            this.tbName.TabIndex = 0;
            // 
            // lStatus
            // 
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 40);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(256, 20);
            // 
            // bOK
            // 
            this.bOK.Location = new Point(112, 66);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 1;
            this.bOK.Text = "Add";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(193, 66);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            // 
            // GroupAdd
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(280, 103);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupAdd";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Group";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
