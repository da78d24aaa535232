namespace Solrenor.UnitWindow
{
    partial class IRIGPort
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
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioStreamA = new System.Windows.Forms.RadioButton();
            this.radioStreamB = new System.Windows.Forms.RadioButton();
            this.lPayload = new System.Windows.Forms.Label();
            this.gbConfig.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.flowLayoutPanel2);
            this.gbConfig.Controls.Add(this.lPayload);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "IRIG-B Port ";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.radioStreamA);
            this.flowLayoutPanel2.Controls.Add(this.radioStreamB);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(89, 62);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(229, 26);
            this.flowLayoutPanel2.TabIndex = 7;
            // 
            // radioStreamA
            // 
            this.radioStreamA.AutoSize = true;
            this.radioStreamA.Location = new System.Drawing.Point(3, 3);
            this.radioStreamA.Name = "radioStreamA";
            this.radioStreamA.Size = new System.Drawing.Size(68, 17);
            this.radioStreamA.TabIndex = 0;
            this.radioStreamA.TabStop = true;
            this.radioStreamA.Text = "Stream A";
            this.radioStreamA.UseVisualStyleBackColor = true;
            this.radioStreamA.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // radioStreamB
            // 
            this.radioStreamB.AutoSize = true;
            this.radioStreamB.Location = new System.Drawing.Point(77, 3);
            this.radioStreamB.Name = "radioStreamB";
            this.radioStreamB.Size = new System.Drawing.Size(68, 17);
            this.radioStreamB.TabIndex = 1;
            this.radioStreamB.TabStop = true;
            this.radioStreamB.Text = "Stream B";
            this.radioStreamB.UseVisualStyleBackColor = true;
            this.radioStreamB.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // lPayload
            // 
            this.lPayload.AutoSize = true;
            this.lPayload.Location = new System.Drawing.Point(15, 66);
            this.lPayload.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lPayload.Name = "lPayload";
            this.lPayload.Size = new System.Drawing.Size(45, 13);
            this.lPayload.TabIndex = 1;
            this.lPayload.Text = "Payload";
            // 
            // IRIGPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "IRIGPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.gbConfig.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label lPayload;
        private System.Windows.Forms.RadioButton radioStreamA;
        private System.Windows.Forms.RadioButton radioStreamB;

    }
}
