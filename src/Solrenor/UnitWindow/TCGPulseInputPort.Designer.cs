namespace Solrenor.UnitWindow
{
  partial class TCGPulseInputPort
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent ()
    {
      this.gbConfig = new System.Windows.Forms.GroupBox ();
      this.cbInputType = new System.Windows.Forms.ComboBox ();
      this.gbIRIGInput = new System.Windows.Forms.GroupBox ();
      this.rtIrigInputText = new System.Windows.Forms.RichTextBox ();
      this.gbConfig.SuspendLayout ();
      this.gbIRIGInput.SuspendLayout ();
      this.SuspendLayout ();
      // 
      // gbConfig
      // 
      this.gbConfig.Controls.Add (this.gbIRIGInput);
      this.gbConfig.Controls.Add (this.cbInputType);
      this.gbConfig.Location = new System.Drawing.Point (3, 3);
      this.gbConfig.Name = "gbConfig";
      this.gbConfig.Size = new System.Drawing.Size (388, 157);
      this.gbConfig.TabIndex = 3;
      this.gbConfig.TabStop = false;
      this.gbConfig.Text = "Input IRIG-B004 (with C37.118 / IEEE1344)";
      // 
      // cbInputType
      // 
      this.cbInputType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbInputType.FormattingEnabled = true;
      this.cbInputType.Location = new System.Drawing.Point (13, 19);
      this.cbInputType.Name = "cbInputType";
      this.cbInputType.Size = new System.Drawing.Size (219, 21);
      this.cbInputType.TabIndex = 5;
      this.cbInputType.SelectedIndexChanged += new System.EventHandler (this.cbSelectedIndexChanged);
      // 
      // gbIRIGInput
      // 
      this.gbIRIGInput.Controls.Add (this.rtIrigInputText);
      this.gbIRIGInput.Location = new System.Drawing.Point (8, 49);
      this.gbIRIGInput.Name = "gbIRIGInput";
      this.gbIRIGInput.Size = new System.Drawing.Size (369, 102);
      this.gbIRIGInput.TabIndex = 6;
      this.gbIRIGInput.TabStop = false;
      this.gbIRIGInput.Text = "Input";
      // 
      // rtIrigInputText
      // 
      this.rtIrigInputText.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rtIrigInputText.ForeColor = System.Drawing.Color.DarkBlue;
      this.rtIrigInputText.Location = new System.Drawing.Point (3, 16);
      this.rtIrigInputText.Name = "rtIrigInputText";
      this.rtIrigInputText.Size = new System.Drawing.Size (363, 83);
      this.rtIrigInputText.TabIndex = 0;
      this.rtIrigInputText.Text = ValvaVia.Properties.Resources.SerialString;
      // 
      // TCGPulseInputPort
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add (this.gbConfig);
      this.Name = "TCGPulseInputPort";
      this.Size = new System.Drawing.Size (394, 194);
      this.gbConfig.ResumeLayout (false);
      this.gbIRIGInput.ResumeLayout (false);
      this.ResumeLayout (false);

    }
    #endregion

    private System.Windows.Forms.GroupBox gbConfig;
    private System.Windows.Forms.ComboBox cbInputType;
    private System.Windows.Forms.GroupBox gbIRIGInput;
    private System.Windows.Forms.RichTextBox rtIrigInputText;

  }
}
