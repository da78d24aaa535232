using System;
using System.ComponentModel;
using System.Windows.Forms;
using KAV;
using static Solrenor.UnitWindow.TelecomPort;
using ValvaVia.Controls;

namespace Solrenor.UnitWindow
{
    partial class TelecomClockPort
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ToolTip ttFreq = new System.Windows.Forms.ToolTip();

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
            this.lFreq1 = new System.Windows.Forms.Label();
            this.lFreq2 = new System.Windows.Forms.Label();

            this.cbFreq1_T1J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbFreq2_T1J1 = new ValvaVia.Controls.BoundComboBox();
            this.cbFreq2_E1 = new ValvaVia.Controls.BoundComboBox();
            this.cbFreq1_E1 = new ValvaVia.Controls.BoundComboBox();


            this.SuspendLayout();
            // 
            // lFreq1
            // 
            this.lFreq1.AutoSize = true;
            this.lFreq1.Location = new System.Drawing.Point(42, 23);
            this.lFreq1.Name = "lFreq1";
            this.lFreq1.Size = new System.Drawing.Size(79, 13);
            this.lFreq1.TabIndex = 8;
            this.lFreq1.Text = "P13 Frequency";
            // 
            // lFreq2
            // 
            this.lFreq2.AutoSize = true;
            this.lFreq2.Location = new System.Drawing.Point(42, 51);
            this.lFreq2.Name = "lFreq2";
            this.lFreq2.Size = new System.Drawing.Size(79, 13);
            this.lFreq2.TabIndex = 10;
            this.lFreq2.Text = "P14 Frequency";
            // 
            // cbFreq1_T1J1
            // 
            this.cbFreq1_T1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFreq1_T1J1.FormattingEnabled = true;
            this.cbFreq1_T1J1.Location = new System.Drawing.Point(140, 20);
            this.cbFreq1_T1J1.MySelectedIndex = -1;
            this.cbFreq1_T1J1.Name = "cbFreq1_T1J1";
            this.cbFreq1_T1J1.Size = new System.Drawing.Size(150, 21);
            this.cbFreq1_T1J1.TabIndex = 11;
            this.cbFreq1_T1J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbFreq2_T1J1
            // 
            this.cbFreq2_T1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFreq2_T1J1.FormattingEnabled = true;
            this.cbFreq2_T1J1.Location = new System.Drawing.Point(140, 49);
            this.cbFreq2_T1J1.MySelectedIndex = -1;
            this.cbFreq2_T1J1.Name = "cbFreq2_T1J1";
            this.cbFreq2_T1J1.Size = new System.Drawing.Size(150, 21);
            this.cbFreq2_T1J1.TabIndex = 12;
            this.cbFreq2_T1J1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbFreq2_E1
            // 
            this.cbFreq2_E1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFreq2_E1.FormattingEnabled = true;
            this.cbFreq2_E1.Location = new System.Drawing.Point(140, 49);
            this.cbFreq2_E1.MySelectedIndex = -1;
            this.cbFreq2_E1.Name = "cbFreq2_E1";
            this.cbFreq2_E1.Size = new System.Drawing.Size(150, 21);
            this.cbFreq2_E1.TabIndex = 14;
            this.cbFreq2_E1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // cbFreq1_E1
            // 
            this.cbFreq1_E1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFreq1_E1.FormattingEnabled = true;
            this.cbFreq1_E1.Location = new System.Drawing.Point(140, 20);
            this.cbFreq1_E1.MySelectedIndex = -1;
            this.cbFreq1_E1.Name = "cbFreq1_E1";
            this.cbFreq1_E1.Size = new System.Drawing.Size(150, 21);
            this.cbFreq1_E1.TabIndex = 13;
            this.cbFreq1_E1.SelectedIndexChanged += new System.EventHandler(this.bcbSelectedIndexChanged);
            // 
            // TelecomClockPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbFreq2_E1);
            this.Controls.Add(this.cbFreq1_E1);
            this.Controls.Add(this.cbFreq2_T1J1);

            this.Controls.Add(this.cbFreq1_T1J1);

            this.Controls.Add(this.lFreq1);
            this.Controls.Add(this.lFreq2);
            this.Name = "TelecomClockPort";
            this.Size = new System.Drawing.Size(385, 201);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lFreq1;
        private System.Windows.Forms.Label lFreq2;

        #endregion
        private ListItem F0 = new ListItem("1.544 MHz", 0);
        private ListItem F1 = new ListItem("2.048 MHz", 1);
        private ListItem F2 = new ListItem("10 MHz", 2);


        private ValvaVia.Controls.BoundComboBox cbFreq1_T1J1;
        private ValvaVia.Controls.BoundComboBox cbFreq2_T1J1;
        private ValvaVia.Controls.BoundComboBox cbFreq2_E1;
        private ValvaVia.Controls.BoundComboBox cbFreq1_E1;

        private TelecomPort.T1J1E1 modeT1J1E1;
    }
}
