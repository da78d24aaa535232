/*
 * Keeps the in-memory lists of users and groups stored in a flat KavSet of numbered keys, and
 * edits that set when entries are added, removed, moved or renamed. fromConfig must run first with
 * init set: it sizes the slot counts from the keys present, finds the signed-in user and group,
 * works out access and records each name's slot. Later calls with init clear reload the lists and
 * reuse the existing User and Group objects, matched by name. The add, delete and move methods
 * check access, names and free slots, then write through Group and User, whose setters change the
 * KavSet given to the last fromConfig call. Names are matched ignoring case throughout.
 */
using KAV;
using System;
using System.Collections.Generic;
using System.Linq;
using Comms;

namespace Solrenor.Config
{
    class UserManager
    {
        /// <summary>
        /// Codes returned by the edit methods. NO_ACCESS is also returned for empty names and for
        /// deletes that the rules forbid.
        /// </summary>
        internal enum Result
        {
            OK = 0,
            ALREADY_EXISTS = 1,
            NO_ACCESS = 2,
            NO_SPACE = 3,
            NOT_FOUND = 4
        }

        /// <summary>
        /// The user matching user.own.name and the group matching user.own.group on the last init
        /// load. canMoveUser and canDeleteUser guard both of them.
        /// </summary>
        private User editingUser;
        private Group editingGroup;
        /// <summary>
        /// Slot counts, set only on an init load, from how many user.name. and group.name. keys the
        /// config holds.
        /// </summary>
        private int maxUsers;
        private int maxGroups;
        /// <summary>
        /// Name-to-slot maps taken when fromConfig runs with init set, so a name that is re-added
        /// gets its old slot back, if still free, instead of the first free one.
        /// </summary>
        private Dictionary<string, int> baseIDsUser;
        private Dictionary<string, int> baseIDsGroup;
        /// <summary>
        /// The access level that MinimumAccess gives over the six non-password keys of each user
        /// slot and the three keys of each group slot. Edits need ReadWrite.
        /// </summary>
        private KavElement.AccessType access;
        /// <summary>
        /// The set passed to the last fromConfig call. Objects created by addUser and addGroup
        /// write into it.
        /// </summary>
        private KavSet newConfig;
        private static StringComparison nameCompare = StringComparison.OrdinalIgnoreCase;

        public KavElement.AccessType Access => access;
        public int MaxUsers => maxUsers;
        public int MaxGroups => maxGroups;
        public EventHandler<UserManagerChangeEventArgs> Changed;

        /// <summary>
        /// Never null: fromConfig replaces them with new lists but never sets them to null.
        /// </summary>
        private List<User> users = new List<User>();
        private List<Group> groups = new List<Group>();

        public UserManager()
        {
        }

