using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using KAV;
using Solrenor.Controls;
using Solrenor.ProductCodes;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The Access Control tab: one AccessControl panel per group slot of the clock, the panel of
    /// the group picked in the list shown. Only named groups are listed.
    /// </summary>
    class AccessTabView : UserTabControl
    {
        private System.ComponentModel.IContainer components;
        private Dictionary<int, AccessControl> MyAccessControls = new Dictionary<int, AccessControl>();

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
                return this.name;
            }
        }

        /// <summary>
        /// Every "group.name.N" slot gets its panel, so the rights of a group named later in the
        /// User tab are already loaded.
        /// </summary>
        public AccessTabView(string name, KavSet config, HasChanged changed)
            : base(config)
        {
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;

            SpecificProduct product = SpecificProduct.GetProductInfo(config);
            // The slots are taken in index order. Each index must be unique, as Dictionary.Add
            // throws on a repeated key.
            foreach (int index in config.Keys.Where(x => x.StartsWith("group.name.")).Select(x => new Comms.ObjectName(x).ArrayIndex).OrderBy(x => x))
            {
                // The count is passed as a method, not a number, so each panel sees the number of
                // administrators across all groups at the time it asks.
                AccessControl access = new AccessControl("Access", config, product, changed, AdministratorCount, index);
                MyAccessControls.Add(index, access);
                MySubTabs.Add(access);
            }
            // Called only after all panels exist, since only indexes that have a panel are listed.
            UpdateAvailableGroups(config);
        }

        /// <summary>
        /// The groups whose panels give write access to every area.
        /// </summary>
        private int AdministratorCount()
        {
            // Recounted on each call, so it follows edits in any panel.
            return MyAccessControls.Values.Count(x => x.IsAllWriteable());
        }

        public override bool CanShow()
        {
            // The tab is shown if any group's panel can be shown.
            return MyAccessControls.Values.Any(x => x.CanShow());
        }

        /// <summary>
        /// Lists the named groups of config, keeping the group picked if it is still there.
        /// </summary>
        public void UpdateAvailableGroups(KavSet config)
        {
            // Taken before Items.Clear, which drops the selection.
            Group selected = cbGroups.SelectedItem as Group;
            List<Group> groups = new List<Group>();
            // Slots with an empty name stay unlisted, but their panels are kept.
            foreach (var item in config.Where(x => x.Key.StartsWith("group.name.") && x.Value.String.Length > 0))
            {
                int index = new Comms.ObjectName(item.Key).ArrayIndex;
                if (MyAccessControls.ContainsKey(index))
                    groups.Add(new Group(item.Value.String, index));
            }

            cbGroups.BeginUpdate();
            cbGroups.Items.Clear();
            cbGroups.Items.AddRange(groups.OrderBy(x => x.index).ToArray());
            cbGroups.EndUpdate();
            int pick = 0;
            if (selected != null)
                pick = Math.Max(0, cbGroups.Items.Cast<Group>().ToList().FindIndex(x => x.index == selected.index));
            if (cbGroups.Items.Count > 0)
                cbGroups.SelectedIndex = pick;
            else
                pAccess.Controls.Clear();
        }

        private void cbGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            Group group = cbGroups.SelectedItem as Group;
            // Controls.Clear does not dispose the panel, so it is reused the next time its group
            // is picked.
            pAccess.Controls.Clear();
            if (group != null)
                pAccess.Controls.Add(MyAccessControls[group.index]);
        }

        /// <summary>
        /// Clean up any resources being used.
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

        private void InitializeComponent()
        {
            this.lGroups = new System.Windows.Forms.Label();
            this.cbGroups = new System.Windows.Forms.ComboBox();
            this.pAccess = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lGroups
            // 
            this.lGroups.AutoSize = true;
            this.lGroups.Location = new System.Drawing.Point(9, 12);
            this.lGroups.Name = "lGroups";
            this.lGroups.Text = "Group";
            // 
            // cbGroups
            // 
            this.cbGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGroups.Location = new System.Drawing.Point(60, 9);
            this.cbGroups.Name = "cbGroups";
            this.cbGroups.Size = new System.Drawing.Size(200, 21);
            this.cbGroups.TabIndex = 0;
            this.cbGroups.SelectedIndexChanged += new System.EventHandler(this.cbGroups_SelectedIndexChanged);
            // 
            // pAccess
            // 
            this.pAccess.AutoScroll = true;
            this.pAccess.Location = new System.Drawing.Point(3, 40);
            this.pAccess.Name = "pAccess";
            this.pAccess.Size = new System.Drawing.Size(400, 340);
            this.pAccess.TabIndex = 1;
            // 
            // AccessTabView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lGroups);
            this.Controls.Add(this.cbGroups);
            this.Controls.Add(this.pAccess);
            this.Name = "AccessTabView";
            this.Size = new System.Drawing.Size(410, 390);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Label lGroups;
        private System.Windows.Forms.ComboBox cbGroups;
        private System.Windows.Forms.Panel pAccess;
    }
}
