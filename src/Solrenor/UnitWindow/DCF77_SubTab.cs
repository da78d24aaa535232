using System;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The settings shared by the outputs that send DCF77: the code carries UTC or local time.
    /// </summary>
    class DCF77_SubTab : UserTabControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbUseUtcTime;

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

        private void InitializeComponent()
        {
            this.cbUseUtcTime = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbUseUtcTime
            // 
            this.cbUseUtcTime.AutoSize = true;
            this.cbUseUtcTime.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbUseUtcTime.Location = new System.Drawing.Point(71, 3);
            this.cbUseUtcTime.Name = "cbUseUtcTime";
            this.cbUseUtcTime.Size = new System.Drawing.Size(96, 17);
            this.cbUseUtcTime.TabIndex = 0;
            this.cbUseUtcTime.Text = "Use UTC Time";
            this.cbUseUtcTime.UseVisualStyleBackColor = true;
            this.cbUseUtcTime.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // DCF77_SubTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbUseUtcTime);
            this.Name = "DCF77_SubTab";
            this.Size = new System.Drawing.Size(211, 139);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// A list control that holds this object as an item shows it under its name.
        /// </summary>
        public override string ToString()
        {
            return this.MyName;
        }

        public DCF77_SubTab(string name, KAV.KavSet config, UserTabControl.HasChanged changed)
            : base(config)
        {
            // Must run before the element is added, since the element holds cbUseUtcTime, which is
            // null until then.
            this.InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;

            // This is a single shared setting, always stored at index 1 of
            // output.dcf77.use_utc_time.
            MyStaticElements.Add("cbUseUtcTime", new UserElement(SetBool, GetBool, new string[] { "output.dcf77.use_utc_time.1" }, new string[] { "DCF77 Use UTC Time" }, this.cbUseUtcTime));
        }
    }
}
