/*
 * Binds the SNMP settings in a KavSet to the controls on this tab and writes edits back. The
 * constructor registers each control in MyStaticElements with a setter, a getter and its
 * configuration key. Access levels are stored as 0, 1 or 3 and shown as list positions 0, 1 and 2.
 * Security groups come from the non-empty "group.name." entries; UpdateAvailableGroups fills
 * MyGroups, and both group setter and getter look names and indexes up there, so the list has to
 * be built before group values are loaded.
 */
using KAV;

namespace Solrenor.UnitWindow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    internal partial class SNMPNewTab : UserTabControl
    {
        /// <summary>
        /// Full object name of the authenticated-access key for this SlaveInd; CanShow tests this
        /// key to decide whether the tab appears.
        /// </summary>
        internal override string CanBeVisableString => new Comms.ObjectName("snmp.maximum_authenticated_access", SlaveInd).Full;

        /// <summary>
        /// Replaced on each UpdateAvailableGroups call; each entry pairs a group name with the
        /// key's array index minus one, so array index 3 is stored as 2.
        /// </summary>
        private List<Group> MyGroups = new List<Group>();

        public SNMPNewTab(string name, KavSet config, HasChanged changed) : base(config)
        {
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;
            MyTabPage = new TabPage(PanelName);
            MyTabPage.Controls.Add(this);

            // Configure UserEntries
            MyStaticElements.Add("cbMaxAuthAccess", new UserElement(SetMaxAccess, GetMaxAccess, new[] { "snmp.maximum_authenticated_access" }, new[] { "SNMP: Maximum authenticated access" }, cbMaxAuthAccess, lMaxAuthAccess));
            MyStaticElements.Add("cbRequirePrivacy", new UserElement(SetBool, GetBool, new[] { "snmp.require_privacy" }, new[] { "SNMP: Require Privacy" }, cbRequirePrivacy));
            MyStaticElements.Add("cbMaxUnAuthAccess", new UserElement(SetMaxAccess, GetMaxAccess, new[] { "snmp.maximum_unauthenticated_access" }, new[] { "SNMP: Maximum unauthenticated access" }, cbMaxUnAuthAccess, lMaxUnauthAccess));
            MyStaticElements.Add("tbPrivateCommunityName", new UserElement(SetText, GetText, new[] { "snmp.community.private" }, new[] { "SNMP: Community Private Name" }, tbPrivateCommunityName, lPrivateCommunityName));
            MyStaticElements.Add("tbPublicCommunityName", new UserElement(SetText, GetText, new[] { "snmp.community.public" }, new[] { "SNMP: Community Public Name" }, tbPublicCommunityName, lPublicCommunityName));
            // Runs before the group elements are registered so their combo boxes already hold the
            // current groups.
            UpdateAvailableGroups(configNew);
            MyStaticElements.Add("cbPrivateCommunityGroup", new UserElement(SetGroupsSelected, GetGroupsSelected, new[] { "snmp.community_group.private" }, new[] { "SNMP: Community Group Private Name" }, cbPrivateCommunityGroup, lPrivateCommunityGroup));
            MyStaticElements.Add("cbPublicCommunityGroup", new UserElement(SetGroupsSelected, GetGroupsSelected, new[] { "snmp.community_group.public" }, new[] { "SNMP: Community Group Public Name" }, cbPublicCommunityGroup, lPublicCommunityGroup));
        }

        /// <summary>
        /// Returns false and hides both group combo boxes when no group has a name; their labels
        /// stay visible. Otherwise it refills both lists and keeps each prior selection when
        /// possible.
        /// </summary>
        internal bool UpdateAvailableGroups(KavSet config)
        {
            // Reset Groups available
            MyGroups = new List<Group>();

            // Collect all defined groups
            foreach (var item in config.Where(x => x.Key.StartsWith("group.name.") && x.Value.String.Length > 0))
                MyGroups.Add(new Group(item.Value.String, new Comms.ObjectName(item.Key).ArrayIndex - 1));

            // None-Found, can't be used
            if (MyGroups.Count == 0)
            {
                // Hide Groups
                cbPrivateCommunityGroup.Visible = false;
                cbPublicCommunityGroup.Visible = false;
                return false;
            }

            // One (or more) found
            ComboBox[] cbs = new ComboBox[] { cbPrivateCommunityGroup, cbPublicCommunityGroup };
            foreach (ComboBox cb in cbs)
            {
                // The old selection is matched by index rather than name, so a renamed group stays
                // selected; if its index is gone, the first group is chosen.
                Group Temp = null;

                // Collect current selection
                if (cb.SelectedIndex != -1)
                    Temp = MyGroups.FirstOrDefault(x => x.index == (cb.SelectedItem as Group).index);

                // Refresh Group list
                cb.BeginUpdate();
                // Clearing drops the selection, and setting SelectedIndex below raises
                // SelectedIndexChanged, which reaches cbSelectedIndexChanged.
                cb.Items.Clear();
                cb.Items.AddRange(MyGroups.ToArray());
                if (Temp != null)
                    cb.SelectedIndex = cb.FindStringExact(Temp.name);
                else
                    cb.SelectedIndex = 0;
                cb.EndUpdate();
            }
            return true;
        }

        public override bool CanShow()
        {
            // Hidden when the key is missing or its access is None.
            return (configNew.TryGetValue(CanBeVisableString, out var element) && (element.Access != KavElement.AccessType.None));
        }

        internal override void doSetIndex(KeyValuePair<string, UserElement> work, int index)
        {
            // Entries whose key contains "Group." keep their names; every other variable name is
            // rebuilt in place with the given index.
            if (!work.Key.Contains("Group.") && work.Value.VariableNames != null)
            {
                for (int x = 0; x < work.Value.VariableNames.Length; x++)
                    work.Value.VariableNames[x] = new Comms.ObjectName(work.Value.VariableNames[x], index).Full;
            }
        }

        private void SetMaxAccess(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox Temp = (ComboBox)me.Controls.First();
            if (NewData.TryGetValue(me.VariableNames.First(), out var _kie))
            {
                try
                {
                    // 1 shows position 1 and 3 shows position 2; any other value, including 0 and
                    // 2, shows "None".
                    switch (_kie.Int32)
                    {
                        case 1:
                            Temp.SelectedIndex = 1;
                            break;
                        case 3:
                            Temp.SelectedIndex = 2;
                            break;
                        default:
                            Temp.SelectedIndex = 0;
                            break;
                    }
                    // Save old Value
                    if (UpdateOnly == false)
                        me.OldValue = Temp.Text;
                    // Call to refresh previous/active depandancies
                    MyChangeFunct(me.GetVariableNames, me.OldValue, Temp.Text);
                }
                catch { }
            }
        }

        internal void GetMaxAccess(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox Temp = (ComboBox)me.Controls.First();
            // With no selection, 0 is written only on FetchAll. Otherwise the value is written on
            // FetchAll or when the shown text differs from OldValue; a null OldValue means nothing
            // was loaded, so nothing is written.
            if (Temp.SelectedIndex == -1)
            {
                if (FetchAll == true)
                    data.Set(me.VariableNames.First(), 0);
            }
            else if ((FetchAll == true || (me.OldValue != null && me.OldValue != Temp.Text)))
            {
                // Reverses SetMaxAccess: position 2 ("Read/Write") writes 3, position 1 writes 1,
                // anything else writes 0.
                switch (Temp.SelectedIndex)
                {
                    case 1:
                        data.Set(me.VariableNames.First(), 1);
                        break;
                    case 2:
                        data.Set(me.VariableNames.First(), 3);
                        break;
                    default:
                        data.Set(me.VariableNames.First(), 0);
                        break;
                }
            }
        }

        private void SetGroupsSelected(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            ComboBox Temp = (ComboBox)me.Controls.First();
            if (NewData.TryGetValue(me.VariableNames.First(), out var _kie))
            {
                try
                {
                    // Looks the stored number up by group index; if no group matches or its name
                    // is empty, the selection and OldValue stay as they were, but the change
                    // callback still runs.
                    Group CurrentGroup = MyGroups.FirstOrDefault(g => g.index == _kie.Int32);
                    if (CurrentGroup != null && CurrentGroup.name != "")
                    {
                        int index = Temp.FindStringExact(CurrentGroup.name);
                        if (index != -1)
                            Temp.SelectedIndex = index;
                        // Save old Value
                        if (UpdateOnly == false)
                            me.OldValue = Temp.Text;
                    }
                    // Call to refresh previous/active depandancies
                    MyChangeFunct(me.GetVariableNames, me.OldValue, Temp.Text);
                }
                catch { }
            }
        }

        internal void GetGroupsSelected(UserElement me, KavSet data, bool FetchAll)
        {
            Group Selected;
            ComboBox ThisEntry = (ComboBox)me.Controls.First();
            try
            {
                if (ThisEntry.SelectedIndex == -1)
                {
                    if (FetchAll == true)
                        data.Set(me.VariableNames.First(), 0);
                }
                else if ((FetchAll == true || (me.OldValue != null && me.OldValue != ThisEntry.Text)))
                {
                    // Maps the shown name back to an index; with duplicate names the first group
                    // wins, and an unknown name writes nothing.
                    if ((Selected = MyGroups.FirstOrDefault(g => g.name == ThisEntry.Text)) != null)
                    {
                        data.Set(me.VariableNames.First(), Selected.index);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The designer wires the combo boxes to this override; it only forwards to the base
        /// handler.
        /// </summary>
        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        internal override void nudValueChanged(object sender, EventArgs e)
        {
            base.nudValueChanged(sender, e);
        }

        internal override void ctrlTextChanged(object sender, EventArgs e)
        {
            base.ctrlTextChanged(sender, e);
        }

        /// <summary>
        /// Hiding cbMaxUnAuthAccess leaves its selection untouched, so GetMaxAccess still reads and
        /// may write its value while privacy is required.
        /// </summary>
        private void cbRequirePrivacy_CheckedChanged(object sender, EventArgs e)
        {
            if (cbRequirePrivacy.Checked)
            {
                // Hide unauthenticated access selection if require privacy is enabled.
                cbMaxUnAuthAccess.Visible = false;
                // Set Label text to show that unauthenticated access is disabled
                lMaxUnauthAccess.Text = "                     Unauthenticated access disabled.";
            }
            else
            {
                // Restores the combo box and the label text used at design time.
                cbMaxUnAuthAccess.Visible = true;
                // Restore Label text to normal
                lMaxUnauthAccess.Text = "Maximum Unauthenticated Access";
            }
            // Continue running Base CB Checked Changed event
            base.cbCheckedChanged(sender, e);
        }

        /// <summary>
        /// ToString returns the name, so the combo boxes show it and FindStringExact matches
        /// against it.
        /// </summary>
        private class Group
        {
            public string name;
            public int index;
            public Group(String name, int index)
            {
                this.name = name;
                this.index = index;
            }
            public override string ToString()
            {
                return this.name;
            }
        }
    }
}
