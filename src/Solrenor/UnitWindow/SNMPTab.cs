/*
 * Builds the SNMP settings tab and keeps the security mode, accepted versions and community fields
 * consistent with each other. The constructor registers one UserElement per setting in
 * MyStaticElements; each pairs a dispatcher that loads values from a KavSet into controls with a
 * fetcher that writes values back, and names the config keys, change labels and controls involved.
 * Setters record OldValue unless UpdateOnly is set, and report through MyChangeFunct. Fetchers
 * write only when FetchAll is set or the displayed value differs from a non-null OldValue.
 * Requiring authentication or privacy disables versions 1 and 2c through SetEnabledVersions, which
 * also hides the community box when neither is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Comms;
using KAV;

namespace Solrenor.UnitWindow
{
    internal partial class SNMPTab : UserTabControl
    {
        public SNMPTab(string name, KavSet config, HasChanged changed)
            : base(config)
        {
            // Must run before the registrations below, because they capture control references
            // that are null until InitializeComponent creates them.
            InitializeComponent();

            base.MyName = name;
            base.MyChangeFunct = changed;
            base.MyTabPage = new System.Windows.Forms.TabPage(base.PanelName);
            base.MyTabPage.Controls.Add(this);

            // The enable flag is registered with the whole settings panel as a second control, so
            // the grouped setter receives the panel along with the checkbox.
            this.MyStaticElements.Add("cbEnableSnmp", new UserElement(new NewDispatcher(SetGroupedBool), new NewFetcher(GetBool), new string[] { "snmp.enable" }, new string[] { "SNMP: Enable" }, new Control[] { cbEnableSnmp, gbSnmp }));

            // The three version flags each list the shared lVersionAccepted label after their own
            // checkbox.
            this.MyStaticElements.Add("cbEnableV1", new UserElement(new NewDispatcher(SetBool), new NewFetcher(GetBool), new string[] { "snmp.enable_v1" }, new string[] { "SNMP: Enable V1" }, new Control[] { cbEnableV1, lVersionAccepted }));
            this.MyStaticElements.Add("cbEnableV2c", new UserElement(new NewDispatcher(SetBool), new NewFetcher(GetBool), new string[] { "snmp.enable_v2c" }, new string[] { "SNMP: Enable V2C" }, new Control[] { cbEnableV2c, lVersionAccepted }));
            this.MyStaticElements.Add("cbEnableV3", new UserElement(new NewDispatcher(SetBool), new NewFetcher(GetBool), new string[] { "snmp.enable_v3" }, new string[] { "SNMP: Enable V3" }, new Control[] { cbEnableV3, lVersionAccepted }));

            // One element covers both require_authentication and require_privacy and all three
            // radio buttons. GetSecurity depends on this order: Controls[0] is the Authentication
            // button and Controls[1] the Privacy button.
            this.MyStaticElements.Add("rbSecAuth", new UserElement(new NewDispatcher(SetSecurity), new NewFetcher(GetSecurity), new string[] { "snmp.require_authentication", "snmp.require_privacy" }, new string[] { "SNMP: Required Security" }, new Control[] { rbSecAuth, rbSecPriv, rbSecNone, lRequiredSecurity }));

            this.MyStaticElements.Add("tbPrivateCommunityName", new UserElement(new NewDispatcher(SetText), new NewFetcher(GetText), new string[] { "snmp.community.private" }, new string[] { "SNMP: Community Private Name" }, new Control[] { tbPrivateCommunityName, lPrivateCommunityName }));
            this.MyStaticElements.Add("tbPublicCommunityName", new UserElement(new NewDispatcher(SetText), new NewFetcher(GetText), new string[] { "snmp.community.public" }, new string[] { "SNMP: Community Public Name" }, new Control[] { tbPublicCommunityName, lPublicCommunityName }));

            // Groups are loaded before the group elements are registered, so the combo boxes
            // already hold items when SetGroupsSelected looks them up by name.
            UpdateAvailableGroups(configNew);
            this.MyStaticElements.Add("cbPrivateCommunityGroup", new UserElement(new NewDispatcher(SetGroupsSelected), new NewFetcher(GetGroupsSelected), new string[] { "snmp.community_group.private" }, new string[] { "SNMP: Community Group Private Name" }, new Control[] { cbPrivateCommunityGroup, lPrivateCommunityGroup }));
            this.MyStaticElements.Add("cbPublicCommunityGroup", new UserElement(new NewDispatcher(SetGroupsSelected), new NewFetcher(GetGroupsSelected), new string[] { "snmp.community_group.public" }, new string[] { "SNMP: Community Group Public Name" }, new Control[] { cbPublicCommunityGroup, lPublicCommunityGroup }));
        }

        /// <summary>
        /// Rewrites each variable name in place to its indexed form through ObjectName. Only keys
        /// containing "Group." are skipped; the combo box keys here contain "Group" without a dot,
        /// so they are indexed too.
        /// </summary>
        internal override void doSetIndex(KeyValuePair<String, UserElement> work, int index)
        {
            if (!work.Key.Contains("Group."))
            {
                if ((work.Value.VariableNames != null))
                {
                    for (int i = 0; i < work.Value.VariableNames.Length; i++)
                    {
                        work.Value.VariableNames[i] = new ObjectName(work.Value.VariableNames[i], index).Full;
                    }
                }
            }
        }

        /// <summary>
        /// The groups offered in both combo boxes; replaced as a whole on each update.
        /// </summary>
        List<Group> MyGroups = new List<Group>();
        internal void UpdateAvailableGroups(KavSet config)
        {
            MyGroups = new List<Group>();
            // Only "group.name." keys with a non-empty string qualify. The stored index is the
            // key's ArrayIndex minus one, so a key with ArrayIndex 3 gives a group with index 2.
            foreach (KeyValuePair<string, KavElement> group in (from x in config where x.Key.StartsWith("group.name.") && x.Value.String.Length > 0 select x))
            {
                MyGroups.Add(new Group(group.Value.String, (new ObjectName(group.Key).ArrayIndex) - 1));
            }
            if (MyGroups.Count == 0)
            {
                // With no groups both boxes are hidden, and their existing items are left
                // untouched.
                cbPrivateCommunityGroup.Visible = false;
                cbPublicCommunityGroup.Visible = false;
            }
            else
            {
                foreach (ComboBox cb in new ComboBox[] { cbPrivateCommunityGroup, cbPublicCommunityGroup })
                {
                    Group selected = null;
                    // The prior selection is matched by group index, not list position, because
                    // the item list is rebuilt below. If that group no longer exists, selected
                    // stays null and the first item is chosen.
                    if (cb.SelectedIndex != -1)
                    {
                        selected = MyGroups.FirstOrDefault(x => x.index == (cb.SelectedItem as Group).index);
                    }

                    cb.BeginUpdate();
                    cb.Items.Clear();
                    cb.Items.AddRange(MyGroups.ToArray());
                    if (selected != null)
                    {
                        // FindStringExact compares against Group.ToString, which is the name; if
                        // two groups share a name, the first is selected.
                        cb.SelectedIndex = cb.FindStringExact(selected.name);
                    }
                    else
                    {
                        cb.SelectedIndex = 0;
                    }
                    cb.EndUpdate();
                }
            }
        }

        private void SetGroupsSelected(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            // The combo box comes first in the element's control list.
            ComboBox ThisEntry = (ComboBox)me.Controls.First();
            KavElement DataIn;
            if (NewData.TryGetValue(me.VariableNames.First(), out DataIn))
            {
                try
                {
                    // The config value is a group index. If no group has that index, or its name
                    // is empty, the selection and OldValue stay as they were, but the change
                    // callback still runs. Any exception in this block, including from the
                    // callback, is swallowed.
                    int index = DataIn.Int32;
                    Group WantedGroup = MyGroups.FirstOrDefault(x => x.index == index);
                    if ((WantedGroup != null) && (WantedGroup.name != ""))
                    {
                        int FoundPosition = ThisEntry.FindStringExact(WantedGroup.name);
                        if (FoundPosition != -1)
                        {
                            ThisEntry.SelectedIndex = FoundPosition;
                        }
                        if (!UpdateOnly)
                        {
                            // OldValue holds the displayed name, not the index, so
                            // GetGroupsSelected compares names.
                            me.OldValue = ThisEntry.Text;
                        }
                    }
                    MyChangeFunct(me.GetVariableNames, me.OldValue, ThisEntry.Text);
                }
                catch { }
            }
        }
        internal void GetGroupsSelected(UserElement me, KavSet data, bool FetchAll)
        {
            System.Windows.Forms.ComboBox ThisEntry = (System.Windows.Forms.ComboBox)me.Controls.First();
            // With nothing selected, 0 is written only when FetchAll is set. Otherwise the index
            // of the group whose name matches the displayed text is written, and nothing is
            // written when no name matches.
            if (ThisEntry.SelectedIndex == -1)
            {
                if (FetchAll)
                {
                    data.Set(me.VariableNames.First(), 0);
                }
            }
            else if ((FetchAll) || ((me.OldValue != null) && (me.OldValue != ThisEntry.Text)))
            {
                Group WantedGroup = MyGroups.FirstOrDefault(g => g.name == ThisEntry.Text);
                if (WantedGroup != null)
                {
                    data.Set(me.VariableNames.First(), WantedGroup.index);
                }
            }
        }
        /// <summary>
        /// ToString returns the name, so the combo box displays it and name lookups match on it.
        /// </summary>
        private class Group
        {
            public string name;
            public int index;
            public Group(string name, int index)
            {
                this.name = name;
                this.index = index;
            }
            public override string ToString()
            {
                return (this.name);
            }
        }

        #region Custom Get/Set
        /// <summary>
        /// This text form is what the security element stores as OldValue. When no button is
        /// checked it reports "None".
        /// </summary>
        internal string GetSecurityString()
        {
            if (this.rbSecNone.Checked)
            {
                return "None";
            }
            else if (this.rbSecAuth.Checked)
            {
                return "Authentication";
            }
            else if (this.rbSecPriv.Checked)
            {
                return "Privacy";
            }
            else
            {
                return "None";
            }
        }
        /// <summary>
        /// A missing key counts as false. Authentication false with privacy true checks none of the
        /// three buttons, which GetSecurityString reports as "None". Setting Checked raises
        /// rbSecNone_CheckedChanged, which fills OldValue if it is still null before the assignment
        /// below.
        /// </summary>
        internal void SetSecurity(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement DataIn;
            bool require_auth = false;
            bool require_priv = false;
            if (NewData.TryGetValue(me.VariableNames[0], out DataIn))
            {
                require_auth = DataIn.Bool;
            }
            if (NewData.TryGetValue(me.VariableNames[1], out DataIn))
            {
                require_priv = DataIn.Bool;
            }
            this.rbSecNone.Checked = ((require_auth == false) && (require_priv == false));
            this.rbSecAuth.Checked = ((require_auth == true) && (require_priv == false));
            this.rbSecPriv.Checked = ((require_auth == true) && (require_priv == true));
            if (UpdateOnly == false)
            {
                me.OldValue = GetSecurityString();
            }
            MyChangeFunct(me.GetVariableNames, me.OldValue, GetSecurityString());
            // Runs after the buttons are set, so the version boxes match the loaded security mode.
            SetEnabledVersions();
        }
        /// <summary>
        /// Both keys are always written together. If None is checked, or no button is, both are
        /// written as false.
        /// </summary>
        internal void GetSecurity(UserElement me, KavSet data, bool FetchAll)
        {
            if ((FetchAll) || ((me.OldValue != null) && (GetSecurityString() != me.OldValue)))
            {
                bool require_auth = false;
                bool require_priv = false;
                if (((RadioButton)me.Controls[0]).Checked == true)
                {
                    require_auth = true;
                    require_priv = false;
                }
                else if (((RadioButton)me.Controls[1]).Checked == true)
                {
                    require_auth = true;
                    require_priv = true;
                }
                data.Set(me.VariableNames[0], require_auth);
                data.Set(me.VariableNames[1], require_priv);
            }
        }
        #endregion

        /// <summary>
        /// When the None button is visible but not checked, versions 1 and 2c are disabled and
        /// cleared. Unchecking raises cbCheckedChanged, which calls this method again.
        /// </summary>
        private void SetEnabledVersions()
        {
            if ((rbSecNone.Visible == true) && (this.rbSecNone.Checked == false))
            {
                cbEnableV1.Enabled = false;
                cbEnableV2c.Enabled = false;
                cbEnableV1.Checked = false;
                cbEnableV2c.Checked = false;
            }
            else
            {
                // A checkbox is restored only when it was disabled, so one that is already enabled
                // keeps its state. It is restored from its element's OldValue, and
                // Convert.ToBoolean turns a null value into false.
                if (!cbEnableV1.Enabled)
                {
                    cbEnableV1.Enabled = true;
                    cbEnableV1.Checked = Convert.ToBoolean(this.MyStaticElements["cbEnableV1"].OldValue);
                }
                if (!cbEnableV2c.Enabled)
                {
                    cbEnableV2c.Enabled = true;
                    cbEnableV2c.Checked = Convert.ToBoolean(this.MyStaticElements["cbEnableV2c"].OldValue);
                }
            }
            // The community strings apply only to versions 1 and 2c, so the box is shown only when
            // one of them is checked.
            gbCommunity.Visible = cbEnableV1.Checked || cbEnableV2c.Checked;
        }
        
        #region Actions
        internal override void cbSelectedIndexChanged(Object sender, EventArgs e) { base.cbSelectedIndexChanged(sender, e); }
        internal override void cbGrouped_CheckedChanged(Object sender, EventArgs e) { base.cbGrouped_CheckedChanged(sender, e); }
        internal override void cbCheckedChanged(Object sender, EventArgs e)
        {
            // Re-evaluated before the base handler, so the community box and version states
            // reflect the new check.
            SetEnabledVersions();
            base.cbCheckedChanged(sender, e);
        }
        internal override void nudValueChanged(Object sender, EventArgs e) { base.nudValueChanged(sender, e); }
        internal override void ctrlTextChanged(Object sender, EventArgs e) { base.ctrlTextChanged(sender, e); }
        /// <summary>
        /// Shared by all three security buttons, so a user switch raises it twice: once for the
        /// button unchecked and once for the button checked.
        /// </summary>
        private void rbSecNone_CheckedChanged(Object sender, EventArgs e)
        {
            RadioButton ChangedElement = (RadioButton)sender;
            UserElement me = this.MyStaticElements["rbSecAuth"];
            if (me.OldValue == null)
            {
                // Seeds the comparison baseline with the current string if no setter has set
                // OldValue yet.
                me.OldValue = GetSecurityString();
            }
            SetEnabledVersions();
            MyChangeFunct(me.GetVariableNames, me.OldValue, this.GetSecurityString());
        }
        #endregion
    }
}
