/*
 * Shows and edits NTP server settings on a tab page: the ignore-when-unsynced flag, the
 * broadcast/multicast version, the broadcast and multicast intervals, the multicast IPv4 address
 * and up to eight MD5 keys. The constructor registers each control in MyStaticElements with a
 * setter that fills it from a KavSet and reports the change through the HasChanged callback, and a
 * getter that writes it back to a KavSet when asked for everything or when it differs from the
 * recorded old value. Key bytes live in NTPKeys, which SetMd5Value, GetMd5Value and the key text
 * box and hex checkbox handlers all share. The noUpdate flag stops those handlers from reacting to
 * text and check changes that the code makes itself. The interval handlers keep broadcast and
 * multicast mutually exclusive and enable the multicast address only while multicasting is on.
 */
using IPAddressControlLib;
using KAV;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Text;
using System.Windows.Forms;
using ValvaVia.Controls;

namespace Solrenor.UnitWindow
{
    internal class NtpPanelServer : UserTabControl
    {
        /// <summary>
        /// Builds the controls, wraps this panel in its own TabPage titled PanelName, and registers
        /// the config bindings. Key rows beyond the number of keys found in the config keep the
        /// disabled state set in InitializeComponent.
        /// </summary>
        public NtpPanelServer(string name, KavSet config, HasChanged changed)
            : base(config)
        {

            InitializeComponent();
            this.MyName = name;
            this.MyChangeFunct = changed;
            this.MyTabPage = new TabPage(this.PanelName);
            this.MyTabPage.Controls.Add(this);

            lcbSendMulticastsLog.SetLogRange(-3, 15);
            lcbSendBroadcastsLog.SetLogRange(-3, 15);
            // Fills the version combo with NTPv1 to NTPv4.
            SetBroadcastVersion(4);
            // MaxKeyLength is readonly, so it can be lowered only here. With protocol version 1,
            // typed keys are limited to 8 bytes instead of 16.
            if(config["system.protocol_version"].Int32 == 1)
                MaxKeyLength = 8;

            MyStaticElements.Add("cbNoNullTimestamps", new UserElement(SetBool, GetBool, new string[] { "ntp.ignore_when_unsynced" }, new string[] { "NTP Ignore When Unsynced" }, cbNoNullTimestamps));
            MyStaticElements.Add("lcbSendBroadcastsLog", new UserElement(SetLogComboBox, GetLogComboBox, new string[] { "ntp.broadcast.log_interval" }, new string[] { "NTP Broadcast Interval" }, lcbSendBroadcastsLog));
            MyStaticElements.Add("lcbSendMulticastsLog", new UserElement(SetMulticasts, GetLogComboBox, new string[] { "ntp.multicast.log_interval" }, new string[] { "NTP Multicast Interval" }, lcbSendMulticastsLog));
            MyStaticElements.Add("lcbSendBroadcasts", new UserElement(SetNTPInterval, GetNTPInterval, new string[] { "ntp.broadcast.interval" }, new string[] { "NTP Broadcast Interval" }, lcbSendBroadcasts));
            MyStaticElements.Add("lcbSendMulticasts", new UserElement(SetNTPInterval, GetNTPInterval, new string[] { "ntp.multicast.interval" }, new string[] { "NTP Multicast Interval" }, lcbSendMulticasts));
            MyStaticElements.Add("ipMulticast", new UserElement(SetIPAddress, GetIPAddress, new string[] { "ntp.multicast.ipv4.address" }, new string[] { "NTP Multicast IPV4 Address" }, ipMulticast, lMulticastIpAddress));
            MyStaticElements.Add("cbUseMD5", new UserElement(SetGroupedBool, GetBool, new string[] { "ntp.md5_auth" }, new string[] { "NTP MD5 Authentication" }, cbUseMD5, dgvMd5Key));
            MyStaticElements.Add("cbNTPBroadcastVersion", new UserElement(SetComboBoxInt, GetComboBoxInt, new string[] { "ntp.broadcast.version" }, new string[] { "NTP Broadcast Version" }, cbNTPBroadcastVersion, lNTPBroadcastVersion));
            // Counts consecutive accessible ntp.key.value.N entries starting at 1. The
            // post-increment leaves MaxMd5 two past the last hit. Example: keys 1 to 3 exist, the
            // failing probe is 4, MaxMd5 ends at 5 and becomes 3 below. With no keys it becomes 0.
            MaxMd5 = 1;
            while (configNew.Accessable(string.Format("ntp.key.value.{0}", MaxMd5++))) ;
            MaxMd5 -= 2;
            // NTPKeys is zero-based, so key number N lives at index N - 1. The designer Tags use
            // the same zero-based numbering.
            NTPKeys = new NTPKey[MaxMd5];
            for (int a = 1; a <= this.MaxMd5; a++)
            {
                // Each key row gets elements bound to its number a. The variable and display names
                // are {0} templates that carry that number.
                string name1 = string.Format("cbBroadcast{0}", a);
                Control c = this.panelKeys.Controls.Find(name1, false)[0];
                c.Enabled = true;
                MyStaticElements.Add(name1, new UserElement(a, SetBool, GetBool, new string[] { "ntp.key.broadcast.{0}" }, new string[] { "NTP key {0} Broadcast" }, c));

                name1 = string.Format("tbKey{0}", a);
                c = this.panelKeys.Controls.Find(name1, false)[0];
                c.Enabled = true;
                MyStaticElements.Add(name1, new UserElement(a, SetMd5Value, GetMd5Value, new string[] { "ntp.key.value.{0}" }, new string[] { "NTP key {0} Value" }, c));

                // The hex checkbox is only enabled here, not registered. Its state is driven by
                // SetMd5Value and cbHex1_CheckedChanged.
                name1 = string.Format("cbHex{0}", a);
                c = this.panelKeys.Controls.Find(name1, false)[0];
                c.Enabled = true;
            }
        }

        /// <summary>
        /// Item index 0 is "NTPv1", so each index is one less than its version.
        /// </summary>
        private void SetBroadcastVersion(int maxVersion)
        {
            for (int a = 1; a <= maxVersion; a++)
                cbNTPBroadcastVersion.Items.Add("NTPv" + a);
        }

