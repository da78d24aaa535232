using System.Windows.Forms;
using System.Drawing;


namespace Solrenor.UnitWindow
{
	/// <summary>
	/// Description of UnitPulse
	/// </summary>
	/// 
	internal partial class BPAPulseInputPort
	{



        Color HiLiteColor = Color.Black;
        Color TextColor = Color.Black;


		
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.GroupBox gbConfig;
		private System.Windows.Forms.GroupBox gbIRIGInput;
		private System.Windows.Forms.RichTextBox rtIrigInputText;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.gbIRIGInput = new System.Windows.Forms.GroupBox();
            this.rtIrigInputText = new System.Windows.Forms.RichTextBox();
            this.gbConfig.SuspendLayout();
            this.gbIRIGInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.gbIRIGInput);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "Input: FLAR Inputs";
            // 
            // gbIRIGInput
            // 
            this.gbIRIGInput.Controls.Add(this.rtIrigInputText);
            this.gbIRIGInput.Location = new System.Drawing.Point(6, 19);
            this.gbIRIGInput.Name = "gbIRIGInput";
            this.gbIRIGInput.Size = new System.Drawing.Size(369, 132);
            this.gbIRIGInput.TabIndex = 6;
            this.gbIRIGInput.TabStop = false;
            this.gbIRIGInput.Text = "Input";
            // 
            // rtIrigInputText
            // 
            this.rtIrigInputText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtIrigInputText.ForeColor = System.Drawing.Color.DarkBlue;
            this.rtIrigInputText.Location = new System.Drawing.Point(3, 16);
            this.rtIrigInputText.Name = "rtIrigInputText";
            this.rtIrigInputText.Size = new System.Drawing.Size(363, 113);
            this.rtIrigInputText.TabIndex = 0;
            this.rtIrigInputText.Text = ValvaVia.Properties.Resources.SerialString;
            // 
            // BPAPulseInputPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "BPAPulseInputPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.gbIRIGInput.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
}
