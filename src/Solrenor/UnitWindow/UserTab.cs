/*
 * Lets an operator edit user accounts, groups and the system password policy held in a KavSet
 * configuration. It works on two private copies of the relevant keys: a base snapshot and a
 * working copy, from which UserManager and PasswordPolicy are built. Each ValueChanged on the
 * working copy arms a short timer. The timer's tick diffs the two copies, keeps the added or
 * changed values, tells group-dependent tabs when group names changed, and reports to the main
 * window. The host reaches the data through a UserElement whose SetUsers callback reloads the
 * copies and rebuilds the tree, and whose GetUsers callback hands back either the whole working
 * copy or only the kept changes.
 */
namespace Solrenor.UnitWindow {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using KAV;
    using Solrenor.Config;
    using Solrenor.Config.View;
    using ValvaVia;
    
    /// <summary>
    /// Uses several members of the UserTabControl base, which receives the full configuration:
    /// MyName, MyChangeFunct, HelpSection, MyPrintExclude, MyStaticElements and FindTabs.
    /// </summary>
    internal class UserTab : UserTabControl {
        
        /// <summary>
        /// Holds the group and user model behind the tree. Deletes, moves and renames go through
        /// it, and the tree is patched only when the call returns 0 or the check passes, so the
        /// tree never shows a change the manager refused.
        /// </summary>
        UserManager userManager = new UserManager();
        /// <summary>
        /// Built over the working copy in the constructor. The system-policy controls read from it
        /// in updateSystemFields and write to it in their ValueChanged and CheckedChanged handlers.
        /// </summary>
        PasswordPolicy passwordPolicy;
        /// <summary>
        /// Names of the selected group and user, set by tvUser_AfterSelect and read by the field
        /// updaters and handlers. A null group hides the group box, and a null user hides the user
        /// box.
        /// </summary>
        string currentGroup, currentUser;
        /// <summary>
        /// True only while updateUserFields fills the user controls. During that time the user
        /// handlers return early, so loading a user does not write the same values straight back
        /// into it.
        /// </summary>
        bool userFieldInit = false;
        /// <summary>
        /// The same guard for the group controls, set around the writes in updateGroupFields.
        /// </summary>
        bool groupFieldInit = false;
        /// <summary>
        /// The same guard for the password-policy controls, set around the writes in
        /// updateSystemFields.
        /// </summary>
        bool systemFieldInit = false;

        /// <summary>
        /// One-shot timer that runs updateAddAvailability and a field refresh on a later tick after
        /// a label-edit delete, outside the edit event. Its tick handler disables it again.
        /// </summary>
        System.Windows.Forms.Timer updateTimer = new Timer();
        /// <summary>
        /// Gathers bursts of working-copy change events into one diff. Each change enables it with
        /// a 100 ms interval, and its tick handler turns it off before doing the work.
        /// </summary>
        System.Windows.Forms.Timer changeTimer = new Timer();

        /// <summary>
        /// localConfigBase is the snapshot as last loaded or applied, and localConfigNew is the
        /// copy that edits change. The difference between the two is what counts as unsaved.
        /// </summary>
        KavSet localConfigBase, localConfigNew;
        /// <summary>
        /// Added or changed values from the most recent diff, or null when the working copy matches
        /// the base. GetUsers returns it when not asked for everything.
        /// </summary>
        KavSet localConfigChanges = null;

        /// <summary>
        /// Cursor drawn from the dragged user's name. It is created in tvUser_ItemDrag, shown by
        /// the GiveFeedback handler, and disposed when the drop lands.
        /// </summary>
        Cursor dragCursor;

        /// <summary>
        /// Disposed in Dispose only when it is non-null.
        /// </summary>
        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.GroupBox gbSystem;
        System.Windows.Forms.GroupBox gbGroup;
        System.Windows.Forms.GroupBox gbUser;
        System.Windows.Forms.TreeView tvUser;
        System.Windows.Forms.Label lPasswordLength;
        System.Windows.Forms.Label lSessionTimeout;
        System.Windows.Forms.Button bDelUser;
        System.Windows.Forms.CheckBox cbTwoPasswords;
        System.Windows.Forms.NumericUpDown nudSessionTimeout;
        System.Windows.Forms.Label ln_of_four_a;
        System.Windows.Forms.NumericUpDown nudN_of_four;
        System.Windows.Forms.CheckBox cbUserMustChangePassword;
        System.Windows.Forms.ComboBox cbUserPrivProtocol;
        System.Windows.Forms.ComboBox cbUserAuthProtocol;
        System.Windows.Forms.Label label10;
        System.Windows.Forms.Label label13;
        System.Windows.Forms.CheckBox cbGroupIsSupervisor;
        System.Windows.Forms.NumericUpDown nudPasswordLength;
        System.Windows.Forms.CheckBox cbDontAllowUsername;
        System.Windows.Forms.Label ln_of_four_c;
        System.Windows.Forms.Label ln_of_four_b;
        System.Windows.Forms.Button bDelGroup;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.CheckBox btnPrivPass;
        System.Windows.Forms.CheckBox btnAuthPass;