        /// <summary>
        /// Releases the designer component container before the base class disposes the control.
        /// </summary>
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
        /// Designer layout. Every key row starts disabled, and each row's Tag holds its zero-based
        /// key index, which the key handlers read. The interval combos sit at the same positions as
        /// the log combos.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbKeys = new System.Windows.Forms.GroupBox();
            this.dgvMd5Key = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.panelKeys = new System.Windows.Forms.Panel();
            this.cbBroadcast8 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast7 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast6 = new System.Windows.Forms.CheckBox();
            this.cbHex8 = new System.Windows.Forms.CheckBox();
            this.cbHex7 = new System.Windows.Forms.CheckBox();
            this.cbHex6 = new System.Windows.Forms.CheckBox();
            this.cbHex5 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast5 = new System.Windows.Forms.CheckBox();
            this.tbKey5 = new System.Windows.Forms.TextBox();
            this.tbKey8 = new System.Windows.Forms.TextBox();
            this.tbKey7 = new System.Windows.Forms.TextBox();
            this.tbKey6 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.cbBroadcast4 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast3 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast2 = new System.Windows.Forms.CheckBox();
            this.cbHex4 = new System.Windows.Forms.CheckBox();
            this.cbHex3 = new System.Windows.Forms.CheckBox();
            this.cbHex2 = new System.Windows.Forms.CheckBox();
            this.cbHex1 = new System.Windows.Forms.CheckBox();
            this.cbBroadcast1 = new System.Windows.Forms.CheckBox();
            this.tbKey1 = new System.Windows.Forms.TextBox();
            this.tbKey4 = new System.Windows.Forms.TextBox();
            this.tbKey3 = new System.Windows.Forms.TextBox();
            this.tbKey2 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.cbUseMD5 = new System.Windows.Forms.CheckBox();
            this.cbNTPBroadcastVersion = new System.Windows.Forms.ComboBox();
            this.lNTPBroadcastVersion = new System.Windows.Forms.Label();
            this.lSendBroadcasts = new System.Windows.Forms.Label();
            this.lSendMulticasts = new System.Windows.Forms.Label();
            this.cbNoNullTimestamps = new System.Windows.Forms.CheckBox();
            this.lcbSendBroadcastsLog = new ValvaVia.Controls.LogComboBox();
            this.lcbSendMulticastsLog = new ValvaVia.Controls.LogComboBox();
            this.ipMulticast = new IPAddressControlLib.IPAddressControl();
            this.lMulticastIpAddress = new System.Windows.Forms.Label();
            this.lcbSendBroadcasts = new System.Windows.Forms.ComboBox();
            this.lcbSendMulticasts = new System.Windows.Forms.ComboBox();
            this.gbKeys.SuspendLayout();
            this.dgvMd5Key.SuspendLayout();
            this.panelKeys.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbKeys
            // 
            this.gbKeys.Controls.Add(this.dgvMd5Key);
            this.gbKeys.Controls.Add(this.cbUseMD5);
            this.gbKeys.Location = new System.Drawing.Point(3, 134);
            this.gbKeys.Name = "gbKeys";
            this.gbKeys.Size = new System.Drawing.Size(390, 243);
            this.gbKeys.TabIndex = 30;
            this.gbKeys.TabStop = false;
            this.gbKeys.Text = "MD5 Authentication";
            // 
            // dgvMd5Key
            // 
            this.dgvMd5Key.AutoSize = true;
            this.dgvMd5Key.Controls.Add(this.label1);
            this.dgvMd5Key.Controls.Add(this.label11);
            this.dgvMd5Key.Controls.Add(this.label7);
            this.dgvMd5Key.Controls.Add(this.panelKeys);
            this.dgvMd5Key.Location = new System.Drawing.Point(6, 29);
            this.dgvMd5Key.Name = "dgvMd5Key";
            this.dgvMd5Key.Size = new System.Drawing.Size(378, 211);
            this.dgvMd5Key.TabIndex = 29;
            this.dgvMd5Key.Text = "MD5 Authentication";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(157, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(25, 13);
            this.label1.TabIndex = 50;
            this.label1.Text = "Key";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(335, 4);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(26, 13);
            this.label11.TabIndex = 49;
            this.label11.Text = "Hex";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 4);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 13);
            this.label7.TabIndex = 48;
            this.label7.Text = "Broadcast";
            // 
            // panelKeys
            // 
            this.panelKeys.AutoScroll = true;
            this.panelKeys.BackColor = System.Drawing.Color.Transparent;
            this.panelKeys.Controls.Add(this.cbBroadcast8);
            this.panelKeys.Controls.Add(this.cbBroadcast7);
            this.panelKeys.Controls.Add(this.cbBroadcast6);
            this.panelKeys.Controls.Add(this.cbHex8);
            this.panelKeys.Controls.Add(this.cbHex7);
            this.panelKeys.Controls.Add(this.cbHex6);
            this.panelKeys.Controls.Add(this.cbHex5);
            this.panelKeys.Controls.Add(this.cbBroadcast5);
            this.panelKeys.Controls.Add(this.tbKey5);
            this.panelKeys.Controls.Add(this.tbKey8);
            this.panelKeys.Controls.Add(this.tbKey7);
            this.panelKeys.Controls.Add(this.tbKey6);
            this.panelKeys.Controls.Add(this.label5);
            this.panelKeys.Controls.Add(this.label8);
            this.panelKeys.Controls.Add(this.label9);
            this.panelKeys.Controls.Add(this.label10);
            this.panelKeys.Controls.Add(this.cbBroadcast4);
            this.panelKeys.Controls.Add(this.cbBroadcast3);
            this.panelKeys.Controls.Add(this.cbBroadcast2);
            this.panelKeys.Controls.Add(this.cbHex4);
            this.panelKeys.Controls.Add(this.cbHex3);
            this.panelKeys.Controls.Add(this.cbHex2);
            this.panelKeys.Controls.Add(this.cbHex1);
            this.panelKeys.Controls.Add(this.cbBroadcast1);
            this.panelKeys.Controls.Add(this.tbKey1);
            this.panelKeys.Controls.Add(this.tbKey4);
            this.panelKeys.Controls.Add(this.tbKey3);
            this.panelKeys.Controls.Add(this.tbKey2);
            this.panelKeys.Controls.Add(this.label4);
            this.panelKeys.Controls.Add(this.label3);
            this.panelKeys.Controls.Add(this.label12);
            this.panelKeys.Controls.Add(this.label13);
            this.panelKeys.Location = new System.Drawing.Point(0, 19);
            this.panelKeys.Margin = new System.Windows.Forms.Padding(0);
            this.panelKeys.Name = "panelKeys";
            this.panelKeys.Size = new System.Drawing.Size(372, 192);
            this.panelKeys.TabIndex = 46;
            // 
            // cbBroadcast8
            // 
            this.cbBroadcast8.AutoSize = true;
            this.cbBroadcast8.Enabled = false;
            this.cbBroadcast8.Location = new System.Drawing.Point(23, 174);
            this.cbBroadcast8.Name = "cbBroadcast8";
            this.cbBroadcast8.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast8.TabIndex = 21;
            this.cbBroadcast8.Tag = "7";
            this.cbBroadcast8.UseVisualStyleBackColor = true;
            this.cbBroadcast8.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBroadcast7
            // 
            this.cbBroadcast7.AutoSize = true;
            this.cbBroadcast7.Enabled = false;
            this.cbBroadcast7.Location = new System.Drawing.Point(23, 150);
            this.cbBroadcast7.Name = "cbBroadcast7";
            this.cbBroadcast7.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast7.TabIndex = 18;
            this.cbBroadcast7.Tag = "6";
            this.cbBroadcast7.UseVisualStyleBackColor = true;
            this.cbBroadcast7.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBroadcast6
            // 
            this.cbBroadcast6.AutoSize = true;
            this.cbBroadcast6.Enabled = false;
            this.cbBroadcast6.Location = new System.Drawing.Point(23, 126);
            this.cbBroadcast6.Name = "cbBroadcast6";
            this.cbBroadcast6.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast6.TabIndex = 15;
            this.cbBroadcast6.Tag = "5";
            this.cbBroadcast6.UseVisualStyleBackColor = true;
            this.cbBroadcast6.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbHex8
            // 
            this.cbHex8.AutoSize = true;
            this.cbHex8.Enabled = false;
            this.cbHex8.Location = new System.Drawing.Point(333, 173);
            this.cbHex8.Name = "cbHex8";
            this.cbHex8.Size = new System.Drawing.Size(15, 14);
            this.cbHex8.TabIndex = 23;
            this.cbHex8.Tag = "7";
            this.cbHex8.UseVisualStyleBackColor = true;
            this.cbHex8.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex7
            // 
            this.cbHex7.AutoSize = true;
            this.cbHex7.Enabled = false;
            this.cbHex7.Location = new System.Drawing.Point(333, 149);
            this.cbHex7.Name = "cbHex7";
            this.cbHex7.Size = new System.Drawing.Size(15, 14);
            this.cbHex7.TabIndex = 20;
            this.cbHex7.Tag = "6";
            this.cbHex7.UseVisualStyleBackColor = true;
            this.cbHex7.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex6
            // 
            this.cbHex6.AutoSize = true;
            this.cbHex6.Enabled = false;
            this.cbHex6.Location = new System.Drawing.Point(333, 125);
            this.cbHex6.Name = "cbHex6";
            this.cbHex6.Size = new System.Drawing.Size(15, 14);
            this.cbHex6.TabIndex = 17;
            this.cbHex6.Tag = "5";
            this.cbHex6.UseVisualStyleBackColor = true;
            this.cbHex6.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex5
            // 
            this.cbHex5.AutoSize = true;
            this.cbHex5.Enabled = false;
            this.cbHex5.Location = new System.Drawing.Point(334, 101);
            this.cbHex5.Name = "cbHex5";
            this.cbHex5.Size = new System.Drawing.Size(15, 14);
            this.cbHex5.TabIndex = 14;
            this.cbHex5.Tag = "4";
            this.cbHex5.UseVisualStyleBackColor = true;
            this.cbHex5.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbBroadcast5
            // 
            this.cbBroadcast5.AutoSize = true;
            this.cbBroadcast5.Enabled = false;
            this.cbBroadcast5.Location = new System.Drawing.Point(23, 102);
            this.cbBroadcast5.Name = "cbBroadcast5";
            this.cbBroadcast5.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast5.TabIndex = 12;
            this.cbBroadcast5.Tag = "4";
            this.cbBroadcast5.UseVisualStyleBackColor = true;
            this.cbBroadcast5.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // tbKey5
            // 
            this.tbKey5.Enabled = false;
            this.tbKey5.Location = new System.Drawing.Point(44, 99);
            this.tbKey5.MaxLength = 0;
            this.tbKey5.Name = "tbKey5";
            this.tbKey5.Size = new System.Drawing.Size(280, 20);
            this.tbKey5.TabIndex = 13;
            this.tbKey5.Tag = "4";
            this.tbKey5.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey8
            // 
            this.tbKey8.Enabled = false;
            this.tbKey8.Location = new System.Drawing.Point(44, 171);
            this.tbKey8.MaxLength = 0;
            this.tbKey8.Name = "tbKey8";
            this.tbKey8.Size = new System.Drawing.Size(280, 20);
            this.tbKey8.TabIndex = 22;
            this.tbKey8.Tag = "7";
            this.tbKey8.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey8.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey7
            // 
            this.tbKey7.Enabled = false;
            this.tbKey7.Location = new System.Drawing.Point(44, 147);
            this.tbKey7.MaxLength = 0;
            this.tbKey7.Name = "tbKey7";
            this.tbKey7.Size = new System.Drawing.Size(280, 20);
            this.tbKey7.TabIndex = 19;
            this.tbKey7.Tag = "6";
            this.tbKey7.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey7.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey6
            // 
            this.tbKey6.Enabled = false;
            this.tbKey6.Location = new System.Drawing.Point(44, 123);
            this.tbKey6.MaxLength = 0;
            this.tbKey6.Name = "tbKey6";
            this.tbKey6.Size = new System.Drawing.Size(280, 20);
            this.tbKey6.TabIndex = 16;
            this.tbKey6.Tag = "5";
            this.tbKey6.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(4, 174);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(13, 13);
            this.label5.TabIndex = 61;
            this.label5.Text = "8";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(4, 150);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(13, 13);
            this.label8.TabIndex = 60;
            this.label8.Text = "7";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(5, 126);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(13, 13);
            this.label9.TabIndex = 59;
            this.label9.Text = "6";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(5, 102);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(13, 13);
            this.label10.TabIndex = 58;
            this.label10.Text = "5";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbBroadcast4
            // 
            this.cbBroadcast4.AutoSize = true;
            this.cbBroadcast4.Enabled = false;
            this.cbBroadcast4.Location = new System.Drawing.Point(23, 79);
            this.cbBroadcast4.Name = "cbBroadcast4";
            this.cbBroadcast4.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast4.TabIndex = 9;
            this.cbBroadcast4.Tag = "3";
            this.cbBroadcast4.UseVisualStyleBackColor = true;
            this.cbBroadcast4.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBroadcast3
            // 
            this.cbBroadcast3.AutoSize = true;
            this.cbBroadcast3.Enabled = false;
            this.cbBroadcast3.Location = new System.Drawing.Point(23, 55);
            this.cbBroadcast3.Name = "cbBroadcast3";
            this.cbBroadcast3.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast3.TabIndex = 6;
            this.cbBroadcast3.Tag = "2";
            this.cbBroadcast3.UseVisualStyleBackColor = true;
            this.cbBroadcast3.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbBroadcast2
            // 
            this.cbBroadcast2.AutoSize = true;
            this.cbBroadcast2.Enabled = false;
            this.cbBroadcast2.Location = new System.Drawing.Point(23, 31);
            this.cbBroadcast2.Name = "cbBroadcast2";
            this.cbBroadcast2.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast2.TabIndex = 3;
            this.cbBroadcast2.Tag = "1";
            this.cbBroadcast2.UseVisualStyleBackColor = true;
            this.cbBroadcast2.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbHex4
            // 
            this.cbHex4.AutoSize = true;
            this.cbHex4.Enabled = false;
            this.cbHex4.Location = new System.Drawing.Point(333, 78);
            this.cbHex4.Name = "cbHex4";
            this.cbHex4.Size = new System.Drawing.Size(15, 14);
            this.cbHex4.TabIndex = 11;
            this.cbHex4.Tag = "3";
            this.cbHex4.UseVisualStyleBackColor = true;
            this.cbHex4.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex3
            // 
            this.cbHex3.AutoSize = true;
            this.cbHex3.Enabled = false;
            this.cbHex3.Location = new System.Drawing.Point(333, 54);
            this.cbHex3.Name = "cbHex3";
            this.cbHex3.Size = new System.Drawing.Size(15, 14);
            this.cbHex3.TabIndex = 8;
            this.cbHex3.Tag = "2";
            this.cbHex3.UseVisualStyleBackColor = true;
            this.cbHex3.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex2
            // 
            this.cbHex2.AutoSize = true;
            this.cbHex2.Enabled = false;
            this.cbHex2.Location = new System.Drawing.Point(333, 30);
            this.cbHex2.Name = "cbHex2";
            this.cbHex2.Size = new System.Drawing.Size(15, 14);
            this.cbHex2.TabIndex = 5;
            this.cbHex2.Tag = "1";
            this.cbHex2.UseVisualStyleBackColor = true;
            this.cbHex2.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbHex1
            // 
            this.cbHex1.AutoSize = true;
            this.cbHex1.Enabled = false;
            this.cbHex1.Location = new System.Drawing.Point(334, 6);
            this.cbHex1.Name = "cbHex1";
            this.cbHex1.Size = new System.Drawing.Size(15, 14);
            this.cbHex1.TabIndex = 2;
            this.cbHex1.Tag = "0";
            this.cbHex1.UseVisualStyleBackColor = true;
            this.cbHex1.CheckedChanged += new System.EventHandler(this.cbHex1_CheckedChanged);
            // 
            // cbBroadcast1
            // 
            this.cbBroadcast1.AutoSize = true;
            this.cbBroadcast1.Enabled = false;
            this.cbBroadcast1.Location = new System.Drawing.Point(23, 7);
            this.cbBroadcast1.Name = "cbBroadcast1";
            this.cbBroadcast1.Size = new System.Drawing.Size(15, 14);
            this.cbBroadcast1.TabIndex = 0;
            this.cbBroadcast1.Tag = "0";
            this.cbBroadcast1.UseVisualStyleBackColor = true;
            this.cbBroadcast1.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // tbKey1
            // 
            this.tbKey1.Enabled = false;
            this.tbKey1.Location = new System.Drawing.Point(44, 3);
            this.tbKey1.MaxLength = 0;
            this.tbKey1.Name = "tbKey1";
            this.tbKey1.Size = new System.Drawing.Size(280, 20);
            this.tbKey1.TabIndex = 1;
            this.tbKey1.Tag = "0";
            this.tbKey1.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey4
            // 
            this.tbKey4.Enabled = false;
            this.tbKey4.Location = new System.Drawing.Point(44, 76);
            this.tbKey4.MaxLength = 0;
            this.tbKey4.Name = "tbKey4";
            this.tbKey4.Size = new System.Drawing.Size(280, 20);
            this.tbKey4.TabIndex = 10;
            this.tbKey4.Tag = "3";
            this.tbKey4.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey3
            // 
            this.tbKey3.Enabled = false;
            this.tbKey3.Location = new System.Drawing.Point(44, 52);
            this.tbKey3.MaxLength = 0;
            this.tbKey3.Name = "tbKey3";
            this.tbKey3.Size = new System.Drawing.Size(280, 20);
            this.tbKey3.TabIndex = 7;
            this.tbKey3.Tag = "2";
            this.tbKey3.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // tbKey2
            // 
            this.tbKey2.Enabled = false;
            this.tbKey2.Location = new System.Drawing.Point(44, 28);
            this.tbKey2.MaxLength = 0;
            this.tbKey2.Name = "tbKey2";
            this.tbKey2.Size = new System.Drawing.Size(280, 20);
            this.tbKey2.TabIndex = 4;
            this.tbKey2.Tag = "1";
            this.tbKey2.TextChanged += new System.EventHandler(this.tbKey1_TextChanged);
            this.tbKey2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbKey1_KeyPress);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 79);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(13, 13);
            this.label4.TabIndex = 45;
            this.label4.Text = "4";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(13, 13);
            this.label3.TabIndex = 44;
            this.label3.Text = "3";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(5, 31);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(13, 13);
            this.label12.TabIndex = 43;
            this.label12.Text = "2";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(5, 7);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(13, 13);
            this.label13.TabIndex = 42;
            this.label13.Text = "1";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbUseMD5
            // 
            this.cbUseMD5.AutoSize = true;
            this.cbUseMD5.Checked = true;
            this.cbUseMD5.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbUseMD5.Location = new System.Drawing.Point(325, 12);
            this.cbUseMD5.Name = "cbUseMD5";
            this.cbUseMD5.Size = new System.Drawing.Size(59, 17);
            this.cbUseMD5.TabIndex = 23;
            this.cbUseMD5.Text = "Enable";
            this.cbUseMD5.UseVisualStyleBackColor = true;
            this.cbUseMD5.CheckedChanged += new System.EventHandler(this.cbGrouped_CheckedChanged);
            // 
            // cbNTPBroadcastVersion
            // 
            this.cbNTPBroadcastVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNTPBroadcastVersion.Location = new System.Drawing.Point(164, 29);
            this.cbNTPBroadcastVersion.Name = "cbNTPBroadcastVersion";
            this.cbNTPBroadcastVersion.Size = new System.Drawing.Size(140, 21);
            this.cbNTPBroadcastVersion.TabIndex = 1;
            this.cbNTPBroadcastVersion.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // lNTPBroadcastVersion
            // 
            this.lNTPBroadcastVersion.AutoSize = true;
            this.lNTPBroadcastVersion.Location = new System.Drawing.Point(22, 32);
            this.lNTPBroadcastVersion.Name = "lNTPBroadcastVersion";
            this.lNTPBroadcastVersion.Size = new System.Drawing.Size(140, 13);
            this.lNTPBroadcastVersion.TabIndex = 26;
            this.lNTPBroadcastVersion.Text = "Broadcast/Multicast Version";
            // 
            // lSendBroadcasts
            // 
            this.lSendBroadcasts.AutoSize = true;
            this.lSendBroadcasts.Location = new System.Drawing.Point(74, 59);
            this.lSendBroadcasts.Name = "lSendBroadcasts";
            this.lSendBroadcasts.Size = new System.Drawing.Size(87, 13);
            this.lSendBroadcasts.TabIndex = 25;
            this.lSendBroadcasts.Text = "Send broadcasts";
            // 
            // lSendMulticasts
            // 
            this.lSendMulticasts.AutoSize = true;
            this.lSendMulticasts.Location = new System.Drawing.Point(80, 85);
            this.lSendMulticasts.Name = "lSendMulticasts";
            this.lSendMulticasts.Size = new System.Drawing.Size(81, 13);
            this.lSendMulticasts.TabIndex = 24;
            this.lSendMulticasts.Text = "Send multicasts";
            // 
            // cbNoNullTimestamps
            // 
            this.cbNoNullTimestamps.AutoSize = true;
            this.cbNoNullTimestamps.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbNoNullTimestamps.Location = new System.Drawing.Point(2, 7);
            this.cbNoNullTimestamps.Name = "cbNoNullTimestamps";
            this.cbNoNullTimestamps.Size = new System.Drawing.Size(177, 17);
            this.cbNoNullTimestamps.TabIndex = 0;
            this.cbNoNullTimestamps.Text = "Ignore requests when unsynced";
            this.cbNoNullTimestamps.UseVisualStyleBackColor = true;
            this.cbNoNullTimestamps.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // lcbSendBroadcastsLog
            // 
            this.lcbSendBroadcastsLog.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lcbSendBroadcastsLog.FormattingEnabled = true;
            this.lcbSendBroadcastsLog.Location = new System.Drawing.Point(164, 55);
            this.lcbSendBroadcastsLog.Name = "lcbSendBroadcastsLog";
            this.lcbSendBroadcastsLog.Size = new System.Drawing.Size(140, 21);
            this.lcbSendBroadcastsLog.TabIndex = 2;
            this.lcbSendBroadcastsLog.Value = 127;
            this.lcbSendBroadcastsLog.SelectedIndexChanged += new System.EventHandler(this.lcbSelectedIndexChanged);
            // 
            // lcbSendMulticastsLog
            // 
            this.lcbSendMulticastsLog.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lcbSendMulticastsLog.FormattingEnabled = true;
            this.lcbSendMulticastsLog.Location = new System.Drawing.Point(164, 82);
            this.lcbSendMulticastsLog.Name = "lcbSendMulticastsLog";
            this.lcbSendMulticastsLog.Size = new System.Drawing.Size(140, 21);
            this.lcbSendMulticastsLog.TabIndex = 4;
            this.lcbSendMulticastsLog.Value = 127;
            this.lcbSendMulticastsLog.SelectedIndexChanged += new System.EventHandler(this.lcbSendMulticastsLog_SelectedIndexChanged);
            // 
            // ipMulticast
            // 
            this.ipMulticast.AllowInternalTab = false;
            this.ipMulticast.AutoHeight = true;
            this.ipMulticast.BackColor = System.Drawing.SystemColors.Window;
            this.ipMulticast.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipMulticast.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipMulticast.Location = new System.Drawing.Point(164, 108);
            this.ipMulticast.Margin = new System.Windows.Forms.Padding(4);
            this.ipMulticast.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipMulticast.Name = "ipMulticast";
            this.ipMulticast.ReadOnly = false;
            this.ipMulticast.Size = new System.Drawing.Size(140, 20);
            this.ipMulticast.TabIndex = 6;
            this.ipMulticast.Text = "...";
            this.ipMulticast.TextChanged += new System.EventHandler(this.acIpAddress_Click);
            // 
            // lMulticastIpAddress
            // 
            this.lMulticastIpAddress.AutoSize = true;
            this.lMulticastIpAddress.Location = new System.Drawing.Point(45, 111);
            this.lMulticastIpAddress.Name = "lMulticastIpAddress";
            this.lMulticastIpAddress.Size = new System.Drawing.Size(115, 13);
            this.lMulticastIpAddress.TabIndex = 22;
            this.lMulticastIpAddress.Text = "Multicast IPv4 Address";
            // 
            // lcbSendBroadcasts
            // 
            this.lcbSendBroadcasts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lcbSendBroadcasts.Items.AddRange(new object[] {
            "off",
            "every second",
            "every 2 seconds",
            "every 5 seconds",
            "every 10 seconds",
            "every 15 seconds",
            "every 30 seconds",
            "every minute",
            "every 2 minutes",
            "every 5 minutes",
            "every 10 minutes",
            "every 15 minutes",
            "every 30 minutes",
            "every hour",
            "every 2 hours",
            "every 5 hours",
            "every 10 hours",
            "every 15 hours",
            "every 18 hours"});
            this.lcbSendBroadcasts.Location = new System.Drawing.Point(164, 55);
            this.lcbSendBroadcasts.Name = "lcbSendBroadcasts";
            this.lcbSendBroadcasts.Size = new System.Drawing.Size(140, 21);
            this.lcbSendBroadcasts.TabIndex = 3;
            this.lcbSendBroadcasts.SelectedIndexChanged += new System.EventHandler(this.lcbSendBroadcasts_SelectedIndexChanged);
            // 
            // lcbSendMulticasts
            // 
            this.lcbSendMulticasts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lcbSendMulticasts.Items.AddRange(new object[] {
            "off",
            "every second",
            "every 2 seconds",
            "every 5 seconds",
            "every 10 seconds",
            "every 15 seconds",
            "every 30 seconds",
            "every minute",
            "every 2 minutes",
            "every 5 minutes",
            "every 10 minutes",
            "every 15 minutes",
            "every 30 minutes",
            "every hour",
            "every 2 hours",
            "every 5 hours",
            "every 10 hours",
            "every 15 hours",
            "every 18 hours"});
            this.lcbSendMulticasts.Location = new System.Drawing.Point(164, 82);
            this.lcbSendMulticasts.Name = "lcbSendMulticasts";
            this.lcbSendMulticasts.Size = new System.Drawing.Size(140, 21);
            this.lcbSendMulticasts.TabIndex = 5;
            this.lcbSendMulticasts.SelectedIndexChanged += new System.EventHandler(this.lcbSendMulticasts_SelectedIndexChanged);
            // 
            // NtpPanelServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lcbSendMulticasts);
            this.Controls.Add(this.lcbSendBroadcasts);
            this.Controls.Add(this.gbKeys);
            this.Controls.Add(this.cbNTPBroadcastVersion);
            this.Controls.Add(this.lNTPBroadcastVersion);
            this.Controls.Add(this.lSendBroadcasts);
            this.Controls.Add(this.lSendMulticasts);
            this.Controls.Add(this.cbNoNullTimestamps);
            this.Controls.Add(this.lcbSendBroadcastsLog);
            this.Controls.Add(this.lcbSendMulticastsLog);
            this.Controls.Add(this.ipMulticast);
            this.Controls.Add(this.lMulticastIpAddress);
            this.Name = "NtpPanelServer";
            this.Size = new System.Drawing.Size(397, 380);
            this.gbKeys.ResumeLayout(false);
            this.gbKeys.PerformLayout();
            this.dgvMd5Key.ResumeLayout(false);
            this.dgvMd5Key.PerformLayout();
            this.panelKeys.ResumeLayout(false);
            this.panelKeys.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;
        private System.Windows.Forms.Panel dgvMd5Key;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panelKeys;
        private System.Windows.Forms.CheckBox cbBroadcast8;
        private System.Windows.Forms.CheckBox cbBroadcast7;
        private System.Windows.Forms.CheckBox cbBroadcast6;
        private System.Windows.Forms.CheckBox cbHex8;
        private System.Windows.Forms.CheckBox cbHex7;
        private System.Windows.Forms.CheckBox cbHex6;
        private System.Windows.Forms.CheckBox cbHex5;
        private System.Windows.Forms.CheckBox cbBroadcast5;
        private System.Windows.Forms.TextBox tbKey5;
        private System.Windows.Forms.TextBox tbKey8;
        private System.Windows.Forms.TextBox tbKey7;
        private System.Windows.Forms.TextBox tbKey6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox cbBroadcast4;
        private System.Windows.Forms.CheckBox cbBroadcast3;
        private System.Windows.Forms.CheckBox cbBroadcast2;
        private System.Windows.Forms.CheckBox cbHex4;
        private System.Windows.Forms.CheckBox cbHex3;
        private System.Windows.Forms.CheckBox cbHex2;
        private System.Windows.Forms.CheckBox cbHex1;
        private System.Windows.Forms.CheckBox cbBroadcast1;
        private System.Windows.Forms.TextBox tbKey1;
        private System.Windows.Forms.TextBox tbKey4;
        private System.Windows.Forms.TextBox tbKey3;
        private System.Windows.Forms.TextBox tbKey2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox cbNTPBroadcastVersion;
        private System.Windows.Forms.Label lNTPBroadcastVersion;
        private System.Windows.Forms.Label lSendBroadcasts;
        private System.Windows.Forms.Label lSendMulticasts;
        private System.Windows.Forms.CheckBox cbNoNullTimestamps;
        private ValvaVia.Controls.LogComboBox lcbSendBroadcastsLog;
        private ValvaVia.Controls.LogComboBox lcbSendMulticastsLog;
        private System.Windows.Forms.CheckBox cbUseMD5;
        private IPAddressControlLib.IPAddressControl ipMulticast;
        private System.Windows.Forms.Label lMulticastIpAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbKeys;
        private System.Windows.Forms.ComboBox lcbSendBroadcasts;
        private System.Windows.Forms.ComboBox lcbSendMulticasts;

        #endregion

        #region Private Methods

        /// <summary>
        /// Number of MD5 keys found in the config, which is also the length of NTPKeys.
        /// </summary>
        private int MaxMd5;
        private NTPKey[] NTPKeys;
        /// <summary>
        /// Set while the code itself changes key text or hex checkboxes, so the key handlers ignore
        /// those events.
        /// </summary>
        private bool noUpdate;
        /// <summary>
        /// Upper limit on key length in bytes, checked as the user types.
        /// </summary>
        private readonly int MaxKeyLength = 16;
        /// <summary>
        /// Interval choices in seconds, in ascending order. Entry i matches combo item i + 1,
        /// because item 0 is "off"; the last entry, 64800, is "every 18 hours".
        /// </summary>
        private readonly uint[] ntpIntervals = new UInt32[] { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 18000, 36000, 54000, 64800 };


        /// <summary>
        /// Loads the multicast log combo through the base setter, then enables the address box and
        /// its label only when the combo is enabled and its Value is below 127.
        /// </summary>
        public void SetMulticasts(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            base.SetLogComboBox(me, NewData, UpdateOnly);
            LogComboBox x = (LogComboBox)me.Controls.First();
            ipMulticast.Enabled = (x.Value < 127 && x.Enabled == true);
            lMulticastIpAddress.Enabled = (x.Value < 127 && x.Enabled == true);
        }

        /// <summary>
        /// Maps a configured interval to the closest combo item. Ties go to the shorter interval,
        /// because only a strictly smaller difference replaces the best match. A value of 0 selects
        /// "off". If the key is missing or invalid, nothing changes and no change is reported.
        /// </summary>
        private void SetNTPInterval(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox locK = me.Controls[0] as ComboBox;
            int setValue = 0;

            if (locK == null)
            {
                return;
            }

            KavElement element;
            if (NewData.TryGetValue(me.VariableNames[0], out element) && element.IsValid)
            {
                uint holdValue = element.UInt32;
                int minDiff = Int32.MaxValue;
                int comboIndex = 0;

                if (holdValue > 0)
                {
                    // The array is ascending, so once an entry exceeds the configured value, later
                    // entries are farther away and the scan stops. Example: 45 gives 30 and 60
                    // equal differences of 15, so index 5 is kept and the scan stops at 60,
                    // selecting item 6, "every 30 seconds". Values above 64800 run to the end and
                    // select "every 18 hours".
                    for (int i = 0; i < ntpIntervals.Length; i++)
                    {
                        // The unsigned difference wraps and the int cast turns it back into a
                        // signed value, for example 1 - 45 gives -44.
                        int diff = (int)(ntpIntervals[i] - holdValue);
                        if (diff < 0)
                            diff = -diff;
                        if (diff < minDiff)
                        {
                            minDiff = diff;
                            comboIndex = i;
                        }

                        if (ntpIntervals[i] > holdValue)
                            break;
                    }
                    setValue = 1 + comboIndex;
                }

                if (!UpdateOnly)
                {
                    me.OldValue = locK.Items[setValue].ToString();
                }

                // Only the multicast combo controls the address box.
                if (locK == this.lcbSendMulticasts)
                {
                    ipMulticast.Enabled = setValue > 0 && locK.Enabled == true;
                    lMulticastIpAddress.Enabled = setValue > 0 && locK.Enabled == true;
                }
                // Setting the index fires the combo's SelectedIndexChanged handler, which can
                // reset and disable the opposite combo.
                locK.SelectedIndex = setValue;

                MyChangeFunct(me.GetVariableNames, me.OldValue, locK.Text);
            }
        }

        /// <summary>
        /// Reverses SetNTPInterval's offset of one. Example: "every minute" is index 7, so
        /// ntpIntervals[6] = 60 is written. "Off" or no selection writes 0.
        /// </summary>
        private void GetNTPInterval(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox locK = me.Controls[0] as ComboBox;

            if (locK == null)
            {
                return;
            }

            if (FetchAll || (me.OldValue != null && me.OldValue != locK.Text))
            {
                if (locK.SelectedIndex <= 0)
                {
                    data.Set(me.VariableNames[0], 0);
                    return;
                }

                data.Set(me.VariableNames[0], ntpIntervals[locK.SelectedIndex - 1]);
            }
        }

        /// <summary>
        /// The key number comes from the element's variable name and is used one-based. An invalid
        /// value still creates an NTPKey from a null array.
        /// </summary>
        private void SetMd5Value(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            int md5Key = GetArrayIndex(me.VariableNames.First());
            KavElement element;
            byte[] TempByteArray = null;
            if (NewData.TryGetValue(me.VariableNames[0], out element))
            {
                if (element.IsValid)
                    TempByteArray = element.ByteArray;
                NTPKey key = new NTPKey(TempByteArray);
                if (!UpdateOnly)
                {
                    me.OldValue = key.ToString();
                }
                NTPKeys[md5Key - 1] = key;
                // Keys that are not ASCII are shown in hex.
                key.CurrentHex = !key.IsAscii;
                CheckBox hexBox = (CheckBox)panelKeys.Controls.Find(string.Format("cbHex{0}", md5Key), false)[0];
                // The text and checkbox updates below fire TextChanged and CheckedChanged.
                // noUpdate keeps those handlers from re-parsing the text or toggling the mode
                // again.
                noUpdate = true;
                ((TextBox)me.Controls.First()).Text = key.ToString();
                hexBox.Checked = key.CurrentHex;
                noUpdate = false;
                MyChangeFunct(me.GetVariableNames, me.OldValue, key.ToString());
            }
        }

        /// <summary>
        /// Writes the key's raw bytes under the formatted variable name when asked for everything
        /// or when the key's text form differs from the recorded old value.
        /// </summary>
        private void GetMd5Value(UserElement me, KavSet data, bool FetchAll)
        {
            int md5Key = GetArrayIndex(me.VariableNames.First());
            if (FetchAll || (me.OldValue != null && me.OldValue != NTPKeys[md5Key - 1].ToString()))
            {
                if (NTPKeys[md5Key - 1] != null)
                    data.Set(string.Format(me.VariableNames[0], md5Key), NTPKeys[md5Key - 1].Raw);
            }
        }

        /// <summary>
        /// The designer wires events to these overrides, which pass them straight to the
        /// UserTabControl handlers.
        /// </summary>
        internal override void cbCheckedChanged(object sender, System.EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        internal override void cbSelectedIndexChanged(object sender, System.EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        internal override void acIpAddress_Click(object sender, System.EventArgs e)
        {
            base.acIpAddress_Click(sender, e);
        }

        internal override void cbGrouped_CheckedChanged(object sender, System.EventArgs e)
        {
            base.cbGrouped_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Handler for the broadcast log combo.
        /// </summary>
        void lcbSelectedIndexChanged(object sender, System.EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Keeps the multicast address enabled only while the log interval Value is below 127 and
        /// the combo is enabled.
        /// </summary>
        void lcbSendMulticastsLog_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LogComboBox locK = (LogComboBox)sender;
            base.cbSelectedIndexChanged(sender, e);
            ipMulticast.Enabled = locK.Value < 127 && locK.Enabled == true;
            lMulticastIpAddress.Enabled = locK.Value < 127 && locK.Enabled == true;
        }

        /// <summary>
        /// Choosing any broadcast interval forces multicast to "off" and disables it. Returning to
        /// "off" lets multicast follow this combo's enabled state.
        /// </summary>
        void lcbSendBroadcasts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ComboBox locK = (ComboBox)sender;
            base.cbSelectedIndexChanged(sender, e);
            if (locK.SelectedIndex > 0)
            {
                // The index is reset before multicast is disabled. The multicast handler this
                // fires copies the multicast combo's Enabled onto this combo, so disabling first
                // would disable this combo too. No event fires if multicast was already 0.
                lcbSendMulticasts.SelectedIndex = 0;
                lcbSendMulticasts.Enabled = false;
                return;
            }
            lcbSendMulticasts.Enabled = locK.Enabled;
        }

        /// <summary>
        /// Mirror of the broadcast handler, and it also enables the address box only while
        /// multicast is on.
        /// </summary>
        void lcbSendMulticasts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ComboBox locK = (ComboBox)sender;
            base.cbSelectedIndexChanged(sender, e);
            ipMulticast.Enabled = locK.SelectedIndex > 0 && locK.Enabled == true;
            lMulticastIpAddress.Enabled = locK.SelectedIndex > 0 && locK.Enabled == true;
            if (locK.SelectedIndex > 0)
            {
                lcbSendBroadcasts.SelectedIndex = 0;
                lcbSendBroadcasts.Enabled = false;
                return;
            }
            lcbSendBroadcasts.Enabled = locK.Enabled;
        }

        /// <summary>
        /// The element is looked up by the checkbox name, with an enable checkbox at Controls[0]
        /// and a LogComboBox at Controls[1]. The reported text is "off" while unchecked and the
        /// combo's selected text otherwise. A null old value becomes an empty string before
        /// reporting.
        /// </summary>
        void cbCheckedComboBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckBox locK = (CheckBox)sender;
            UserElement locUserElement = MyStaticElements[locK.Name];
            CheckBox enableBox = (CheckBox)locUserElement.Controls[0];
            LogComboBox locM = (LogComboBox)locUserElement.Controls[1];
            string newHoldValueText = "off";
            if (enableBox.Checked)
            {
                newHoldValueText = locM.SelectedText;
            }
            locM.Visible = enableBox.Checked;
            if (enableBox.Name == "cbSendMulticasts")
            {
                lMulticastIpAddress.Enabled = enableBox.Checked;
                ipMulticast.Enabled = enableBox.Checked;
            }

            if (locUserElement.OldValue == null)
            {
                locUserElement.OldValue = "";
            }

            MyChangeFunct(locUserElement.GetVariableNames, locUserElement.OldValue, newHoldValueText);

        }

        /// <summary>
        /// Switches a key's display between hex and text. Tag is the zero-based index, so the text
        /// box name uses keyIndex + 1.
        /// </summary>
        void cbHex1_CheckedChanged(object sender, System.EventArgs e)
        {
            if (noUpdate == false && sender is CheckBox)
            {
                CheckBox locK = (CheckBox)sender;
                uint keyIndex = Convert.ToUInt32(locK.Tag);
                bool changedHex = locK.Checked;

                if (NTPKeys[keyIndex] == null)
                    return;

                TextBox locTextBox = (TextBox)panelKeys.Controls.Find(string.Format("tbKey{0}", keyIndex + 1), false)[0];
                if (changedHex != NTPKeys[keyIndex].CurrentHex)
                {
                    // Text display is allowed only for ASCII keys. Otherwise the beep and re-check
                    // fire this handler again, but the checkbox then matches CurrentHex, so
                    // nothing more happens.
                    if(!changedHex)
                    {
                        if(NTPKeys[keyIndex].IsAscii)
                        {
                            NTPKeys[keyIndex].CurrentHex = false;
                            noUpdate = true;
                            locTextBox.Text = NTPKeys[keyIndex].ToAscii();
                            noUpdate = false;
                        }
                        else
                        {
                            SystemSounds.Asterisk.Play();
                            locK.Checked = true;
                        }
                    }
                    else
                    {
                        NTPKeys[keyIndex].CurrentHex = true;
                        noUpdate = true;
                        locTextBox.Text = NTPKeys[keyIndex].ToHex();
                        noUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns hex digits into bytes two at a time. Any other character ends the current byte, so
        /// a lone digit becomes a byte of its own. Example: "1:ab 2" gives 0x01, 0xAB, 0x02. An
        /// empty string gives an empty array.
        /// </summary>
        private byte[] ParseHex(string str)
        {
            byte hold = 0;
            byte nibbles = 0;
            List<byte> returnHold = new List<byte>();

            foreach (var c in str)
            {
                if ("0123456789abcdefABCDEF".Contains(c))
                {
                    // OR-ing 0x20 lowercases letters and leaves digits unchanged. 'a' (0x61) minus
                    // '0' gives 49, and minus 39 gives 10.
                    int hex = (c|0x20) - '0';
                    if (hex > 9)
                        hex -= 39;
                    hold <<= 4;
                    hold |= (byte)hex;
                    nibbles += 1;
                    if (nibbles == 2)
                    {
                        returnHold.Add(hold);
                        nibbles = 0;
                        hold = 0;
                    }
                }
                else
                {
                    if (nibbles > 0)
                        returnHold.Add(hold);
                    nibbles = 0;
                    hold = 0;
                }
            }
            if (nibbles > 0)
                returnHold.Add(hold);

            return returnHold.ToArray();
        }

        /// <summary>
        /// Re-parses the edited text into the key's raw bytes, as hex or UTF-8 depending on the
        /// current mode, and reports the new text form. Events raised while noUpdate is set are
        /// ignored.
        /// </summary>
        void tbKey1_TextChanged(object sender, System.EventArgs e)
        {
            TextBox locT = (TextBox)sender;
            uint keyIndex = Convert.ToUInt32(locT.Tag);
            if (NTPKeys[keyIndex] == null)
                return;

            UserElement locUserElement = MyStaticElements[locT.Name];
            if (noUpdate == false && sender is TextBox)
            {
                if (NTPKeys[keyIndex].CurrentHex)
                {
                    NTPKeys[keyIndex].Raw = ParseHex(locT.Text);
                }
                else
                {
                    UTF8Encoding utf8 = new UTF8Encoding();
                    NTPKeys[keyIndex].Raw = utf8.GetBytes(locT.Text.ToArray());
                }

                if (locUserElement.OldValue == null)
                {
                    locUserElement.OldValue = NTPKeys[keyIndex].ToString();
                }
                MyChangeFunct(locUserElement.GetVariableNames, locUserElement.OldValue, NTPKeys[keyIndex].ToString());
            }
        }

        /// <summary>
        /// Checks a keystroke before it lands. Backspace always passes. In hex mode only hex
        /// digits, space, colon and dash are accepted.
        /// </summary>
        void tbKey1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox locK = sender as TextBox;
                uint keyIndex = Convert.ToUInt32(locK.Tag);

                if (NTPKeys[keyIndex] == null || e.KeyChar == 0x08)
                    return;

                if (NTPKeys[keyIndex].CurrentHex == true && !("abcdefABCDEF1234567890 :-".Contains(e.KeyChar)))
                {
                    SystemSounds.Asterisk.Play();
                    e.Handled = true;
                    return;
                }

                // Builds the text as it would be after the key replaces the selection, so the
                // length check sees the real result.
                string tempString = locK.Text;
                tempString = tempString.Remove(locK.SelectionStart, locK.SelectionLength);
                tempString = tempString.Insert(locK.SelectionStart, e.KeyChar.ToString());

                byte[] byteArray;

                if (NTPKeys[keyIndex].CurrentHex)
                {
                    byteArray = ParseHex(tempString);
                }
                else
                {
                    UTF8Encoding utf8 = new UTF8Encoding();
                    byteArray = utf8.GetBytes(tempString);
                }
                // The limit is in bytes, not characters. Example: in hex mode 32 digits make 16
                // bytes, and a 33rd digit would add a 17th byte and is refused. In text mode a
                // multi-byte UTF-8 character counts for each of its bytes.
                if (byteArray != null && byteArray.Length > MaxKeyLength)
                {
                    SystemSounds.Asterisk.Play();
                    e.Handled = true;
                }
            }
        }

        #endregion Private Methods
    }
}
