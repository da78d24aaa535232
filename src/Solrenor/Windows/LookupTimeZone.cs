using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Solrenor.Controls;

namespace Solrenor.Windows
{
    /// <summary>
    /// Form to select time zone from list compiled from the local PC time zone settings
    /// </summary>
    class LookupTimeZone : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.ComboBox cbtimeZone;
        private System.Windows.Forms.TextBox tbSummary;
        private System.Windows.Forms.Label lDST;
        private Solrenor.Controls.TimeOnOff MyTimeOn;
        private Solrenor.Controls.TimeOnOff MyTimeOff;
        private int MyUtcOffset;
        private int MyDaylightDelta;
        private bool MyDstObserved;
        public bool Result;

        #region code made by system...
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LookupTimeZone));
            bCancel = new System.Windows.Forms.Button();
            bOK = new System.Windows.Forms.Button();
            cbtimeZone = new System.Windows.Forms.ComboBox();
            tbSummary = new System.Windows.Forms.TextBox();
            lDST = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            bCancel.Location = new System.Drawing.Point(392, 73);
            bCancel.Margin = new System.Windows.Forms.Padding(4);
            bCancel.Name = "bCancel";
            bCancel.Size = new System.Drawing.Size(100, 28);
            bCancel.TabIndex = 3;
            bCancel.Text = "Cancel";
            bCancel.UseVisualStyleBackColor = true;
            // 
            // bOK
            // 
            bOK.Location = new System.Drawing.Point(392, 108);
            bOK.Margin = new System.Windows.Forms.Padding(4);
            bOK.Name = "bOK";
            bOK.Size = new System.Drawing.Size(100, 28);
            bOK.TabIndex = 2;
            bOK.Text = "OK";
            bOK.UseVisualStyleBackColor = true;
            bOK.Click += new System.EventHandler(bOK_Click);
            // 
            // cbtimeZone
            // 
            cbtimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbtimeZone.FormattingEnabled = true;
            cbtimeZone.Location = new System.Drawing.Point(16, 15);
            cbtimeZone.Margin = new System.Windows.Forms.Padding(4);
            cbtimeZone.Name = "cbtimeZone";
            cbtimeZone.Size = new System.Drawing.Size(475, 24);
            cbtimeZone.TabIndex = 0;
            cbtimeZone.SelectedIndexChanged += new System.EventHandler(cbtimeZone_SelectedIndexChanged);
            // 
            // tbSummary
            // 
            tbSummary.BackColor = System.Drawing.Color.White;
            tbSummary.Location = new System.Drawing.Point(16, 70);
            tbSummary.Margin = new System.Windows.Forms.Padding(4);
            tbSummary.MaximumSize = new System.Drawing.Size(345, 65);
            tbSummary.MinimumSize = new System.Drawing.Size(345, 55);
            tbSummary.Multiline = true;
            tbSummary.Name = "tbSummary";
            tbSummary.ReadOnly = true;
            tbSummary.Size = new System.Drawing.Size(345, 65);
            tbSummary.TabIndex = 1;
            // 
            // lDST
            // 
            lDST.AutoSize = true;
            lDST.Location = new System.Drawing.Point(13, 49);
            lDST.Name = "lDST";
            lDST.Size = new System.Drawing.Size(141, 17);
            lDST.TabIndex = 4;
            lDST.Text = "Daylight Saving Time";
            // 
            // LookupTimeZone
            // 
            this.AcceptButton = bOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = bCancel;
            this.ClientSize = new System.Drawing.Size(508, 151);
            this.Controls.Add(lDST);
            this.Controls.Add(tbSummary);
            this.Controls.Add(cbtimeZone);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LookupTimeZone";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select time zone";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Display code
        /// <summary>
        /// Compare Time Zone entries
        /// </summary>
        /// <param name="s1">time zone 1</param>
        /// <param name="s2">time zone 2</param>
        /// <returns>a negative integer, zero, or a positive integer if the current object is less than, equal to, or greater than the other object</returns>
        private int tzCompare(TZ_entry s1, TZ_entry s2)
        {
            // Sorts by UTC offset, largest first, then by daylight delta, largest first. For
            // example, +60 comes before 0 because 0 - 60 is negative. Zero means equal offset and
            // delta, not the same zone, and FindTimeZone relies on that.
            if (s2.UtcOffset == s1.UtcOffset)
            {
                return s2.DaylightDelta - s1.DaylightDelta;
            }
            return s2.UtcOffset - s1.UtcOffset;
        }

        /// <summary>
        /// Class constructor - calls the InitializeCoponent function and populates the form with the list of time zones 
        /// </summary>
        public LookupTimeZone()
        {
            InitializeComponent();

            List<TZ_entry> tzList = new List<TZ_entry>();

            // add all available Time Zones to the list
            foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
            {
                tzList.Add(new TZ_entry(tzi));
            }

            // then sort the list
            tzList.Sort(tzCompare);

            // and finally add the time zones available to the form
            foreach (TZ_entry tze in tzList)
            {
                // Items go in sorted order, so combo indexes follow the sorted list, and
                // FindTimeZone returns one of these indexes.
                this.cbtimeZone.Items.Add(tze);
            }
        }

        /// <summary>
        /// Start of Daylight Saving Time
        /// </summary>
        public Solrenor.Controls.TimeOnOff TimeOn
        {
            get
            {
                // The getters report the current selection, not what the setter stored. Set the
                // values before ShowDialog to preselect a zone, and read them afterwards. With no
                // selection they give null, 0 or false.
                if (this.cbtimeZone.SelectedIndex != -1)
                {
                    return ((TZ_entry)this.cbtimeZone.SelectedItem).StartTime;
                }
                return null;
            }
            set
            {
                // Stored only so FindTimeZone can preselect a matching zone.
                MyTimeOn = value;
                return;
            }
        }

        /// <summary>
        /// End of Daylight Saving Time
        /// </summary>
        public Solrenor.Controls.TimeOnOff TimeOff
        {
            get
            {
                if (this.cbtimeZone.SelectedIndex != -1)
                {
                    return ((TZ_entry)this.cbtimeZone.SelectedItem).EndTime;
                }
                return null;
            }
            set
            {
                MyTimeOff = value;
                return;

            }
        }
            
            /// <summary>
        /// Time Zone Offset form UTC
        /// </summary>
        public int UtcOffset
        {
            get
            {
                if (this.cbtimeZone.SelectedIndex != -1)
                {
                    return ((TZ_entry)this.cbtimeZone.SelectedItem).UtcOffset;
                }
                return 0;
            }
            set
            {
                MyUtcOffset = value;
            }
        }

        /// <summary>
        /// Delta between daylight time and standard time
        /// </summary>
        public int DaylightDelta
        {
            get
            {
                if (this.cbtimeZone.SelectedIndex != -1)
                {
                    return ((TZ_entry)this.cbtimeZone.SelectedItem).DaylightDelta;
                }
                return 0;
            }
            set
            {
                MyDaylightDelta = value;
            }
        }

        /// <summary>
        /// Returns true if DST is observed
        /// </summary>
        public bool DstObserved
        {
            get
            {
                if (this.cbtimeZone.SelectedIndex != -1)
                {
                    return ((TZ_entry)this.cbtimeZone.SelectedItem).DstObserved;
                }
                return false;
            }
            set
            {
                MyDstObserved = value;
            }
        }
        /// <summary>
        /// When the selection is changed the time zone description is displayed in the relevant text block
        /// </summary>
        /// <param name="sender">The combo box which is connected to this event</param>
        /// <param name="e">The event arguements</param>
        private void cbtimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            // The index is -1 when the selection is cleared. The summary then keeps its previous
            // text.
            if (cb.SelectedIndex >= 0)
            {
                tbSummary.Text = ((TZ_entry)cb.SelectedItem).Summary;
            }
        }
        /// <summary>
        /// Find the time zone from the current settings of UTC offset and DST delta
        /// </summary>
        /// <returns>The index of the found Time Zone entry or -1 on failure</returns>
        private int FindTimeZone()
        {
            // If the setters were never called, the probe has a zero offset and a zero delta.
            TZ_entry tzFind = new TZ_entry(MyTimeOn, MyTimeOff,MyUtcOffset, MyDaylightDelta);
            int index = -1;

            // look for matching offset from UTC and DST delta
            for(int i = 0; i < cbtimeZone.Items.Count; i++)
            {
                TZ_entry tze = (TZ_entry)this.cbtimeZone.Items[i];
                
                if(tzCompare(tzFind, tze) == 0)
                {
                    // found UTC Offset and DST Delta match
                    index = i;

                    if(tzFind.Summary == tze.Summary)
                    {
                        // we have found the correct one so stop checking
                        return i;
                    }
                }
            }

            // return index of UTC Offset and DST Delta match
            return index;
        }
        #endregion

        #region modal windows functions
        /// <summary>
        /// Show Lookup Time Zone dialogue as a modal window
        /// </summary>
        /// <returns>true if successful</returns>
        public new bool ShowDialog()
        {
            // find and select current time zone
            int tzFound = FindTimeZone();
            // With no match the drop-down list starts empty, and the user must pick a zone before
            // OK counts.
            if(tzFound != -1)
            {
                this.cbtimeZone.SelectedIndex = tzFound;
            }
           
            // show time zone dialogue
            base.ShowDialog();
            // Result is set only by OK and never cleared. With no selection the dialog reports
            // false even after OK.
            if (this.cbtimeZone.SelectedIndex != -1)
            {
                return this.Result;
            }
            return false;
        }

        /// <summary>
        /// OK button click event activates the return to the cal;er of the modal window
        /// </summary>
        /// <param name="sender">The button connected to this event</param>
        /// <param name="e">The event arguements</param>
        private void bOK_Click(object sender, EventArgs e)
        {
            // bOK has no DialogResult, so the return value of base.ShowDialog is ignored and this
            // flag carries the OK.
            Result = true;
            this.Close();
        }
        #endregion
    }


    /// <summary>
    /// Two-button modal box. The buttons flow right to left, so bRight, added first, sits at the
    /// far right.
    /// </summary>
    public class CustomMessageBox : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lText;
        private System.Windows.Forms.PictureBox pbIcon;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button bRight;
        private System.Windows.Forms.Button bLeft;

        public CustomMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null arguments keep the designer text. The left button returns OK and the right returns
        /// Cancel.
        /// </summary>
        public DialogResult Show(object partent,string text, string title, string lText, string rText, System.Drawing.Icon icon)
        {
            // text in middle of the form
            if(text != null)
                this.lText.Text = text;

            // Caption
            if(title != null)
                this.Text = title;

            // face of left button
            if (lText != null)
                this.bLeft.Text = lText;

            // face of right button
            if (rText != null)
                this.bRight.Text = rText;

            // custom icon
            if (icon != null)
            {
                this.Icon = icon;
                // One icon is used for the caption bar and for the picture beside the text.
                this.pbIcon.Image = icon.ToBitmap();
            }

            // The brand colour replaces the designer's DarkGray on every call.
            bLeft.BackColor = ApplicationBranding.Branding.ColorBrand;
            bRight.BackColor = ApplicationBranding.Branding.ColorBrand;
            
            // call the form
            return this.ShowDialog();
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }

        #region code made by system...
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
       

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            lText = new System.Windows.Forms.Label();
            pbIcon = new System.Windows.Forms.PictureBox();
            bLeft = new System.Windows.Forms.Button();
            bRight = new System.Windows.Forms.Button();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pbIcon)).BeginInit();
            flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 1, 2);
            tableLayoutPanel1.Controls.Add(lText, 1, 1);
            tableLayoutPanel1.Controls.Add(pbIcon, 0, 1);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel1.Size = new System.Drawing.Size(368, 205);
            tableLayoutPanel1.TabIndex = 0;
            tableLayoutPanel1.Paint += new PaintEventHandler(tableLayoutPanel1_Paint);
            // 
            // lText
            // 
            lText.AutoSize = true;
            lText.Dock = System.Windows.Forms.DockStyle.Fill;
            lText.Location = new System.Drawing.Point(103, 10);
            lText.Margin = new System.Windows.Forms.Padding(3);
            lText.Name = "lText";
            lText.Padding = new System.Windows.Forms.Padding(0, 30, 30, 30);
            lText.Size = new System.Drawing.Size(262, 126);
            lText.TabIndex = 1;
            lText.Text = "lText";
            lText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbIcon
            // 
            pbIcon.Dock = System.Windows.Forms.DockStyle.Fill;
            pbIcon.Location = new System.Drawing.Point(3, 10);
            pbIcon.Name = "pbIcon";
            pbIcon.Size = new System.Drawing.Size(94, 126);
            pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            pbIcon.TabIndex = 2;
            pbIcon.TabStop = false;
            // 
            // bLeft
            // 
            bLeft.AutoSize = true;
            bLeft.BackColor = System.Drawing.Color.DarkGray;
            bLeft.DialogResult = System.Windows.Forms.DialogResult.OK;
            bLeft.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            bLeft.ForeColor = System.Drawing.Color.White;
            bLeft.Location = new System.Drawing.Point(153, 3);
            bLeft.Name = "bLeft";
            bLeft.Size = new System.Drawing.Size(100, 30);
            bLeft.TabIndex = 1;
            bLeft.Text = "bLeft";
            bLeft.UseVisualStyleBackColor = false;
            // 
            // bRight
            // 
            bRight.BackColor = System.Drawing.Color.DarkGray;
            bRight.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            bRight.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            bRight.ForeColor = System.Drawing.Color.White;
            bRight.Location = new System.Drawing.Point(259, 3);
            bRight.Name = "bRight";
            bRight.Size = new System.Drawing.Size(100, 30);
            bRight.TabIndex = 0;
            bRight.Text = "bRight";
            bRight.UseVisualStyleBackColor = false;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            tableLayoutPanel1.SetColumnSpan(flowLayoutPanel1, 2);
            flowLayoutPanel1.Controls.Add(bRight);
            flowLayoutPanel1.Controls.Add(bLeft);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel1.Location = new System.Drawing.Point(3, 157);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(362, 36);
            flowLayoutPanel1.TabIndex = 0;
            // 
            // CustomMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(368, 205);
            this.Controls.Add(tableLayoutPanel1);
            this.Name = "CustomMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CustomMessageBox";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(pbIcon)).EndInit();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion

    }
}