        // CONSTRUCTOR
        public UserTab (string name, KavSet config, HasChanged changed) : base(config) {
            // Must run before anything else here, because the later lines and the handlers use the
            // controls it creates.
            InitializeComponent();
            this.MyName = name;
            this.MyChangeFunct = changed;
            HelpSection = "UserTab";

            // The tick handler disables the sender, so each Enabled = true gives exactly one run.
            updateTimer.Tick += updateTimer_Tick;
            // With a 1 ms interval the deferred refresh runs almost as soon as the current event
            // handler returns and messages are processed again.
            this.updateTimer.Interval = 1;

            this.MyPrintExclude.AddRange(new string[] { "user.spinlock", "user.admin." });

            // make our copy of the configuration containing just our variables
            List<string> ourVariables = new List<string> ();
            // The key lists depend on how many groups and users exist. For example, three
            // group.name.* keys give nGroups = 3, and GF.all is asked for the keys of three
            // groups.
            int nGroups = config.Keys.Count (x => x.StartsWith ("group.name."));
            int nUsers = config.Keys.Count (x => x.StartsWith ("user.name."));
            // Collects every key this tab owns: group keys, user keys and password-policy keys.
            // The same array becomes the UserElement's variable names below.
            ourVariables.AddRange (UserManager.GF.all (nGroups));
            ourVariables.AddRange (UserManager.UF.all (nUsers));
            ourVariables.AddRange (PasswordPolicy.F.all ());

            localConfigBase = new KavSet ();
            localConfigNew = new KavSet ();

            // The base copy takes the owned keys plus user.own.name and user.own.group from the
            // full configuration.
            localConfigBase.Set (config, ourVariables.Concat (new string[] { "user.own.name", "user.own.group" }));
            // The working copy copies exactly the base's keys, so both start equal and the first
            // diff finds nothing.
            localConfigNew.Set (config, localConfigBase.Keys);

            // Subscribing only after both copies are filled means the initial Set calls do not arm
            // the change timer.
            localConfigNew.ValueChanged += localConfigNew_Changed;

            // initialize our user-groups manager, and password policy object
            userManager.fromConfig (localConfigNew, true, false);
            // The policy object reads and writes the working copy, so policy edits show up in the
            // diff like any other change.
            passwordPolicy = new PasswordPolicy (localConfigNew);

            // install our custom element
            MyStaticElements.Add ("userData", new UserElement (SetUsers, GetUsers, ourVariables.ToArray(), null, null));

            // access rights
            SetAccessRights ();
            CheckFieldAvailability (false);

            // grey out the group and user policy areas if we don't have permission
            this.gbUser.Enabled = userManager.Access == KavElement.AccessType.ReadWrite;
            // Group and user editing needs ReadWrite on the manager. The system box is judged
            // separately: the full configuration is asked for its minimum access over all
            // password-policy keys, so that box is enabled only if the result is ReadWrite.
            this.gbGroup.Enabled = userManager.Access == KavElement.AccessType.ReadWrite;
            this.gbSystem.Enabled = config.MinimumAccess (PasswordPolicy.F.all()) == KavElement.AccessType.ReadWrite;
            
        }
        // Rebuild our tree.
        void RebuildTree () {
            // Groups map, sorted by name, to their users' names. Iterating this list fixes the
            // top-level order, with groups first and the group add node last.
            SortedList<string, List<string>> groups = userManager.getNames ();

            // tn receives the add nodes, and userNode receives each real user node.
            TreeNode tn, userNode;
            // These remember the nodes matching the selection saved before the rebuild, so it can
            // be restored after Clear.
            TreeNode previousUserNode = null, previousGroupNode = null;

            // BeginUpdate and EndUpdate bracket the whole rebuild, so the tree redraws once
            // instead of once per node.
            tvUser.BeginUpdate ();

            // Clearing may change the selection, but currentGroup and currentUser are fields and
            // survive it, which is why they can be matched below.
            tvUser.Nodes.Clear ();
            foreach (KeyValuePair<string, List<string>> g in groups) {
                // Group node keys are the bare group name. The Tag holds the same name, and a
                // string Tag is how the other methods tell real nodes from add nodes.
                TreeNode groupNode = tvUser.Nodes.Add (g.Key, g.Key);
                groupNode.Tag = g.Key;

                // Only the group name is compared, so the group node is found even if the selected
                // user no longer exists.
                if (g.Key == currentGroup)
                    previousGroupNode = groupNode;

                foreach (string u in g.Value) {
                    // User node keys join group and user with a colon, as in "admins:bob", and the
                    // Tag holds just the user name, which is what the manager is queried with.
                    userNode = groupNode.Nodes.Add (g.Key + ":" + u, u);
                    userNode.Tag = u;

                    // A matching user is preferred over a matching group when restoring the
                    // selection.
                    if (currentUser == u)
                        previousUserNode = userNode;
                }

                // Each group ends with an add node only while the manager allows another user. Add
                // nodes keep a null Tag, and every handler treats that as the marker.
                if (userManager.CanAddUser) {
                    // The group name in the key keeps the add nodes of different groups distinct.
                    tn = groupNode.Nodes.Add (g.Key + ":add..", "add..");
                    tn.NodeFont = new Font (tvUser.Font, FontStyle.Underline);
                }
            }
            // The top-level add node, for creating a group, is always appended after every group,
            // and updateAddAvailability depends on it being last.
            if (userManager.CanAddGroup) {
                tn = tvUser.Nodes.Add ("add..", "add..");
                tn.NodeFont = new Font (tvUser.Font, FontStyle.Underline);
            }

            // Expanding everything keeps every user and add node visible, so clicks and drops
            // always have a visible target.
            tvUser.ExpandAll ();

            // select our previous node.
            if (previousUserNode != null)
                tvUser.SelectedNode = previousUserNode;
            else if (previousGroupNode != null)
                tvUser.SelectedNode = previousGroupNode;

            // Setting SelectedNode above raises AfterSelect, which refreshes the group and user
            // boxes for the restored selection.
            tvUser.EndUpdate ();
        }
        /// <summary>
        /// Runs the debounced diff: it works out whether the working copy differs from the base,
        /// keeps those differences for GetUsers, notifies other tabs about group changes, and
        /// reports the changed state.
        /// </summary>
        void changeTimer_Ticked (object sender, EventArgs e) {
            // The check and immediate disable make the work run once per burst, even if the event
            // arrives again while the timer is already off.
            if (changeTimer.Enabled) {
                changeTimer.Enabled = false;

                // calculate the differences between the old and the new configurations.
                Tuple<KavSet, KavSet, KavSet> difference = this.localConfigBase.Difference (this.localConfigNew);
                // Only Item1 and Item3 of the difference count as a change. Item2 plays no part
                // here.
                bool changed = (difference.Item1.Count + difference.Item3.Count) > 0;
                // Stays false unless a group.name key is among the current or previous changes.
                bool groupsChanged = false;

                // Item3 is copied in before Item1.
                if (changed) {
                    // store the added or changed
                    localConfigChanges = new KavSet ();
                    localConfigChanges.Set (difference.Item3, false);
                    localConfigChanges.Set (difference.Item1, false);

                    // if our "set" changes contain any groups.. update our total element  list.
                    groupsChanged = localConfigChanges.Count (x => x.Key.StartsWith ("group.name.")) > 0;
                } else if (localConfigChanges != null) {

                    // When the working copy has returned to the base, the previous change set
                    // decides. Reverting a group rename therefore still tells the other tabs, and
                    // the stored changes are then cleared.
                    groupsChanged = localConfigChanges.Count (x => x.Key.StartsWith ("group.name.")) > 0;

                    // Clearing here means the next unchanged tick finds nothing and does not
                    // notify the other tabs again.
                    localConfigChanges = null;
                }

                // assuming we've had new groups or a change in the groups

                if (groupsChanged) {

                    // make anything that uses a group update

                    foreach (SNMPNewTab snmpView in FindTabs<SNMPNewTab> (null)) {
                        // Every SNMPNewTab, SNMPTab and AccessTabView found gets the full working
                        // copy, not just the changes, so it can rebuild its group choices.
                        snmpView.UpdateAvailableGroups (localConfigNew);
                    }
                    foreach (SNMPTab snmpView in FindTabs<SNMPTab> (null)) {
                        snmpView.UpdateAvailableGroups (localConfigNew);
                    }

                    foreach (AccessTabView access in FindTabs<AccessTabView> (null)) {
                        access.UpdateAvailableGroups (localConfigNew);
                    }
                }

                // inform our main window that we've changed.
                this.MyChangeFunct ("User Data", false.ToString (), changed.ToString ());
            }
        }
        /// <summary>
        /// Raised for each value written to the working copy. It only arms the change timer, so a
        /// rename or delete that touches many keys still leads to one diff.
        /// </summary>
        void localConfigNew_Changed (object sender, KavSetChangeEventArgs e) {
            // fire off the changed event in a moment (once change activity has calmed down)
            changeTimer.Interval = 100;
            // The diff runs on the timer's tick, at least 100 ms later, on the UI thread.
            changeTimer.Enabled = true;
            // Attaches changeTimer_Ticked as the timer's tick handler.
            changeTimer.Tick += changeTimer_Ticked;
        }
        /// <summary>
        /// Called through the UserElement when the host supplies configuration. With UpdateOnly
        /// false the base snapshot is replaced too, so afterwards there is nothing unsaved. With
        /// UpdateOnly true only the working copy is reloaded, and the base stays as it was.
        /// </summary>
        public void SetUsers (UserElement me, KavSet NewData, bool UpdateOnly) {
            // Replacing the base only on a full load means an update-only call keeps the old base,
            // so later diffs still measure against it.
            if (!UpdateOnly) {
                
                // replace our base configuration with the new data.
                localConfigBase.Set (NewData, me.VariableNames);

            }

            // remove the transient admin data from our work-copy
            foreach (string s in localConfigNew.Keys.Where(x=>x.StartsWith("user.admin.")).ToList()) {
                // The ToList snapshot lets this loop remove keys without enumerating the
                // collection it changes. After this loop no user.admin. key remains unless the
                // reload below brings it back.
                localConfigNew.Remove (s);
            }

            // and reload the work-copy from the new configuration.
            localConfigNew.Set (NewData, me.VariableNames);
            // The manager is rebuilt from the reloaded working copy. Its second argument follows
            // the load kind, and its third argument is true here but false in the constructor.
            userManager.fromConfig (localConfigNew, !UpdateOnly, true);

            // The tree is rebuilt first so the selection is restored before the three field
            // updaters read currentGroup and currentUser.
            RebuildTree ();
            updateGroupFields ();
            updateUserFields ();
            updateSystemFields ();

            // inform our main window that we're unchanged.
            if (!UpdateOnly)
                this.MyChangeFunct("User Data", false.ToString (), false.ToString ());
        }
        // fetch our differences
        public void GetUsers (UserElement me, KavSet data, bool FetchAll) {
            // FetchAll returns every owned key from the working copy. Otherwise only the stored
            // added or changed values from the last diff are copied into data.
            if (FetchAll) {
                // grab the entire list of differences and return it.
                data.Set (localConfigNew, false);
            } else {
                // update our data with those variables which have changed.
                data.Set (this.localConfigChanges, false);
            }
        }