        /// <summary>
        /// Rebuilds both lists from config. It returns false only when an init load finds no group
        /// or user name keys, or lacks user.own.name or user.own.group; by then maxGroups and
        /// maxUsers are already overwritten, but the lists are left as they were. With init clear,
        /// the slot counts, access, own user and group, and baseIDs maps from the last init load
        /// stay in force.
        /// </summary>
        public bool fromConfig(KavSet config, bool init, bool localTrack)
        {
            KavElement element;
            int ownGroup = -1;
            string ownName = "";

            if (init)
            {
                // Example: keys group.name.1 through group.name.8 give maxGroups 8, and slot i
                // then reads group.name.{i+1}.
                maxGroups = config.Keys.Count((string x) => x.StartsWith("group.name."));
                maxUsers = config.Keys.Count((string x) => x.StartsWith("user.name."));

                if (maxGroups == 0 || maxUsers == 0)
                {
                    return false;
                }

                if (!config.TryGetValue("user.own.name", out element))
                {
                    return false;
                }

                ownName = element.String;

                if (!config.TryGetValue("user.own.group", out element))
                {
                    return false;
                }

                ownGroup = element.Int32;
                access = config.MinimumAccess(UF.rw(maxUsers).Concat(GF.all(maxGroups)));
                baseIDsGroup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                baseIDsUser = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            }

            // Existing objects are indexed by name so a reload updates them in place, and
            // references held elsewhere stay current. ToDictionary throws if two current names
            // differ only in case.
            Dictionary<string, Group> groupsByName = (groups == null) ? null : groups.ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
            Dictionary<string, User> usersByName = (users == null) ? null : users.ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            groups = new List<Group>();
            users = new List<User>();
            // Later adds write into this set, so the manager follows whichever config was loaded
            // last.
            newConfig = config;

            for (int i = 0; i < maxGroups; i++)
            {
                string groupName = null;
                // A slot whose name key is missing or empty counts as free. Group.release empties
                // the name to free a slot.
                if (config.TryGetValue(GF.name(i), out element) && element.String.Length > 0)
                {
                    groupName = element.String;
                }

                if (groupName != null)
                {
                    if (init)
                    {
                        baseIDsGroup[groupName] = i;
                    }
                    if (groupsByName == null || !groupsByName.TryGetValue(groupName, out Group @group))
                    {
                        @group = new Group(config, i);
                    }
                    else
                    {
                        // Reuses the object matched by name and points it at slot i of the new
                        // config.
                        @group.update(init, config, i);
                    }
                    groups.Add(@group);
                    // ownGroup is -1 unless init is set, so editingGroup only changes on an init load.
                    if (i == ownGroup)
                    {
                        editingGroup = @group;
                    }
                }
            }

            groupsByName = null;

            for (int j = 0; j < maxUsers; j++)
            {
                string userName = null;
                // A user slot counts only when its row status is 1 and its name is non-empty.
                // User.release writes 6, so released slots are skipped here.
                if (config.TryGetValue(UF.rowStatus(j), out element) && element.Int32 == 1 && config.TryGetValue(UF.name(j), out element) && element.String.Length > 0)
                {
                    userName = element.String;
                }

                if (userName != null)
                {
                    if (init)
                    {
                        baseIDsUser[userName] = j;
                    }
                    if (usersByName == null || !usersByName.TryGetValue(userName, out User user))
                    {
                        user = new User(config, j);
                    }
                    else
                    {
                        // With init clear, update keeps the auth method captured at the last init
                        // load, which PasswordChangeForced compares against.
                        user.update(init, config, j);
                    }
                    users.Add(user);
                    // A missing password key is cleared through the setter. The setter also runs
                    // the forced-change check, which can write must_change_password into config
                    // during the load.
                    if (!config.ContainsKey(UF.authPassword(j)))
                    {
                        user.AuthPassword = null;
                    }
                    if (!config.ContainsKey(UF.privPassword(j)))
                    {
                        user.PrivPassword = null;
                    }
                    // ownName is empty unless init is set, so editingUser is only picked on an init
                    // load. Names are compared ignoring case.
                    if (userName.Equals(ownName, UserManager.nameCompare))
                    {
                        editingUser = user;
                    }
                }
            }

            usersByName = null;

            return true;
        }

        /// <summary>
        /// Both need a free slot and access of exactly ReadWrite.
        /// </summary>
        public bool CanAddGroup => groups.Count < maxGroups && access == KavElement.AccessType.ReadWrite;
        public bool CanAddUser => users.Count < maxUsers && access == KavElement.AccessType.ReadWrite;


        /// <summary>
        /// Maps each group name to the sorted names of users whose group id equals that group's
        /// slot. Users that point at a slot with no loaded group are left out.
        /// </summary>
        public SortedList<string, List<string>> getNames()
        {
            SortedList<string, List<string>> sortedList = new SortedList<string, List<string>>();
            List<Group>.Enumerator enumerator = groups.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Group grp = enumerator.Current;
                    List<string> list = new List<string>(from x in users
                                                         where x.Group == grp.id
                                                         select x.Name);
                    list.Sort();
                    sortedList.Add(grp.Name, list);
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return sortedList;
        }

        internal Result addGroup(string groupName)
        {
            // An empty name is refused, because fromConfig treats a slot with an empty name as
            // free.
            if (access < KavElement.AccessType.ReadWrite || groupName == "")
            {
                return Result.NO_ACCESS;
            }
            if (groups.FirstOrDefault((Group x) => x.Name.Equals(groupName, UserManager.nameCompare)) != null)
            {
                return Result.ALREADY_EXISTS;
            }
            if (groups.Count >= maxGroups)
            {
                return Result.NO_SPACE;
            }
            // Reuses the slot the name had when loaded if it is still free, or else takes the
            // lowest free id. First() cannot fail here because the count check above leaves a free slot.
            if (!baseIDsGroup.TryGetValue(groupName, out int slot) || groups.Any((Group x) => x.id == slot))
            {
                // Example: with maxGroups 4 and used ids {0, 2}, the new group gets slot 1.
                slot = Enumerable.Range(0, maxGroups)
                                .Except(from x in groups
                                        select x.id)
                                .First();
            }
            // The Group first reads the slot's current values from newConfig. activate then writes
            // the name, a session timeout of 300 and supervisor false.
            Group item = new Group(newConfig, slot);
            groups.Add(item);
            item.activate(groupName);
            return Result.OK;
        }

