/*
 * Builds a fixed-size dialog with the branded tool name, the executing assembly's version, the
 * logo and the window icon. The single OK button is both the accept and the cancel button, so
 * Enter and Escape both close it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ApplicationBranding;

namespace Solrenor.Windows
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    internal class AboutBox : Form
    {
        private PictureBox pbLogo;
        private Label lName;
        private Label lVersion;
        private Button bOK;

        public AboutBox()
        {
            // Must run first, because the labels and picture box are null until it creates them.
            InitializeComponent();
            string name = string.Format("{0} Clock Configuration Tool", Branding.Name);
            Text = "About " + name;
            lName.Text = name;
            // Takes the version from the executing assembly's own metadata.
            lVersion.Text = string.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            pbLogo.Image = Branding.Logo;
            Icon = Branding.WindowIcon;
        }

        private void InitializeComponent()
        {
            this.pbLogo = new PictureBox();
            this.lName = new Label();
            this.lVersion = new Label();
            this.bOK = new Button();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Location = new Point(12, 12);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(82, 40);
            this.pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lName
            // 
            this.lName.Font = new Font(this.Font, FontStyle.Bold);
            this.lName.Location = new Point(104, 12);
            this.lName.Name = "lName";
            this.lName.Size = new Size(260, 20);
            // 
            // lVersion
            // 
            this.lVersion.Location = new Point(104, 36);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new Size(260, 20);
            // 
            // bOK
            // 
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Location = new Point(289, 66);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 0;
            this.bOK.Text = "OK";
            // 
            // AboutBox
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bOK;
            this.ClientSize = new Size(376, 103);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.bOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
