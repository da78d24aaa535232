/*
 * Provides a tab for editing a unit's notification settings: the syslog facility, the
 * low-satellite warning threshold, the SNMP community name (shown only when
 * `system.protocol_version` is 1), and a list of numbered subscription slots. The constructor
 * counts the slots by probing the configuration for `subscription.type.N` keys. It then registers
 * a `UserElement` for each control or slot, tying config variable names to set/get callbacks.
 * `SetSubscriptions` copies config values into list rows, and `GetSubscriptions` writes rows back
 * to a `KavSet`, using `IPAddress.Any` to mark an empty slot. The add, edit and remove handlers
 * change rows through the `SubscriptionWind` dialog and report each change through
 * `MyChangeFunct`. Each row's `Tag` holds its 1-based slot number, which links it to the element
 * keyed `Subscriptions{N}`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using KAV;
using ValvaVia;
using Comms;
using ExtensionMethods;
using ListViewSorter;

namespace Solrenor.UnitWindow
{
    class NotificationsTab : UserTabControl
    {
        /// <summary>
        /// Sub-item positions within a row; these match the designer's column order of Type, IP
        /// Address, Security Name.
        /// </summary>
        int lvTypeIndex = 0;
        int lvAddressIndex = 1;
        int lvNameIndex = 2;
        /// <summary>
        /// True only when the config reports `system.protocol_version` as 1; this gates the SNMP
        /// community field, the name column and the per-type limits.
        /// </summary>
        bool v2Networking = false;
        /// <summary>
        /// Number of subscription slots found in the config, never less than 1.
        /// </summary>
        int MaxSubscriptions;
        ListViewColumnSorter lvSubscriptionColumnSorter = new ListViewColumnSorter();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lSyslog;
        private System.Windows.Forms.NumericUpDown nudSyslogFacility;
        private System.Windows.Forms.GroupBox gbSubscriptions;
        private System.Windows.Forms.ListView lvSubscription;
        private System.Windows.Forms.ColumnHeader lvUserName;
        private System.Windows.Forms.ColumnHeader lvAddress;
        private System.Windows.Forms.ColumnHeader lvType;
        private System.Windows.Forms.ContextMenuStrip cmAddresses;
        private System.Windows.Forms.ToolStripMenuItem tsmEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmAdd;
        private System.Windows.Forms.ToolStripMenuItem tsmRemove;
        private System.Windows.Forms.Button bEdit;
        private System.Windows.Forms.Button bRemove;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Label lReportLowSats;
        private System.Windows.Forms.NumericUpDown nudReportLowSats;
        private System.Windows.Forms.Label lSNMPCommunityName;
        private System.Windows.Forms.TextBox tbSNMPCommunityName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// The first slot's type variable, built with `SlaveInd`, stands as the probe for whether
        /// the whole tab can be shown.
        /// </summary>
        internal override string CanBeVisableString { get { return new ObjectName("subscription.type.1", SlaveInd).Full; } }

        public NotificationsTab(string name, KavSet config, HasChanged changed)
            : base(config)
        {
            int i;

            // Must run first, because every statement below refers to controls created here.
            InitializeComponent();

            MyName = name;
            MyChangeFunct = changed;

            MyTabPage = new TabPage(PanelName);
            MyTabPage.Controls.Add(this);

            // Replaces the designer's plain `Sorting` with the column sorter that
            // `Subscription_ColumnClick` drives.
            lvSubscription.ListViewItemSorter = lvSubscriptionColumnSorter;

            v2Networking = (config["system.protocol_version"].Int32 == 1);

            // The post-increment means the counter ends two past the last accessible index. For
            // example, with keys 1 to 4 accessible, the probe fails at 5, the counter reaches 6,
            // and 6 minus 2 gives 4 slots.
            MaxSubscriptions = 1;
            while (configNew.Accessable(String.Format("subscription.type.{0}", MaxSubscriptions++))) ;
            MaxSubscriptions -= 2;
            // With no accessible keys, the probe fails at 1 and the counter reaches 2, giving 0;
            // the tab still keeps one slot.
            if (MaxSubscriptions == 0) MaxSubscriptions = 1;

            MyStaticElements.Add("nudSyslogFacility", new UserElement(SetNumeric,
                                                                      GetNumeric,
                                                                      new string[]{
                                                            "syslog.facility"},
                                                                      new string[]{
                                                            "SYSLOG: Facility"},
                                                                      new Control[] {
                                                            nudSyslogFacility, lSyslog}));
            MyStaticElements.Add("nudReportLowSats", new UserElement(SetNumeric,
                                                         GetNumeric,
                                                         new string[]{
                                                            "notifications.sat_count.warning"},
                                                         new string[]{
                                                            "Low satellite notifications"},
                                                         new Control[] {
                                                            nudReportLowSats, lReportLowSats}));
            
            if (v2Networking)
            {
                MyStaticElements.Add("tbSNMPCommunityName", new UserElement(SetText,
                                                                            GetText,
                                                                            new string[]{
                                                                "snmp.community.public"},
                                                                            new string[]{
                                                                "SNMP: Community Public Name"},
                                                                            new Control[] {
                                                                tbSNMPCommunityName, lSNMPCommunityName}));
            }
            else
            {
                // With no element registered, the community name is neither loaded nor saved, so
                // the controls are hidden as well.
                tbSNMPCommunityName.Visible = false;
                lSNMPCommunityName.Visible = false;
            }

            for (i = 1; i <= MaxSubscriptions; i++)
            {
                // A separate copy of the loop variable per element, used as that element's slot
                // number.
                int GuardIndex = i;

                // The name templates carry `{0}` for the slot. Both callbacks read the slot back
                // with `GetArrayIndex` on the first name, and `GetSubscriptions` relies on the
                // order: type, address, security name.
                var el = new UserElement(GuardIndex,
                                         SetSubscriptions,
                                         GetSubscriptions,
                                         new string[] {
                                        "subscription.type.{0}",
                                        "subscription.ipv4_address.{0}",
                                        "subscription.security_name.{0}"},
                                        new string[] {
                                        "Subscription {0} Type",
                                        "Subscription {0} IPV4 Address",
                                        "Subscription {0} Security Name"},
                                        new Control[] { lvSubscription, bAdd, bRemove, bEdit });
                // The add, remove and edit handlers look up a slot's element by this exact key, so
                // the format must stay in step with them.
                MyStaticElements.Add(String.Format("Subscriptions{0}", i), el);
            }

            if (v2Networking)
            {
                // Zero width with an empty header hides the security name column without removing
                // it, so `lvNameIndex` stays valid.
                lvSubscription.Columns[lvNameIndex].Text = "";
                lvSubscription.Columns[lvNameIndex].Width = 0;
            }
        }

        public override bool CanShow()
        {
            // A missing variable, or one with access `None`, hides the tab.
            KavElement el;
            if (configNew.TryGetValue(CanBeVisableString, out el))
            {
                return (el.Access != KavElement.AccessType.None);
            }
            return false;
        }

        /// <summary>
        /// Applies one slot's config values to the list. A non-empty address adds or updates the
        /// row; `IPAddress.Any` removes it. The Add button is kept in step with the slot limit.
        /// </summary>
        private void SetSubscriptions(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            int arrayIndex = 0;
            ChanSubscriptions data = new ChanSubscriptions();

            // Any exception while reading leaves the remaining fields of `data` at their defaults
            // instead of stopping the update.
            try
            {
                arrayIndex = GetArrayIndex(me.VariableNames[0]);
                foreach (String variable in me.VariableNames)
                {
                    // The switch below expects the last dotted segment of the name-only form to be
                    // `type`, `ipv4_address` or `security_name`; any other segment is ignored.
                    string s = new ObjectName(variable).NameOnly.Split('.').Last();
                    KavElement el;
                    if (NewData.TryGetValue(variable, out el))
                    {
                        switch (s)
                        {
                            case "type": data.TypeInt = el.Int32; break;
                            case "ipv4_address": data.IPV4Address = el.IPv4; break;
                            case "security_name": data.SecurityName = el.String; break;
                        }
                    }
                }
            }
            catch { }
            
            {
                ListViewItem item = null;
                // Rows are matched by slot number in `Tag`, not by position, because sorting
                // reorders them.
                foreach (ListViewItem li in lvSubscription.Items)
                {
                    if ((int)li.Tag == arrayIndex )
                    {
                        item = li;
                    }
                }

                if (item != null)
                {
                    // `IPAddress.Any` is the empty-slot marker that `GetSubscriptions` writes for
                    // a slot with no row.
                    if (!data.IPV4Address.Equals(IPAddress.Any))
                    {
                        item.SubItems[lvTypeIndex].Text = data.TypeString;
                        item.SubItems[lvAddressIndex].Text = data.IPV4Address.ToString();
                        item.SubItems[lvNameIndex].Text = data.SecurityName;
                    }
                    else
                    {
                        lvSubscription.Items.Remove(item);
                        // Freeing a row re-enables Add, but only while the list itself is enabled.
                        bAdd.Enabled = lvSubscription.Enabled;
                    }
                }
                else if (!data.IPV4Address.Equals(IPAddress.Any))
                {
                    item = new ListViewItem(data.TypeString, 0);
                    item.SubItems.Add(data.IPV4Address.ToString());
                    item.SubItems.Add(data.SecurityName);
                    item.Tag = arrayIndex;
                    lvSubscription.AddItem(item);

                    // Filling the last slot disables Add until a row is removed.
                    if (lvSubscription.Items.Count >= MaxSubscriptions) bAdd.Enabled = false;
                }
                else
                {
                    bAdd.Enabled = lvSubscription.Enabled;
                }
                // A full load records the baseline that later edits and removals are reported
                // against; an update-only call keeps the earlier baseline.
                if (!UpdateOnly) me.OldValue = data.ToString();
                // Reports the old and new state string to the change tracker even when the values
                // are unchanged.
                MyChangeFunct(me.GetVariableNames, me.OldValue, data.ToString());
            }
        }

        /// <summary>
        /// Writes one slot's row, or the empty-slot defaults, into `data` under the slot's three
        /// variable names.
        /// </summary>
        private void GetSubscriptions(UserElement me, KavSet data, bool FetchAll)
        {
            int arrayIndex = GetArrayIndex(me.VariableNames.First());

            // Find our index
            int itemIndex = -1;
            for (int i = 0; i < lvSubscription.Items.Count; i++)
            {
                ListViewItem item = lvSubscription.Items[i];
                if (arrayIndex == (int)item.Tag) itemIndex = i;
            }

            // Without `FetchAll`, the slot is written only when `MyChangeFunct`, called with null
            // values, returns true.
            if (FetchAll || MyChangeFunct(me.GetVariableNames, null, null))
            {
                ChanSubscriptions newState = new ChanSubscriptions();

                if (itemIndex != -1)
                {
                    ListViewItem found = lvSubscription.Items[itemIndex];

                    newState.TypeFromString(found.SubItems[lvTypeIndex].Text);
                    IPAddress ip;
                    // If the address text does not parse, `IPV4Address` keeps the value
                    // `ChanSubscriptions` starts with.
                    if (IPAddress.TryParse(found.SubItems[lvAddressIndex].Text, out ip))
                    {
                        newState.IPV4Address = ip;
                    }
                    newState.SecurityName = found.SubItems[lvNameIndex].Text.Trim();
                }
                else
                {
                    // A slot with no row is saved as SNMPv1 with `IPAddress.Any` and an empty
                    // name, which `SetSubscriptions` treats as empty when it is read back.
                    newState.Type = ChanSubscriptions.type.SNMPv1;
                    newState.IPV4Address = IPAddress.Any;
                    newState.SecurityName = "";
                }

                data.Set(me.VariableNames[0], newState.TypeInt);
                // The address is stored as its raw bytes, not as text.
                data.Set(me.VariableNames[1], newState.IPV4Address.GetAddressBytes());
                data.Set(me.VariableNames[2], newState.SecurityName);
            }
        }

        private void Subscription_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView li = (ListView)sender;
            // Remove and Edit need a selection and an enabled list; this handler is their only
            // enabler after the designer disables them.
            bool state = ((li.SelectedItems.Count != 0) && lvSubscription.Enabled);

            bRemove.Enabled = state;
            bEdit.Enabled = state;
        }

        private void Subscription_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Toggle sort order if same column
            if (e.Column == lvSubscriptionColumnSorter.SortColumn)
            {
                if (lvSubscriptionColumnSorter.Order == SortOrder.Ascending)
                {
                    lvSubscriptionColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvSubscriptionColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // New column so default to ascending
                lvSubscriptionColumnSorter.SortColumn = e.Column;
                lvSubscriptionColumnSorter.Order = SortOrder.Ascending;
            }
            // Perform the sort with these new sort options
            lvSubscription.Sort();
        }

        /// <summary>
        /// Add stays visible; Edit and Remove are shown only while a row is selected, since both
        /// act on a row.
        /// </summary>
        private void cmAddress_ContextOpen(object sender, CancelEventArgs e)
        {
            int edit = cmAddresses.Items.IndexOf(tsmEdit);
            int remove = cmAddresses.Items.IndexOf(tsmRemove);
            bool state = lvSubscription.SelectedItems.Count > 0;

            cmAddresses.Items[edit].Visible = state;
            cmAddresses.Items[remove].Visible = state;
        }



        private UInt32 AvailableSubscriptionTypes(ListViewItem selected)
        {
            // Returns a bit mask of subscription types the dialog may offer. It returns 0 for a new
            // entry once the list is full, and 0xff (no restriction) on devices without v2 networking.
            UInt32 mask = 0xff;

            if (selected == null && lvSubscription.Items.Count >= MaxSubscriptions)
            {
                return 0;
            }

            if (v2Networking)
            {
                // Two bits are used here: 0x20 is cleared at the syslog limit and 0x01 at the SNMP
                // limit.
                mask = 0x21;

                int syslogCount = 0, snmpCount = 0;
                // Types outside the two groups fall to the default case and count toward neither
                // limit.
                foreach (ListViewItem item in lvSubscription.Items)
                {
                    switch (ChanSubscriptions.DecodeTypeString(item.SubItems[lvTypeIndex].Text))
                    {
                        case ChanSubscriptions.type.SNMPv1:
                        case ChanSubscriptions.type.SNMPv2c:
                        case ChanSubscriptions.type.SNMPv3:
                        case ChanSubscriptions.type.HISTORIC:
                            snmpCount++;
                            break;
                        case ChanSubscriptions.type.SYSLOG:
                        case ChanSubscriptions.type.SYSLOG_OLD:
                            syslogCount++;
                            break;
                        default:
                            break;
                    }
                }

                // check selected
                if (selected != null)
                {
                    switch (ChanSubscriptions.DecodeTypeString(selected.SubItems[lvTypeIndex].Text))
                    {
                        case ChanSubscriptions.type.SNMPv1:
                        case ChanSubscriptions.type.SNMPv2c:
                        case ChanSubscriptions.type.SNMPv3:
                        case ChanSubscriptions.type.HISTORIC:
                            snmpCount--;
                            break;
                        case ChanSubscriptions.type.SYSLOG:
                        case ChanSubscriptions.type.SYSLOG_OLD:
                            syslogCount--;
                            break;
                        default:
                            break;
                    }
                }

                // remove unavailable slots - awkward encoding
                if (syslogCount >= 2)
                {
                    mask &= ~0x20u;
                }
                if (snmpCount >= 5)
                {
                    mask &= ~0x01u;
                }
            }

            return mask;
        }

        /// <summary>
        /// Wired to the Add button and the context menu. It asks the dialog for a new subscription
        /// and puts it in the lowest free slot.
        /// </summary>
        private void AddSubscription(object sender, EventArgs e)
        {
            if (lvSubscription.Items.Count >= MaxSubscriptions)
            {
                MessageBox.Show("Maximum Subscriptions have already been created");
                bAdd.Enabled = false;
            }
            else
            {
                // The dialog receives the mask of types still allowed by the per-type limits.
                using (SubscriptionWind info = new SubscriptionWind(AvailableSubscriptionTypes(null)))
                {
                    info.ShowDialog();
                    if (info.Result)
                    {
                        ChanSubscriptions sub = info.Value;

                        // find free index
                        int Index = -1;
                        // Example: with tags {1, 3} and 4 slots, the search picks slot 2. Slot
                        // numbers run from 1 to `MaxSubscriptions`, matching the element keys.
                        List<int> used = new List<int>();
                        foreach (ListViewItem subItem in lvSubscription.Items) used.Add((int)subItem.Tag);
                        for (int i = 1; i <= MaxSubscriptions; i++)
                        {
                            if (!used.Contains(i))
                            {
                                Index = i;
                                break;
                            }
                        }
                        
                        // Index stays -1 only when every slot number is taken, and then nothing is
                        // added.
                        if (Index != -1)
                        {
                            ListViewItem newItem = new ListViewItem(sub.TypeString);
                            newItem.SubItems.Add(sub.IPV4Address.ToString());
                            newItem.SubItems.Add(sub.SecurityName);
                            newItem.Tag = Index;
                            lvSubscription.Items.Add(newItem);

                            var me = MyStaticElements[String.Format("Subscriptions{0}", Index)];
                            // The element's old value becomes its key string, and that string is
                            // reported as the prior state.
                            me.OldValue = String.Format("Subscriptions{0}", Index);
                            MyChangeFunct(me.GetVariableNames, me.OldValue, sub.ToString());
                        }
                    }
                }
                // Checked again after the dialog, because the new row may have filled the last
                // slot.
                if (lvSubscription.Items.Count >= MaxSubscriptions) bAdd.Enabled = false;
            }
        }

        private void RemoveSubscription(object sender, EventArgs e)
        {
            // The designer sets `MultiSelect` to false, so the count is 0 or 1.
            int count = lvSubscription.SelectedItems.Count;
            int i = 0;
            while (i != count)
            {
                ListViewItem item = lvSubscription.SelectedItems[i++];
                int arrayIndex = (int)item.Tag;
                lvSubscription.Items.Remove(item);

                var me = MyStaticElements[String.Format("Subscriptions{0}", arrayIndex)];
                // `Removal` is reported as the new value. With the row gone, `GetSubscriptions`
                // will write the empty-slot defaults for this slot.
                MyChangeFunct(me.GetVariableNames, me.OldValue, "Removal");

                if (lvSubscription.Items.Count < MaxSubscriptions)
                {
                    bAdd.Enabled = lvSubscription.Enabled;
                }
            }
        }

        /// <summary>
        /// Wired to the Edit button, the context menu and a double-click. It edits the focused row
        /// in place.
        /// </summary>
        private void EditSubscription(object sender, EventArgs e)
        {
            ListViewItem item = lvSubscription.FocusedItem;
            if (item != null)
            {
                IPAddress ip;
                // Passing the row excludes its own type from the per-type counts, so the dialog
                // still offers that type.
                using (SubscriptionWind newSub = new SubscriptionWind(AvailableSubscriptionTypes(item)))
                {
                    // load existing
                    {
                        ChanSubscriptions sub = new ChanSubscriptions();
                        // An unparseable address leaves the `ChanSubscriptions` default in the
                        // dialog's starting value.
                        if (IPAddress.TryParse(item.SubItems[lvAddressIndex].Text, out ip))
                        {
                            sub.IPV4Address = ip;
                        }
                        sub.TypeFromString(item.SubItems[lvTypeIndex].Text);
                        sub.SecurityName = item.SubItems[lvNameIndex].Text;

                        // Editing keeps the row's slot number, so the same config variables are
                        // overwritten.
                        int arrayIndex = (int)item.Tag;

                        newSub.Value = sub;
                        newSub.ShowDialog();
                        if (newSub.Result)
                        {
                            sub = newSub.Value;
                            item.SubItems[lvTypeIndex].Text = sub.TypeString;
                            item.SubItems[lvAddressIndex].Text = sub.IPV4Address.ToString();
                            item.SubItems[lvNameIndex].Text = sub.SecurityName;

                            var me = MyStaticElements[String.Format("Subscriptions{0}", arrayIndex)];
                            // The change is reported against the baseline recorded at the last
                            // full load.
                            MyChangeFunct(me.GetVariableNames, me.OldValue, sub.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These overrides only forward to the base class; the designer wires the numeric and text
        /// controls to them.
        /// </summary>
        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        internal override void cbGrouped_CheckedChanged(object sender, EventArgs e)
        {
            base.cbGrouped_CheckedChanged(sender, e);
        }

        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        internal override void nudValueChanged(object sender, EventArgs e)
        {
            base.nudValueChanged(sender, e);
        }

        internal override void ctrlTextChanged(object sender, EventArgs e)
        {
            base.ctrlTextChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            // `components` owns the context menu; the other child controls are disposed through
            // `base.Dispose`.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The list allows a single selection, Edit and Remove start disabled,
        /// and the numeric controls are capped at 13 (low satellites) and 7 (syslog facility).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmAddresses = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.lReportLowSats = new System.Windows.Forms.Label();
            this.lSyslog = new System.Windows.Forms.Label();
            this.gbSubscriptions = new System.Windows.Forms.GroupBox();
            this.bEdit = new System.Windows.Forms.Button();
            this.bRemove = new System.Windows.Forms.Button();
            this.bAdd = new System.Windows.Forms.Button();
            this.lvSubscription = new System.Windows.Forms.ListView();
            this.lvType = new System.Windows.Forms.ColumnHeader();
            this.lvAddress = new System.Windows.Forms.ColumnHeader();
            this.lvUserName = new System.Windows.Forms.ColumnHeader();
            this.nudReportLowSats = new System.Windows.Forms.NumericUpDown();
            this.nudSyslogFacility = new System.Windows.Forms.NumericUpDown();
            this.tbSNMPCommunityName = new System.Windows.Forms.TextBox();
            this.lSNMPCommunityName = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cmAddresses.SuspendLayout();
            this.gbSubscriptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudReportLowSats)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSyslogFacility)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmAddresses
            // 
            this.cmAddresses.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmEdit,
            this.tsmAdd,
            this.tsmRemove});
            this.cmAddresses.Name = "cmAddresses";
            this.cmAddresses.Size = new System.Drawing.Size(115, 70);
            this.cmAddresses.Opening += new System.ComponentModel.CancelEventHandler(this.cmAddress_ContextOpen);
            // 
            // tsmEdit
            // 
            this.tsmEdit.Name = "tsmEdit";
            this.tsmEdit.Size = new System.Drawing.Size(114, 22);
            this.tsmEdit.Text = "edit";
            this.tsmEdit.Click += new System.EventHandler(this.EditSubscription);
            // 
            // tsmAdd
            // 
            this.tsmAdd.Name = "tsmAdd";
            this.tsmAdd.Size = new System.Drawing.Size(114, 22);
            this.tsmAdd.Text = "add";
            this.tsmAdd.Click += new System.EventHandler(this.AddSubscription);
            // 
            // tsmRemove
            // 
            this.tsmRemove.Name = "tsmRemove";
            this.tsmRemove.Size = new System.Drawing.Size(114, 22);
            this.tsmRemove.Text = "remove";
            this.tsmRemove.Click += new System.EventHandler(this.RemoveSubscription);
            // 
            // lReportLowSats
            // 
            this.lReportLowSats.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lReportLowSats.AutoSize = true;
            this.lReportLowSats.Location = new System.Drawing.Point(130, 38);
            this.lReportLowSats.Name = "lReportLowSats";
            this.lReportLowSats.Size = new System.Drawing.Size(107, 13);
            this.lReportLowSats.TabIndex = 9;
            this.lReportLowSats.Text = "Report Low Satellites";
            // 
            // lSyslog
            // 
            this.lSyslog.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lSyslog.AutoSize = true;
            this.lSyslog.Location = new System.Drawing.Point(167, 12);
            this.lSyslog.Name = "lSyslog";
            this.lSyslog.Size = new System.Drawing.Size(70, 13);
            this.lSyslog.TabIndex = 1;
            this.lSyslog.Text = "Syslog facility";
            // 
            // gbSubscriptions
            // 
            this.gbSubscriptions.Controls.Add(this.bEdit);
            this.gbSubscriptions.Controls.Add(this.bRemove);
            this.gbSubscriptions.Controls.Add(this.bAdd);
            this.gbSubscriptions.Controls.Add(this.lvSubscription);
            this.gbSubscriptions.Location = new System.Drawing.Point(3, 3);
            this.gbSubscriptions.Name = "gbSubscriptions";
            this.gbSubscriptions.Size = new System.Drawing.Size(391, 191);
            this.gbSubscriptions.TabIndex = 3;
            this.gbSubscriptions.TabStop = false;
            this.gbSubscriptions.Text = "Subscriptions";
            // 
            // bEdit
            // 
            this.bEdit.Enabled = false;
            this.bEdit.Location = new System.Drawing.Point(310, 157);
            this.bEdit.Name = "bEdit";
            this.bEdit.Size = new System.Drawing.Size(75, 23);
            this.bEdit.TabIndex = 3;
            this.bEdit.Text = "Edit";
            this.bEdit.UseVisualStyleBackColor = true;
            this.bEdit.Click += new System.EventHandler(this.EditSubscription);
            // 
            // bRemove
            // 
            this.bRemove.Enabled = false;
            this.bRemove.Location = new System.Drawing.Point(160, 157);
            this.bRemove.Name = "bRemove";
            this.bRemove.Size = new System.Drawing.Size(75, 23);
            this.bRemove.TabIndex = 2;
            this.bRemove.Text = "Remove";
            this.bRemove.UseVisualStyleBackColor = true;
            this.bRemove.Click += new System.EventHandler(this.RemoveSubscription);
            // 
            // bAdd
            // 
            this.bAdd.Location = new System.Drawing.Point(9, 157);
            this.bAdd.Name = "bAdd";
            this.bAdd.Size = new System.Drawing.Size(75, 23);
            this.bAdd.TabIndex = 1;
            this.bAdd.Text = "Add";
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.AddSubscription);
            // 
            // lvSubscription
            // 
            this.lvSubscription.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.lvType,
            this.lvAddress,
            this.lvUserName});
            this.lvSubscription.ContextMenuStrip = this.cmAddresses;
            this.lvSubscription.FullRowSelect = true;
            this.lvSubscription.HideSelection = false;
            this.lvSubscription.Location = new System.Drawing.Point(9, 19);
            this.lvSubscription.MultiSelect = false;
            this.lvSubscription.Name = "lvSubscription";
            this.lvSubscription.Size = new System.Drawing.Size(376, 132);
            this.lvSubscription.Sorting = System.Windows.Forms.SortOrder.Descending;
            this.lvSubscription.TabIndex = 0;
            this.lvSubscription.UseCompatibleStateImageBehavior = false;
            this.lvSubscription.View = System.Windows.Forms.View.Details;
            this.lvSubscription.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.Subscription_ColumnClick);
            this.lvSubscription.SelectedIndexChanged += new System.EventHandler(this.Subscription_SelectedIndexChanged);
            this.lvSubscription.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.EditSubscription);
            // 
            // lvType
            // 
            this.lvType.Text = "Type";
            this.lvType.Width = 108;
            // 
            // lvAddress
            // 
            this.lvAddress.Text = "IP Address";
            this.lvAddress.Width = 96;
            // 
            // lvUserName
            // 
            this.lvUserName.Text = "Security Name";
            this.lvUserName.Width = 167;
            // 
            // nudReportLowSats
            // 
            this.nudReportLowSats.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.nudReportLowSats.Location = new System.Drawing.Point(243, 35);
            this.nudReportLowSats.Maximum = new decimal(new int[] {
            13,
            0,
            0,
            0});
            this.nudReportLowSats.Name = "nudReportLowSats";
            this.nudReportLowSats.Size = new System.Drawing.Size(45, 20);
            this.nudReportLowSats.TabIndex = 8;
            this.nudReportLowSats.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudReportLowSats.ValueChanged += new System.EventHandler(this.nudValueChanged);
            // 
            // nudSyslogFacility
            // 
            this.nudSyslogFacility.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.nudSyslogFacility.Location = new System.Drawing.Point(243, 9);
            this.nudSyslogFacility.Maximum = new decimal(new int[] {
            7,
            0,
            0,
            0});
            this.nudSyslogFacility.Name = "nudSyslogFacility";
            this.nudSyslogFacility.Size = new System.Drawing.Size(45, 20);
            this.nudSyslogFacility.TabIndex = 0;
            this.nudSyslogFacility.ValueChanged += new System.EventHandler(this.nudValueChanged);
            // 
            // tbSNMPCommunityName
            // 
            this.tbSNMPCommunityName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tbSNMPCommunityName.Location = new System.Drawing.Point(243, 61);
            this.tbSNMPCommunityName.Name = "tbSNMPCommunityName";
            this.tbSNMPCommunityName.Size = new System.Drawing.Size(130, 20);
            this.tbSNMPCommunityName.TabIndex = 10;
            this.tbSNMPCommunityName.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // lSNMPCommunityName
            // 
            this.lSNMPCommunityName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lSNMPCommunityName.AutoSize = true;
            this.lSNMPCommunityName.Location = new System.Drawing.Point(114, 64);
            this.lSNMPCommunityName.Name = "lSNMPCommunityName";
            this.lSNMPCommunityName.Size = new System.Drawing.Size(123, 13);
            this.lSNMPCommunityName.TabIndex = 11;
            this.lSNMPCommunityName.Text = "SNMP Community Name";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.lSyslog, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tbSNMPCommunityName, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lSNMPCommunityName, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.nudReportLowSats, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.nudSyslogFacility, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lReportLowSats, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 200);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(376, 91);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // NotificationsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.gbSubscriptions);
            this.Name = "NotificationsTab";
            this.Size = new System.Drawing.Size(397, 380);
            this.cmAddresses.ResumeLayout(false);
            this.gbSubscriptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudReportLowSats)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSyslogFacility)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