        internal Result deleteGroup(string groupName)
        {
            if (access < KavElement.AccessType.ReadWrite || groupName == "")
            {
                return Result.NO_ACCESS;
            }
            Group @group = groups.FirstOrDefault((Group x) => x.Name.Equals(groupName, UserManager.nameCompare));
            if (@group == null)
            {
                return Result.NOT_FOUND;
            }
            // A group that still has users cannot be removed, and this case returns NO_ACCESS
            // rather than a code of its own.
            if (Enumerable.Count<User>(from x in users
                                       where x.Group == @group.id
                                       select x) > 0)
            {
                return Result.NO_ACCESS;
            }
            // Emptying the name frees the slot in config. Removing the object from the list frees
            // its id for addGroup.
            @group.release();
            groups.Remove(@group);
            return Result.OK;
        }

        internal Result addUser(string groupName, string userName)
        {
            if (access < KavElement.AccessType.ReadWrite || userName == "")
            {
                return Result.NO_ACCESS;
            }
            if (users.FirstOrDefault((User x) => x.Name.Equals(userName, UserManager.nameCompare)) != null)
            {
                return Result.ALREADY_EXISTS;
            }
            if (users.Count >= maxUsers)
            {
                return Result.NO_SPACE;
            }
            Group @group = groups.FirstOrDefault((Group x) => x.Name.Equals(groupName, UserManager.nameCompare));
            if (@group == null)
            {
                return Result.NOT_FOUND;
            }
            // Picks the slot the same way addGroup does: the user's slot from the last init load
            // if it is unused, or else the lowest free id.
            if (!baseIDsUser.TryGetValue(userName, out int slot) || users.Any((User x) => x.id == slot))
            {
                slot = Enumerable.Range(0, maxUsers)
                                .Except(from x in users
                                        select x.id)
                                .First();
            }
            // activate sets the name and group, the default auth and privacy methods, forces a
            // password change, removes both passwords and sets the row status.
            User item = new User(newConfig, slot);
            users.Add(item);
            item.activate(userName, @group.id);
            return Result.OK;
        }

        internal Result deleteUser(string userName)
        {
            if (access < KavElement.AccessType.ReadWrite || userName == "")
            {
                return Result.NO_ACCESS;
            }
            User user = users.FirstOrDefault((User x) => x.Name.Equals(userName, UserManager.nameCompare));
            if (user == null)
            {
                return Result.NOT_FOUND;
            }
            // canDeleteUser refuses the signed-in user, and also the last remaining user of the
            // signed-in group.
            if (!canDeleteUser(user))
            {
                return Result.NO_ACCESS;
            }
            user.release();
            users.Remove(user);
            return Result.OK;
        }

        internal Result moveUser(string userName, string groupName)
        {
            if (access < KavElement.AccessType.ReadWrite || userName == "")
            {
                return Result.NO_ACCESS;
            }
            User user = users.FirstOrDefault((User x) => x.Name.Equals(userName, UserManager.nameCompare));
            if (user == null)
            {
                return Result.NOT_FOUND;
            }
            Group @group = groups.FirstOrDefault((Group x) => x.Name.Equals(groupName, UserManager.nameCompare));
            if (@group == null)
            {
                return Result.NOT_FOUND;
            }
            // Moving a user into its current group returns ALREADY_EXISTS and writes nothing.
            if (user.Group == @group.id)
            {
                return Result.ALREADY_EXISTS;
            }
            if (!canMoveUser(user))
            {
                return Result.NO_ACCESS;
            }
            // Only the group key changes, and the user keeps its slot.
            user.Group = @group.id;
            return Result.OK;
        }

