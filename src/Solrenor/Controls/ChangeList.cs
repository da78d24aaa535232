using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Comms;
using Solrenor.Config;

namespace Solrenor.Controls
{
    /// <summary>
    /// The change window's list: one row per change (setting, current value, new value), with the
    /// row's ChangeState in its Tag. Headings are bold; rows that will not be applied are grey.
    /// </summary>
    class ChangeList : ListView
    {
        public ChangeList()
        {
            FullRowSelect = true;
            Columns.Add("Setting", 260);
            Columns.Add("Current Value", 170);
            Columns.Add("New Value", 170);
        }

        /// <summary>
        /// Shows the changes. With showAll every row is applied, so none is greyed; otherwise only
        /// OK rows are applied, and the basic network rows (eth and ipv4) only while forceEnable
        /// comes in true. forceEnable goes out true when there are network rows at all, which is
        /// when the choice to load them means anything.
        /// </summary>
        public void update(List<ConfigTranslator.ChangeDescription> changes, bool showAll, ref bool forceEnable)
        {
            bool loadNetwork = forceEnable;
            bool anyNetwork = false;

            BeginUpdate();
            Items.Clear();
            foreach (ConfigTranslator.ChangeDescription change in changes)
            {
                ListViewItem item = new ListViewItem(new string[] { change.friendlyName, change.oldValue ?? "", change.newValue ?? "" });
                item.Tag = change.state;
                if (change.state == ConfigTranslator.ChangeState.HEADING)
                {
                    item.Font = new Font(Font, FontStyle.Bold);
                }
                else
                {
                    bool network = change.objectName != null && new ObjectName(change.objectName).HasPrefix("eth", "ipv4");
                    anyNetwork |= network;
                    if (!showAll && (change.state != ConfigTranslator.ChangeState.OK || (network && !loadNetwork)))
                        item.ForeColor = SystemColors.GrayText;
                }
                Items.Add(item);
            }
            EndUpdate();

            forceEnable = anyNetwork;
        }
    }
}
