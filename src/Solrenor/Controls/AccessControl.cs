/*
 * Builds a tab of per-group access-right selectors. For every access name the product supplies, it
 * adds a label and a RadioList to a two-column table and records a NewGroupAccess under the key
 * "{name}.{groupIndex}". Each name listed in the switch also gets a UserElement in
 * MyStaticElements: its dispatcher SetGroupAccess pushes incoming device values into the matching
 * NewGroupAccess, and its fetcher GetGroupAccess writes pending values back out. User clicks
 * arrive through ProcessChangeInSetting, which stores the choice, may warn when no administrator
 * group would remain, and reports the change through MyChangeFunct. SetDone, the "AllDone"
 * element's dispatcher, copies each stored permission onto its radio list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KAV;
using Solrenor.UnitWindow;
using Solrenor.ProductCodes;
using Solrenor.Windows;
using AccessType = KAV.KavElement.AccessType;


namespace Solrenor.Controls
{
    class AccessControl : UserTabControl
    {
        /// <summary>
        /// Supplied by the owner. ProcessChangeInSetting calls it after storing a new selection and
        /// warns when it returns less than 1.
        /// </summary>
        public delegate int AdministratorCount();
        private delegate void ProcessSettingChanged(string name, int index, int value);
        /// <summary>
        /// RadioLists and LabelList grow in step, one entry per access name in AccessCtrlNames
        /// order, so position i in each refers to the same access right.
        /// </summary>
        private List<RadioList> RadioLists = new List<RadioList>();
        private List<Label> LabelList = new List<Label>();

        /// <summary>
        /// Keyed "{accessName}.{groupIndex}", e.g. "clock.2". Every entry starts as ReadOnly and
        /// holds both the stored and the pending permissions for that right.
        /// </summary>
        Dictionary<string, NewGroupAccess> GroupAccessDict = new Dictionary<string, NewGroupAccess>();
        /// <summary>
        /// The group number passed to the constructor. It is the suffix of every key this instance
        /// adds and of the sub_device variable name.
        /// </summary>
        private int GroupIndex;
        private UInt32 MyslaveAccess;
        private UInt32 MyOldslaveAccess;
        private AdministratorCount MyAdministratorCount;
        /// <summary>
        /// Static, so all AccessControl instances share one array and each constructor replaces it
        /// with its own product's list. SetGroupAccess checks names against whatever list was
        /// stored last.
        /// </summary>
        public static string[] AccessCtrlNames;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel AccessPanel;

        public AccessControl(string name, KavSet config, SpecificProduct product, HasChanged changed, AdministratorCount Administrator, int index)
            : base(config)
        {
            InitializeComponent();

            MyChangeFunct = changed;
            MyAdministratorCount = Administrator;
            MyName = String.Format("{0}.{1}", name, index);
            MyUsesIrig = true;
            GroupIndex = index;
            AccessCtrlNames = product.Get_Access();

            // Row i+1 of AccessPanel holds the label and radio list for name i, so this loop puts
            // no controls in row 0.
            for (int i = 0; i < AccessCtrlNames.Length; i++)
            {
                #region CreateControls
                Label label = new Label();
                RadioList rl = new RadioList(AccessCtrlNames[i], index, new RadioList.ProcessSettingChanged(ProcessChangeInSetting));

                LabelList.Add(label);
                RadioLists.Add(rl);

                AccessPanel.Controls.Add(label, 0, i+1);
                AccessPanel.Controls.Add(rl, 1, i+1);

                string key = String.Format("{0}.{1}", AccessCtrlNames[i], index);
                // This Add sits outside the try below, so a repeated access name throws here and
                // stops construction instead of being swallowed.
                GroupAccessDict.Add(key, new NewGroupAccess(index, AccessCtrlNames[i], AccessType.ReadOnly));
                #endregion
                #region SetupEvents

                // Any exception while registering, such as a duplicate key in MyStaticElements or
                // a failing MaxSats lookup, is swallowed so the remaining names are still
                // processed. A name not listed in the switch keeps an empty label and gets no
                // UserElement.
                try
                {
                    switch (AccessCtrlNames[i])
                    {
                        case "info":
                            label.Text = "Information";
                            // Every case follows one pattern: the element is keyed
                            // "group.access.{name}.{index}", carries a variable template with {0}
                            // for the group number, and lists the radio list and label as its
                            // controls.
                            MyStaticElements.Add(String.Format("group.access.info.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.info.{0}" }, new string[1] { "Group {0} Access Rights: Info" }, new Control[] { rl, label }));
                            break;
                        case "clock":
                            label.Text = "Clock";
                            MyStaticElements.Add(String.Format("group.access.clock.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.clock.{0}" }, new string[1] { "Group {0} Access Rights: Clock" }, new Control[] { rl, label }));
                            break;
                        case "io":
                            label.Text = "I/O";
                            MyStaticElements.Add(String.Format("group.access.io.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.io.{0}" }, new string[1] { "Group {0} Access Rights: I/O" }, new Control[] { rl, label }));
                            break;
                        case "network":
                            label.Text = "Network";
                            MyStaticElements.Add(String.Format("group.access.network.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.network.{0}" }, new string[1] { "Group {0} Access Rights: Network" }, new Control[] { rl, label }));
                            break;
                        case "notifications":
                            label.Text = "Notifications";
                            MyStaticElements.Add(String.Format("group.access.notifications.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.notifications.{0}" }, new string[1] { "Group {0} Access Rights: Notifications" }, new Control[] { rl, label }));
                            break;
                        case "maintenance":
                            label.Text = "Maintenance";
                            MyStaticElements.Add(String.Format("group.access.maintenance.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.maintenance.{0}" }, new string[1] { "Group {0} Access Rights: Maintenance" }, new Control[] { rl, label }));
                            break;
                        case "security":
                            label.Text = "Security";
                            MyStaticElements.Add(String.Format("group.access.security.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.security.{0}" }, new string[1] { "Group {0} Access Rights: Security" }, new Control[] { rl, label }));
                            break;
                        case "gps":
                            // Devices reporting more than 14 for MaxSats are labelled GNSS and all
                            // others GPS; the variable name and description stay "gps" either way.
                            if (configNew.Accessable("MaxSats") && configNew["MaxSats"].Int32 > 14)
                                label.Text = "GNSS";
                            else
                                label.Text = "GPS";
                            MyStaticElements.Add(String.Format("group.access.gps.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.gps.{0}" }, new string[1] { "Group {0} Access Rights: GPS" }, new Control[] { rl, label }));
                            break;
                        case "ntp":
                            label.Text = "NTP";
                            MyStaticElements.Add(String.Format("group.access.ntp.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.ntp.{0}" }, new string[1] { "Group {0} Access Rights: NTP" }, new Control[] { rl, label }));
                            break;
                        case "ptp":
                            label.Text = "PTP";
                            MyStaticElements.Add(String.Format("group.access.ptp.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.ptp.{0}" }, new string[1] { "Group {0} Access Rights: PTP" }, new Control[] { rl, label }));
                            break;
                        case "test":
                            label.Text = "Test";
                            MyStaticElements.Add(String.Format("group.access.test.{0}", index), new UserElement(index, new NewDispatcher(SetGroupAccess), new NewFetcher(GetGroupAccess), new string[1] { "group.access.test.{0}" }, new string[1] { "Group {0} Access Rights: Test" }, new Control[] { rl, label }));
                            break;
                    }
                }
                catch { }
                #endregion
            }

            // Registered after all the group elements, with SetDone as dispatcher, system.unitname
            // as its variable and no fetcher.
            MyStaticElements.Add("AllDone", new UserElement(new NewDispatcher(SetDone), null, new string[1] { "system.unitname" }, new string[0], null));
            SetAccessRights();

            CheckFieldAvailability(false);
        }
        /// <summary>
        /// Matches by position: the i-th entry enumerated from GroupAccessDict drives
        /// RadioLists[i]. The two line up because both were filled in the same constructor
        /// iteration and no entry is removed afterwards. It shows NewPermissions, not
        /// OldPermissions.
        /// </summary>
        public void SetDone(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            int i = 0;
            foreach (KeyValuePair<string, NewGroupAccess> pair in GroupAccessDict)
            {
                RadioLists[i].SelectButton(pair.Value.NewPermissions);
                i++;
            }
        }

        public void SetGroupAccess(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            int index;
            AccessType at;
            foreach (string vname in me.VariableNames)
            {
                // Variables whose array index is 0 or less are skipped. The key below adds the 1
                // back, so it uses the same number GetArrayIndex returned, matching the
                // constructor's "{name}.{index}" format.
                index = GetArrayIndex(vname) - 1;
                KavElement ke;
                if (index >= 0 && NewData.TryGetValue(vname, out ke))
                {
                    try
                    {
                        // Any Int32 converts to AccessType here; the cast does not check the
                        // number against the defined members.
                        at = (AccessType)ke.Int32;
                        int x = 0;
                        // Takes the third dot-separated segment, e.g. "group.access.ntp.1" gives
                        // "ntp".
                        string accessCode = vname.Split('.')[2];
                        // The loop only confirms that the code is one of the known names before
                        // the dictionary lookup. If this group has no such key, the lookup throws
                        // into the catch below.
                        for (int i = 0; i < AccessCtrlNames.Length; i++)
                        {
                            if (accessCode == AccessCtrlNames[i])
                            {
                                NewGroupAccess nga = GroupAccessDict[String.Format("{0}.{1}", accessCode, index + 1)];
                                // SetAccess receives UpdateOnly. The change callback then reports
                                // OldPermissions, read after that call, against the incoming
                                // value.
                                nga.SetAccess(at, UpdateOnly);
                                MyChangeFunct(me.GetVariableNames, nga.OldPermissions.ToString(), at.ToString());
                                break;
                            }
                            x++;
                        }
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Uses the array index unchanged, the same number SetGroupAccess reaches by adding 1 back.
        /// It writes the pending value as an int when FetchAll is set or PermissionsChanged reports
        /// a difference. A missing key writes nothing.
        /// </summary>
        public void GetGroupAccess(UserElement me, KavSet data, bool FetchAll)
        {
            int index = GetArrayIndex(me.VariableNames.First());
            string accessCode = me.GetVariableNames.Split('.')[2];
            string key = String.Format("{0}.{1}", accessCode, index);
            if (GroupAccessDict.ContainsKey(key))
            {
                NewGroupAccess nga = GroupAccessDict[key];
                if (FetchAll || nga.PermissionsChanged)
                    data.Set(me.VariableNames.First(), (int)nga.NewPermissions);
            }
        }
        /// <summary>
        /// Once the user accepts the administrator warning, it is not shown again for the life of
        /// this control.
        /// </summary>
        bool WarnOnce;
        /// <summary>
        /// Callback handed to every RadioList. On Cancel it returns false after restoring
        /// NewPermissions to its previous value. Exceptions, e.g. from a name with no registered
        /// element, are swallowed and it still returns true.
        /// </summary>
        private bool ProcessChangeInSetting(string name, int index, AccessType selected_value)
        {
            try
            {
                UserElement element = MyStaticElements[string.Format("group.access.{0}.{1}", name, index)];
                string key = String.Format("{0}.{1}", name, index);
                NewGroupAccess nga = GroupAccessDict[key];
                AccessType oldSelVal = nga.NewPermissions;
                nga.NewPermissions = selected_value;

                // The count is taken only after NewPermissions already holds the new choice, and
                // only when that choice differs from the stored permissions.
                if (!WarnOnce && nga.PermissionsChanged && MyAdministratorCount() < 1)
                {
                    if (MessageBoxEx.Show(this, "There should be at least one group with Write access to all pages!\nOK to continue, Cancel to undo change", "warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    {
                        nga.NewPermissions = oldSelVal;
                        return false;
                    }
                    WarnOnce = true;
                }

                // Reached only when the change was kept. It reports the stored value against the
                // new pending one.
                MyChangeFunct(element.GetVariableNames, nga.OldPermissions.ToString(), nga.NewPermissions.ToString());
            }
            catch { }

            return true;
        }

        public List<Label> GetLabels()
        {
            return LabelList;
        }
        public List<RadioList> GetRadioes()
        {
            return RadioLists;
        }
        /// <summary>
        /// True only when every right that has a registered element is ReadWrite. Names without an
        /// element are ignored, and an empty dictionary yields true.
        /// </summary>
        public bool IsAllWriteable()
        {
            foreach (KeyValuePair<string, NewGroupAccess> pair in GroupAccessDict)
                if (MyStaticElements.ContainsKey("group.access." + pair.Key) && pair.Value.NewPermissions != AccessType.ReadWrite)
                    return false;
            return true;
        }
        /// <summary>
        /// Fetches every static element, then adds group.access.sub_device.{GroupIndex} only when
        /// MyslaveAccess differs from MyOldslaveAccess.
        /// </summary>
        public override void GetStaticValues(KavSet data, bool FetchAll)
        {
            foreach (KeyValuePair<string, UserElement> pair in MyStaticElements)
                pair.Value.Fetch(data, FetchAll);

            if (MyslaveAccess != MyOldslaveAccess)
                data.Set(String.Format("group.access.sub_device.{0}", GroupIndex), MyslaveAccess);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Labels take the stretchable first column and radio lists a fixed 159-pixel second
        /// column. AutoSize lets the panel and the control grow as the constructor adds rows.
        /// </summary>
        private void InitializeComponent()
        {
            this.AccessPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // AccessPanel
            // 
            this.AccessPanel.AutoSize = true;
            this.AccessPanel.ColumnCount = 2;
            this.AccessPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.AccessPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 159F));
            this.AccessPanel.Location = new System.Drawing.Point(6, 0);
            this.AccessPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.AccessPanel.Name = "AccessPanel";
            this.AccessPanel.RowCount = 3;
            this.AccessPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.AccessPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.AccessPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.AccessPanel.Size = new System.Drawing.Size(300, 41);
            this.AccessPanel.TabIndex = 4;
            // 
            // AccessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.AccessPanel);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "AccessControl";
            this.Size = new System.Drawing.Size(308, 43);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