        // one password
        void cb2pass_CheckedChanged (object sender, EventArgs e) {
            // Ignored while updateSystemFields sets the checkbox from the policy.
            if (this.systemFieldInit)
                return;

            // The sender is the two-passwords checkbox, which is the only control wired to this
            // handler.
            CheckBox senderCheckbox = (CheckBox) sender;
            // Checked maps to a count of 2 and unchecked to a count of 1.
            this.passwordPolicy.PasswordCount = senderCheckbox.Checked ? 2 : 1;
            // The privacy password box shows only with two passwords and a privacy protocol other
            // than index 0. Index 0 is the "None" entry of the privacy list.
            this.btnPrivPass.Visible = this.passwordPolicy.PasswordCount ==2 && this.cbUserPrivProtocol.SelectedIndex != 0;

            // A null currentUser or an unknown name gives no user, and then only the policy and
            // the button visibility change.
            UserManager.User user = userManager.user (currentUser);
            // A forced change is pushed back onto the user, and the checkbox is locked so it
            // cannot be cleared.
            if (user != null) {
                // check to see whether it's ok to change our user's password change status
                if (user.PasswordChangeForced) {
                // reset just in case the user changed it...
                user.MustChangePassword = true;
                // The checkbox stays disabled for as long as the manager reports the change as
                // forced.
                cbUserMustChangePassword.Enabled = false;
                } else {
                // Unlocked when the change is not forced.
                cbUserMustChangePassword.Enabled = true;
                }
                // The checkbox is then set from the user object, so it shows what the user now
                // holds.
                cbUserMustChangePassword.Checked = user.MustChangePassword;
            }
        }
        void nudPasswordLength_ValueChanged (object sender, EventArgs e) {
            // Ignored while the policy is being loaded into the controls.
            if (this.systemFieldInit)
                return;

            // The designer limits this control to 3 through 20, so the policy only ever receives a
            // length in that range from here.
            this.passwordPolicy.MinimumLength = (int) nudPasswordLength.Value;
        }
        /// <summary>
        /// Writes the number of character groups required into the policy.
        /// </summary>
        void nudN_of_four_ValueChanged (object sender, EventArgs e) {
            // Skipped during updateSystemFields.
            if (this.systemFieldInit)
                return;
            
            // The control's range is 1 through 4, matching the four character groups named in the
            // labels.
            this.passwordPolicy.NOfFour = (int) nudN_of_four.Value;
        }

        /// <summary>
        /// Writes the username rule into the policy.
        /// </summary>
        void cbDontAllowUsername_CheckedChanged (object sender, EventArgs e) {
            // Skipped during updateSystemFields.
            if (this.systemFieldInit)
                return;
            this.passwordPolicy.CantContainUsername = cbDontAllowUsername.Checked;
        }

