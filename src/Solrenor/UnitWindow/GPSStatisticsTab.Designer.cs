namespace Solrenor.UnitWindow
{
    partial class GPSStatisticsTab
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
            this.gbSatVisability = new System.Windows.Forms.GroupBox();
            this.skyChart1 = new Solrenor.Controls.SkyChart();
            this.lGLONASSColor = new System.Windows.Forms.Label();
            this.pGLONASSColor = new System.Windows.Forms.Panel();
            this.lGPSColor = new System.Windows.Forms.Label();
            this.pGPSColor = new System.Windows.Forms.Panel();
            this.gbAvailability = new System.Windows.Forms.GroupBox();
            this.lNoSats = new System.Windows.Forms.Label();
            this.pieAvailability = new Solrenor.Controls.PieChart();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelPie8 = new System.Windows.Forms.Panel();
            this.panelPie4 = new System.Windows.Forms.Panel();
            this.panelPie1 = new System.Windows.Forms.Panel();
            this.panelPie0 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.barStrength = new Solrenor.Controls.StrengthBar();
            this.bReset = new System.Windows.Forms.Button();
            this.lStart = new System.Windows.Forms.Label();
            this.cbDisableTimeout = new System.Windows.Forms.CheckBox();
            this.bPrint = new System.Windows.Forms.Button();
            this.cbLog = new System.Windows.Forms.CheckBox();
            this.lRecordingStarted = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lDuration = new System.Windows.Forms.Label();
            this.bSchedule = new System.Windows.Forms.Button();
            this.lRunningFor = new System.Windows.Forms.Label();
            this.gbSatVisability.SuspendLayout();
            this.gbAvailability.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSatVisability
            // 
            this.gbSatVisability.Controls.Add(this.skyChart1);
            this.gbSatVisability.Controls.Add(this.lGLONASSColor);
            this.gbSatVisability.Controls.Add(this.pGLONASSColor);
            this.gbSatVisability.Controls.Add(this.lGPSColor);
            this.gbSatVisability.Controls.Add(this.pGPSColor);
            this.gbSatVisability.Location = new System.Drawing.Point(3, 3);
            this.gbSatVisability.Name = "gbSatVisability";
            this.gbSatVisability.Size = new System.Drawing.Size(320, 340);
            this.gbSatVisability.TabIndex = 3;
            this.gbSatVisability.TabStop = false;
            this.gbSatVisability.Text = "Satellite Visibility";
            // 
            // skyChart1
            // 
            this.skyChart1.BackColor = System.Drawing.Color.Transparent;
            this.skyChart1.Constellation = 2;
            this.skyChart1.Location = new System.Drawing.Point(15, 18);
            this.skyChart1.MaskAngle = 0;
            this.skyChart1.Name = "skyChart1";
            this.skyChart1.SelectedSatellite = 0;
            this.skyChart1.ShowHorizon = true;
            this.skyChart1.ShowSatellites = true;
            this.skyChart1.ShowTrails = true;
            this.skyChart1.Size = new System.Drawing.Size(290, 290);
            this.skyChart1.TabIndex = 5;
            // 
            // lGLONASSColor
            // 
            this.lGLONASSColor.AutoSize = true;
            this.lGLONASSColor.Location = new System.Drawing.Point(192, 317);
            this.lGLONASSColor.Name = "lGLONASSColor";
            this.lGLONASSColor.Size = new System.Drawing.Size(58, 13);
            this.lGLONASSColor.TabIndex = 4;
            this.lGLONASSColor.Text = "GLONASS";
            this.lGLONASSColor.Visible = false;
            // 
            // pGLONASSColor
            // 
            this.pGLONASSColor.BackColor = System.Drawing.Color.Indigo;
            this.pGLONASSColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pGLONASSColor.Location = new System.Drawing.Point(167, 313);
            this.pGLONASSColor.Name = "pGLONASSColor";
            this.pGLONASSColor.Size = new System.Drawing.Size(20, 21);
            this.pGLONASSColor.TabIndex = 3;
            this.pGLONASSColor.Visible = false;
            // 
            // lGPSColor
            // 
            this.lGPSColor.AutoSize = true;
            this.lGPSColor.Location = new System.Drawing.Point(101, 317);
            this.lGPSColor.Name = "lGPSColor";
            this.lGPSColor.Size = new System.Drawing.Size(29, 13);
            this.lGPSColor.TabIndex = 2;
            this.lGPSColor.Text = "GPS";
            this.lGPSColor.Visible = false;
            // 
            // pGPSColor
            // 
            this.pGPSColor.BackColor = System.Drawing.Color.DarkCyan;
            this.pGPSColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pGPSColor.Location = new System.Drawing.Point(76, 312);
            this.pGPSColor.Name = "pGPSColor";
            this.pGPSColor.Size = new System.Drawing.Size(20, 21);
            this.pGPSColor.TabIndex = 1;
            this.pGPSColor.Visible = false;
            // 
            // gbAvailability
            // 
            this.gbAvailability.Controls.Add(this.lNoSats);
            this.gbAvailability.Controls.Add(this.pieAvailability);
            this.gbAvailability.Controls.Add(this.label4);
            this.gbAvailability.Controls.Add(this.label3);
            this.gbAvailability.Controls.Add(this.label2);
            this.gbAvailability.Controls.Add(this.label1);
            this.gbAvailability.Controls.Add(this.panelPie8);
            this.gbAvailability.Controls.Add(this.panelPie4);
            this.gbAvailability.Controls.Add(this.panelPie1);
            this.gbAvailability.Controls.Add(this.panelPie0);
            this.gbAvailability.Location = new System.Drawing.Point(329, 40);
            this.gbAvailability.Name = "gbAvailability";
            this.gbAvailability.Size = new System.Drawing.Size(298, 189);
            this.gbAvailability.TabIndex = 2;
            this.gbAvailability.TabStop = false;
            this.gbAvailability.Text = "GPS Availability";
            // 
            // lNoSats
            // 
            this.lNoSats.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lNoSats.Location = new System.Drawing.Point(3, 158);
            this.lNoSats.Name = "lNoSats";
            this.lNoSats.Size = new System.Drawing.Size(292, 28);
            this.lNoSats.TabIndex = 10;
            this.lNoSats.Text = "Longest period with zero visible satellites was 434324 seconds.";
            this.lNoSats.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pieAvailability
            // 
            this.pieAvailability.BackColor = System.Drawing.Color.Transparent;
            this.pieAvailability.Location = new System.Drawing.Point(123, 20);
            this.pieAvailability.Name = "pieAvailability";
            this.pieAvailability.Size = new System.Drawing.Size(130, 130);
            this.pieAvailability.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(65, 123);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(22, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "> 8";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(65, 93);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "4 to 8";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(65, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "1 to 3";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(65, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(13, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "0";
            // 
            // panelPie8
            // 
            this.panelPie8.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(55)))), ((int)(((byte)(65)))));
            this.panelPie8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPie8.Location = new System.Drawing.Point(39, 119);
            this.panelPie8.Name = "panelPie8";
            this.panelPie8.Size = new System.Drawing.Size(20, 21);
            this.panelPie8.TabIndex = 3;
            // 
            // panelPie4
            // 
            this.panelPie4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(122)))), ((int)(((byte)(128)))));
            this.panelPie4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPie4.Location = new System.Drawing.Point(39, 89);
            this.panelPie4.Name = "panelPie4";
            this.panelPie4.Size = new System.Drawing.Size(20, 21);
            this.panelPie4.TabIndex = 3;
            // 
            // panelPie1
            // 
            this.panelPie1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(172)))), ((int)(((byte)(176)))));
            this.panelPie1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPie1.Location = new System.Drawing.Point(39, 59);
            this.panelPie1.Name = "panelPie1";
            this.panelPie1.Size = new System.Drawing.Size(20, 21);
            this.panelPie1.TabIndex = 3;
            // 
            // panelPie0
            // 
            this.panelPie0.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(211)))), ((int)(((byte)(213)))));
            this.panelPie0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPie0.Location = new System.Drawing.Point(39, 29);
            this.panelPie0.Name = "panelPie0";
            this.panelPie0.Size = new System.Drawing.Size(20, 21);
            this.panelPie0.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.barStrength);
            this.groupBox1.Location = new System.Drawing.Point(329, 235);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(298, 80);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Average strength of usable satellites";
            // 
            // barStrength
            // 
            this.barStrength.BackColor = System.Drawing.Color.Transparent;
            this.barStrength.Location = new System.Drawing.Point(6, 19);
            this.barStrength.Name = "barStrength";
            this.barStrength.Size = new System.Drawing.Size(286, 53);
            this.barStrength.TabIndex = 0;
            // 
            // bReset
            // 
            this.bReset.Location = new System.Drawing.Point(231, 97);
            this.bReset.Name = "bReset";
            this.bReset.Size = new System.Drawing.Size(61, 23);
            this.bReset.TabIndex = 3;
            this.bReset.Text = "Reset";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            // 
            // lStart
            // 
            this.lStart.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lStart.AutoSize = true;
            this.lStart.Location = new System.Drawing.Point(23, 3);
            this.lStart.Margin = new System.Windows.Forms.Padding(3);
            this.lStart.Name = "lStart";
            this.lStart.Size = new System.Drawing.Size(44, 13);
            this.lStart.TabIndex = 2;
            this.lStart.Text = "Started:";
            this.lStart.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbDisableTimeout
            // 
            this.cbDisableTimeout.AutoSize = true;
            this.cbDisableTimeout.Location = new System.Drawing.Point(11, 87);
            this.cbDisableTimeout.Name = "cbDisableTimeout";
            this.cbDisableTimeout.Size = new System.Drawing.Size(147, 17);
            this.cbDisableTimeout.TabIndex = 1;
            this.cbDisableTimeout.Text = "Disable Automatic Logout";
            this.cbDisableTimeout.UseVisualStyleBackColor = true;
            this.cbDisableTimeout.CheckedChanged += new System.EventHandler(this.cbDisableTimeout_CheckedChanged);
            // 
            // bPrint
            // 
            this.bPrint.Location = new System.Drawing.Point(164, 97);
            this.bPrint.Name = "bPrint";
            this.bPrint.Size = new System.Drawing.Size(61, 23);
            this.bPrint.TabIndex = 2;
            this.bPrint.Text = "Print";
            this.bPrint.UseVisualStyleBackColor = true;
            this.bPrint.Click += new System.EventHandler(this.bPrint_Click);
            // 
            // cbLog
            // 
            this.cbLog.AutoSize = true;
            this.cbLog.Location = new System.Drawing.Point(11, 64);
            this.cbLog.Name = "cbLog";
            this.cbLog.Size = new System.Drawing.Size(75, 17);
            this.cbLog.TabIndex = 0;
            this.cbLog.Text = "Log to File";
            this.cbLog.UseVisualStyleBackColor = true;
            this.cbLog.CheckedChanged += new System.EventHandler(this.cbLog_CheckedChanged);
            // 
            // lRecordingStarted
            // 
            this.lRecordingStarted.AutoSize = true;
            this.lRecordingStarted.Location = new System.Drawing.Point(67, 23);
            this.lRecordingStarted.Name = "lRecordingStarted";
            this.lRecordingStarted.Size = new System.Drawing.Size(98, 13);
            this.lRecordingStarted.TabIndex = 6;
            this.lRecordingStarted.Text = "12/32/11 12:22:11";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lRunningFor);
            this.groupBox2.Controls.Add(this.lRecordingStarted);
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Controls.Add(this.bSchedule);
            this.groupBox2.Controls.Add(this.cbLog);
            this.groupBox2.Controls.Add(this.cbDisableTimeout);
            this.groupBox2.Controls.Add(this.bPrint);
            this.groupBox2.Controls.Add(this.bReset);
            this.groupBox2.Location = new System.Drawing.Point(329, 321);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(298, 126);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Control";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lStart, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lDuration, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 20);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(70, 38);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // lDuration
            // 
            this.lDuration.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lDuration.AutoSize = true;
            this.lDuration.Location = new System.Drawing.Point(7, 22);
            this.lDuration.Name = "lDuration";
            this.lDuration.Size = new System.Drawing.Size(60, 13);
            this.lDuration.TabIndex = 7;
            this.lDuration.Text = "Remaining:";
            this.lDuration.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // bSchedule
            // 
            this.bSchedule.Location = new System.Drawing.Point(231, 16);
            this.bSchedule.Name = "bSchedule";
            this.bSchedule.Size = new System.Drawing.Size(61, 23);
            this.bSchedule.TabIndex = 9;
            this.bSchedule.Text = "Schedule";
            this.bSchedule.UseVisualStyleBackColor = true;
            this.bSchedule.Click += new System.EventHandler(this.bSchedule_Click);
            // 
            // lRunningFor
            // 
            this.lRunningFor.AutoSize = true;
            this.lRunningFor.Location = new System.Drawing.Point(67, 42);
            this.lRunningFor.Name = "lRunningFor";
            this.lRunningFor.Size = new System.Drawing.Size(180, 13);
            this.lRunningFor.TabIndex = 8;
            this.lRunningFor.Text = "24 Hours, 12 minutes and 3 seconds";
            // 
            // GPSStatisticsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbAvailability);
            this.Controls.Add(this.gbSatVisability);
            this.Name = "GPSStatisticsTab";
            this.Size = new System.Drawing.Size(632, 450);
            this.gbSatVisability.ResumeLayout(false);
            this.gbSatVisability.PerformLayout();
            this.gbAvailability.ResumeLayout(false);
            this.gbAvailability.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pGPSColor;
        private System.Windows.Forms.Label lGPSColor;
        private System.Windows.Forms.Panel pGLONASSColor;
        private System.Windows.Forms.Label lGLONASSColor;
        private System.Windows.Forms.GroupBox gbSatVisability;
        private System.Windows.Forms.GroupBox gbAvailability;
        private System.Windows.Forms.Label lNoSats;
        private Solrenor.Controls.PieChart pieAvailability;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panelPie8;
        private System.Windows.Forms.Panel panelPie4;
        private System.Windows.Forms.Panel panelPie1;
        private System.Windows.Forms.Panel panelPie0;
        private System.Windows.Forms.GroupBox groupBox1;
        private Solrenor.Controls.StrengthBar barStrength;
        private System.Windows.Forms.Button bReset;
        private System.Windows.Forms.Label lStart;
        private System.Windows.Forms.CheckBox cbDisableTimeout;
        private System.Windows.Forms.Button bPrint;
        private System.Windows.Forms.CheckBox cbLog;
        private System.Windows.Forms.Label lRecordingStarted;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lRunningFor;
        private System.Windows.Forms.Label lDuration;
        private Solrenor.Controls.SkyChart skyChart1;
        private System.Windows.Forms.Button bSchedule;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

    }
}
