/*
 * Shows a tab with a drop-down of IRIG-B output formats and a large label that echoes the chosen
 * format's short string. The constructor builds the controls first, then adds a single format
 * item. Both digit updates arriving through MyLastIrigDigit and the user's picks in the drop-down
 * rewrite the label from the selected item.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using KAV;



namespace Solrenor.UnitWindow
{
 	class AMIrigPort : UserTabControl
	{
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.ComboBox cbIrigSelect;
        private System.Windows.Forms.Label lIrigString;


        // Outputs on unit and Reference clocks
        public enum OutputKind { IRIGB_DCLS, IRIGB_MM, IRIGB_ALT_DCLS, IRIGB_ALT_MM };

        public AMIrigPort(string name, KAV.KavSet config, UserTabControl.HasChanged changed) : base(config)
        {
            //the Windows designer dll - must come first
            InitializeComponent();

            MyChangeFunct = changed;

            // this tab's name
            MyName = name;
            MyUsesIrig = true;
            // Item index 1 is the value MyLastIrigDigit compares with IrigChanged.Index when it
            // updates this item's last digit.
            cbIrigSelect.Items.Add(new IrigItem(1, "IRIG-B12{0} {1} (standard - 1kHz SIN modulated)"));
        }

        /// <summary>
        /// Casts the event args to IrigChanged and copies LastChar onto every item whose Index
        /// matches. It then redraws the label only when an item is selected, so an update that
        /// arrives before any pick leaves the label text as it was.
        /// </summary>
        internal override void MyLastIrigDigit(object sender, EventArgs e)
        {
            IrigChanged iTemp = (IrigChanged)e;
            for (int i = 0; i < cbIrigSelect.Items.Count; i++)
            {
                IrigItem iItem = (IrigItem)cbIrigSelect.Items[i];
                if (iItem.Index == iTemp.Index)
                {
                    iItem.LastDigit = iTemp.LastChar;
                }

            }
            IrigItem item2 = (IrigItem)cbIrigSelect.SelectedItem;
            if (item2 != null)
            {
                this.lIrigString.Text = item2.ShortString();
            }
        }

        private void cbIrigSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox s = (ComboBox)sender;
            // The label is rebuilt from the newly selected item, so it reflects whatever LastDigit
            // that item currently holds.
            lIrigString.Text = ((IrigItem)s.Items[s.SelectedIndex]).ShortString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.cbIrigSelect = new System.Windows.Forms.ComboBox();
            this.lIrigString = new System.Windows.Forms.Label();
            this.gbConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.cbIrigSelect);
            this.gbConfig.Controls.Add(this.lIrigString);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "AM IRIG-B Output Port";
            // 
            // cbIrigSelect
            // 
            this.cbIrigSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIrigSelect.FormattingEnabled = true;
            this.cbIrigSelect.Location = new System.Drawing.Point(13, 19);
            this.cbIrigSelect.Name = "cbIrigSelect";
            this.cbIrigSelect.Size = new System.Drawing.Size(219, 21);
            this.cbIrigSelect.TabIndex = 5;
            this.cbIrigSelect.SelectedIndexChanged += new System.EventHandler(this.cbIrigSelect_SelectedIndexChanged);
            // 
            // lIrigString
            // 
            this.lIrigString.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lIrigString.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lIrigString.Location = new System.Drawing.Point(54, 64);
            this.lIrigString.Name = "lIrigString";
            this.lIrigString.Size = new System.Drawing.Size(280, 29);
            this.lIrigString.TabIndex = 6;
            this.lIrigString.Text = "label1";
            this.lIrigString.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // AMIrigPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "AMIrigPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.ResumeLayout(false);
        }
	}
}
