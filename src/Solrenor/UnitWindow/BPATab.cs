/*
 * Provides a tab for BPA serial settings: station ID, baud rate, parity and a flag that suppresses
 * automatic DST. The constructor builds the controls, then registers each one in MyStaticElements
 * under its control name, with a setter, a getter, a configuration key, a display name and the
 * controls it owns. Only after that does it apply access rights and field availability. The hex
 * label next to the station ID is refreshed both when configuration loads the value and when the
 * user edits it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
namespace Solrenor.UnitWindow
{
    class BpaTab : UserTabControl
    {

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbBpaMap;
        private System.Windows.Forms.PictureBox pbBpaLogo;
        private System.Windows.Forms.GroupBox gbBPA;
        private System.Windows.Forms.CheckBox cbInhibitAutoDSTUpdates;
        private System.Windows.Forms.ComboBox cbBaudRate;
        private System.Windows.Forms.ComboBox cbParity;
        private System.Windows.Forms.Label lStationHex;
        private System.Windows.Forms.NumericUpDown nudStationID;
        private System.Windows.Forms.Label lParity;
        private System.Windows.Forms.Label lBaudRate;
        private System.Windows.Forms.Label lStationID;


        internal override string CanBeVisableString
        {
            get { return "host.options.bpa"; }
        }

        public BpaTab(string name, KAV.KavSet config, HasChanged changed)
            : base(config)
        {
            //the Windows designer dll - must come first
            InitializeComponent();

            // this tab's name
            MyName = name;
            // this tab's call back to notify anyone that it has been changed
            MyChangeFunct = changed;

            // The station ID uses its own setter so the hex label follows each load. The
            // NumericUpDown must stay first in this control array, because SetStationID casts
            // Controls.First().
            MyStaticElements.Add("nudStationID", new UserElement(SetStationID, GetNumeric, new string[] {"serial.bpa.station_id.1"}, 
                new string[] {"BPA Station ID"}, new System.Windows.Forms.Control[] {nudStationID, lStationID, lStationHex}));

            MyStaticElements.Add("cbBaudRate", new UserElement(SetComboBox, GetComboBox, new string[] { "serial.baud_rate.1" }, 
                new string[] { "Serial Baud Rate" }, new System.Windows.Forms.Control[] { cbBaudRate, lBaudRate }));
            MyStaticElements.Add("cbParity", new UserElement(SetComboBox, GetComboBox, new string[] { "serial.parity.1" }, 
                new string[] { "Serial Parity" }, new System.Windows.Forms.Control[] { cbParity, lParity }));
            MyStaticElements.Add("cbInhibitAutoDSTUpdates", new UserElement(SetBool, GetBool, new string[] { "time.local.suppress_automatic_dst" }, 
                new string[] { "Suppress Automatic DST" }, new System.Windows.Forms.Control[] { cbInhibitAutoDSTUpdates }));

            // configures them accordingly;
            SetAccessRights();
            // updates names with passed config, and set visibility of everything else
            CheckFieldAvailability(false);
        }

        /// <summary>
        /// Loads the value through the shared SetNumeric path, then rewrites the hex label from the
        /// control's new value.
        /// </summary>
        private void SetStationID(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            SetNumeric(me, NewData, UpdateOnly);
            ConvertHexStationID((NumericUpDown)me.Controls.First());
        }

        /// <summary>
        /// Formats the value as uppercase hex without padding; for example, 26 gives "Hex: 0x1A"
        /// and 255 gives "Hex: 0xFF". The control's range of 1 to 255 keeps the result within two
        /// digits.
        /// </summary>
        private void ConvertHexStationID(NumericUpDown nud)
        {
            int stationid = Convert.ToInt32(nud.Value);
            lStationHex.Text = "Hex: 0x" + stationid.ToString("X");
        }

        /// <summary>
        /// A missing key is treated the same as false. Otherwise the tab shows as soon as any
        /// registered element reports AnyVisable, and it stays hidden if none does.
        /// </summary>
        public override bool CanShow()
        {
            KAV.KavElement kavElement;
            if (configNew.TryGetValue(CanBeVisableString, out kavElement))
            {
                if (kavElement.Bool == false)  //not visable if it's to say false.
                    return false;
            }
            else
                return false;

            foreach (KeyValuePair<string,UserElement> ui in MyStaticElements)
                if (ui.Value.AnyVisable)
                    return true;
            return false;
        }

        /// <summary>
        /// Runs the shared change handler first, then refreshes the hex label from the edited
        /// value.
        /// </summary>
        private void nudStationID_ValueChanged(object sender, EventArgs e)
        {
            nudValueChanged(sender, e);
            ConvertHexStationID((NumericUpDown)sender);
        }

        /// <summary>
        /// Passes straight to the base handler; the designer wires both combo boxes to this method.
        /// </summary>
        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Likewise forwards changes of the DST checkbox to the base handler.
        /// </summary>
        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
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
            this.gbBPA = new System.Windows.Forms.GroupBox();
            this.cbInhibitAutoDSTUpdates = new System.Windows.Forms.CheckBox();
            this.cbBaudRate = new System.Windows.Forms.ComboBox();
            this.cbParity = new System.Windows.Forms.ComboBox();
            this.lStationHex = new System.Windows.Forms.Label();
            this.nudStationID = new System.Windows.Forms.NumericUpDown();
            this.lParity = new System.Windows.Forms.Label();
            this.lBaudRate = new System.Windows.Forms.Label();
            this.lStationID = new System.Windows.Forms.Label();
            this.pbBpaLogo = new System.Windows.Forms.PictureBox();
            this.pbBpaMap = new System.Windows.Forms.PictureBox();
            this.gbBPA.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudStationID)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBpaLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBpaMap)).BeginInit();
            this.SuspendLayout();
            // 
            // gbBPA
            // 
            this.gbBPA.Controls.Add(this.cbInhibitAutoDSTUpdates);
            this.gbBPA.Controls.Add(this.cbBaudRate);
            this.gbBPA.Controls.Add(this.cbParity);
            this.gbBPA.Controls.Add(this.lStationHex);
            this.gbBPA.Controls.Add(this.nudStationID);
            this.gbBPA.Controls.Add(this.lParity);
            this.gbBPA.Controls.Add(this.lBaudRate);
            this.gbBPA.Controls.Add(this.lStationID);
            this.gbBPA.Location = new System.Drawing.Point(24, 103);
            this.gbBPA.Name = "gbBPA";
            this.gbBPA.Size = new System.Drawing.Size(326, 183);
            this.gbBPA.TabIndex = 0;
            this.gbBPA.TabStop = false;
            this.gbBPA.Text = "BPA Options";
            // 
            // cbInhibitAutoDSTUpdates
            // 
            this.cbInhibitAutoDSTUpdates.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbInhibitAutoDSTUpdates.Location = new System.Drawing.Point(42, 97);
            this.cbInhibitAutoDSTUpdates.Name = "cbInhibitAutoDSTUpdates";
            this.cbInhibitAutoDSTUpdates.Size = new System.Drawing.Size(107, 31);
            this.cbInhibitAutoDSTUpdates.TabIndex = 3;
            this.cbInhibitAutoDSTUpdates.Text = "Inhibit automatic DST updates";
            this.cbInhibitAutoDSTUpdates.UseVisualStyleBackColor = false;
            this.cbInhibitAutoDSTUpdates.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBaudRate
            // 
            this.cbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBaudRate.FormattingEnabled = true;
            this.cbBaudRate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600"});
            this.cbBaudRate.Location = new System.Drawing.Point(135, 74);
            this.cbBaudRate.Name = "cbBaudRate";
            this.cbBaudRate.Size = new System.Drawing.Size(75, 21);
            this.cbBaudRate.TabIndex = 2;
            this.cbBaudRate.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // cbParity
            // 
            this.cbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbParity.FormattingEnabled = true;
            this.cbParity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.cbParity.Location = new System.Drawing.Point(135, 47);
            this.cbParity.Name = "cbParity";
            this.cbParity.Size = new System.Drawing.Size(75, 21);
            this.cbParity.TabIndex = 1;
            this.cbParity.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // lStationHex
            // 
            this.lStationHex.AutoSize = true;
            this.lStationHex.Location = new System.Drawing.Point(216, 23);
            this.lStationHex.Name = "lStationHex";
            this.lStationHex.Size = new System.Drawing.Size(55, 13);
            this.lStationHex.TabIndex = 7;
            this.lStationHex.Text = "Hex: 0x01";
            // 
            // nudStationID
            // 
            this.nudStationID.Location = new System.Drawing.Point(135, 21);
            this.nudStationID.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudStationID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudStationID.Name = "nudStationID";
            this.nudStationID.Size = new System.Drawing.Size(75, 20);
            this.nudStationID.TabIndex = 0;
            this.nudStationID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudStationID.ValueChanged += new System.EventHandler(this.nudStationID_ValueChanged);
            // 
            // lParity
            // 
            this.lParity.AutoSize = true;
            this.lParity.Location = new System.Drawing.Point(96, 50);
            this.lParity.Name = "lParity";
            this.lParity.Size = new System.Drawing.Size(33, 13);
            this.lParity.TabIndex = 5;
            this.lParity.Text = "Parity";
            // 
            // lBaudRate
            // 
            this.lBaudRate.AutoSize = true;
            this.lBaudRate.Location = new System.Drawing.Point(71, 77);
            this.lBaudRate.Name = "lBaudRate";
            this.lBaudRate.Size = new System.Drawing.Size(58, 13);
            this.lBaudRate.TabIndex = 6;
            this.lBaudRate.Text = "Baud Rate";
            // 
            // lStationID
            // 
            this.lStationID.AutoSize = true;
            this.lStationID.Location = new System.Drawing.Point(89, 23);
            this.lStationID.Name = "lStationID";
            this.lStationID.Size = new System.Drawing.Size(40, 13);
            this.lStationID.TabIndex = 4;
            this.lStationID.Text = "Station";
            // 
            // pbBpaLogo
            // 
            this.pbBpaLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbBpaLogo.BackgroundImage = ValvaVia.Properties.Resources.bpa_logo;
            this.pbBpaLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbBpaLogo.Location = new System.Drawing.Point(22, 21);
            this.pbBpaLogo.MaximumSize = new System.Drawing.Size(326, 78);
            this.pbBpaLogo.MinimumSize = new System.Drawing.Size(326, 78);
            this.pbBpaLogo.Name = "pbBpaLogo";
            this.pbBpaLogo.Size = new System.Drawing.Size(326, 78);
            this.pbBpaLogo.TabIndex = 7;
            this.pbBpaLogo.TabStop = false;
            // 
            // pbBpaMap
            // 
            this.pbBpaMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbBpaMap.BackgroundImage = ValvaVia.Properties.Resources.bpa_map;
            this.pbBpaMap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbBpaMap.Location = new System.Drawing.Point(371, 11);
            this.pbBpaMap.MaximumSize = new System.Drawing.Size(250, 283);
            this.pbBpaMap.MinimumSize = new System.Drawing.Size(250, 283);
            this.pbBpaMap.Name = "pbBpaMap";
            this.pbBpaMap.Size = new System.Drawing.Size(250, 283);
            this.pbBpaMap.TabIndex = 6;
            this.pbBpaMap.TabStop = false;
            // 
            // BpaTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbBPA);
            this.Controls.Add(this.pbBpaLogo);
            this.Controls.Add(this.pbBpaMap);
            this.Name = "BpaTab";
            this.Size = new System.Drawing.Size(632, 461);
            this.gbBPA.ResumeLayout(false);
            this.gbBPA.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudStationID)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBpaLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBpaMap)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
