/*
 * Fills a list box with the sorted names of Program.MyOfflineConfigs, keeps the Open button
 * enabled only while a name is selected, and hands the selected entry's bytes back through
 * Selected once the dialog closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValvaVia;

namespace CommonForms
{
    /// <summary>
    /// Lists the offline clock descriptors that ship with the program (Program.MyOfflineConfigs)
    /// and gives the chosen one as a stream.
    /// </summary>
    internal class OfflineClocks : Form
    {
        private ListBox lbClocks;
        private Button bOK;
        private Button bCancel;

        public OfflineClocks()
        {
            InitializeComponent();
            if (Program.MyOfflineConfigs != null)
            {
                // ToArray<object> matches the object[] that AddRange takes; sorting gives the list
                // a fixed order whatever the dictionary's order.
                lbClocks.Items.AddRange(Program.MyOfflineConfigs.Keys.OrderBy(x => x).ToArray<object>());
            }
            if (lbClocks.Items.Count > 0)
            {
                lbClocks.SelectedIndex = 0;
            }
            bOK.Enabled = lbClocks.SelectedIndex >= 0;
        }

        /// <summary>
        /// The chosen descriptor, or null when none is chosen.
        /// </summary>
        public Stream Selected
        {
            get
            {
                string name = lbClocks.SelectedItem as string;
                if (name == null)
                {
                    return null;
                }
                // Each read wraps the stored bytes in a new read-only stream, so the caller owns
                // and disposes it.
                return new MemoryStream(Program.MyOfflineConfigs[name], false);
            }
        }

        private void lbClocks_SelectedIndexChanged(object sender, EventArgs e)
        {
            bOK.Enabled = lbClocks.SelectedIndex >= 0;
        }

        private void lbClocks_DoubleClick(object sender, EventArgs e)
        {
            if (lbClocks.SelectedIndex >= 0)
            {
                // Setting DialogResult closes the modal dialog just as the Open button does.
                DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this.lbClocks = new ListBox();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lbClocks
            // 
            this.lbClocks.Location = new Point(12, 12);
            this.lbClocks.Name = "lbClocks";
            this.lbClocks.Size = new Size(260, 160);
            this.lbClocks.TabIndex = 0;
            this.lbClocks.SelectedIndexChanged += new EventHandler(this.lbClocks_SelectedIndexChanged);
            this.lbClocks.DoubleClick += new EventHandler(this.lbClocks_DoubleClick);
            // 
            // bOK
            // 
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Location = new Point(116, 182);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 1;
            this.bOK.Text = "Open";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(197, 182);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            // 
            // OfflineClocks
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(284, 219);
            this.Controls.Add(this.lbClocks);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OfflineClocks";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Offline Clocks";
            this.ResumeLayout(false);
        }
    }
}
