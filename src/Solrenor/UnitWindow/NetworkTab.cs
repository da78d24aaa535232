using Comms;
using KAV;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Solrenor.ProductCodes;


namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The network tab handles the Network Basic View information, it encompasses all the
    /// network information and when visable, shows the network tab.
    /// </summary>
    internal class NetworkTab : UserTabControl
    {
        #region Windows Forms Designer generated code


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.CheckBox cbAdvanced;
        private System.Windows.Forms.TabControl tcTabs;
        private System.Windows.Forms.GroupBox gbNetworkInfo;
        private System.Windows.Forms.TreeView tvSummary;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cbIndependentSlaves;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbIndependentSlaves = new System.Windows.Forms.CheckBox();
            this.cbAdvanced = new System.Windows.Forms.CheckBox();
            this.gbNetworkInfo = new System.Windows.Forms.GroupBox();
            this.tvSummary = new System.Windows.Forms.TreeView();
            this.tcTabs = new System.Windows.Forms.TabControl();
            this.groupBox1.SuspendLayout();
            this.gbNetworkInfo.SuspendLayout();
            this.SuspendLayout();
            this.groupBox1.Controls.Add(this.cbIndependentSlaves);
            this.groupBox1.Controls.Add(this.cbAdvanced);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(626, 35);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.cbIndependentSlaves.AutoSize = true;
            this.cbIndependentSlaves.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbIndependentSlaves.Location = new System.Drawing.Point(39, 11);
            this.cbIndependentSlaves.Name = "cbIndependentSlaves";
            this.cbIndependentSlaves.Size = new System.Drawing.Size(175, 17);
            this.cbIndependentSlaves.TabIndex = 2;
            this.cbIndependentSlaves.Text = "Independent Ethernet port sync";
            this.cbIndependentSlaves.UseVisualStyleBackColor = true;
            this.cbIndependentSlaves.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            this.cbAdvanced.AutoSize = true;
            this.cbAdvanced.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbAdvanced.Location = new System.Drawing.Point(500, 11);
            this.cbAdvanced.Name = "cbAdvanced";
            this.cbAdvanced.Size = new System.Drawing.Size(114, 17);
            this.cbAdvanced.TabIndex = 1;
            this.cbAdvanced.Text = "Advanced Options";
            this.cbAdvanced.UseVisualStyleBackColor = true;
            this.cbAdvanced.CheckedChanged += new System.EventHandler(this.cbAdvanced_CheckedChanged);
            this.gbNetworkInfo.Controls.Add(this.tvSummary);
            this.gbNetworkInfo.Location = new System.Drawing.Point(3, 41);
            this.gbNetworkInfo.Name = "gbNetworkInfo";
            this.gbNetworkInfo.Size = new System.Drawing.Size(214, 406);
            this.gbNetworkInfo.TabIndex = 6;
            this.gbNetworkInfo.TabStop = false;
            this.gbNetworkInfo.Text = "Network Information";
            this.tvSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSummary.Indent = 15;
            this.tvSummary.Location = new System.Drawing.Point(3, 16);
            this.tvSummary.Name = "tvSummary";
            this.tvSummary.ShowRootLines = false;
            this.tvSummary.Size = new System.Drawing.Size(208, 387);
            this.tvSummary.TabIndex = 0;
            this.tvSummary.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvSummary_BeforeSelect);
            this.tvSummary.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSummary_AfterSelect);
            this.tcTabs.Location = new System.Drawing.Point(223, 41);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.Size = new System.Drawing.Size(406, 406);
            this.tcTabs.TabIndex = 2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbNetworkInfo);
            this.Controls.Add(this.tcTabs);
            this.Name = "NetworkTab";
            this.Size = new System.Drawing.Size(632, 450);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbNetworkInfo.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private string MyCanBeVisableString;
        private string unitName;
        private List<UserTabGroup> AllTabGroups;
        private UserTabGroup CurrentGroup;
        private bool ntpEnable;
        private bool ptpEnable;

        /// <summary>
        /// The objects that decide if this tab can be visable, joined with those of every network panel.
        /// </summary>
        internal override string CanBeVisableString
        {
            get
            {
                // Built once and cached; panels added to the groups later are not picked up.
                if (MyCanBeVisableString == null)
                {
                    string[] objects = new string[] { "ntp.enable", "ptp.enable", "subscription.type.1", "ntp.peer.ipv4.address" };
                    foreach (UserTabGroup group in AllTabGroups)
                    {
                        foreach (UserTabControl panel in group.Controls)
                        {
                            if (panel.CanBeVisableString != null)
                            {
                                // Union drops duplicates, so objects shared by several panels
                                // appear once.
                                objects = objects.Union(panel.CanBeVisableString.Split(',')).ToArray();
                            }
                        }
                    }

                    StringBuilder builder = new StringBuilder();
                    // Joined in reverse order of collection into a comma-separated list.
                    for (int inc = objects.Length - 1; inc >= 0; inc--)
                    {
                        builder.Append(objects[inc]);
                        if (inc > 0)
                        {
                            builder.Append(",");
                        }
                    }
                    MyCanBeVisableString = builder.ToString();
                }
                return MyCanBeVisableString;
            }
        }

        /// <summary>
        /// The objects shown for each network port in the summary view.
        /// </summary>
        internal string[] MytvVariableName
        {
            get
            {
                return new string[] { "ipv4.current.address", "ipv4.current.mask", "system.mac_address", "system.serial_number", "system.sub_device_index" };
            }
        }

        /// <summary>
        /// The labels shown for each network port object in the summary view.
        /// </summary>
        internal string[] MytvShortName
        {
            get
            {
                return new string[] { "IP Address", "Netmask", "MAC", "Serial Number", "Port Index" };
            }
        }

        private List<NodeInfo> ActiveNodes = new List<NodeInfo>();
    
        public NetworkTab(string name, KavSet config, UserTabControl.HasChanged changed)
            : base(config)
        {

            InitializeComponent();

            this.MyName = name;
            this.MyChangeFunct = changed;
            // Group name objects are kept out of printed output.
            this.PrintExclude.Add("group.name.");

            // Create groups
            SpecificProduct prod = SpecificProduct.GetProductInfo(config);
            this.AllTabGroups = prod.Get_Networks(changed, config);

            if (this.AllTabGroups.Count > 0)
            {
                this.CurrentGroup = this.AllTabGroups[0];
            }

            //Add a section to the network summary view for each network port.
            string[] varNames = new string[MytvVariableName.Length * this.AllTabGroups.Count + 1];
            string[] shortNames = new string[MytvShortName.Length * this.AllTabGroups.Count + 1];

            //Add system name, because I don't know of a better way to do it.
            varNames[0] = "system.unitname";
            shortNames[0] = "Unit Name";

            for (int i = 0; i < this.AllTabGroups.Count; i++)
            {
                // Each port's block starts at i × 5 + 1, after the shared unit name at slot 0.
                this.MytvVariableName.CopyTo(varNames, i * MytvVariableName.Length + 1);
                this.MytvShortName.CopyTo(shortNames, i * MytvShortName.Length + 1);

                //Add all the tabs from our network tab groups to our list of packages.
                foreach(UserTabControl panel in this.AllTabGroups[i].Controls)
                {
                    this.MySubTabs.Add(panel);
                }

                //Foreach network after zero, set the indexed network variable to the right value, so the network summary will show right.
                if (i > 0)
                {
                    ObjectName network_obj = new ObjectName();
                    network_obj.SubDeviceIndex = i;
                    for (int inc = 0; inc < MytvVariableName.Length; inc++)
                    {
                        network_obj.WithIndex = varNames[i * MytvVariableName.Length + inc + 1];
                        varNames[i * MytvVariableName.Length + inc + 1] = network_obj.Full;
                    }
                }

                //We have to turn on the PTP and NTP checkboxes if the advanced options are selected.
                UserTabControl PTPControl = AllTabGroups[i].Find("PTP");
                if (PTPControl != null)
                {
                    PTPControl.MyEnableCheck = new EnableCheck(this.enablePTPAdvanced);
                }
                UserTabControl NTPControl = AllTabGroups[i].Find("NTP");
                if (NTPControl != null)
                {
                    // Both the PTP and the NTP page use the same callback, which refreshes every
                    // advanced panel.
                    NTPControl.MyEnableCheck = new EnableCheck(this.enablePTPAdvanced);
                }
            }

            if (this.AllTabGroups.Count > 0)
            {
                //Create custom treeview to show network ports connected
                MyDynamicElements.Add(
                    "tvSummary",
                    new UserElement(
                        new NewDispatcher(SetSummary),
                        UserElement.pollSpeed.Slow,
                        varNames,
                        shortNames,
                        new Control[] { tvSummary }));
            }


            //Set these invisable.  The objects before are enabled, but the device ignores the setting.
            this.cbIndependentSlaves.Visible = false;

            this.SetAccessRights();
            this.CheckFieldAvailability(false);
        }

        /// <summary>
        /// Rebuild the network summary tree from the collected port information.
        /// </summary>
        /// <param name="tree">The tree to fill.</param>
        private void RebuildSummary(TreeView tree)
        {
            tree.SuspendLayout();

            if (tree.Nodes.Count == 0)
            {
                tree.Nodes.Add(unitName);
            }
            else
            {
                tree.Nodes[0].Text = unitName;
            }

            TreeNode firstPort = null;
            int index = 0;
            foreach (NodeInfo node in ActiveNodes)
            {
                bool fitted;
                string portName;

                // A default name by list position, replaced below when the port reports its own
                // sub-device index.
                if (index == 0)
                {
                    portName = "ADMIN/ETH1";
                }
                else
                {
                    portName = string.Format("ETH{0}", index + 1);
                }

                if (node.variables.ContainsKey("system.sub_device_index") && node.variables["system.sub_device_index"] != "")
                {
                    // The sub-device index is zero-based while port names are one-based, so index
                    // 0 is named "ADMIN/ETH1".
                    int port = Convert.ToInt32(node.variables["system.sub_device_index"]) + 1;
                    if (port == 1)
                    {
                        portName = "ADMIN/ETH1";
                    }
                    else
                    {
                        portName = string.Format("ETH{0}", port);
                    }
                }

                // A port counts as fitted only if it reports a MAC address or a serial number.
                if ((node.variables.ContainsKey("system.mac_address") && node.variables["system.mac_address"] != "") ||
                    (node.variables.ContainsKey("system.serial_number") && node.variables["system.serial_number"] != ""))
                {
                    fitted = true;
                }
                else
                {
                    fitted = false;
                    portName += " [Not fitted]";
                }

                // Port nodes are keyed by list position, so repeated rebuilds update nodes in
                // place instead of adding duplicates.
                if (!tree.Nodes[0].Nodes.ContainsKey(index.ToString()))
                {
                    tree.Nodes[0].Nodes.Add(index.ToString(), portName);
                }

                TreeNode portNode = tree.Nodes[0].Nodes[index.ToString()];
                // The tag links the node to its network group; ports beyond the known groups get
                // no group and cannot switch pages.
                portNode.Tag = (index < AllTabGroups.Count ? AllTabGroups[index] : null);
                if (portNode.Text != portName)
                {
                    portNode.Text = portName;
                }

                if (fitted)
                {
                    for (int inc = 0; inc < MytvVariableName.Length; inc++)
                    {
                        string variable = MytvVariableName[inc];
                        // The sub-device index is used only for naming and is not shown as a child
                        // row.
                        if (node.variables.ContainsKey(variable) && variable != "system.sub_device_index")
                        {
                            string text = string.Format("{0}: {1}", MytvShortName[inc], node.variables[variable]);
                            if (portNode.Nodes.ContainsKey(variable))
                            {
                                portNode.Nodes[variable].Text = text;
                            }
                            else
                            {
                                portNode.Nodes.Add(variable, text);
                            }
                        }
                    }
                }

                if (firstPort == null)
                {
                    firstPort = portNode;
                }
                index++;
            }

            // The first port is selected and the tree expanded only when nothing is selected yet,
            // so a user's choice survives later rebuilds.
            if (tree.SelectedNode == null)
            {
                tree.SelectedNode = firstPort;
                tree.ExpandAll();
            }

            tree.ResumeLayout();
        }

        /// <summary>
        /// Collects the network port information from new data, and rebuilds the summary if anything changed.
        /// </summary>
        private void SetSummary(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            TreeView tree = (TreeView)me.Controls.First();
            bool changed = false;
            KavElement kv;

            if (NewData.TryGetValue("system.unitname", out kv) && kv.IsValid)
            {
                unitName = kv.String;
            }
            else if (unitName == null)
            {
                // Fallback unit name used until a valid one arrives; a name received earlier is
                // kept.
                unitName = "clock";
            }

            // At most ten ports are scanned; a port entry is created when any of its objects
            // appears in the new data.
            for (int port = 0; port < 10; port++)
            {
                foreach (string variable in MytvVariableName)
                {
                    if (NewData.TryGetValue(new ObjectName(variable, port).Full, out kv))
                    {
                        // Pads the list so that the index of ActiveNodes always matches the port
                        // number.
                        while (ActiveNodes.Count <= port)
                        {
                            ActiveNodes.Add(new NodeInfo());
                        }

                        if (kv.IsValid)
                        {
                            // Address and mask are formatted as IPv4 text; other values are
                            // upper-cased before storing.
                            if (variable.Contains("ipv4"))
                            {
                                if (ActiveNodes[port].set(variable, kv.IPv4.ToString()))
                                {
                                    changed = true;
                                }
                            }
                            else if (ActiveNodes[port].set(variable, kv.String.ToUpper()))
                            {
                                changed = true;
                            }
                        }
                    }
                }
            }

            if (changed)
            {
                // New data may come from a polling thread, so the tree is rebuilt on its own UI
                // thread.
                if (tree.InvokeRequired)
                {
                    tree.Invoke(new MethodInvoker(() => RebuildSummary(tree)));
                    return;
                }
                RebuildSummary(tree);
            }
        }

        /// <summary>
        /// Find a page of the current group by name.
        /// </summary>
        /// <param name="page">The name of the page.</param>
        /// <returns>The page, or null if it was not found.</returns>
        public UserTabControl GetPage(string page)
        {
            // Expects a current group; with no network groups CurrentGroup stays null.
            return CurrentGroup.Find(page);
        }

        /// <summary>
        /// Checks if a page is active, either enabled itself or belonging to an enabled NTP or PTP panel.
        /// </summary>
        public bool PageActive(UserTabControl page)
        {
            if (page.Enabled)
            {
                return true;
            }
            if (page.PanelName.Contains("NTP") && ntpEnable)
            {
                return true;
            }
            if (page.PanelName.Contains("PTP") && ptpEnable)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the current group by its name.
        /// </summary>
        /// <param name="newGroup">The string of the new group.</param>
        private void setCurrentGroup(string newGroup)
        {
            try
            {
                CurrentGroup = AllTabGroups.Find(x => x.ToString().Equals(newGroup));
            }
            catch { }
        }


        /// <summary>
        /// This function will allow us to say if we can set the advanced option text.
        /// because it relies on the NTP status to be correct at the time.
        /// If the NTP isn't correct, then right after setting the NTP value, the network tab
        /// forgets about the advanced view. -- This functon was added in to see if this can be called
        /// after setting the NTP, so we can source the NTP as correct.
        /// </summary>
        private void enablePTPAdvanced()
        {
            foreach (UserTabGroup group in AllTabGroups)
            {
                // Looks up the pages of the group being iterated, so each group follows its own
                // NTP and PTP state.
                UserTabControl PTPControl = group.Find("PTP");
                UserTabControl NTPControl = group.Find("NTP");


                foreach (UserTabControl panel in group.Controls)
                {
                    if (PTPControl != null)
                    {
                        switch (panel.PanelName)
                        {
                            //Tie advanced PTP & Master mode togther, so only
                            //If the advanced PTP value is on, and the PTP panel shows, then the advanced is on.
                            case "PTP Advanced":

                                // An advanced panel is on only when Advanced Options is ticked,
                                // the main page is shown and it reports itself enabled.
                                panel.Enabled = (cbAdvanced.Checked ? (PTPControl.Enabled ? PTPControl.isEnabled : false) : false);

                                break;
                            //Tie sntp with ntp status
                            case "SNTP Client":

                                // Depends on an NTP page existing in the same group whenever a
                                // PTP page does.
                                panel.Enabled = (cbAdvanced.Checked ? (NTPControl.Enabled ? NTPControl.isEnabled : false) : false);

                                break;
                            //Tie TLVS with ptp status
                            case "PTP TLVS":

                                panel.Enabled = (cbAdvanced.Checked ? (PTPControl.Enabled ? PTPControl.isEnabled : false) : false);

                                break;
                            default:

                                break;
                        }
                    }
                }
            }

            //We don't know when this function is called, so we should just update the display anyways,
            //in case the update to the state of the NTP and PTP controls change the tab visiblity.
            display();

        }


        /// <summary>
        /// Checks the tab page against the user group passwords to see if it can be displayed to the
        /// current user.
        /// </summary>
        /// <returns>true if this tab can be displayed to the user</returns>
        public override bool CanShow()
        {
            // Reset on every call so a panel that is no longer shown clears the NTP or PTP flag.
            ntpEnable = false;
            ptpEnable = false;
            bool enabledFound = false;

            if (AllTabGroups.Count == 0)
            {
                return base.CanShow();
            }

            foreach (UserTabGroup group in AllTabGroups)
            {
                foreach (UserTabControl panel in group.Controls)
                {
                    // Each panel's own access check decides whether it is enabled; display then
                    // shows only enabled pages.
                    panel.Enabled = panel.CanShow();
                    if (panel.Enabled)
                    {
                        if (panel.PanelName.Equals("ntp") || panel.PanelName.Equals("NTP"))
                        {
                            ntpEnable = panel.Enabled;
                        }
                        if (panel.PanelName.Equals("ptp") || panel.PanelName.Equals("PTP"))
                        {
                            ptpEnable = panel.Enabled;
                        }
                    }


                    if (panel.Enabled)
                    {
                        enabledFound = true;
                    }
                }
            }

            display();

            // The tab shows if any panel is allowed, even when its own access check fails.
            return (enabledFound || base.CanShow());
        }



        /// <summary>
        /// Sort the pages into something the user can actually use
        /// </summary>
        private void display()
        {
            UserTabControl page;

            /* Then we remove any tabs that are no longer enabled */
            List<TabPage> remove = new List<TabPage>();
            String selectString = "";

            // The selected tab's title is remembered so the same page can be reselected after the
            // tabs are rebuilt.
            if (tcTabs.TabPages.Count > 0)
            {
                selectString = tcTabs.SelectedTab.Text;
            }

            // Pages not belonging to the current group are removed first, so switching port drops
            // the previous port's pages.
            foreach (TabPage ppage in tcTabs.TabPages)
            {
                page = CurrentGroup.Controls.Find(x => x.MyTabPage == ppage);
                if ((page == null))
                {
                    remove.Add(ppage);
                }
            }
            foreach (TabPage ppage in remove)
            {
                tcTabs.TabPages.Remove(ppage);
            }

            int i = 0;
            bool addedTabPanel = false;
            foreach (UserTabControl panel in CurrentGroup.Controls)
            {

                if (panel.MyTabPage != null)
                {

                    if (panel.Enabled)
                    {
                        addedTabPanel = true;
                        
                        if (!tcTabs.TabPages.Contains(panel.MyTabPage))
                        {
                            // Inserted by position among enabled panels to keep the group's page
                            // order.
                            tcTabs.TabPages.Insert(i, panel.MyTabPage);
                        }
                        if (panel.MyTabPage.Text == selectString)
                        {
                            tcTabs.SelectedTab = panel.MyTabPage;
                        }
                        i++;
                    }
                    else if (tcTabs.TabPages.Contains(panel.MyTabPage))
                    {
                        tcTabs.TabPages.Remove(panel.MyTabPage);
                    }
                }
            }
            // The tab area is hidden when no page of the current group is enabled.
            tcTabs.Visible = addedTabPanel;
        }

        private void cbAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            //This doesn't set the MyAdvaced value, we track that internally.
            CheckBox cb = (CheckBox)sender;
            foreach (UserTabGroup group in AllTabGroups)
            {
                foreach (UserTabControl panel in group.Controls)
                {
                    // Every group is updated, not only the current one, so switching port keeps
                    // the advanced setting.
                    panel.AdvancedOptions(cb.Checked);
                }
            }


            if (CurrentGroup != null)
            {
                display();
            }
        }

        private void tvSummary_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeView tree = (TreeView)sender;
            UserTabGroup group = null;

            if (tree.SelectedNode != null)
            {
                tree.SelectedNode.BackColor = SystemColors.Highlight;
                tree.SelectedNode.ForeColor = SystemColors.HighlightText;
            }

            group = e.Node.Tag as UserTabGroup;

            if (group != null)
            {
                CurrentGroup = group;
                display();
            }
        }

        private void tvSummary_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            TreeView tree = (TreeView)sender;

            //Only the port nodes can be selected.
            if (e.Node.Level != 1)
            {
                e.Cancel = true;
            }
            else if (tree.SelectedNode != null)
            {
                tree.SelectedNode.BackColor = SystemColors.Window;
                tree.SelectedNode.ForeColor = SystemColors.WindowText;
            }

            // Clicking a detail row selects its port instead.
            if (e.Node.Level == 2)
            {
                tvSummary.SelectedNode = e.Node.Parent;
            }
        }

        private void CheckedChanged(object sender, EventArgs e)
        {
            /* Pass on the check change event */
            base.cbCheckedChanged(sender, e);
        }

    }
}
