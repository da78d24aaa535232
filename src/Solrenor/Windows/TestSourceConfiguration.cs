using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.Windows
{
    /// <summary>
    /// Sets the time at which the clock's test source starts (OK), or stops a test source that is
    /// active or armed (No).
    /// </summary>
    internal class TestSourceConfiguration : Form
    {
        private Label lTime;
        private DateTimePicker dtpTime;
        private Button bStart;
        private Button bStop;
        private Button bCancel;

        private bool utc;

        /// <param name="initialUtc">the time first shown, in UTC</param>
        /// <param name="utc">whether the time is entered as UTC (otherwise as local time)</param>
        /// <param name="isRCM">whether the clock is a legacy (RCM) clock</param>
        /// <param name="active">whether a test is active or armed, so that it can be stopped</param>
        public TestSourceConfiguration(DateTime initialUtc, bool utc, bool isRCM, bool active)
        {
            InitializeComponent();
            this.utc = utc;
            dtpTime.Value = utc ? initialUtc : initialUtc.ToLocalTime();
            lTime.Text = utc ? "Test start time (UTC):" : "Test start time (local):";
            Text = isRCM ? "Test Source (legacy clock)" : "Test Source";
            bStop.Enabled = active;
        }

        /// <summary>
        /// The test start time chosen, with its kind (UTC or local) set.
        /// </summary>
        public DateTime Value
        {
            get { return DateTime.SpecifyKind(dtpTime.Value, utc ? DateTimeKind.Utc : DateTimeKind.Local); }
        }

        private void InitializeComponent()
        {
            this.lTime = new Label();
            this.dtpTime = new DateTimePicker();
            this.bStart = new Button();
            this.bStop = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lTime
            // 
            this.lTime.Location = new Point(12, 15);
            this.lTime.Name = "lTime";
            this.lTime.Size = new Size(140, 20);
            // 
            // dtpTime
            // 
            this.dtpTime.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtpTime.Format = DateTimePickerFormat.Custom;
            this.dtpTime.Location = new Point(158, 12);
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.ShowUpDown = true;
            this.dtpTime.Size = new Size(160, 20);
            this.dtpTime.TabIndex = 0;
            // 
            // bStart
            // 
            this.bStart.DialogResult = DialogResult.OK;
            this.bStart.Location = new Point(81, 46);
            this.bStart.Name = "bStart";
            this.bStart.Size = new Size(75, 25);
            this.bStart.TabIndex = 1;
            this.bStart.Text = "Start test";
            // 
            // bStop
            // 
            this.bStop.DialogResult = DialogResult.No;
            this.bStop.Location = new Point(162, 46);
            this.bStop.Name = "bStop";
            this.bStop.Size = new Size(75, 25);
            this.bStop.TabIndex = 2;
            this.bStop.Text = "Stop test";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(243, 46);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 3;
            this.bCancel.Text = "Cancel";
            // 
            // TestSourceConfiguration
            // 
            this.AcceptButton = this.bStart;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(330, 83);
            this.Controls.Add(this.lTime);
            this.Controls.Add(this.dtpTime);
            this.Controls.Add(this.bStart);
            this.Controls.Add(this.bStop);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TestSourceConfiguration";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