        /// <summary>
        /// Turns the new selection into currentGroup and currentUser, then refreshes both boxes.
        /// Code elsewhere calls this with the current or edited node to force that refresh.
        /// </summary>
        void tvUser_AfterSelect (object sender, TreeViewEventArgs e) {
            // A null node leaves the current names unchanged, but both boxes are still refreshed.
            if (e.Node != null) {
                // assuming this is not the "add.." node....
                if (e.Node.Tag is string) {
                    // Renaming is allowed only on real nodes, and only with ReadWrite access to
                    // the manager.
                    tvUser.LabelEdit = (userManager.Access == KavElement.AccessType.ReadWrite);
                    // Level 0 is a group node. Any deeper node is a user under the group held in
                    // its parent's Tag.
                    if (e.Node.Level == 0) { // group node
                        currentGroup = e.Node.Tag as string;
                        currentUser = null;
                    } else { // user node
                        // The parent's Tag supplies the group, so selecting a user also shows that
                        // user's group policy.
                        currentGroup = e.Node.Parent.Tag as string;
                        currentUser = e.Node.Tag as string;
                    }
                }
                else {
                    // Add nodes cannot be renamed, and no user is selected while one is
                    // highlighted.
                    tvUser.LabelEdit = false;
                    currentUser = null;
                    // The top-level add node belongs to no group. A group's own add node keeps
                    // that group selected, so its policy stays visible.
                    if (e.Node.Level == 0) {
                        currentGroup = null;
                    } else {
                        currentGroup = e.Node.Parent.Tag as string;
                    }
                }
            }

            // The group box must be refreshed before the user box, in this order.
            updateGroupFields ();
            updateUserFields ();
        }
        /// <summary>
        /// Starts dragging a user to another group. Only real user nodes that the manager says can
        /// be moved are dragged.
        /// </summary>
        void tvUser_ItemDrag (object sender, ItemDragEventArgs e) {

            // Without ReadWrite access no drag is started.
            if (userManager.Access != KavElement.AccessType.ReadWrite) 
                return;

            TreeNode node = e.Item as TreeNode;

            // Level 1 with a string Tag means a real user node, not a group's add node.
            if (node != null && node.Level == 1 && node.Tag is string && userManager.canMoveUser (node.Tag as string)) {
                // make our cursor

                using(Graphics g = this.CreateGraphics()) {
                    // The string is measured first so the bitmap is just large enough for the
                    // name.
                    SizeF sz = g.MeasureString (node.Tag as string, tvUser.Font);
                    // Ceiling rounds fractional sizes up, so a 52.3 by 15.6 measurement gives a 53
                    // by 16 bitmap and the text is not clipped.
                    using (Bitmap bmp = new Bitmap ((int)Math.Ceiling (sz.Width), (int)Math.Ceiling(sz.Height))) {
                        using (Graphics g2 = Graphics.FromImage (bmp)) {
                            // The name is drawn antialiased in black at the top-left corner of the
                            // bitmap.
                            g2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            g2.DrawString (node.Tag as string, tvUser.Font, Brushes.Black, 0, 0);
                        }
                        // The cursor is built from an icon handle taken from the bitmap. The
                        // bitmap itself is disposed when the using block ends.
                        dragCursor = new Cursor (bmp.GetHicon ());
                    }
                }
                // The drag is started from the tab itself, so the tab's GiveFeedback event applies
                // the custom cursor, and the drop lands on tvUser.
                DoDragDrop (node, DragDropEffects.Move);
            }
        }
        /// <summary>
        /// Any TreeNode payload is accepted as a move. Whether the move is allowed is decided on
        /// drop.
        /// </summary>
        void tvUser_DragEnter (object sender, DragEventArgs e) {
            // Other payloads show the no-drop effect.
            if (e.Data.GetDataPresent (typeof(TreeNode)))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Moves a dragged user into the group under the drop point, and moves its node there,
        /// before that group's add node.
        /// </summary>
        void tvUser_DragDrop (object sender, DragEventArgs e) {

            // The cursor is released first, so it is freed even when the drop is then refused.
            if (this.dragCursor != null) {
                this.dragCursor.Dispose ();
                this.dragCursor = null;
            }
            // The access check is repeated on drop.
            if (this.userManager.Access != KavElement.AccessType.ReadWrite) {
                return;
            }

            // Only TreeNode payloads are handled.
            if (e.Data.GetDataPresent (typeof(TreeNode))) {

                // find a handle on the node we're targetting

                Point localPoint = new Point (e.X, e.Y);
                // The drop coordinates are in screen space and must be converted before
                // hit-testing the tree.
                localPoint = tvUser.PointToClient (localPoint);

                // Returns null when the point is over empty space, and that case is rejected just
                // below.
                TreeNode targetNode = tvUser.GetNodeAt (localPoint);
                TreeNode dragNode = e.Data.GetData (typeof(TreeNode)) as TreeNode;

                // Dropping on empty space changes nothing.
                if (targetNode == null) {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                // if the target is a user, find its parent node and work with that

                if (targetNode.Level == 1)
                    targetNode = targetNode.Parent;

                // Dropping on a user means its group. The manager does the move, and a return of 0
                // is the only case in which the tree is changed.
                if (userManager.moveUser (dragNode.Tag as string, targetNode.Tag as string) == 0) {
                    tvUser.BeginUpdate ();
                    // The node is detached from its old group before being reattached.
                    dragNode.Parent.Nodes.Remove (dragNode);

                    // n is the index of the target's last child. The node is inserted before a
                    // trailing add node so the add node stays last. For example, with children a,
                    // b and add.., n is 2 and Nodes[2].Tag is null, so Insert(2) gives a, b,
                    // dragged, add..
                    int n = targetNode.Nodes.Count - 1;
                    if (n < 0 || targetNode.Nodes [n].Tag != null)
                        targetNode.Nodes.Add (dragNode);
                    else
                        targetNode.Nodes.Insert (targetNode.Nodes.Count - 1, dragNode);

                    // After the tree is patched, the boxes are refreshed for the current
                    // selection, because the dragged user's group may have changed.
                    tvUser.EndUpdate ();

                    // get the various field pages to update themselves cheaply
                    tvUser_AfterSelect (this, new TreeViewEventArgs(tvUser.SelectedNode));
                }
            } else {
                e.Effect = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Shows the name cursor while a drag from this tab is in progress, and the default cursors
        /// otherwise.
        /// </summary>
        private void UserTabII_GiveFeedback (object sender, GiveFeedbackEventArgs e) {
            if (dragCursor != null) {
                // Turning off the default cursors lets the cursor set on the next line stay.
                e.UseDefaultCursors = false;
                Cursor.Current = dragCursor;
            }
        }

        // apply group and account-availability changes immediately.
        void updateAddAvailability () {
            // The counts the manager allows can change after any add or delete. The add nodes are
            // brought in line without a full rebuild, so the selection and the expansion stay as
            // they are.
            bool canAddUsers = userManager.CanAddUser;
            bool canAddGroups = userManager.CanAddGroup;

            // unfortunately we have to operate from the bottom-up
            // to preserve visible sort order after the *Insert* function.

            // add the group add button to the back
            if (tvUser.Nodes [tvUser.Nodes.Count - 1].Tag == null) {
                // A null Tag on the last top-level node means the group add node is present. It is
                // removed only when no more groups may be added.
                if (!canAddGroups)
                    tvUser.Nodes.RemoveAt (tvUser.Nodes.Count - 1);
            } else if (canAddGroups) {
                // Appended so it stays last, after every group.
                TreeNode tn = tvUser.Nodes.Add ("add..", "add..");
                tn.NodeFont = new Font (tvUser.Font, FontStyle.Underline);
            }

            // adjust all the groups' user-adds
            if (!canAddUsers) {
                // The top-level add node has no children, so the Count check leaves it alone.
                foreach (TreeNode groupNodes in tvUser.Nodes) {
                    // Only a trailing add node, one with a null Tag, is removed. Real user nodes
                    // are never touched here.
                    if (groupNodes.Nodes.Count > 0 && groupNodes.Nodes [groupNodes.Nodes.Count - 1].Tag == null)
                        groupNodes.Nodes.RemoveAt (groupNodes.Nodes.Count - 1);
                }
            } else {
                foreach (TreeNode groupNodes in tvUser.Nodes) {
                    // Skips the top-level add node, which has a null Tag.
                    if (groupNodes.Tag != null) { // skip the group add node
                        // Adds an add node only where a group has no children or ends with a real
                        // user, so a group never gets two.
                        if (groupNodes.Nodes.Count == 0 || groupNodes.Nodes [groupNodes.Nodes.Count - 1].Tag != null) {
                            // Keys follow the same "group:add.." form that RebuildTree uses.
                            TreeNode tn = groupNodes.Nodes.Add (groupNodes.Tag as string + ":add..", "add..");
                            tn.NodeFont = new Font (tvUser.Font, FontStyle.Underline);
                        }
                    }
                }
            }
            // Expanding again makes newly added add nodes visible.
            tvUser.ExpandAll ();
        }

        /// <summary>
        /// The deferred step after a delete made during label editing.
        /// </summary>
        void updateTimer_Tick (object sender, EventArgs e) {
            // kill the timer
            Timer senderTimer = sender as Timer;
            // Disabling the timer first makes this a single run.
            senderTimer.Enabled = false;

            // modify the tree
            tvUser.BeginUpdate ();
            // The tree is changed inside BeginUpdate and EndUpdate so it redraws once.
            updateAddAvailability ();
            // The field refresh runs after EndUpdate, for whatever node is now selected.
            tvUser.EndUpdate ();
            // call the afterselect event
            tvUser_AfterSelect (this, new TreeViewEventArgs (tvUser.SelectedNode));
        }
        /// <summary>
        /// Commits or cancels an in-place rename. An empty label deletes the group or user instead.
        /// Every path that does not return early ends by cancelling the edit, so the displayed text
        /// goes back to the old name.
        /// </summary>
        void tvUser_AfterLabelEdit (object sender, NodeLabelEditEventArgs e) {
            // A null label means the edit ended without a new value. A null Tag means an add node,
            // and add nodes are never renamed.
            if (e.Label == null || e.Node.Tag == null)
                e.CancelEdit = true;

            if (e.CancelEdit)
                return;

            // user node
            if (e.Node.Level == 1) {
                // if there's no label.., delete the node
                if (e.Label == "") {
                    // The node is removed only if the manager deleted the user, indicated by a
                    // return of 0.
                    if (userManager.deleteUser (e.Node.Tag as string) == 0) {
                        // The add nodes and the boxes are refreshed on updateTimer's next tick,
                        // not inside this event.
                        e.Node.Parent.Nodes.Remove (e.Node);
                        updateTimer.Enabled = true;
                    }
                } else {
                    // check the name against the system,
                    UserManager.User user = userManager.user (e.Node.Tag as string);

                    // The manager decides whether the new name is acceptable. A refusal falls
                    // through to the cancel at the end.
                    if (userManager.canRenameUser (user, e.Label)) {
                        // modify the user accordingly
                        user.Name = e.Label;
                        // The Tag must follow the rename, because every later lookup by Tag uses
                        // the new name.
                        e.Node.Tag = user.Name;

                        // pass this down to the rest (in case we've just changed the username!)
                        tvUser_AfterSelect (this, new TreeViewEventArgs (e.Node));
                        
                        // Returning here skips the cancel, so the tree keeps the typed label.
                        return;
                    }
                }
            } 
            // group node
            else {
                // An empty label on a group node asks to delete the group.
                if (e.Label == "") {
                    // A group is deleted only if the manager returns 0. The node is then removed
                    // and the deferred refresh is armed.
                    if (userManager.deleteGroup (e.Node.Tag as string) == 0) {
                        tvUser.Nodes.Remove (e.Node);
                        updateTimer.Enabled = true;
                        return;
                    }
                } else {
                    // check the name against the system,
                    UserManager.Group group = userManager.group (e.Node.Tag as string);

                    // A new group name must pass canRenameGroup.
                    if (userManager.canRenameGroup (group, e.Label)) {
                        // modify the group accordingly
                        group.Name = e.Label;
                        // The Tag takes the new name, and AfterSelect then sets currentGroup to
                        // it.
                        e.Node.Tag = group.Name;

                        // pass this down to the rest (in case we've just changed the group name!)
                        tvUser_AfterSelect (this, new TreeViewEventArgs (e.Node));

                        return;
                    }
                }
            }

            // The edit is cancelled for a refused rename or a failed delete.
            e.CancelEdit = true;
        }

        public override bool CanShow () {
            // The tab is offered unless the manager reports no access at all.
            return userManager.Access != KavElement.AccessType.None;
        }

        /// <summary>
        /// Copies the password policy into its four controls.
        /// </summary>
        void updateSystemFields () {

            // The guard keeps the four setters below from calling the policy setters through their
            // change handlers.
            this.systemFieldInit = true;

            nudN_of_four.Value = passwordPolicy.NOfFour;
            nudPasswordLength.Value = passwordPolicy.MinimumLength;
            cbDontAllowUsername.Checked = passwordPolicy.CantContainUsername;
            // A password count of 2 is shown as checked. Any other count is shown as unchecked.
            cbTwoPasswords.Checked = passwordPolicy.PasswordCount ==2;

            this.systemFieldInit = false;
        }
        /// <summary>
        /// Shows or hides the group box and fills it from the selected group.
        /// </summary>
        void updateGroupFields () {
            // No group selected, as with the top-level add node, hides the box.
            if (currentGroup == null) {
                gbGroup.Visible = false;
            } else {
                gbGroup.Visible = true;
                // The title carries the group name.
                gbGroup.Text = String.Format ("Group Policy ({0})", currentGroup);

                // The name may not match any group the manager knows, and then the controls keep
                // their previous values.
                UserManager.Group group = userManager.group (currentGroup);

                // Delete is offered only for a known group that the manager allows to be deleted.
                this.bDelGroup.Visible = group != null && userManager.canDeleteGroup (currentGroup);

                if (group != null) {
                    // The timeout is kept in seconds and shown in whole minutes, rounded up: 61 s
                    // gives (61 + 59) / 60 = 2, 60 s gives 1, and 0 gives 0.
                    this.groupFieldInit = true;

                    // convert to minutes, rounding up
                    this.nudSessionTimeout.Value = (group.SessionTimeout + 59) / 60;
                    this.cbGroupIsSupervisor.Checked = group.Supervisor;

                    this.groupFieldInit = false;
                }
            }
        }
        /// <summary>
        /// Shows or hides the user box and fills it from the selected user.
        /// </summary>
        void updateUserFields () {
            // With no user selected the box is hidden and its controls are left as they were.
            if (currentUser == null) {
                this.gbUser.Visible = false;
            } else {
                this.gbUser.Visible = true;
                // The title carries the user name.
                this.gbUser.Text = String.Format ("User Preferences ({0})", currentUser);

                // A name the manager does not know leaves the controls unchanged, but the box is
                // still shown.
                UserManager.User user = userManager.user (currentUser);

                if (user != null) {
                    // The guard keeps the control setters from writing back into the user.
                    this.userFieldInit = true;

                    // The stored indexes are positions in the two drop-down lists. The privacy
                    // list has None, DES and AES, and the authentication list has MD5 and SHA.
                    cbUserAuthProtocol.SelectedIndex = user.AuthIndex;
                    cbUserPrivProtocol.SelectedIndex = user.PrivIndex;

                    // When the manager forces a change, the box is shown checked and is disabled.
                    cbUserMustChangePassword.Checked = user.MustChangePassword;
                    cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;

                    // Each password box is checked when that password is set, meaning not null.
                    btnAuthPass.Checked = user.AuthPassword != null;
                    btnPrivPass.Checked = user.PrivPassword != null;

                    this.userFieldInit = false;
                }

                // Enabled is reset each time the user box is filled.
                btnAuthPass.Enabled = true;

                // The same visibility rule as in cb2pass_CheckedChanged: two passwords and a
                // privacy protocol other than None.
                btnPrivPass.Visible = this.cbTwoPasswords.Checked && this.cbUserPrivProtocol.SelectedIndex != 0;
                
                // The delete button is offered only when the manager allows it.
                this.bDelUser.Visible = userManager.canDeleteUser (currentUser);
            }
        }

        /// <summary>
        /// Opens the add dialog for an add node. A level-1 add node adds a user to its parent
        /// group, and the top-level add node adds a group.
        /// </summary>
        void addClicked (TreeNode node) { 

            // add a user to this node
            if (node.Level == 1) {
                // The permission is checked again here, because an add node can still be present
                // when the dialog is reached.
                if (userManager.CanAddUser) {
                    // tn starts as the group node, then becomes the new user node.
                    TreeNode tn = node.Parent;
                    // The dialog gets the manager, the group name, and whether two passwords are
                    // in force.
                    using (UserAdd adder = new UserAdd(this.userManager, tn.Tag as string, this.cbTwoPasswords.Checked)) {
                        if (adder.ShowDialog() == DialogResult.OK) {
                            // n is the index of the group's last child. As on drop, the new node
                            // goes before a trailing add node, or is appended when there is none.
                            int n = tn.Nodes.Count - 1;
                            tvUser.BeginUpdate ();
                            if (n < 0 || tn.Nodes [n].Tag != null)
                                tn = tn.Nodes.Add (tn.Tag as string + ":" + adder.User.Name, adder.User.Name);
                            else
                                tn = tn.Nodes.Insert (n, tn.Tag as string + ":" + adder.User.Name, adder.User.Name);

                            // The Tag holds the plain user name, which marks the node as real.
                            tn.Tag = adder.User.Name;

                            // Adding may reach the manager's user limit, so the add nodes are
                            // reconciled inside the same update.
                            updateAddAvailability ();
                            tvUser.EndUpdate ();
                        }
                    }
                }
            }
            // add a group
            else {
                // The group dialog is used only while CanAddGroup holds.
                if (userManager.CanAddGroup) {
                    using (GroupAdd adder = new GroupAdd (this.userManager)) {
                        if (adder.ShowDialog () == DialogResult.OK) {
                            // The new group goes before the trailing top-level add node.
                            int n = tvUser.Nodes.Count - 1;
                            tvUser.BeginUpdate ();
                            TreeNode tn;
                            if (n < 0 || tvUser.Nodes [n].Tag != null)
                                tn = tvUser.Nodes.Add (adder.Group.Name, adder.Group.Name);
                            else
                                tn = tvUser.Nodes.Insert (n, adder.Group.Name, adder.Group.Name);
                            // The new group node has no children yet. updateAddAvailability gives
                            // it its own add node when users may still be added.
                            tn.Tag = adder.Group.Name;

                            updateAddAvailability ();
                            tvUser.EndUpdate ();
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Clicking an add node opens its dialog. Clicks on real nodes only select them.
        /// </summary>
        void tvUser_Click (object sender, EventArgs e) {
            // MousePosition is in screen coordinates, so it is converted to the tree's coordinates
            // before the hit test.
            Point localPoint = tvUser.PointToClient(new Point (Control.MousePosition.X, Control.MousePosition.Y));
            TreeNode nodeAt = tvUser.GetNodeAt(localPoint);
            // A null Tag marks an add node.
            if (nodeAt != null && nodeAt.Tag == null)
                addClicked (nodeAt);
        }
        /// <summary>
        /// Enter on an add node opens its dialog, and Enter on a renamable node starts a rename.
        /// </summary>
        void tvUser_KeyPress (object sender, KeyPressEventArgs e) {
            // The IsEditing check leaves the key alone while a label is being edited.
            if (e.KeyChar == '\r' && tvUser.SelectedNode != null && !tvUser.SelectedNode.IsEditing) {
                if (tvUser.SelectedNode.Tag == null)
                    addClicked (tvUser.SelectedNode);
                else if (tvUser.LabelEdit)
                    tvUser.SelectedNode.BeginEdit ();
                // The key is marked handled whenever a node is selected and no edit is in
                // progress, even if nothing happened.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Deletes the selected group through the manager and removes its node.
        /// </summary>
        void bDelGroup_Click (object sender, EventArgs e) {
            // The node is touched only if the manager returns 0 for the delete.
            if (currentGroup != null && userManager.deleteGroup (currentGroup) == 0) {

                tvUser.BeginUpdate ();

                foreach (TreeNode tn in tvUser.Nodes) {
                    // The null check skips the top-level add node. The loop breaks right after the
                    // removal, so the collection is not enumerated again once it has changed.
                    if (tn.Tag != null && tn.Tag as string == currentGroup) {
                        tvUser.Nodes.Remove (tn);
                        break;
                    }
                }

                // A delete may allow more groups or users again, so the add nodes are reconciled.
                updateAddAvailability();

                tvUser.EndUpdate();
            }
        }
        /// <summary>
        /// Deletes the selected user through the manager and removes its node.
        /// </summary>
        void bDelUser_Click (object sender, EventArgs e) {
            // Nothing changes unless the manager reports success by returning 0.
            if (currentUser != null && userManager.deleteUser (currentUser) == 0) {

                tvUser.BeginUpdate ();
                
                // Searches every group's children, because currentUser holds only the name.
                foreach (TreeNode groupNode in tvUser.Nodes) {
                    foreach (TreeNode tn in groupNode.Nodes) {
                        // The break leaves only the inner loop, so the search goes on through the
                        // remaining groups.
                        if (tn.Tag != null && tn.Tag as string == currentUser) {
                            groupNode.Nodes.Remove (tn);
                            break;
                        }
                    }
                }

                // The add nodes are updated for the new counts.
                updateAddAvailability ();

                tvUser.EndUpdate ();
            }
        }

        /// <summary>
        /// Writes the checkbox into the user, then shows what the user object kept.
        /// </summary>
        void cbUserMustChangePassword_CheckedChanged (object sender, EventArgs e) {
            // Skipped while updateUserFields loads the user.
            if (userFieldInit)
                return;

            UserManager.User user = userManager.user (currentUser);

            if (user != null) {
                user.MustChangePassword = cbUserMustChangePassword.Checked;
                // Reading the value back shows the stored state, for example a forced change that
                // the user object keeps set.
                cbUserMustChangePassword.Checked = user.MustChangePassword;
            }
        }
        /// <summary>
        /// Writes the chosen privacy protocol index into the selected user.
        /// </summary>
        void cbUserPrivProtocol_SelectedIndexChanged (object sender, EventArgs e) {
            if (userFieldInit)
                return;

            UserManager.User user = userManager.user (currentUser);

            if (user != null) {
                // The index is stored as is, and 0 is the None entry.
                user.PrivIndex = cbUserPrivProtocol.SelectedIndex;
            }
        }
        /// <summary>
        /// Writes the chosen authentication protocol index and refreshes the must-change box.
        /// </summary>
        void cbUserAuthProtocol_SelectedIndexChanged (object sender, EventArgs e) {
            if (userFieldInit)
                return;

            UserManager.User user = userManager.user (currentUser);

            if (user != null) {
                // Only the index is stored. The position in the MD5/SHA list is the value.
                user.AuthIndex = cbUserAuthProtocol.SelectedIndex;
                // The must-change state and its lock are read back from the user after the
                // protocol change.
                cbUserMustChangePassword.Checked = user.MustChangePassword;
                cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;
            }
        }
        /// <summary>
        /// Writes the supervisor flag into the selected group.
        /// </summary>
        void cbGroupIsSupervisor_CheckedChanged (object sender, EventArgs e) {
            if (groupFieldInit)
                return;

            UserManager.Group group = userManager.group (currentGroup);

            if (group != null) {
                // Nothing is written when currentGroup does not name a known group.
                group.Supervisor = cbGroupIsSupervisor.Checked;
            }
        }
        /// <summary>
        /// Writes the session timeout into the selected group, converting minutes to seconds.
        /// </summary>
        void nudSessionTimeout_ValueChanged (object sender, EventArgs e) {
            if (groupFieldInit)
                return;

            UserManager.Group group = userManager.group (currentGroup);

            // Converts minutes to seconds: 5 becomes 300. A value of 61 s that was shown as 2
            // minutes is stored as 120 s if this control then changes.
            if (group != null) {
                // convert into seconds
                group.SessionTimeout = (int) nudSessionTimeout.Value * 60;
            }
        }

        /// <summary>
        /// Checking the box sets an authentication password through the password dialog, and
        /// clearing it removes the password.
        /// </summary>
        void btnAuthPass_CheckedChanged (object sender, EventArgs e) {
            // Skipped while updateUserFields loads the user.
            if (userFieldInit)
                return;

            UserManager.User user = userManager.user (currentUser);
            if (user != null) {
                if (btnAuthPass.Checked) {
                    // make the test environment
                    KavSet testConfig = new KavSet ();
                    // The dialog works on a separate KavSet holding the current policy keys from
                    // the working copy.
                    testConfig.Set (localConfigNew, PasswordPolicy.F.all());
                    // The name is set to the edited user's name, replacing the value held in the
                    // working copy.
                    testConfig.Set ("user.own.name", user.Name);

                    using (CommonForms.frmPasswordChange pc = new CommonForms.frmPasswordChange (testConfig, true, true)) {
                        // Called before the dialog is shown.
                        pc.NoCurrent ();
                        if (pc.ShowDialog (this) == DialogResult.OK) {
                            // On OK the new password is read back from the test set under
                            // password.auth.new.
                            user.AuthPassword = testConfig ["password.auth.new"].String;
                            // The must-change state and its lock are read back from the user after
                            // the password is set.
                            cbUserMustChangePassword.Checked = user.MustChangePassword;
                            cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;
                        } else {
                            // On cancel the box goes back to showing whether a password was
                            // already set. If none was set, unchecking raises this handler again,
                            // which sets the null password to null.
                            btnAuthPass.Checked = user.AuthPassword != null;
                        }
                    }
                } else {
                    // Clearing the box removes the password, and the must-change box is then
                    // refreshed from the user.
                    user.AuthPassword = null;
                    cbUserMustChangePassword.Checked = user.MustChangePassword;
                    cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;
                }
            }
        }
        /// <summary>
        /// Checking the box sets the privacy password through the password dialog, with the same
        /// flow as the authentication box.
        /// </summary>
        void btnPrivPass_CheckedChanged (object sender, EventArgs e) {
            if (userFieldInit)
                return;

            UserManager.User user = userManager.user (currentUser);
            if (user != null) {
                if (btnPrivPass.Checked) {
                    // make the test environment
                    KavSet testConfig = new KavSet ();
                    testConfig.Set (localConfigNew, PasswordPolicy.F.all());
                    testConfig.Set ("user.own.name", user.Name);

                    // The dialog is given false here where the authentication flow gives true, and
                    // the result is read from password.priv.new.
                    using (CommonForms.frmPasswordChange pc = new CommonForms.frmPasswordChange (testConfig, false, true)) {
                        pc.NoCurrent ();
                        if (pc.ShowDialog (this) == DialogResult.OK) {
                            // Stores the new privacy password taken from the dialog's test set.
                            user.PrivPassword = testConfig ["password.priv.new"].String;
                            cbUserMustChangePassword.Checked = user.MustChangePassword;
                            cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;
                        } else {
                            // On cancel the box shows whether a privacy password already exists.
                            btnPrivPass.Checked = user.PrivPassword != null;
                        }
                    }
                } else {
                    // Clearing the box removes the privacy password.
                    user.PrivPassword = null;
                    cbUserMustChangePassword.Checked = user.MustChangePassword;
                    cbUserMustChangePassword.Enabled = !user.PasswordChangeForced;
                }
            }
        }
        
        /// <summary>
        /// Disposes the designer container when disposing, then calls the base class's Dispose.
        /// </summary>
        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires every event handler above. The handlers only
        /// take effect through these subscriptions.
        /// </summary>
        void InitializeComponent () {
            this.tvUser = new System.Windows.Forms.TreeView();
            this.gbSystem = new System.Windows.Forms.GroupBox();
            this.ln_of_four_b = new System.Windows.Forms.Label();
            this.cbDontAllowUsername = new System.Windows.Forms.CheckBox();
            this.ln_of_four_c = new System.Windows.Forms.Label();
            this.nudPasswordLength = new System.Windows.Forms.NumericUpDown();
            this.ln_of_four_a = new System.Windows.Forms.Label();
            this.nudN_of_four = new System.Windows.Forms.NumericUpDown();
            this.cbTwoPasswords = new System.Windows.Forms.CheckBox();
            this.lPasswordLength = new System.Windows.Forms.Label();
            this.gbGroup = new System.Windows.Forms.GroupBox();
            this.bDelGroup = new System.Windows.Forms.Button();
            this.cbGroupIsSupervisor = new System.Windows.Forms.CheckBox();
            this.lSessionTimeout = new System.Windows.Forms.Label();
            this.nudSessionTimeout = new System.Windows.Forms.NumericUpDown();
            this.gbUser = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnPrivPass = new System.Windows.Forms.CheckBox();
            this.btnAuthPass = new System.Windows.Forms.CheckBox();
            this.bDelUser = new System.Windows.Forms.Button();
            this.cbUserMustChangePassword = new System.Windows.Forms.CheckBox();
            this.cbUserPrivProtocol = new System.Windows.Forms.ComboBox();
            this.cbUserAuthProtocol = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            // Layout is suspended for each group box and the tab, and initialisation is begun for
            // the numeric controls. Each pair is closed at the end of this method.
            this.gbSystem.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPasswordLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudN_of_four)).BeginInit();
            this.gbGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSessionTimeout)).BeginInit();
            this.gbUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvUser
            // 
            this.tvUser.AllowDrop = true;
            // The add nodes derive their underlined font from this tree font.
            this.tvUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            // Keeps the selected node highlighted while focus is in the policy boxes.
            this.tvUser.HideSelection = false;
            this.tvUser.HotTracking = true;
            this.tvUser.Location = new System.Drawing.Point(16, 11);
            this.tvUser.Name = "tvUser";
            this.tvUser.PathSeparator = "|";
            this.tvUser.ShowNodeToolTips = true;
            // Root lines are turned off.
            this.tvUser.ShowRootLines = false;
            this.tvUser.Size = new System.Drawing.Size(316, 434);
            this.tvUser.TabIndex = 0;
            this.tvUser.AfterLabelEdit += new NodeLabelEditEventHandler(this.tvUser_AfterLabelEdit);
            this.tvUser.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvUser_ItemDrag);
            this.tvUser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvUser_AfterSelect);
            this.tvUser.Click += new System.EventHandler(this.tvUser_Click);
            this.tvUser.DragDrop += new DragEventHandler(this.tvUser_DragDrop);
            this.tvUser.DragEnter += new DragEventHandler(this.tvUser_DragEnter);
            this.tvUser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tvUser_KeyPress);
            // 
            // gbSystem
            // 
            this.gbSystem.Controls.Add(this.ln_of_four_b);
            this.gbSystem.Controls.Add(this.cbDontAllowUsername);
            this.gbSystem.Controls.Add(this.ln_of_four_c);
            this.gbSystem.Controls.Add(this.nudPasswordLength);
            this.gbSystem.Controls.Add(this.ln_of_four_a);
            this.gbSystem.Controls.Add(this.nudN_of_four);
            this.gbSystem.Controls.Add(this.cbTwoPasswords);
            this.gbSystem.Controls.Add(this.lPasswordLength);
            this.gbSystem.Location = new System.Drawing.Point(338, 6);
            this.gbSystem.Name = "gbSystem";
            this.gbSystem.Size = new System.Drawing.Size(285, 124);
            this.gbSystem.TabIndex = 1;
            this.gbSystem.TabStop = false;
            this.gbSystem.Text = "System Policy";
            // 
            // ln_of_four_b
            // 
            this.ln_of_four_b.AutoSize = true;
            this.ln_of_four_b.Location = new System.Drawing.Point(31, 57);
            this.ln_of_four_b.Name = "ln_of_four_b";
            this.ln_of_four_b.Size = new System.Drawing.Size(158, 13);
            this.ln_of_four_b.TabIndex = 23;
            this.ln_of_four_b.Text = "(upper, lower, numeric && control)";
            this.ln_of_four_b.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbDontAllowUsername
            // 
            this.cbDontAllowUsername.AutoSize = true;
            this.cbDontAllowUsername.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDontAllowUsername.Location = new System.Drawing.Point(23, 74);
            this.cbDontAllowUsername.Name = "cbDontAllowUsername";
            this.cbDontAllowUsername.Size = new System.Drawing.Size(186, 17);
            this.cbDontAllowUsername.TabIndex = 22;
            this.cbDontAllowUsername.Text = "Don\'t allow username in password";
            this.cbDontAllowUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDontAllowUsername.UseVisualStyleBackColor = true;
            this.cbDontAllowUsername.CheckedChanged += new System.EventHandler(this.cbDontAllowUsername_CheckedChanged);
            // 
            // ln_of_four_c
            // 
            this.ln_of_four_c.AutoSize = true;
            this.ln_of_four_c.Location = new System.Drawing.Point(244, 47);
            this.ln_of_four_c.Name = "ln_of_four_c";
            this.ln_of_four_c.Size = new System.Drawing.Size(25, 13);
            this.ln_of_four_c.TabIndex = 21;
            this.ln_of_four_c.Text = "of 4";
            this.ln_of_four_c.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nudPasswordLength
            // 
            this.nudPasswordLength.Location = new System.Drawing.Point(196, 20);
            // The four-int decimal form is lo, mid, hi and flags, so this is a maximum of 20 and
            // the minimum below is 3.
            this.nudPasswordLength.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudPasswordLength.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudPasswordLength.Name = "nudPasswordLength";
            this.nudPasswordLength.Size = new System.Drawing.Size(43, 20);
            this.nudPasswordLength.TabIndex = 20;
            // The starting value of 3 is replaced by the policy value in updateSystemFields.
            this.nudPasswordLength.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudPasswordLength.ValueChanged += new System.EventHandler(this.nudPasswordLength_ValueChanged);
            // 
            // ln_of_four_a
            // 
            this.ln_of_four_a.AutoSize = true;
            this.ln_of_four_a.Location = new System.Drawing.Point(28, 42);
            this.ln_of_four_a.Name = "ln_of_four_a";
            this.ln_of_four_a.Size = new System.Drawing.Size(163, 13);
            this.ln_of_four_a.TabIndex = 14;
            this.ln_of_four_a.Text = "Password must contain n groups:";
            this.ln_of_four_a.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nudN_of_four
            // 
            this.nudN_of_four.Location = new System.Drawing.Point(196, 46);
            // A maximum of 4, matching the "of 4" label.
            this.nudN_of_four.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.nudN_of_four.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudN_of_four.Name = "nudN_of_four";
            this.nudN_of_four.Size = new System.Drawing.Size(43, 20);
            this.nudN_of_four.TabIndex = 5;
            this.nudN_of_four.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudN_of_four.ValueChanged += new System.EventHandler(this.nudN_of_four_ValueChanged);
            // 
            // cbTwoPasswords
            // 
            this.cbTwoPasswords.AutoSize = true;
            this.cbTwoPasswords.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbTwoPasswords.Location = new System.Drawing.Point(109, 98);
            this.cbTwoPasswords.Name = "cbTwoPasswords";
            this.cbTwoPasswords.Size = new System.Drawing.Size(100, 17);
            this.cbTwoPasswords.TabIndex = 11;
            this.cbTwoPasswords.Text = "Two passwords";
            this.cbTwoPasswords.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbTwoPasswords.UseVisualStyleBackColor = true;
            this.cbTwoPasswords.CheckedChanged += new System.EventHandler(this.cb2pass_CheckedChanged);
            // 
            // lPasswordLength
            // 
            this.lPasswordLength.AutoSize = true;
            this.lPasswordLength.Location = new System.Drawing.Point(63, 22);
            this.lPasswordLength.Name = "lPasswordLength";
            this.lPasswordLength.Size = new System.Drawing.Size(128, 13);
            this.lPasswordLength.TabIndex = 2;
            this.lPasswordLength.Text = "Minimum password length";
            this.lPasswordLength.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gbGroup
            // 
            this.gbGroup.Controls.Add(this.bDelGroup);
            this.gbGroup.Controls.Add(this.cbGroupIsSupervisor);
            this.gbGroup.Controls.Add(this.lSessionTimeout);
            this.gbGroup.Controls.Add(this.nudSessionTimeout);
            this.gbGroup.Location = new System.Drawing.Point(338, 136);
            this.gbGroup.Name = "gbGroup";
            this.gbGroup.Size = new System.Drawing.Size(285, 90);
            this.gbGroup.TabIndex = 2;
            this.gbGroup.TabStop = false;
            this.gbGroup.Text = "Group Policy";
            this.gbGroup.Visible = false;
            // 
            // bDelGroup
            // 
            this.bDelGroup.Location = new System.Drawing.Point(6, 61);
            this.bDelGroup.Name = "bDelGroup";
            this.bDelGroup.Size = new System.Drawing.Size(82, 23);
            this.bDelGroup.TabIndex = 21;
            this.bDelGroup.Text = "Delete Group";
            this.bDelGroup.UseVisualStyleBackColor = true;
            this.bDelGroup.Click += new System.EventHandler(this.bDelGroup_Click);
            // 
            // cbGroupIsSupervisor
            // 
            this.cbGroupIsSupervisor.AutoSize = true;
            this.cbGroupIsSupervisor.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbGroupIsSupervisor.Location = new System.Drawing.Point(123, 41);
            this.cbGroupIsSupervisor.Name = "cbGroupIsSupervisor";
            this.cbGroupIsSupervisor.Size = new System.Drawing.Size(87, 17);
            this.cbGroupIsSupervisor.TabIndex = 20;
            this.cbGroupIsSupervisor.Text = "Is Supervisor";
            this.cbGroupIsSupervisor.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbGroupIsSupervisor.UseVisualStyleBackColor = true;
            this.cbGroupIsSupervisor.CheckedChanged += new System.EventHandler(this.cbGroupIsSupervisor_CheckedChanged);
            // 
            // lSessionTimeout
            // 
            this.lSessionTimeout.AutoSize = true;
            this.lSessionTimeout.Location = new System.Drawing.Point(58, 17);
            this.lSessionTimeout.Name = "lSessionTimeout";
            this.lSessionTimeout.Size = new System.Drawing.Size(130, 13);
            this.lSessionTimeout.TabIndex = 0;
            this.lSessionTimeout.Text = "Session Timeout (minutes)";
            this.lSessionTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nudSessionTimeout
            // 
            this.nudSessionTimeout.Location = new System.Drawing.Point(196, 15);
            // The timeout maximum is 3600 minutes. The minimum is left at the control's default.
            this.nudSessionTimeout.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.nudSessionTimeout.Name = "nudSessionTimeout";
            this.nudSessionTimeout.Size = new System.Drawing.Size(43, 20);
            this.nudSessionTimeout.TabIndex = 3;
            // A starting value of 5 minutes, shown only until a group is loaded.
            this.nudSessionTimeout.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudSessionTimeout.ValueChanged += new System.EventHandler(this.nudSessionTimeout_ValueChanged);
            // 
            // gbUser
            // 
            this.gbUser.Controls.Add(this.label2);
            this.gbUser.Controls.Add(this.label1);
            this.gbUser.Controls.Add(this.btnPrivPass);
            this.gbUser.Controls.Add(this.btnAuthPass);
            this.gbUser.Controls.Add(this.bDelUser);
            this.gbUser.Controls.Add(this.cbUserMustChangePassword);
            this.gbUser.Controls.Add(this.cbUserPrivProtocol);
            this.gbUser.Controls.Add(this.cbUserAuthProtocol);
            this.gbUser.Controls.Add(this.label10);
            this.gbUser.Controls.Add(this.label13);
            this.gbUser.Location = new System.Drawing.Point(338, 232);
            this.gbUser.Name = "gbUser";
            this.gbUser.Size = new System.Drawing.Size(285, 148);
            this.gbUser.TabIndex = 3;
            this.gbUser.TabStop = false;
            this.gbUser.Text = "User Preferences";
            this.gbUser.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(56, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 13);
            this.label2.TabIndex = 28;
            this.label2.Text = "Method";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(56, 77);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 27;
            this.label1.Text = "Method";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnPrivPass
            // 
            this.btnPrivPass.AutoSize = true;
            this.btnPrivPass.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPrivPass.Location = new System.Drawing.Point(173, 77);
            this.btnPrivPass.Name = "btnPrivPass";
            this.btnPrivPass.Size = new System.Drawing.Size(91, 17);
            this.btnPrivPass.TabIndex = 26;
            this.btnPrivPass.Text = "Set Password";
            this.btnPrivPass.UseVisualStyleBackColor = true;
            this.btnPrivPass.CheckedChanged += new System.EventHandler(this.btnPrivPass_CheckedChanged);
            // 
            // btnAuthPass
            // 
            this.btnAuthPass.AutoSize = true;
            this.btnAuthPass.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAuthPass.Location = new System.Drawing.Point(173, 36);
            this.btnAuthPass.Name = "btnAuthPass";
            this.btnAuthPass.Size = new System.Drawing.Size(91, 17);
            this.btnAuthPass.TabIndex = 25;
            this.btnAuthPass.Text = "Set Password";
            this.btnAuthPass.UseVisualStyleBackColor = true;
            this.btnAuthPass.CheckedChanged += new System.EventHandler(this.btnAuthPass_CheckedChanged);
            // 
            // bDelUser
            // 
            this.bDelUser.Location = new System.Drawing.Point(6, 119);
            this.bDelUser.Name = "bDelUser";
            this.bDelUser.Size = new System.Drawing.Size(82, 23);
            this.bDelUser.TabIndex = 9;
            this.bDelUser.Text = "Delete User";
            this.bDelUser.UseVisualStyleBackColor = true;
            this.bDelUser.Click += new System.EventHandler(this.bDelUser_Click);
            // 
            // cbUserMustChangePassword
            // 
            this.cbUserMustChangePassword.AutoSize = true;
            this.cbUserMustChangePassword.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbUserMustChangePassword.Location = new System.Drawing.Point(101, 115);
            this.cbUserMustChangePassword.Name = "cbUserMustChangePassword";
            this.cbUserMustChangePassword.Size = new System.Drawing.Size(163, 17);
            this.cbUserMustChangePassword.TabIndex = 19;
            this.cbUserMustChangePassword.Text = "User Must Change Password";
            this.cbUserMustChangePassword.UseVisualStyleBackColor = true;
            this.cbUserMustChangePassword.CheckedChanged += new System.EventHandler(this.cbUserMustChangePassword_CheckedChanged);
            // 
            // cbUserPrivProtocol
            // 
            this.cbUserPrivProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserPrivProtocol.FormattingEnabled = true;
            // The order sets the stored privacy index: None 0, DES 1, AES 2. Index 0 is what hides
            // the privacy password box.
            this.cbUserPrivProtocol.Items.AddRange(new object[] {
            "None",
            "DES",
            "AES"});
            this.cbUserPrivProtocol.Location = new System.Drawing.Point(103, 74);
            this.cbUserPrivProtocol.Name = "cbUserPrivProtocol";
            this.cbUserPrivProtocol.Size = new System.Drawing.Size(62, 21);
            this.cbUserPrivProtocol.TabIndex = 22;
            this.cbUserPrivProtocol.SelectedIndexChanged += new System.EventHandler(this.cbUserPrivProtocol_SelectedIndexChanged);
            // 
            // cbUserAuthProtocol
            // 
            this.cbUserAuthProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserAuthProtocol.FormattingEnabled = true;
            // The stored authentication index is 0 for MD5 and 1 for SHA.
            this.cbUserAuthProtocol.Items.AddRange(new object[] {
            "MD5",
            "SHA"});
            this.cbUserAuthProtocol.Location = new System.Drawing.Point(103, 34);
            this.cbUserAuthProtocol.Name = "cbUserAuthProtocol";
            this.cbUserAuthProtocol.Size = new System.Drawing.Size(62, 21);
            this.cbUserAuthProtocol.TabIndex = 21;
            this.cbUserAuthProtocol.SelectedIndexChanged += new System.EventHandler(this.cbUserAuthProtocol_SelectedIndexChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(14, 18);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(75, 13);
            this.label10.TabIndex = 19;
            this.label10.Text = "Authentication";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(18, 58);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(42, 13);
            this.label13.TabIndex = 20;
            this.label13.Text = "Privacy";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // UserTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tvUser);
            this.Controls.Add(this.gbSystem);
            this.Controls.Add(this.gbGroup);
            this.Controls.Add(this.gbUser);
            this.Name = "UserTab";
            this.Size = new System.Drawing.Size(632, 461);
            // GiveFeedback is wired on the tab itself, because DoDragDrop is called on the tab.
            this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.UserTabII_GiveFeedback);
            // Each group box resumes and lays out after its children are placed.
            this.gbSystem.ResumeLayout(false);
            this.gbSystem.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPasswordLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudN_of_four)).EndInit();
            this.gbGroup.ResumeLayout(false);
            this.gbGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSessionTimeout)).EndInit();
            this.gbUser.ResumeLayout(false);
            this.gbUser.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
