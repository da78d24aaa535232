namespace Solrenor.UnitWindow
{
    partial class PulsePort
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PulsePort));
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.cbInverted = new System.Windows.Forms.CheckBox();
            this.cbOutputKind = new System.Windows.Forms.ComboBox();
            this.gbPulses = new System.Windows.Forms.GroupBox();
            this.cbFrequency = new System.Windows.Forms.ComboBox();
            this.cbFrequencyBase = new System.Windows.Forms.ComboBox();
            this.lDuration2 = new System.Windows.Forms.Label();
            this.lDuration1 = new System.Windows.Forms.Label();
            this.lDuration0 = new System.Windows.Forms.Label();
            this.lOffset2 = new System.Windows.Forms.Label();
            this.lOffset1 = new System.Windows.Forms.Label();
            this.lOffset0 = new System.Windows.Forms.Label();
            this.tbDurationHundredths = new System.Windows.Forms.TextBox();
            this.tbDurationSeconds = new System.Windows.Forms.TextBox();
            this.tbDurationMinutes = new System.Windows.Forms.TextBox();
            this.tbDurationHours = new System.Windows.Forms.TextBox();
            this.tbOffsetHundredths = new System.Windows.Forms.TextBox();
            this.tbOffsetSeconds = new System.Windows.Forms.TextBox();
            this.tbOffsetMinutes = new System.Windows.Forms.TextBox();
            this.tbOffsetHours = new System.Windows.Forms.TextBox();
            this.lDuration3 = new System.Windows.Forms.Label();
            this.lOffset3 = new System.Windows.Forms.Label();
            this.lUnit3 = new System.Windows.Forms.Label();
            this.lUnit2 = new System.Windows.Forms.Label();
            this.lUnit1 = new System.Windows.Forms.Label();
            this.lUnit0 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.gbDCF77 = new System.Windows.Forms.GroupBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.gbIRIB = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioStreamA = new System.Windows.Forms.RadioButton();
            this.radioStreamB = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioDCLS = new System.Windows.Forms.RadioButton();
            this.radioManchester = new System.Windows.Forms.RadioButton();
            this.lPayload = new System.Windows.Forms.Label();
            this.lModulation = new System.Windows.Forms.Label();
            this.gbConfig.SuspendLayout();
            this.gbPulses.SuspendLayout();
            this.gbDCF77.SuspendLayout();
            this.gbIRIB.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.cbInverted);
            this.gbConfig.Controls.Add(this.cbOutputKind);
            this.gbConfig.Controls.Add(this.gbPulses);
            this.gbConfig.Controls.Add(this.gbDCF77);
            this.gbConfig.Controls.Add(this.gbIRIB);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "IRIG-B / Pulse Output Port ";
            // 
            // cbInverted
            // 
            this.cbInverted.AutoSize = true;
            this.cbInverted.Location = new System.Drawing.Point(266, 23);
            this.cbInverted.Name = "cbInverted";
            this.cbInverted.Size = new System.Drawing.Size(65, 17);
            this.cbInverted.TabIndex = 5;
            this.cbInverted.Text = "Inverted";
            this.cbInverted.UseVisualStyleBackColor = true;
            this.cbInverted.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbOutputKind
            // 
            this.cbOutputKind.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOutputKind.FormattingEnabled = true;
            this.cbOutputKind.Location = new System.Drawing.Point(13, 19);
            this.cbOutputKind.Name = "cbOutputKind";
            this.cbOutputKind.Size = new System.Drawing.Size(219, 21);
            this.cbOutputKind.TabIndex = 4;
            this.cbOutputKind.SelectedIndexChanged += new System.EventHandler(this.cbOutputKind_SelectedIndexChanged);
            // 
            // gbPulses
            // 
            this.gbPulses.Controls.Add(this.cbFrequency);
            this.gbPulses.Controls.Add(this.cbFrequencyBase);
            this.gbPulses.Controls.Add(this.lDuration2);
            this.gbPulses.Controls.Add(this.lDuration1);
            this.gbPulses.Controls.Add(this.lDuration0);
            this.gbPulses.Controls.Add(this.lOffset2);
            this.gbPulses.Controls.Add(this.lOffset1);
            this.gbPulses.Controls.Add(this.lOffset0);
            this.gbPulses.Controls.Add(this.tbDurationHundredths);
            this.gbPulses.Controls.Add(this.tbDurationSeconds);
            this.gbPulses.Controls.Add(this.tbDurationMinutes);
            this.gbPulses.Controls.Add(this.tbDurationHours);
            this.gbPulses.Controls.Add(this.tbOffsetHundredths);
            this.gbPulses.Controls.Add(this.tbOffsetSeconds);
            this.gbPulses.Controls.Add(this.tbOffsetMinutes);
            this.gbPulses.Controls.Add(this.tbOffsetHours);
            this.gbPulses.Controls.Add(this.lDuration3);
            this.gbPulses.Controls.Add(this.lOffset3);
            this.gbPulses.Controls.Add(this.lUnit3);
            this.gbPulses.Controls.Add(this.lUnit2);
            this.gbPulses.Controls.Add(this.lUnit1);
            this.gbPulses.Controls.Add(this.lUnit0);
            this.gbPulses.Controls.Add(this.label2);
            this.gbPulses.Controls.Add(this.label1);
            this.gbPulses.Location = new System.Drawing.Point(8, 49);
            this.gbPulses.Name = "gbPulses";
            this.gbPulses.Size = new System.Drawing.Size(369, 102);
            this.gbPulses.TabIndex = 6;
            this.gbPulses.TabStop = false;
            this.gbPulses.Text = "Pulse Output";
            // 
            // cbFrequency
            // 
            this.cbFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFrequency.FormattingEnabled = true;
            this.cbFrequency.Location = new System.Drawing.Point(77, 31);
            this.cbFrequency.Name = "cbFrequency";
            this.cbFrequency.Size = new System.Drawing.Size(56, 21);
            this.cbFrequency.TabIndex = 23;
            this.cbFrequency.SelectedIndexChanged += new System.EventHandler(this.cbFrequency_SelectedIndexChanged);
            // 
            // cbFrequencyBase
            // 
            this.cbFrequencyBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFrequencyBase.FormattingEnabled = true;
            this.cbFrequencyBase.Items.AddRange(new object[] {
            "Day",
            "Hour",
            "Minute",
            "Second"});
            this.cbFrequencyBase.Location = new System.Drawing.Point(9, 31);
            this.cbFrequencyBase.Name = "cbFrequencyBase";
            this.cbFrequencyBase.Size = new System.Drawing.Size(62, 21);
            this.cbFrequencyBase.TabIndex = 22;
            this.cbFrequencyBase.SelectedIndexChanged += new System.EventHandler(this.cbFrequencyBase_SelectedIndexChanged);
            // 
            // lDuration2
            // 
            this.lDuration2.AutoSize = true;
            this.lDuration2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lDuration2.Location = new System.Drawing.Point(287, 61);
            this.lDuration2.MaximumSize = new System.Drawing.Size(12, 0);
            this.lDuration2.MinimumSize = new System.Drawing.Size(12, 0);
            this.lDuration2.Name = "lDuration2";
            this.lDuration2.Size = new System.Drawing.Size(12, 13);
            this.lDuration2.TabIndex = 21;
            this.lDuration2.Text = ".";
            this.lDuration2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lDuration1
            // 
            this.lDuration1.AutoSize = true;
            this.lDuration1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lDuration1.Location = new System.Drawing.Point(251, 61);
            this.lDuration1.MaximumSize = new System.Drawing.Size(12, 0);
            this.lDuration1.MinimumSize = new System.Drawing.Size(12, 0);
            this.lDuration1.Name = "lDuration1";
            this.lDuration1.Size = new System.Drawing.Size(12, 13);
            this.lDuration1.TabIndex = 20;
            this.lDuration1.Text = "/";
            this.lDuration1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lDuration0
            // 
            this.lDuration0.AutoSize = true;
            this.lDuration0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lDuration0.Location = new System.Drawing.Point(215, 61);
            this.lDuration0.MaximumSize = new System.Drawing.Size(12, 0);
            this.lDuration0.MinimumSize = new System.Drawing.Size(12, 0);
            this.lDuration0.Name = "lDuration0";
            this.lDuration0.Size = new System.Drawing.Size(12, 13);
            this.lDuration0.TabIndex = 19;
            this.lDuration0.Text = ":";
            this.lDuration0.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lOffset2
            // 
            this.lOffset2.AutoSize = true;
            this.lOffset2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lOffset2.Location = new System.Drawing.Point(287, 35);
            this.lOffset2.MaximumSize = new System.Drawing.Size(12, 0);
            this.lOffset2.MinimumSize = new System.Drawing.Size(12, 0);
            this.lOffset2.Name = "lOffset2";
            this.lOffset2.Size = new System.Drawing.Size(12, 13);
            this.lOffset2.TabIndex = 18;
            this.lOffset2.Text = ".";
            this.lOffset2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lOffset1
            // 
            this.lOffset1.AutoSize = true;
            this.lOffset1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lOffset1.Location = new System.Drawing.Point(251, 35);
            this.lOffset1.MaximumSize = new System.Drawing.Size(12, 0);
            this.lOffset1.MinimumSize = new System.Drawing.Size(12, 0);
            this.lOffset1.Name = "lOffset1";
            this.lOffset1.Size = new System.Drawing.Size(12, 13);
            this.lOffset1.TabIndex = 17;
            this.lOffset1.Text = "/";
            this.lOffset1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lOffset0
            // 
            this.lOffset0.AutoSize = true;
            this.lOffset0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lOffset0.Location = new System.Drawing.Point(215, 35);
            this.lOffset0.MaximumSize = new System.Drawing.Size(12, 0);
            this.lOffset0.MinimumSize = new System.Drawing.Size(12, 0);
            this.lOffset0.Name = "lOffset0";
            this.lOffset0.Size = new System.Drawing.Size(12, 13);
            this.lOffset0.TabIndex = 16;
            this.lOffset0.Text = ":";
            this.lOffset0.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tbDurationHundredths
            // 
            this.tbDurationHundredths.Location = new System.Drawing.Point(299, 58);
            this.tbDurationHundredths.Name = "tbDurationHundredths";
            this.tbDurationHundredths.Size = new System.Drawing.Size(22, 20);
            this.tbDurationHundredths.TabIndex = 15;
            this.tbDurationHundredths.Text = "00";
            this.tbDurationHundredths.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbDurationHundredths.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbDurationHundredths.Leave += new System.EventHandler(this.Duration_LostFocus);
            // 
            // tbDurationSeconds
            // 
            this.tbDurationSeconds.Location = new System.Drawing.Point(263, 58);
            this.tbDurationSeconds.Name = "tbDurationSeconds";
            this.tbDurationSeconds.Size = new System.Drawing.Size(22, 20);
            this.tbDurationSeconds.TabIndex = 14;
            this.tbDurationSeconds.Text = "0";
            this.tbDurationSeconds.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbDurationSeconds.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbDurationSeconds.Leave += new System.EventHandler(this.Duration_LostFocus);
            // 
            // tbDurationMinutes
            // 
            this.tbDurationMinutes.Location = new System.Drawing.Point(227, 58);
            this.tbDurationMinutes.Name = "tbDurationMinutes";
            this.tbDurationMinutes.Size = new System.Drawing.Size(22, 20);
            this.tbDurationMinutes.TabIndex = 13;
            this.tbDurationMinutes.Text = "0";
            this.tbDurationMinutes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbDurationMinutes.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbDurationMinutes.Leave += new System.EventHandler(this.Duration_LostFocus);
            // 
            // tbDurationHours
            // 
            this.tbDurationHours.Location = new System.Drawing.Point(191, 58);
            this.tbDurationHours.Name = "tbDurationHours";
            this.tbDurationHours.Size = new System.Drawing.Size(22, 20);
            this.tbDurationHours.TabIndex = 12;
            this.tbDurationHours.Text = "0";
            this.tbDurationHours.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbDurationHours.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbDurationHours.Leave += new System.EventHandler(this.Duration_LostFocus);
            // 
            // tbOffsetHundredths
            // 
            this.tbOffsetHundredths.Location = new System.Drawing.Point(299, 32);
            this.tbOffsetHundredths.Name = "tbOffsetHundredths";
            this.tbOffsetHundredths.Size = new System.Drawing.Size(22, 20);
            this.tbOffsetHundredths.TabIndex = 11;
            this.tbOffsetHundredths.Text = "00";
            this.tbOffsetHundredths.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbOffsetHundredths.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbOffsetHundredths.Leave += new System.EventHandler(this.Offset_LostFocus);
            // 
            // tbOffsetSeconds
            // 
            this.tbOffsetSeconds.Location = new System.Drawing.Point(263, 32);
            this.tbOffsetSeconds.Name = "tbOffsetSeconds";
            this.tbOffsetSeconds.Size = new System.Drawing.Size(22, 20);
            this.tbOffsetSeconds.TabIndex = 10;
            this.tbOffsetSeconds.Text = "0";
            this.tbOffsetSeconds.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbOffsetSeconds.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbOffsetSeconds.Leave += new System.EventHandler(this.Offset_LostFocus);
            // 
            // tbOffsetMinutes
            // 
            this.tbOffsetMinutes.Location = new System.Drawing.Point(227, 32);
            this.tbOffsetMinutes.Name = "tbOffsetMinutes";
            this.tbOffsetMinutes.Size = new System.Drawing.Size(22, 20);
            this.tbOffsetMinutes.TabIndex = 9;
            this.tbOffsetMinutes.Text = "0";
            this.tbOffsetMinutes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbOffsetMinutes.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbOffsetMinutes.Leave += new System.EventHandler(this.Offset_LostFocus);
            // 
            // tbOffsetHours
            // 
            this.tbOffsetHours.Location = new System.Drawing.Point(191, 32);
            this.tbOffsetHours.Name = "tbOffsetHours";
            this.tbOffsetHours.Size = new System.Drawing.Size(22, 20);
            this.tbOffsetHours.TabIndex = 8;
            this.tbOffsetHours.Text = "0";
            this.tbOffsetHours.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBox_KeyDown);
            this.tbOffsetHours.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.tbOffsetHours.Leave += new System.EventHandler(this.Offset_LostFocus);
            // 
            // lDuration3
            // 
            this.lDuration3.AutoSize = true;
            this.lDuration3.Location = new System.Drawing.Point(138, 61);
            this.lDuration3.Name = "lDuration3";
            this.lDuration3.Size = new System.Drawing.Size(47, 13);
            this.lDuration3.TabIndex = 7;
            this.lDuration3.Text = "Duration";
            this.lDuration3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lOffset3
            // 
            this.lOffset3.AutoSize = true;
            this.lOffset3.Location = new System.Drawing.Point(150, 35);
            this.lOffset3.Name = "lOffset3";
            this.lOffset3.Size = new System.Drawing.Size(35, 13);
            this.lOffset3.TabIndex = 6;
            this.lOffset3.Text = "Offset";
            this.lOffset3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lUnit3
            // 
            this.lUnit3.AutoSize = true;
            this.lUnit3.Location = new System.Drawing.Point(292, 16);
            this.lUnit3.Name = "lUnit3";
            this.lUnit3.Size = new System.Drawing.Size(62, 13);
            this.lUnit3.TabIndex = 5;
            this.lUnit3.Text = "Hundredths";
            // 
            // lUnit2
            // 
            this.lUnit2.AutoSize = true;
            this.lUnit2.Location = new System.Drawing.Point(256, 16);
            this.lUnit2.MaximumSize = new System.Drawing.Size(36, 0);
            this.lUnit2.MinimumSize = new System.Drawing.Size(36, 0);
            this.lUnit2.Name = "lUnit2";
            this.lUnit2.Size = new System.Drawing.Size(36, 13);
            this.lUnit2.TabIndex = 4;
            this.lUnit2.Text = "Secs";
            this.lUnit2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lUnit1
            // 
            this.lUnit1.AutoSize = true;
            this.lUnit1.Location = new System.Drawing.Point(220, 16);
            this.lUnit1.MaximumSize = new System.Drawing.Size(36, 0);
            this.lUnit1.MinimumSize = new System.Drawing.Size(36, 0);
            this.lUnit1.Name = "lUnit1";
            this.lUnit1.Size = new System.Drawing.Size(36, 13);
            this.lUnit1.TabIndex = 3;
            this.lUnit1.Text = "Mins";
            this.lUnit1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lUnit0
            // 
            this.lUnit0.AutoSize = true;
            this.lUnit0.Location = new System.Drawing.Point(184, 16);
            this.lUnit0.MaximumSize = new System.Drawing.Size(36, 0);
            this.lUnit0.MinimumSize = new System.Drawing.Size(36, 0);
            this.lUnit0.Name = "lUnit0";
            this.lUnit0.Size = new System.Drawing.Size(36, 13);
            this.lUnit0.TabIndex = 2;
            this.lUnit0.Text = "Hours";
            this.lUnit0.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(74, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Pulses";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Every";
            // 
            // gbDCF77
            // 
            this.gbDCF77.Controls.Add(this.richTextBox1);
            this.gbDCF77.Location = new System.Drawing.Point(8, 49);
            this.gbDCF77.Margin = new System.Windows.Forms.Padding(2);
            this.gbDCF77.Name = "gbDCF77";
            this.gbDCF77.Padding = new System.Windows.Forms.Padding(2);
            this.gbDCF77.Size = new System.Drawing.Size(369, 102);
            this.gbDCF77.TabIndex = 25;
            this.gbDCF77.TabStop = false;
            this.gbDCF77.Text = "DCF77 Output";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.richTextBox1.Location = new System.Drawing.Point(2, 15);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(365, 85);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // gbIRIB
            // 
            this.gbIRIB.Controls.Add(this.flowLayoutPanel2);
            this.gbIRIB.Controls.Add(this.flowLayoutPanel1);
            this.gbIRIB.Controls.Add(this.lPayload);
            this.gbIRIB.Controls.Add(this.lModulation);
            this.gbIRIB.Location = new System.Drawing.Point(8, 49);
            this.gbIRIB.Margin = new System.Windows.Forms.Padding(2);
            this.gbIRIB.Name = "gbIRIB";
            this.gbIRIB.Padding = new System.Windows.Forms.Padding(2);
            this.gbIRIB.Size = new System.Drawing.Size(369, 102);
            this.gbIRIB.TabIndex = 24;
            this.gbIRIB.TabStop = false;
            this.gbIRIB.Text = "IRIG-B Output";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.radioStreamA);
            this.flowLayoutPanel2.Controls.Add(this.radioStreamB);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(79, 62);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(229, 26);
            this.flowLayoutPanel2.TabIndex = 7;
            // 
            // radioStreamA
            // 
            this.radioStreamA.AutoSize = true;
            this.radioStreamA.Checked = true;
            this.radioStreamA.Location = new System.Drawing.Point(2, 2);
            this.radioStreamA.Margin = new System.Windows.Forms.Padding(2);
            this.radioStreamA.Name = "radioStreamA";
            this.radioStreamA.Size = new System.Drawing.Size(68, 17);
            this.radioStreamA.TabIndex = 4;
            this.radioStreamA.TabStop = true;
            this.radioStreamA.Text = "Stream A";
            this.radioStreamA.UseVisualStyleBackColor = true;
            this.radioStreamA.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // radioStreamB
            // 
            this.radioStreamB.AutoSize = true;
            this.radioStreamB.Location = new System.Drawing.Point(74, 2);
            this.radioStreamB.Margin = new System.Windows.Forms.Padding(2);
            this.radioStreamB.Name = "radioStreamB";
            this.radioStreamB.Size = new System.Drawing.Size(68, 17);
            this.radioStreamB.TabIndex = 5;
            this.radioStreamB.TabStop = true;
            this.radioStreamB.Text = "Stream B";
            this.radioStreamB.UseVisualStyleBackColor = true;
            this.radioStreamB.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.radioDCLS);
            this.flowLayoutPanel1.Controls.Add(this.radioManchester);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(79, 29);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(229, 27);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // radioDCLS
            // 
            this.radioDCLS.AutoSize = true;
            this.radioDCLS.Checked = true;
            this.radioDCLS.Location = new System.Drawing.Point(2, 2);
            this.radioDCLS.Margin = new System.Windows.Forms.Padding(2);
            this.radioDCLS.Name = "radioDCLS";
            this.radioDCLS.Size = new System.Drawing.Size(53, 17);
            this.radioDCLS.TabIndex = 2;
            this.radioDCLS.TabStop = true;
            this.radioDCLS.Text = "DCLS";
            this.radioDCLS.UseVisualStyleBackColor = true;
            this.radioDCLS.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // radioManchester
            // 
            this.radioManchester.AutoSize = true;
            this.radioManchester.Location = new System.Drawing.Point(59, 2);
            this.radioManchester.Margin = new System.Windows.Forms.Padding(2);
            this.radioManchester.Name = "radioManchester";
            this.radioManchester.Size = new System.Drawing.Size(124, 17);
            this.radioManchester.TabIndex = 3;
            this.radioManchester.TabStop = true;
            this.radioManchester.Text = "Modified Manchester";
            this.radioManchester.UseVisualStyleBackColor = true;
            this.radioManchester.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // lPayload
            // 
            this.lPayload.AutoSize = true;
            this.lPayload.Location = new System.Drawing.Point(8, 66);
            this.lPayload.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lPayload.Name = "lPayload";
            this.lPayload.Size = new System.Drawing.Size(45, 13);
            this.lPayload.TabIndex = 1;
            this.lPayload.Text = "Payload";
            // 
            // lModulation
            // 
            this.lModulation.AutoSize = true;
            this.lModulation.Location = new System.Drawing.Point(8, 33);
            this.lModulation.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lModulation.Name = "lModulation";
            this.lModulation.Size = new System.Drawing.Size(59, 13);
            this.lModulation.TabIndex = 0;
            this.lModulation.Text = "Modulation";
            // 
            // PulsePort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "PulsePort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.gbConfig.PerformLayout();
            this.gbPulses.ResumeLayout(false);
            this.gbPulses.PerformLayout();
            this.gbDCF77.ResumeLayout(false);
            this.gbIRIB.ResumeLayout(false);
            this.gbIRIB.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.GroupBox gbPulses;
        private System.Windows.Forms.ComboBox cbFrequency;
        private System.Windows.Forms.ComboBox cbFrequencyBase;
        private System.Windows.Forms.Label lDuration2;
        private System.Windows.Forms.Label lDuration1;
        private System.Windows.Forms.Label lDuration0;
        private System.Windows.Forms.Label lOffset2;
        private System.Windows.Forms.Label lOffset1;
        private System.Windows.Forms.Label lOffset0;
        private System.Windows.Forms.TextBox tbDurationHundredths;
        private System.Windows.Forms.TextBox tbDurationSeconds;
        private System.Windows.Forms.TextBox tbDurationMinutes;
        private System.Windows.Forms.TextBox tbDurationHours;
        private System.Windows.Forms.TextBox tbOffsetHundredths;
        private System.Windows.Forms.TextBox tbOffsetSeconds;
        private System.Windows.Forms.TextBox tbOffsetMinutes;
        private System.Windows.Forms.TextBox tbOffsetHours;
        private System.Windows.Forms.Label lDuration3;
        private System.Windows.Forms.Label lOffset3;
        private System.Windows.Forms.Label lUnit3;
        private System.Windows.Forms.Label lUnit2;
        private System.Windows.Forms.Label lUnit1;
        private System.Windows.Forms.Label lUnit0;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbInverted;
        private System.Windows.Forms.ComboBox cbOutputKind;
        private System.Windows.Forms.GroupBox gbIRIB;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.RadioButton radioStreamA;
        private System.Windows.Forms.RadioButton radioStreamB;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.RadioButton radioDCLS;
        private System.Windows.Forms.RadioButton radioManchester;
        private System.Windows.Forms.Label lPayload;
        private System.Windows.Forms.Label lModulation;
        private System.Windows.Forms.GroupBox gbDCF77;
        private System.Windows.Forms.RichTextBox richTextBox1;
    }
}
