/*
 * Provides a Windows Forms tab panel for configuring and monitoring an SNTP client. The
 * constructor registers editable elements (key ID, server version, poll interval, server address,
 * broadcast acceptance) as setter/getter pairs bound to named variables. It also registers polled
 * display elements for the offset and state, the request and response counts, and broadcasts
 * received. Setters read values out of a KavSet into the controls, and getters write the control
 * selections back into one. Edits are reported either through base-class handlers or through
 * MyChangeFunct with old and new values. The MD5 key list is rebuilt from the key slot variables
 * each time SetMD5Key runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Comms;
using IPAddressControlLib;
using KAV;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// Puts itself on a TabPage it creates, so the owning window only needs MyTabPage to show it.
    /// </summary>
    internal class NtpPanelClient : UserTabControl
    {
        private IContainer components;
        private CheckBox cbBroadcasts;

        private Label fRequestsSent;
        private Label fBroadcastsRxd;
        private Label fOffsetFromServer;

        private Label lRequestsSent;
        private Label lBroadcastsRxd;
        private Label lOffsetFromServer;
        private ComboBox cbMD5Key;
        private ComboBox cbServerVersion;
        private Label lServerVersion;
        private Label lMD5Key;
        private Label lPollInterval;
        private ValvaVia.Controls.LogComboBox lcbPollInterval;
        private IPAddressControlLib.IPAddressControl ipServer;
        private Label lServerAddress;

        /// <summary>
        /// Kept between calls so that an update carrying only the offset or only the state can
        /// still show both.
        /// </summary>
        private decimal lastRecordedOffset = 0;                                                     // In Nano's
        private string lastRecordedState = "Unknown";
        /// <summary>
        /// Cached for the same reason as the offset: either count may arrive alone in an update.
        /// </summary>
        private uint requestsSent = 0;
        private uint responsesReceived = 0;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbBroadcasts = new System.Windows.Forms.CheckBox();
            this.fRequestsSent = new System.Windows.Forms.Label();
            this.fBroadcastsRxd = new System.Windows.Forms.Label();
            this.fOffsetFromServer = new System.Windows.Forms.Label();
            this.lRequestsSent = new System.Windows.Forms.Label();
            this.lBroadcastsRxd = new System.Windows.Forms.Label();
            this.lOffsetFromServer = new System.Windows.Forms.Label();
            this.cbMD5Key = new System.Windows.Forms.ComboBox();
            this.cbServerVersion = new System.Windows.Forms.ComboBox();
            this.lServerVersion = new System.Windows.Forms.Label();
            this.lMD5Key = new System.Windows.Forms.Label();
            this.lPollInterval = new System.Windows.Forms.Label();
            this.lcbPollInterval = new ValvaVia.Controls.LogComboBox();
            this.ipServer = new IPAddressControlLib.IPAddressControl();
            this.lServerAddress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbBroadcasts
            // 
            this.cbBroadcasts.AutoSize = true;
            this.cbBroadcasts.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbBroadcasts.Location = new System.Drawing.Point(41, 97);
            this.cbBroadcasts.Name = "cbBroadcasts";
            this.cbBroadcasts.Size = new System.Drawing.Size(116, 17);
            this.cbBroadcasts.TabIndex = 19;
            this.cbBroadcasts.Text = "Accept Broadcasts";
            this.cbBroadcasts.UseVisualStyleBackColor = true;
            this.cbBroadcasts.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // fRequestsSent
            // 
            this.fRequestsSent.AutoSize = true;
            this.fRequestsSent.Location = new System.Drawing.Point(178, 241);
            this.fRequestsSent.Name = "fRequestsSent";
            this.fRequestsSent.Size = new System.Drawing.Size(16, 13);
            this.fRequestsSent.TabIndex = 25;
            this.fRequestsSent.Text = "...";
            this.fRequestsSent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fBroadcastsRxd
            // 
            this.fBroadcastsRxd.AutoSize = true;
            this.fBroadcastsRxd.Location = new System.Drawing.Point(178, 220);
            this.fBroadcastsRxd.Name = "fBroadcastsRxd";
            this.fBroadcastsRxd.Size = new System.Drawing.Size(16, 13);
            this.fBroadcastsRxd.TabIndex = 24;
            this.fBroadcastsRxd.Text = "...";
            this.fBroadcastsRxd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fOffsetFromServer
            // 
            this.fOffsetFromServer.AutoSize = true;
            this.fOffsetFromServer.Location = new System.Drawing.Point(178, 199);
            this.fOffsetFromServer.Name = "fOffsetFromServer";
            this.fOffsetFromServer.Size = new System.Drawing.Size(16, 13);
            this.fOffsetFromServer.TabIndex = 22;
            this.fOffsetFromServer.Text = "...";
            this.fOffsetFromServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lRequestsSent
            // 
            this.lRequestsSent.AutoSize = true;
            this.lRequestsSent.Location = new System.Drawing.Point(44, 241);
            this.lRequestsSent.Name = "lRequestsSent";
            this.lRequestsSent.Size = new System.Drawing.Size(128, 13);
            this.lRequestsSent.TabIndex = 31;
            this.lRequestsSent.Text = "Requests Sent/Received";
            this.lRequestsSent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lBroadcastsRxd
            // 
            this.lBroadcastsRxd.AutoSize = true;
            this.lBroadcastsRxd.Location = new System.Drawing.Point(63, 220);
            this.lBroadcastsRxd.Name = "lBroadcastsRxd";
            this.lBroadcastsRxd.Size = new System.Drawing.Size(109, 13);
            this.lBroadcastsRxd.TabIndex = 30;
            this.lBroadcastsRxd.Text = "Broadcasts Received";
            this.lBroadcastsRxd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lOffsetFromServer
            // 
            this.lOffsetFromServer.AutoSize = true;
            this.lOffsetFromServer.Location = new System.Drawing.Point(77, 199);
            this.lOffsetFromServer.Name = "lOffsetFromServer";
            this.lOffsetFromServer.Size = new System.Drawing.Size(95, 13);
            this.lOffsetFromServer.TabIndex = 29;
            this.lOffsetFromServer.Text = "Offset From Server";
            this.lOffsetFromServer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbMD5Key
            // 
            this.cbMD5Key.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMD5Key.FormattingEnabled = true;
            this.cbMD5Key.Location = new System.Drawing.Point(143, 148);
            this.cbMD5Key.Name = "cbMD5Key";
            this.cbMD5Key.Size = new System.Drawing.Size(140, 21);
            this.cbMD5Key.TabIndex = 21;
            this.cbMD5Key.SelectedIndexChanged += new System.EventHandler(this.md5Key_cbSelectedIndexChanged);
            // 
            // cbServerVersion
            // 
            this.cbServerVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbServerVersion.Location = new System.Drawing.Point(143, 67);
            this.cbServerVersion.Name = "cbServerVersion";
            this.cbServerVersion.Size = new System.Drawing.Size(140, 21);
            this.cbServerVersion.TabIndex = 18;
            this.cbServerVersion.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // lServerVersion
            // 
            this.lServerVersion.AutoSize = true;
            this.lServerVersion.Location = new System.Drawing.Point(64, 69);
            this.lServerVersion.Name = "lServerVersion";
            this.lServerVersion.Size = new System.Drawing.Size(76, 13);
            this.lServerVersion.TabIndex = 28;
            this.lServerVersion.Text = "Server Version";
            // 
            // lMD5Key
            // 
            this.lMD5Key.AutoSize = true;
            this.lMD5Key.Location = new System.Drawing.Point(88, 150);
            this.lMD5Key.Name = "lMD5Key";
            this.lMD5Key.Size = new System.Drawing.Size(51, 13);
            this.lMD5Key.TabIndex = 27;
            this.lMD5Key.Text = "MD5 Key";
            // 
            // lPollInterval
            // 
            this.lPollInterval.AutoSize = true;
            this.lPollInterval.Location = new System.Drawing.Point(77, 124);
            this.lPollInterval.Name = "lPollInterval";
            this.lPollInterval.Size = new System.Drawing.Size(62, 13);
            this.lPollInterval.TabIndex = 26;
            this.lPollInterval.Text = "Poll Interval";
            // 
            // lcbPollInterval
            // 
            this.lcbPollInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lcbPollInterval.FormattingEnabled = true;
            this.lcbPollInterval.Location = new System.Drawing.Point(143, 121);
            this.lcbPollInterval.Name = "lcbPollInterval";
            this.lcbPollInterval.Size = new System.Drawing.Size(140, 21);
            this.lcbPollInterval.TabIndex = 20;
            this.lcbPollInterval.Value = ((sbyte)(127));
            this.lcbPollInterval.SelectedIndexChanged += new System.EventHandler(this.lcbSelectedIndexChanged);
            // 
            // ipServer
            // 
            this.ipServer.AllowInternalTab = false;
            this.ipServer.AutoHeight = true;
            this.ipServer.BackColor = System.Drawing.SystemColors.Window;
            this.ipServer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipServer.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipServer.Location = new System.Drawing.Point(143, 40);
            this.ipServer.Margin = new System.Windows.Forms.Padding(4);
            this.ipServer.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipServer.Name = "ipServer";
            this.ipServer.ReadOnly = false;
            this.ipServer.Size = new System.Drawing.Size(140, 20);
            this.ipServer.TabIndex = 17;
            this.ipServer.Text = "...";
            this.ipServer.TextChanged += new System.EventHandler(this.acIpAddress_Click);
            // 
            // lServerAddress
            // 
            this.lServerAddress.AutoSize = true;
            this.lServerAddress.Location = new System.Drawing.Point(59, 42);
            this.lServerAddress.Name = "lServerAddress";
            this.lServerAddress.Size = new System.Drawing.Size(79, 13);
            this.lServerAddress.TabIndex = 23;
            this.lServerAddress.Text = "Server Address";
            // 
            // NtpPanelClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbBroadcasts);
            this.Controls.Add(this.fRequestsSent);
            this.Controls.Add(this.fBroadcastsRxd);
            this.Controls.Add(this.fOffsetFromServer);
            this.Controls.Add(this.lRequestsSent);
            this.Controls.Add(this.lBroadcastsRxd);
            this.Controls.Add(this.lOffsetFromServer);
            this.Controls.Add(this.cbMD5Key);
            this.Controls.Add(this.cbServerVersion);
            this.Controls.Add(this.lServerVersion);
            this.Controls.Add(this.lMD5Key);
            this.Controls.Add(this.lPollInterval);
            this.Controls.Add(this.lcbPollInterval);
            this.Controls.Add(this.ipServer);
            this.Controls.Add(this.lServerAddress);
            this.Name = "NtpPanelClient";
            this.Size = new System.Drawing.Size(406, 294);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Full object name of the server address variable, qualified by SlaveInd.
        /// </summary>
        internal override string CanBeVisableString { get { return new ObjectName("ntp.peer.ipv4.address", SlaveInd).Full; } }

        public NtpPanelClient(string name, KavSet config, HasChanged changed) : base(config)
        {
            // Must run before anything below touches the controls, such as lcbPollInterval or
            // cbServerVersion.
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;
            MyTabPage = new TabPage(PanelName);
            MyTabPage.Controls.Add(this);

            lcbPollInterval.SetLogRange(-3, 6);
            // Fills the version list with "NTPv1" to "NTPv4" at indices 0 to 3.
            SetServerVersion(4);

            // Variable order matters here: the key ID must come first because SetMD5Key and
            // GetMD5Key use First(). md5_auth must come second because update_md5_keys reads
            // VariableNames[1] to show or hide the key controls.
            MyStaticElements.Add(
                "cbMD5Key", new UserElement(SetMD5Key, GetMD5Key, new[] { "ntp.peer.key_id", "ntp.md5_auth" }, new[] { "SNTP Request Key ID" }, new Control[] { cbMD5Key, lMD5Key }));
            MyStaticElements.Add("cbServerVersion", new UserElement(SetComboBoxInt, GetComboBoxInt, new[] { "ntp.peer.version" }, new[] { "SNTP Server Version" }, new Control[] { cbServerVersion, lServerVersion }));
            MyStaticElements.Add("lcbPollInterval", new UserElement(SetLogComboBox, GetLogComboBox, new[] { "ntp.peer.poll_interval" }, new[] { "SNTP Server Poll Interval" }, new Control[] { lcbPollInterval, lPollInterval }));
            MyStaticElements.Add("ipServer", new UserElement(SetIPAddress, GetIPAddress, new[] { "ntp.peer.ipv4.address" }, new[] { "SNTP Server Address" }, new Control[] { ipServer, lServerAddress }));
            MyStaticElements.Add("cbBroadcasts", new UserElement(SetBool, GetBool, new[] { "ntp.accept_broadcasts" }, new[] { "SNTP Accept Broadcasts" }, new Control[] { cbBroadcasts }));
            // Dynamic elements have no getter; they only display values polled at the SL speed.
            MyDynamicElements.Add("fOffsetFromServer", new UserElement(SetOffset, UserElement.pollSpeed.SL, new[] { "source.ntp.offset", "source.ntp.state" }, new Control[] { fOffsetFromServer, lOffsetFromServer }));
            MyDynamicElements.Add("fRequestsSent", new UserElement(SetRequestSent, UserElement.pollSpeed.SL, new[] { "ntp.peer.requests_sent", "ntp.peer.responses_received" }, new Control[] { fRequestsSent, lRequestsSent }));
            MyDynamicElements.Add("fBroadcastsRxd", new UserElement(SetInt, UserElement.pollSpeed.SL, new[] { "ntp.peer.broadcasts_received" }, new Control[] { fBroadcastsRxd, lBroadcastsRxd }));
        }

        /// <summary>
        /// Scales the nanosecond offset to the largest unit it exceeds, using strict comparisons.
        /// For example, 1500000 is above 1000000, so it becomes 1.5 mS; -2500 becomes -2.5 uS;
        /// exactly 1000 stays 1000 nS. The cached state is appended, giving e.g. "1.5 mS (Synced)".
        /// </summary>
        private void SetOffset(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement IE;
            string units = "nS";

            if (NewData.TryGetValue(me.VariableNames.First(), out IE))
                lastRecordedOffset = IE.Int32;

            // A state value outside 0 to 3 leaves the previous state text unchanged.
            if (NewData.TryGetValue(me.VariableNames[1], out IE))
                switch (IE.Int32)
                {
                    case 0: lastRecordedState = "Offline"; break;
                    case 1: lastRecordedState = "Unsynced"; break;
                    case 2: lastRecordedState = "Available"; break;
                    case 3: lastRecordedState = "Synced"; break;
                }

            decimal value = lastRecordedOffset;
            int offs = (int)(value >= 0 ? value : -value);

            // An offset whose magnitude reaches Int32.MaxValue is shown as out of range instead of
            // being scaled.
            if (offs >= Int32.MaxValue)
            {
                me.Controls.First().Text = "Out of range.";
                return;
            }

            if (offs > 1000000000)
            {
                value /= 1000000000;
                units = "S";
            }
            else if (offs > 1000000)
            {
                value /= 1000000;
                units = "mS";
            }
            else if (offs > 1000)
            {
                value /= 1000;
                units = "uS";
            }
            
            // Math.Round on a decimal rounds halves to even by default, so 1.25 shows as 1.2 and
            // 1.35 as 1.4.
            value = Math.Round(value,1);
            me.Controls.First().Text = string.Format("{0} {1} ({2})",value,units,lastRecordedState);
        }

        /// <summary>
        /// If the variable is absent, the label keeps its previous text.
        /// </summary>
        private void SetInt(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement IE;
            if (NewData.TryGetValue(me.VariableNames.First(), out IE))
                me.Controls.First().Text = IE.Int32.ToString();
        }

        /// <summary>
        /// Shows the cached pair as "sent / received", e.g. "12 / 11". A missing variable reuses
        /// the last value received, or 0 initially.
        /// </summary>
        private void SetRequestSent(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement IE;
            if (NewData.TryGetValue(me.VariableNames.First(), out IE))
                requestsSent = IE.UInt32;

            if (NewData.TryGetValue(me.VariableNames[1], out IE))
                responsesReceived= IE.UInt32;

            me.Controls.First().Text = string.Format("{0} / {1}",requestsSent,responsesReceived);
        }

        /// <summary>
        /// Appends "NTPv1" up to "NTPv{maxVersion}"; calling it again would add duplicates.
        /// </summary>
        private void SetServerVersion (int maxVersion)
        {
            for (int i = 1; i <= maxVersion; i++)
                cbServerVersion.Items.Add("NTPv" + i);
        }

        /// <summary>
        /// First refreshes the key list, then selects the entry whose "id:" prefix matches the
        /// device's key ID. The search starts at index 1 so it skips "None". For example, with
        /// items "None", "3:…", "7:…" and key ID 7, it selects index 2 and newKey becomes "7". If
        /// no entry matches, i ends equal to Count and index 0 ("None") is selected.
        /// </summary>
        public void SetMD5Key(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox cb = ((ComboBox)me.Controls.First());

            update_md5_keys(me, NewData, true);
            KavElement ke;
            if (NewData.TryGetValue(me.VariableNames.First(), out ke))                                           // Fetch current value (passed by the control derived class).
            {
                try
                {
                    int md5KeyId = ke.Int32;
                    int i = 1;

                    for (; i < cb.Items.Count; i++)                                                 //Search for string with key Id
                    {
                        int itemId = Convert.ToInt32(cb.Items[i].ToString().Split(':')[0]);
                        if (itemId == md5KeyId) { break; }
                    }

                    if (i == cb.Items.Count)
                        i = 0;

                    string newKey = "None";

                    if (i > 0)
                        newKey = md5KeyId.ToString();

                    // OldValue is recorded only on a full load, so an UpdateOnly refresh still
                    // compares against the value originally loaded.
                    if (!UpdateOnly)
                        me.OldValue = newKey;

                    cb.SelectedIndex = i;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, newKey);
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps cbMD5Key as "None" at index 0 followed by one "id:keytext" entry per key slot 1 to
        /// 9 that is present in NewData. It also optionally restores the earlier selection.
        /// </summary>
        public void update_md5_keys(UserElement me, KavSet NewData, bool validate)
        {
            ComboBox cb = ((ComboBox)me.Controls.First());

            // For the client setting show/hide the option box.
            KavElement ke;
            bool EnableKeyId = true;
            // Visibility changes only when the element is not hidden, a second (md5_auth) variable
            // exists, and its value is valid. When it does change, both the combo box and its
            // label follow that Bool.
            if (me.AccessRights[0] != AccessRight.Hide && me.VariableNames.Length > 1)
                if (NewData.TryGetValue(me.VariableNames[1], out ke))                                           // Fetch current value (passed by the control derived class).
                {
                    try
                    {
                        if (ke != null && ke.IsValid)
                        {
                            EnableKeyId = ke.Bool;
                            foreach (var c in me.Controls)
                                c.Visible = EnableKeyId;
                        }
                    }
                    catch { }
                }

            // Each key slot name takes the sub-device index of the key ID variable, so keys are
            // read from the same sub-device.
            int subIndex = new ObjectName(me.VariableNames.First()).SubDeviceIndex;

            string currentKey = "None";
            if (cb.SelectedItem != null)
                currentKey = cb.SelectedItem.ToString();

            // Index 0 must always be "None"; the selection code elsewhere treats index 0 as "no
            // key".
            if (cb.Items.Count < 1)
            {
                cb.Items.Add("None");
                cb.SelectedIndex = 0;
            }

            for (int i = 1; i < 10; i++)
            {
                ObjectName var = "ntp.key.value." + i;
                var.SubDeviceIndex = subIndex;
                if (NewData.TryGetValue(var.Full, out ke))                                           // Fetch current value (passed by the control derived class).
                {
                    try
                    {
                        bool found = false;
                        // j advances only when an item is kept, because RemoveAt shifts the
                        // following items down into position j.
                        for (int j = 0; j < cb.Items.Count;)                  // Check list for all valid options, remove any not valid.
                        {
                            if (cb.Items[j].ToString().Split(':')[0] == i.ToString())
                            {
                                found = true;
                                if (ke != null && ke.IsValid)
                                {
                                    NTPKey key = new NTPKey(ke.ByteArray);
                                    if (key.Raw != null && key.Raw.Length > 0)                          // if valid key ...
                                    {
                                        cb.Items[j] = string.Format("{0}:{1}", i, key.ToString());
                                        j++;
                                    }       // ... Update entry
                                    else
                                    {
                                        cb.Items.RemoveAt(j);
                                    }                 // ... otherwise remove. (may change order, do not incriment).
                                }
                                else
                                {
                                    cb.Items.RemoveAt(j);
                                }           // KAV element not valid, remove item from list from list,
                            }
                            else
                            {
                                j++;
                            }                                                   //this item does not match key index, keep.
                        }

                        // Slots that were not already listed are added to the end only when their
                        // value is valid.
                        if (!found && ke != null && ke.IsValid)                                         // Key ID no present, but key fetched ok. Add to Combobox.
                        {
                            NTPKey key = new NTPKey(ke.ByteArray);
                            cb.Items.Add(string.Format("{0}:{1}", i, key.ToString()));
                        }
                    }
                    catch { }
                }
            }

            // currentKey was captured before the rebuild. If that exact text is no longer listed,
            // index 0 is chosen and MyChangeFunct receives the key ID prefix as both the old and
            // the new value.
            if (validate)  // Is the current selected item still present? If not select 'none'
            {
                int SearchKey = cb.Items.IndexOf(currentKey);
                if (SearchKey < 0)
                {
                    SearchKey = 0;
                }	    //SearchKey = Index of 'None'

                if (cb.SelectedIndex != SearchKey)
                {
                    UserElement sme = MyStaticElements[cb.Name];
                    cb.SelectedIndex = SearchKey;
                    MyChangeFunct(sme.GetVariableNames, currentKey.Split(':')[0], currentKey.Split(':')[0]);
                }
            }
        }

        /// <summary>
        /// Writes the selected key ID into data, or 0 for "None". With no selection at all, 0 is
        /// written only when FetchAll is set. Otherwise the ID is written when FetchAll is set and
        /// a key is chosen, or when OldValue is set and differs. Because &amp;&amp; binds tighter
        /// than ||, changing from OldValue "3" to None writes 0 even without FetchAll.
        /// </summary>
        private void GetMD5Key(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox cb = ((ComboBox)me.Controls.First());

            string NewKey = "None";
            int ind = 0;

            if (cb.SelectedIndex > 0)
            {
                ind = Convert.ToInt32(cb.Items[cb.SelectedIndex].ToString().Split(':')[0]);
                NewKey = ind.ToString();

            }

            if (cb.SelectedIndex == -1)
            {
                if (FetchAll)
                    data.Set(me.VariableNames.First(), 0);
            }
            else if (FetchAll && NewKey != "None" || (me.OldValue != null && me.OldValue != NewKey))             // Included "None" allows setting to be pushed to device on all pages (or all settings page close)
            {
                data.Set(me.VariableNames.First(), ind);
            }
        }

        /// <summary>
        /// These overrides only forward to the base handlers that the designer wiring points at.
        /// </summary>
        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        internal override void acIpAddress_Click(object sender, EventArgs e)
        {
            base.acIpAddress_Click(sender, e);
        }

        internal override void cbGrouped_CheckedChanged(object sender, EventArgs e)
        {
            base.cbGrouped_CheckedChanged(sender, e);
        }

        /// <summary>
        /// The poll interval combo uses the same base handler as the server version combo.
        /// </summary>
        private void lcbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Also fires when SelectedIndex is set in code, so SetMD5Key and update_md5_keys trigger
        /// it too. On the first change, OldValue is seeded with the new ID, and the old and new IDs
        /// are then reported to MyChangeFunct.
        /// </summary>
        private void md5Key_cbSelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            string NewKey = "None";
            int ind = 0;

            if (cb.SelectedIndex > 0)
            {
                ind = Convert.ToInt32(cb.Items[cb.SelectedIndex].ToString().Split(':')[0]);
                NewKey = ind.ToString();
            }

            UserElement me = MyStaticElements[cb.Name];
    
            if (me.OldValue == null)
                me.OldValue = NewKey;

            MyChangeFunct(me.GetVariableNames, me.OldValue, NewKey);
        }

    }
}
