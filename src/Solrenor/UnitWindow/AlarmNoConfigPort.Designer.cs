namespace Solrenor.UnitWindow
{
    partial class AlarmNoConfigPort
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
            this.gbAlarmText = new System.Windows.Forms.GroupBox();
            this.rtAlarmText = new System.Windows.Forms.RichTextBox();
            this.gbAlarmText.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbAlarmText
            // 
            this.gbAlarmText.Controls.Add(this.rtAlarmText);
            this.gbAlarmText.Location = new System.Drawing.Point(3, 3);
            this.gbAlarmText.Name = "gbAlarmText";
            this.gbAlarmText.Size = new System.Drawing.Size(388, 157);
            this.gbAlarmText.TabIndex = 1;
            this.gbAlarmText.TabStop = false;
            this.gbAlarmText.Text = "Alarm Relay";
            // 
            // rtAlarmText
            // 
            this.rtAlarmText.ForeColor = System.Drawing.SystemColors.WindowText;
            this.rtAlarmText.Location = new System.Drawing.Point(11, 19);
            this.rtAlarmText.Name = "rtAlarmText";
            this.rtAlarmText.Size = new System.Drawing.Size(364, 127);
            this.rtAlarmText.TabIndex = 0;
            this.rtAlarmText.Text = "An Alarm Relay";
            // 
            // AlarmNoConfigPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbAlarmText);
            this.Name = "AlarmNoConfigPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbAlarmText.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbAlarmText;
        private System.Windows.Forms.RichTextBox rtAlarmText;

    }
}
