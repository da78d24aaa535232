/*
 * Shows a list of configuration changes, in one of two modes. The public ShowChanges takes change
 * descriptions that were already computed. It offers Accept, Cancel, a Report button and an
 * optional network-settings toggle, and it may enter supervisor mode. The internal ShowChanges
 * computes the descriptions itself and shows them read-only with a Close button. ShowChanges must
 * run first because it stores the configs that GetChangedConfig, updateList and the report read.
 * The list, the checkbox and supervisor mode together decide which keys GetChangedConfig returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solrenor.Config;
using System.Windows.Forms;
using Comms;
using ApplicationBranding;
using ValvaVia;

namespace Solrenor.Windows
{
    internal class ChangeWindow : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        public Button bAccept;
        public Button bCancel;
        private Button bReport;
        private FlowLayoutPanel flTags;
        private CheckBox cbNetworkSettings;
        private Solrenor.Controls.ChangeList lvChanges;

        /// <summary>
        /// This is only assigned by the internal ShowChanges, and only when the argument is not
        /// null.
        /// </summary>
        ObjectMetadata metaData;
        public KAV.AdvancedConfig.ProxyData ProxyInfo { get; set; }

        /// <summary>
        /// Set by the public ShowChanges: in supervisor mode it is the whole loaded config,
        /// otherwise the changed config passed in. GetChangedConfig filters it.
        /// </summary>
        KAV.KavSet changedConfig;
        KAV.KavSet baseConfig;
        KAV.KavSet loadedConfig;

        List<ConfigTranslator.ChangeDescription> changeDescriptions;
        bool supervisor;
        public int networkObjects;

        /// <summary>
        /// Identity and version keys that GetChangedConfig always drops, so they are never written
        /// back.
        /// </summary>
        static readonly string[] excludeKeys = new[] { "user.own.name", "change.username", "system.username", "system.serial_number",
            "system.product_code", "system.model", "system.version" };

        internal ChangeWindow()
        {
            InitializeComponent();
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
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.bAccept = new Button();
            this.bCancel = new Button();
            this.bReport = new Button();
            this.flTags = new FlowLayoutPanel();
            this.cbNetworkSettings = new CheckBox();
            this.lvChanges = new Solrenor.Controls.ChangeList();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.flTags, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.cbNetworkSettings, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lvChanges, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(638, 431);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.bAccept);
            this.flowLayoutPanel1.Controls.Add(this.bCancel);
            this.flowLayoutPanel1.Controls.Add(this.bReport);
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(416, 392);
            this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(219, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.tableLayoutPanel1.SetRowSpan(this.flowLayoutPanel1, 2);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(219, 31);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // bAccept
            // 
            this.bAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bAccept.BackColor = System.Drawing.Color.DimGray;
            this.bAccept.DialogResult = DialogResult.OK;
            this.bAccept.FlatStyle = FlatStyle.Popup;
            this.bAccept.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAccept.ForeColor = System.Drawing.Color.White;
            this.bAccept.Location = new System.Drawing.Point(149, 3);
            this.bAccept.Name = "bAccept";
            this.bAccept.Size = new System.Drawing.Size(67, 25);
            this.bAccept.TabIndex = 1;
            this.bAccept.Text = "Accept";
            this.bAccept.UseVisualStyleBackColor = false;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.BackColor = System.Drawing.Color.DimGray;
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.FlatStyle = FlatStyle.Popup;
            this.bCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCancel.ForeColor = System.Drawing.Color.White;
            this.bCancel.Location = new System.Drawing.Point(76, 3);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(67, 25);
            this.bCancel.TabIndex = 3;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = false;
            // 
            // bReport
            // 
            this.bReport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bReport.BackColor = System.Drawing.Color.DimGray;
            this.bReport.FlatStyle = FlatStyle.Popup;
            this.bReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReport.ForeColor = System.Drawing.Color.White;
            this.bReport.Location = new System.Drawing.Point(3, 3);
            this.bReport.Name = "bReport";
            this.bReport.Size = new System.Drawing.Size(67, 25);
            this.bReport.TabIndex = 2;
            this.bReport.Text = "Report";
            this.bReport.UseVisualStyleBackColor = false;
            this.bReport.Click += new EventHandler(this.bReport_Click);
            // 
            // flTags
            // 
            this.flTags.Dock = DockStyle.Fill;
            this.flTags.Location = new System.Drawing.Point(0, 408);
            this.flTags.Margin = new Padding(0);
            this.flTags.Name = "flTags";
            this.flTags.Size = new System.Drawing.Size(413, 23);
            this.flTags.TabIndex = 4;
            // 
            // cbNetworkSettings
            // 
            this.cbNetworkSettings.AutoSize = true;
            this.cbNetworkSettings.Location = new System.Drawing.Point(6, 390);
            this.cbNetworkSettings.Margin = new Padding(6, 1, 3, 1);
            this.cbNetworkSettings.Name = "cbNetworkSettings";
            this.cbNetworkSettings.Size = new System.Drawing.Size(158, 17);
            this.cbNetworkSettings.TabIndex = 5;
            this.cbNetworkSettings.Text = "Load basic network settings";
            this.cbNetworkSettings.UseVisualStyleBackColor = true;
            this.cbNetworkSettings.CheckedChanged += new EventHandler(this.cbNetworkSettings_CheckedChanged);
            // 
            // lvChanges
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.lvChanges, 2);
            this.lvChanges.Dock = DockStyle.Fill;
            this.lvChanges.Location = new System.Drawing.Point(3, 3);
            this.lvChanges.Name = "lvChanges";
            this.lvChanges.Size = new System.Drawing.Size(632, 383);
            this.lvChanges.TabIndex = 6;
            this.lvChanges.UseCompatibleStateImageBehavior = false;
            this.lvChanges.View = View.Details;
            // 
            // ChangeWindow
            // 
            this.AcceptButton = this.bAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(638, 431);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ChangeWindow";
            this.Text = "ChangeWindow";
            this.Load += new EventHandler(this.ChangeListTab_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds a new KavSet with only the keys that pass the filters. For example, system.model
        /// is dropped every time. Keys that ObjectName.HasPrefix matches for "eth" and "ipv4" are
        /// kept only while the network box is checked.
        /// </summary>
        public KAV.KavSet GetChangedConfig()
        {
            var list = changedConfig.Keys.ToList();

            list.RemoveAll(x => excludeKeys.Contains(x));

            if (!cbNetworkSettings.Checked)
            {
                list.RemoveAll(x => new ObjectName(x).HasPrefix("eth", "ipv4"));
            }

            KAV.KavSet c = new KAV.KavSet();
            c.Set(changedConfig, list);

            return c;
        }

        /// <summary>
        /// Supervisor mode needs both the supervisor argument and proxy data that is valid and
        /// verifies against the loaded config. Any failure drops ProxyInfo, and a failed verify
        /// also shows a red "Bad proxy data." tag.
        /// </summary>
        public void ShowChanges(KAV.KavSet baseConfig, KAV.KavSet loadedConfig, KAV.KavSet changedConfig, List<ConfigTranslator.ChangeDescription> changeDescriptions, bool supervisor)
        {
            this.supervisor = supervisor;

            this.changeDescriptions = changeDescriptions;
            this.baseConfig = baseConfig;
            this.loadedConfig = loadedConfig;

            if (ProxyInfo != null && !ProxyInfo.Valid) ProxyInfo = null;

            if (ProxyInfo != null && !ProxyInfo.verify(loadedConfig))
            {
                Label l2 = new Label();
                l2.Margin = new Padding(3, 1, 3, 1);
                l2.AutoSize = true;
                l2.Text = "Bad proxy data.";
                l2.ForeColor = System.Drawing.Color.Red;
                flTags.Controls.Add(l2);
                ProxyInfo = null;
            }

            if (ProxyInfo == null)
            {
                this.supervisor = false;
            }

            if (!this.supervisor)
            {
                // In normal mode, when no description has state OK, Accept is disabled and greyed
                // out because there is nothing to apply.
                if (changeDescriptions.Count(x => x.state == ConfigTranslator.ChangeState.OK) == 0)
                {
                    Label l2 = new Label();
                    l2.Margin = new Padding(3, 1, 3, 1);
                    l2.AutoSize = true;
                    l2.Text = "No actionable changes present.";
                    l2.ForeColor = System.Drawing.Color.Red;
                    flTags.Controls.Add(l2);
                    bAccept.Enabled = false;
                    bAccept.BackColor = System.Drawing.Color.LightGray;
                }
            }

            if (this.supervisor)
            {
                // In supervisor mode the whole loaded config is used, not just the changes.
                this.changedConfig = loadedConfig;
                Label l2 = new Label();
                l2.Margin = new Padding(3, 1, 3, 1);
                l2.AutoSize = true;
                l2.Text = "Supervisor Mode";
                flTags.Controls.Add(l2);
            }
            else
            {
                this.changedConfig = changedConfig;
            }

            KAV.KavElement user;
            // user.own.name is preferred over system.username for the "Stored By" tag.
            if (loadedConfig.TryGetValue("user.own.name", out user) || loadedConfig.TryGetValue("system.username", out user))
            {
                Label l = new Label();
                l.AutoSize = true;
                l.Text = string.Format("Stored By: {0}", user.String);
                l.Margin = new Padding(3, 1, 3, 1);
                flTags.Controls.Add(l);
            }
            updateList();
        }

        /// <summary>
        /// This mode is read-only: Cancel, Report and the network box are hidden, and Accept
        /// becomes Close. A null baseConfig or metaData leaves the stored field as it was.
        /// </summary>
        internal void ShowChanges(KAV.KavSet baseConfig, ObjectMetadata metaData, KAV.KavSet changes, bool all)
        {
            if (baseConfig != null)
            {
                this.baseConfig = baseConfig;
            }

            if (metaData != null)
            {
                this.metaData = metaData;
            }

            bCancel.Visible = false;
            bReport.Visible = false;
            cbNetworkSettings.Visible = false;

            bAccept.Text = "Close";

            if (changes != null)
            {
                KAV.KavSet config;
                ConfigTranslator t = new ConfigTranslator(metaData, Program.ObjectFormatters());
                List<ConfigTranslator.ChangeDescription> changes2 = t.interpret_changes(baseConfig, changes, out config, all);

                // The descriptions are grouped before the list shows them.
                t.groupChanges(changes2);

                // update takes this flag by reference, but the result is not used in this mode.
                bool forceEnable1 = true;
                lvChanges.update(changes2, all, ref forceEnable1);
            }
            else
            {
                // With no changes, the list is emptied rather than left showing earlier rows.
                lvChanges.Items.Clear();
            }
        }

        /// <summary>
        /// forceEnable starts as the checkbox state, and ChangeList.update may change it by
        /// reference. If supervisor mode is on or the flag comes back false, the box is locked.
        /// Setting Checked can raise CheckedChanged and call this method again. On that second pass
        /// the value is already set, so no further event follows.
        /// </summary>
        void updateList()
        {
            bool forceEnable = cbNetworkSettings.Checked;
            lvChanges.update(changeDescriptions, supervisor, ref forceEnable);
            if (supervisor || !forceEnable)
            {
                cbNetworkSettings.Enabled = false;
                // In supervisor mode the box is forced checked, so GetChangedConfig keeps the
                // network keys.
                cbNetworkSettings.Checked = supervisor;
            }
        }

        // Reports are a list of descriptive labels and values
        private void bReport_Click(object sender, EventArgs e)
        {
            // The unit name falls back to "Clock" when system.unitname is missing or empty.
            string name = "";
            KAV.KavElement oldname;
            if (baseConfig.TryGetValue("system.unitname", out oldname))
            {
                name = oldname.String;
            }
            if (name == "")
            {
                name = "Clock";
            }

            PrintSections sections = new PrintSections();

            sections.Add(PrintHeader(name));

            List<KeyValuePair<string, string>> elements = new List<KeyValuePair<string, string>>();

            {
                foreach (ListViewItem lvi in lvChanges.Items)
                {
                    // Each list item's Tag holds its ChangeState. Headings get an empty value.
                    // Other rows are included only if they are OK, or in supervisor mode. Their
                    // value is "old → new" built from subitems 1 and 2, so "A", "x", "y" becomes
                    // "x → y".
                    ConfigTranslator.ChangeState s = (ConfigTranslator.ChangeState)lvi.Tag;
                    if (s == ConfigTranslator.ChangeState.HEADING)
                    {
                        elements.Add(new KeyValuePair<string, string>(lvi.SubItems[0].Text, ""));
                    }
                    else if (supervisor || (s == ConfigTranslator.ChangeState.OK))
                    {
                        elements.Add(new KeyValuePair<string, string>(lvi.SubItems[0].Text,
                            string.Format("{0} → {1}", lvi.SubItems[1].Text, lvi.SubItems[2].Text)));
                    }
                }

                // An empty change section would print a bare heading, so a placeholder row is
                // added.
                if (elements.Count == 0)
                {
                    elements.Add(new KeyValuePair<string, string>("No actionable changes present.", null));
                }

                sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>("Changes", elements));

                PrintConfig report = new PrintConfig(sections, baseConfig, null);
                report.ConfigureAndPrint(this);
            }
        }

        /// <summary>
        /// Only keys that are present add a row, except the tool version and print time, which are
        /// always added. "Changes implemented by" prefers system.username over user.own.name, the
        /// opposite order from ShowChanges. The serial number prefers system.clock_serial_number.
        /// </summary>
        KeyValuePair<string, List<KeyValuePair<string, string>>> PrintHeader(string name)
        {
            List<KeyValuePair<string, string>> elements = new List<KeyValuePair<string, string>>();

            KAV.KavElement user;
            if (baseConfig.TryGetValue("user.own.name", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Changes actioned by", user.String));
            }

            if (loadedConfig.TryGetValue("system.username", out user) || loadedConfig.TryGetValue("user.own.name", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Changes implemented by", user.String));
            }

            // The row shows the name argument, which may be "Clock" when the stored unit name is
            // empty.
            if (baseConfig.TryGetValue("system.unitname", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Clock name", name));
            }

            if (baseConfig.TryGetValue("system.model", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Clock type", user.String));
            }

            if (baseConfig.TryGetValue("system.product_code", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Product code", user.String));
            }

            elements.Add(new KeyValuePair<string, string>("Configuration tool version", Application.ProductVersion));

            if (baseConfig.TryGetValue("system.version", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Firmware version", user.String));
            }

            if (baseConfig.TryGetValue("system.clock_serial_number", out user) ||
                baseConfig.TryGetValue("system.serial_number", out user))
            {
                elements.Add(new KeyValuePair<string, string>("Unit serial number", user.String));
            }

            elements.Add(new KeyValuePair<string, string>("Report printed", DateTime.Now.ToString()));
            return new KeyValuePair<string, List<KeyValuePair<string, string>>>("Clock Configuration Change Report", elements);
        }

        /// <summary>
        /// Runs on Load, after ShowChanges may have disabled Accept. Enabled buttons get the brand
        /// color and disabled ones light gray.
        /// </summary>
        private void ChangeListTab_Load(object sender, EventArgs e)
        {
            bAccept.BackColor = bAccept.Enabled ? Branding.ColorBrand : System.Drawing.Color.LightGray;
            bCancel.BackColor = bCancel.Enabled ? Branding.ColorBrand : System.Drawing.Color.LightGray;
            bReport.BackColor = bReport.Enabled ? Branding.ColorBrand : System.Drawing.Color.LightGray;
        }

        /// <summary>
        /// Re-running updateList lets ChangeList.update apply the new checkbox state.
        /// </summary>
        private void cbNetworkSettings_CheckedChanged(object sender, EventArgs e)
        {
            updateList();
        }
    }
}