        /// <summary>
        /// Checks that no other user already has newName, ignoring case. The reference comparison
        /// lets a user be renamed to a different casing of its own name.
        /// </summary>
        internal bool canRenameUser(User usr, string newName)
        {
            if (users.Count((User x) => x != usr && x.Name.Equals(newName, UserManager.nameCompare)) > 0)
            {
                return false;
            }
            return true;
        }

        internal bool canRenameGroup(Group grp, string newName)
        {
            if (groups.Count((Group x) => x != grp && x.Name.Equals(newName, UserManager.nameCompare)) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when no user's group id equals this group's slot.
        /// </summary>
        internal bool canDeleteGroup(Group grp)
        {
            if (users.Count((User x) => x.Group == grp.id) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the group up by name, ignoring case, before checking.
        /// </summary>
        internal bool canDeleteGroup(string group)
        {
            return canDeleteGroup(this.group(group));
        }

        internal bool canMoveUser(User usr)
        {
            if (usr == editingUser)
            {
                return false;
            }
            return true;
        }

        internal bool canMoveUser(string user)
        {
            return canMoveUser(this.user(user));
        }

        /// <summary>
        /// A user in editingGroup can be deleted only while that group holds at least two users.
        /// Example: with members A and B, where A is editingUser, B can be deleted because the
        /// count is 2. A is refused by the first check.
        /// </summary>
        internal bool canDeleteUser(User usr)
        {
            if (usr == editingUser)
            {
                return false;
            }
            if (usr.Group == editingGroup.id && users.Count((User x) => x.Group == editingGroup.id) < 2)
            {
                return false;
            }
            return true;
        }

        internal bool canDeleteUser(string user)
        {
            return canDeleteUser(this.user(user));
        }

        /// <summary>
        /// Returns null when no user has this name, ignoring case.
        /// </summary>
        internal User user(string name)
        {
            return users.FirstOrDefault((User x) => x.Name.Equals(name, UserManager.nameCompare));
        }

        internal Group group(string name)
        {
            return groups.FirstOrDefault((Group x) => x.Name.Equals(name, UserManager.nameCompare));
        }

        /// <summary>
        /// Key builders for user slots. Slot numbers start at zero here and at one in the keys, so
        /// slot 0 uses user.name.1.
        /// </summary>
        internal class UF
        {
            internal static string rowStatus(int u) => $"user.row_status.{u + 1}";

            internal static string name(int u) => $"user.name.{u + 1}";

            internal static string group(int u) => $"user.group.{u + 1}";

            internal static string authMethod(int u) => $"user.auth_protocol.{u + 1}";

            internal static string privMethod(int u) => $"user.priv_protocol.{u + 1}";

            internal static string mustChangePassword(int u) => $"user.must_change_password.{u + 1}";

            internal static string authPassword(int u) => $"user.admin.auth_password.{u + 1}";

            internal static string privPassword(int u) => $"user.admin.priv_password.{u + 1}";

            /// <summary>
            /// Returns the six non-password keys per slot, which are used to work out access; all
            /// adds the two password keys. For count 2 it returns 12 keys, in slot order.
            /// </summary>
            internal static string[] rw(int count)
            {
                string[] array = new string[6 * count];
                int num = 0;
                for (int i = 0; i < count; i++)
                {
                    array[num++] = rowStatus(i);
                    array[num++] = name(i);
                    array[num++] = group(i);
                    array[num++] = authMethod(i);
                    array[num++] = privMethod(i);
                    array[num++] = mustChangePassword(i);
                }
                return array;
            }

            internal static string[] all(int count)
            {
                string[] array = new string[8 * count];
                int num = 0;
                for (int i = 0; i < count; i++)
                {
                    array[num++] = rowStatus(i);
                    array[num++] = name(i);
                    array[num++] = group(i);
                    array[num++] = authMethod(i);
                    array[num++] = privMethod(i);
                    array[num++] = mustChangePassword(i);
                    array[num++] = authPassword(i);
                    array[num++] = privPassword(i);
                }
                return array;
            }
        }

        /// <summary>
        /// Key builders for group slots, numbered from one in the keys as in UF.
        /// </summary>
        internal class GF
        {
            internal static string name(int u) => $"group.name.{u + 1}";

            internal static string sessionTimeout(int u) => $"group.session_timeout.{u + 1}";

            internal static string supervisor(int u) => $"group.supervisor.{u + 1}";

            internal static string[] all(int count)
            {
                string[] array = new string[3 * count];
                int num = 0;
                for (int i = 0; i < count; i++)
                {
                    array[num++] = name(i);
                    array[num++] = sessionTimeout(i);
                    array[num++] = supervisor(i);
                }
                return array;
            }
        }

        /// <summary>
        /// One group slot. The name is cached, while the session timeout and supervisor flag are
        /// read from data on each access.
        /// </summary>
        internal class Group
        {
            private KavSet data;
            public int id;
            private string name;

            public Group(KavSet data, int id)
            {
                this.update(true, data, id);
            }

            /// <summary>
            /// Points the object at slot id of data and caches the name again.
            /// </summary>
            public void update(bool init, KavSet data, int id)
            {
                this.data = data;
                this.id = id;
                name = data.TryGetValue(GF.name(id)).String;
            }

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    data.Set(GF.name(id), value);
                    name = value;
                }
            }

            public int SessionTimeout
            {
                get
                {
                    return data.TryGetValue(GF.sessionTimeout(id)).Int32;
                }
                set
                {
                    data.Set(GF.sessionTimeout(id), value);
                }
            }

            public bool Supervisor
            {
                get
                {
                    return data.TryGetValue(GF.supervisor(id)).Bool;
                }
                set
                {
                    data.Set(GF.supervisor(id), value);
                }
            }

            /// <summary>
            /// An empty name makes fromConfig treat the slot as free.
            /// </summary>
            public void release()
            {
                Name = "";
            }

            /// <summary>
            /// Defaults for a new group: a session timeout of 300 and supervisor off.
            /// </summary>
            public void activate(string name)
            {
                Name = name;
                SessionTimeout = 300;
                Supervisor = false;
            }
        }

        /// <summary>
        /// One user slot. The name and group are cached; the other fields are read from and written
        /// to data directly.
        /// </summary>
        internal class User
        {
            public KavSet data;
            public int id;
            private int group;
            private string name;
            /// <summary>
            /// The auth method stored in the slot when the object was created or last updated with
            /// init set. PasswordChangeForced compares against it.
            /// </summary>
            private AuthenticationMethod baseAuthentication;

            public User(KavSet data, int id)
            {
                this.update(true, data, id);
            }

            public void update(bool init, KavSet data, int id)
            {
                this.id = id;
                this.data = data;
                name = data.TryGetValue(UF.name(id)).String;
                group = data.TryGetValue(UF.group(id)).Int32;
                if (init)
                {
                    baseAuthentication = AuthMethod;
                }
            }

            /// <summary>
            /// True only when the auth method differs from baseAuthentication and either the auth
            /// password is missing or, with a policy password count of 2, the privacy password is
            /// missing. Example: for a user loaded with AUTH_MD5, setting AuthIndex to 1 stores
            /// AUTH_SHA; with no auth password this becomes true, and MustChangePassword is forced
            /// on.
            /// </summary>
            public bool PasswordChangeForced
            {
                get
                {
                    bool twoPasswords = false;
                    KavElement kavElement;
                    if (data.TryGetValue(PasswordPolicy.F.passwordCount, out kavElement))
                    {
                        twoPasswords = (kavElement.Int32 == 2);
                    }
                    return baseAuthentication != AuthMethod && (AuthPassword == null || (twoPasswords && PrivPassword == null));
                }
            }

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    data.Set(UF.name(id), value);
                    name = value;
                }
            }

            public int Group
            {
                get
                {
                    return group;
                }
                set
                {
                    data.Set(UF.group(id), value);
                    group = value;
                }
            }

            /// <summary>
            /// AUTH_MD5 reads as 0 and AUTH_SHA as 1, and any other stored method also reads as 0.
            /// Setting a value other than 0 or 1 changes nothing.
            /// </summary>
            public int AuthIndex
            {
                get
                {
                    switch (AuthMethod)
                    {
                        case AuthenticationMethod.AUTH_MD5: return 0;
                        case AuthenticationMethod.AUTH_SHA: return 1;
                        default: return 0;
                    }
                }
                set
                {
                    switch (value)
                    {
                        case 0: AuthMethod = AuthenticationMethod.AUTH_MD5; break;
                        case 1: AuthMethod = AuthenticationMethod.AUTH_SHA; break;
                    }
                }
            }

            /// <summary>
            /// PRIV_DES reads as 1, PRIV_AES as 2 and anything else as 0. Setting any other value
            /// stores PRIV_NONE.
            /// </summary>
            public int PrivIndex
            {
                get
                {
                    switch (PrivMethod)
                    {
                        case PrivacyMethod.PRIV_DES: return 1;
                        case PrivacyMethod.PRIV_AES: return 2;
                        default: return 0;
                    }
                }
                set
                {
                    switch (value)
                    {
                        case 1: PrivMethod = PrivacyMethod.PRIV_DES; break;
                        case 2: PrivMethod = PrivacyMethod.PRIV_AES; break;
                        default: PrivMethod = PrivacyMethod.PRIV_NONE; break;
                    }
                }
            }

            public AuthenticationMethod AuthMethod
            {
                get
                {
                    return ObjectMetadata.OIDToAuthMethod(data.TryGetValue(UF.authMethod(id)).OID);
                }
                // The method is written before the check because PasswordChangeForced reads it
                // back. Moving away from the loaded method while a password is missing sets
                // MustChangePassword.
                set
                {
                    data.Set(UF.authMethod(id), ObjectMetadata.AuthMethodToOID(value));
                    if (PasswordChangeForced)
                    {
                        MustChangePassword = true;
                    }
                }
            }

            public PrivacyMethod PrivMethod
            {
                get
                {
                    return ObjectMetadata.OIDToPrivMethod(data.TryGetValue(UF.privMethod(id)).OID);
                }
                set
                {
                    data.Set(UF.privMethod(id), ObjectMetadata.PrivMethodToOID(value));
                }
            }

            public bool MustChangePassword
            {
                get
                {
                    return data.TryGetValue(UF.mustChangePassword(id)).Bool;
                }
                set
                {
                    // While a change is forced, writing false stores true instead.
                    if (PasswordChangeForced)
                    {
                        value = true;
                    }
                    data.Set(UF.mustChangePassword(id), value);
                }
            }

            public string AuthPassword
            {
                get
                {
                    KavElement element;
                    if (data.TryGetValue(UF.authPassword(id), out element))
                    {
                        return element.String;
                    }
                    return null;
                }
                set
                {
                    // Null removes the key; the getter then returns null, and fromConfig treats
                    // the slot as having no password.
                    if (value == null)
                    {
                        data.Remove(UF.authPassword(id));
                    }
                    else
                    {
                        data.Set(UF.authPassword(id), value, KavElement.AccessType.ReadWrite);
                    }
                    if (PasswordChangeForced)
                    {
                        MustChangePassword = true;
                    }
                }
            }

            public string PrivPassword
            {
                get
                {
                    KavElement element;
                    if (data.TryGetValue(UF.privPassword(id), out element))
                    {
                        return element.String;
                    }
                    return null;
                }
                set
                {
                    if (value == null)
                    {
                        data.Remove(UF.privPassword(id));
                    }
                    else
                    {
                        data.Set(UF.privPassword(id), value, KavElement.AccessType.ReadWrite);
                    }
                    if (PasswordChangeForced)
                    {
                        MustChangePassword = true;
                    }
                }
            }

            /// <summary>
            /// AuthMethod is set before the passwords are removed, and each of those setters checks
            /// PasswordChangeForced again. The row status is set only for a non-empty name, and
            /// fromConfig needs both the status and the name to load the slot.
            /// </summary>
            public void activate(string name, int grp)
            {
                Name = name;
                Group = grp;
                AuthMethod = AuthenticationMethod.AUTH_SHA;
                PrivMethod = PrivacyMethod.PRIV_AES;
                MustChangePassword = true;
                AuthPassword = null;
                PrivPassword = null;
                if (Name != "")
                {
                    data.Set(UF.rowStatus(id), 1);
                }
            }

            /// <summary>
            /// Clears the name and both methods, sets group 0 and writes row status 6. fromConfig
            /// loads only slots with status 1, so it skips this slot.
            /// </summary>
            public void release()
            {
                Name = "";
                AuthMethod = AuthenticationMethod.AUTH_NONE;
                PrivMethod = PrivacyMethod.PRIV_NONE;
                Group = 0;
                data.Set(UF.rowStatus(id), 6);
            }
        }
    }
}
