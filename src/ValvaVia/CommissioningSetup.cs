/*
 * Collects a start choice and a duration for a commissioning run. When the checkbox is ticked, the
 * picker is disabled and StartTime is DateTime.MinValue; otherwise the picked local time is
 * returned. Duration combines the hours and minutes spinners.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValvaVia
{
    /// <summary>
    /// Schedules a GPS commissioning run: when it starts (now, or at a local time) and how long it
    /// lasts (zero: no end).
    /// </summary>
    internal class CommissioningSetup : Form
    {
        private CheckBox cbStartNow;
        private DateTimePicker dtpStart;
        private Label lDuration;
        private NumericUpDown nudHours;
        private Label lHours;
        private NumericUpDown nudMinutes;
        private Label lMinutes;
        private Button bOK;
        private Button bCancel;

        public CommissioningSetup()
        {
            InitializeComponent();
            dtpStart.Value = DateTime.Now.AddHours(1);
            // The designer sets Checked before attaching the handler, so no event has run yet;
            // this call disables the picker to match.
            cbStartNow_CheckedChanged(cbStartNow, EventArgs.Empty);
        }

        /// <summary>
        /// The local start time, or DateTime.MinValue to start now.
        /// </summary>
        public DateTime StartTime
        {
            get { return cbStartNow.Checked ? DateTime.MinValue : dtpStart.Value; }
        }

        /// <summary>
        /// The length of the run; zero means it has no end.
        /// </summary>
        public TimeSpan Duration
        {
            // Hours up to 9999 go straight into TimeSpan, which carries them into days: 30 h 15
            // min gives 1.06:15:00.
            get { return new TimeSpan((int)nudHours.Value, (int)nudMinutes.Value, 0); }
        }

        private void cbStartNow_CheckedChanged(object sender, EventArgs e)
        {
            dtpStart.Enabled = !cbStartNow.Checked;
        }

        private void InitializeComponent()
        {
            this.cbStartNow = new CheckBox();
            this.dtpStart = new DateTimePicker();
            this.lDuration = new Label();
            this.nudHours = new NumericUpDown();
            this.lHours = new Label();
            this.nudMinutes = new NumericUpDown();
            this.lMinutes = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudHours)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinutes)).BeginInit();
            this.SuspendLayout();
            // 
            // cbStartNow
            // 
            this.cbStartNow.Checked = true;
            this.cbStartNow.Location = new Point(12, 12);
            this.cbStartNow.Name = "cbStartNow";
            this.cbStartNow.Size = new Size(100, 20);
            this.cbStartNow.TabIndex = 0;
            this.cbStartNow.Text = "Start now";
            this.cbStartNow.CheckedChanged += new EventHandler(this.cbStartNow_CheckedChanged);
            // 
            // dtpStart
            // 
            this.dtpStart.CustomFormat = "yyyy-MM-dd HH:mm";
            this.dtpStart.Format = DateTimePickerFormat.Custom;
            this.dtpStart.Location = new Point(118, 12);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new Size(150, 20);
            this.dtpStart.TabIndex = 1;
            // 
            // lDuration
            // 
            this.lDuration.Location = new Point(12, 43);
            this.lDuration.Name = "lDuration";
            this.lDuration.Size = new Size(100, 20);
            this.lDuration.Text = "Duration:";
            // 
            // nudHours
            // 
            this.nudHours.Location = new Point(118, 40);
            this.nudHours.Maximum = 9999;
            this.nudHours.Name = "nudHours";
            this.nudHours.Size = new Size(55, 20);
            this.nudHours.TabIndex = 2;
            this.nudHours.Value = 24;
            // 
            // lHours
            // 
            this.lHours.Location = new Point(175, 43);
            this.lHours.Name = "lHours";
            this.lHours.Size = new Size(20, 20);
            this.lHours.Text = "h";
            // 
            // nudMinutes
            // 
            this.nudMinutes.Location = new Point(198, 40);
            this.nudMinutes.Maximum = 59;
            this.nudMinutes.Name = "nudMinutes";
            this.nudMinutes.Size = new Size(45, 20);
            this.nudMinutes.TabIndex = 3;
            // 
            // lMinutes
            // 
            this.lMinutes.Location = new Point(245, 43);
            this.lMinutes.Name = "lMinutes";
            this.lMinutes.Size = new Size(30, 20);
            this.lMinutes.Text = "min";
            // 
            // bOK
            // 
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Location = new Point(112, 74);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 4;
            this.bOK.Text = "OK";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(193, 74);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 5;
            this.bCancel.Text = "Cancel";
            // 
            // CommissioningSetup
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(280, 111);
            this.Controls.Add(this.cbStartNow);
            this.Controls.Add(this.dtpStart);
            this.Controls.Add(this.lDuration);
            this.Controls.Add(this.nudHours);
            this.Controls.Add(this.lHours);
            this.Controls.Add(this.nudMinutes);
            this.Controls.Add(this.lMinutes);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommissioningSetup";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Commissioning Test";
            ((System.ComponentModel.ISupportInitialize)(this.nudHours)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinutes)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
