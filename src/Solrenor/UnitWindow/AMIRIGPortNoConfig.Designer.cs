namespace Solrenor.UnitWindow
{
    partial class AMIRIGPortNoConfig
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
            this.gbAMIRIG = new System.Windows.Forms.GroupBox();
            this.rtAMIRIGB = new System.Windows.Forms.RichTextBox();
            this.gbAMIRIG.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbAMIRIG
            // 
            this.gbAMIRIG.Controls.Add(this.rtAMIRIGB);
            this.gbAMIRIG.Location = new System.Drawing.Point(3, 3);
            this.gbAMIRIG.Name = "gbAMIRIG";
            this.gbAMIRIG.Size = new System.Drawing.Size(388, 157);
            this.gbAMIRIG.TabIndex = 0;
            this.gbAMIRIG.TabStop = false;
            this.gbAMIRIG.Text = "AM IRIG-B";
            // 
            // rtAMIRIGB
            // 
            this.rtAMIRIGB.ForeColor = System.Drawing.SystemColors.WindowText;
            this.rtAMIRIGB.Location = new System.Drawing.Point(11, 19);
            this.rtAMIRIGB.Name = "rtAMIRIGB";
            this.rtAMIRIGB.Size = new System.Drawing.Size(364, 127);
            this.rtAMIRIGB.TabIndex = 0;
            this.rtAMIRIGB.Text = "An amplitude modulated IRIG-B (B12x) signal.";
            // 
            // AMIRIGPortNoConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbAMIRIG);
            this.Name = "AMIRIGPortNoConfig";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbAMIRIG.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbAMIRIG;
        private System.Windows.Forms.RichTextBox rtAMIRIGB;


    }
}
