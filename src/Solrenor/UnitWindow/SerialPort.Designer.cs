using Solrenor;
namespace Solrenor.UnitWindow
{
    partial class SerialPort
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
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.lParity = new System.Windows.Forms.Label();
            this.cbParitySerail = new System.Windows.Forms.ComboBox();
            this.lBaud = new System.Windows.Forms.Label();
            this.cbBaud = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbSerialStrings = new System.Windows.Forms.ComboBox();
            this.lLocalTime = new System.Windows.Forms.Label();
            this.cbTimeSelection = new System.Windows.Forms.ComboBox();
            this.rtbSerialStrings = new System.Windows.Forms.RichTextBox();
            this.gbConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.lParity);
            this.gbConfig.Controls.Add(this.cbParitySerail);
            this.gbConfig.Controls.Add(this.lBaud);
            this.gbConfig.Controls.Add(this.cbBaud);
            this.gbConfig.Controls.Add(this.label1);
            this.gbConfig.Controls.Add(this.cbSerialStrings);
            this.gbConfig.Controls.Add(this.lLocalTime);
            this.gbConfig.Controls.Add(this.cbTimeSelection);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 75);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "Serial String";
            // 
            // lParity
            // 
            this.lParity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lParity.Location = new System.Drawing.Point(211, 22);
            this.lParity.Name = "lParity";
            this.lParity.Size = new System.Drawing.Size(65, 13);
            this.lParity.TabIndex = 9;
            this.lParity.Text = "Parity";
            this.lParity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbParitySerail
            // 
            this.cbParitySerail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbParitySerail.FormattingEnabled = true;
            this.cbParitySerail.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.cbParitySerail.Location = new System.Drawing.Point(282, 19);
            this.cbParitySerail.Name = "cbParitySerail";
            this.cbParitySerail.Size = new System.Drawing.Size(100, 21);
            this.cbParitySerail.TabIndex = 8;
            this.cbParitySerail.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // lBaud
            // 
            this.lBaud.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lBaud.AutoSize = true;
            this.lBaud.Location = new System.Drawing.Point(244, 49);
            this.lBaud.Name = "lBaud";
            this.lBaud.Size = new System.Drawing.Size(32, 13);
            this.lBaud.TabIndex = 7;
            this.lBaud.Text = "Baud";
            this.lBaud.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbBaud
            // 
            this.cbBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBaud.FormattingEnabled = true;
            this.cbBaud.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400"});
            this.cbBaud.Location = new System.Drawing.Point(282, 46);
            this.cbBaud.Name = "cbBaud";
            this.cbBaud.Size = new System.Drawing.Size(100, 21);
            this.cbBaud.TabIndex = 6;
            this.cbBaud.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Serial String";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbSerialStrings
            // 
            this.cbSerialStrings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSerialStrings.FormattingEnabled = true;
            this.cbSerialStrings.Location = new System.Drawing.Point(93, 19);
            this.cbSerialStrings.Name = "cbSerialStrings";
            this.cbSerialStrings.Size = new System.Drawing.Size(100, 21);
            this.cbSerialStrings.TabIndex = 3;
            this.cbSerialStrings.SelectedIndexChanged += new System.EventHandler(this.cbSerialStrings_SelectedIndexChanged);
            // 
            // lLocalTime
            // 
            this.lLocalTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lLocalTime.AutoSize = true;
            this.lLocalTime.Location = new System.Drawing.Point(20, 49);
            this.lLocalTime.Name = "lLocalTime";
            this.lLocalTime.Size = new System.Drawing.Size(67, 13);
            this.lLocalTime.TabIndex = 2;
            this.lLocalTime.Text = "Time Source";
            this.lLocalTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbTimeSelection
            // 
            this.cbTimeSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTimeSelection.FormattingEnabled = true;
            this.cbTimeSelection.Items.AddRange(new object[] {
            "Local time",
            "UTC time"});
            this.cbTimeSelection.Location = new System.Drawing.Point(93, 46);
            this.cbTimeSelection.Name = "cbTimeSelection";
            this.cbTimeSelection.Size = new System.Drawing.Size(100, 21);
            this.cbTimeSelection.TabIndex = 1;
            this.cbTimeSelection.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // rtbSerialStrings
            // 
            this.rtbSerialStrings.BackColor = System.Drawing.Color.White;
            this.rtbSerialStrings.Location = new System.Drawing.Point(3, 84);
            this.rtbSerialStrings.Name = "rtbSerialStrings";
            this.rtbSerialStrings.ReadOnly = true;
            this.rtbSerialStrings.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbSerialStrings.Size = new System.Drawing.Size(388, 107);
            this.rtbSerialStrings.TabIndex = 4;
            this.rtbSerialStrings.Text = ValvaVia.Properties.Resources.SerialString;
            // 
            // SerialPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Controls.Add(this.rtbSerialStrings);
            this.Name = "SerialPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.gbConfig.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.Label lLocalTime;
        private System.Windows.Forms.ComboBox cbTimeSelection;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbSerialStrings;
        private System.Windows.Forms.Label lParity;
        private System.Windows.Forms.ComboBox cbParitySerail;
        private System.Windows.Forms.Label lBaud;
        private System.Windows.Forms.ComboBox cbBaud;
        private System.Windows.Forms.RichTextBox rtbSerialStrings;
    }
}
