/*
 * Shows a modal message with an icon, text and one or two buttons. The constructor fills the
 * designer-built controls, then replaces their fixed button positions and window size with ones
 * worked out from the label's preferred size. Show creates, shows and disposes one instance;
 * Cancel closes an open one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonForms
{
    /// <summary>
    /// A message with an icon and one or two buttons. The first button answers Yes, the second No;
    /// closing the window otherwise answers Cancel.
    /// </summary>
    public class frmSimpleMessage : Form
    {
        private PictureBox pbIcon;
        private Label lText;
        private Button bFirst;
        private Button bSecond;

        public frmSimpleMessage(Icon icon, string title, string text, string button1)
            : this(icon, title, text, button1, null)
        {
        }

        public frmSimpleMessage(Icon icon, string title, string text, string button1, string button2)
        {
            InitializeComponent();
            Text = title;
            if (icon != null)
            {
                pbIcon.Image = icon.ToBitmap();
            }
            lText.Text = text;
            bFirst.Text = button1;
            if (button2 != null)
            {
                bSecond.Text = button2;
            }
            else
            {
                bSecond.Visible = false;
            }
            // The window grows to the text, with the buttons on the right below it.
            Size textSize = lText.PreferredSize;
            // The label wraps at 320 pixels, so the width ranges from 220 to 388; text 100 wide
            // gives 56+100+12=168, which is raised to 220.
            int width = Math.Max(lText.Left + textSize.Width + 12, 220);
            // The buttons go 16 pixels below the text or the icon's bottom at 44, whichever is
            // lower: one 13-pixel line gives max(25,44)+16=60.
            int top = Math.Max(lText.Top + textSize.Height, pbIcon.Bottom) + 16;
            bSecond.Location = new Point(width - 12 - bSecond.Width, top);
            // With one button, the first button takes the right edge; in a 220-wide window that
            // puts it at x 128.
            bFirst.Location = new Point((button2 != null ? bSecond.Left - 6 : width - 12) - bFirst.Width, top);
            ClientSize = new Size(width, top + bFirst.Height + 12);
        }

        public static DialogResult Show(Icon icon, string title, string text, string button)
        {
            using (frmSimpleMessage msg = new frmSimpleMessage(icon, title, text, button))
            {
                return msg.ShowDialog();
            }
        }

        /// <summary>
        /// Closes the message as if it were dismissed.
        /// </summary>
        public void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.pbIcon = new PictureBox();
            this.lText = new Label();
            this.bFirst = new Button();
            this.bSecond = new Button();
            this.SuspendLayout();
            // 
            // pbIcon
            // 
            this.pbIcon.Location = new Point(12, 12);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(32, 32);
            this.pbIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // 
            // lText
            // 
            this.lText.AutoSize = true;
            this.lText.Location = new Point(56, 12);
            this.lText.MaximumSize = new Size(320, 0);
            this.lText.Name = "lText";
            // 
            // bFirst
            // 
            this.bFirst.DialogResult = DialogResult.Yes;
            this.bFirst.Location = new Point(206, 94);
            this.bFirst.Name = "bFirst";
            this.bFirst.Size = new Size(80, 25);
            this.bFirst.TabIndex = 0;
            // 
            // bSecond
            // 
            this.bSecond.DialogResult = DialogResult.No;
            this.bSecond.Location = new Point(292, 94);
            this.bSecond.Name = "bSecond";
            this.bSecond.Size = new Size(80, 25);
            this.bSecond.TabIndex = 1;
            // 
            // frmSimpleMessage
            // 
            this.AcceptButton = this.bFirst;
            this.ClientSize = new Size(384, 131);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.lText);
            this.Controls.Add(this.bFirst);
            this.Controls.Add(this.bSecond);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSimpleMessage";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
