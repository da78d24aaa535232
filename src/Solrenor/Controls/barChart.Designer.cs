namespace Solrenor.Controls
{
    partial class barChart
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
            this.flpBars = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flpBars
            // 
            this.flpBars.AutoSize = true;
            this.flpBars.Location = new System.Drawing.Point(7, 0);
            this.flpBars.Margin = new System.Windows.Forms.Padding(0);
            this.flpBars.Name = "flpBars";
            this.flpBars.Size = new System.Drawing.Size(283, 147);
            this.flpBars.TabIndex = 43;
            // 
            // barChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flpBars);
            this.DoubleBuffered = true;
            this.Name = "barChart";
            this.Size = new System.Drawing.Size(290, 147);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flpBars;
    }
}
