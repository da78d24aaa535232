using AccessType = KAV.KavElement.AccessType;

namespace Solrenor.Controls
{
    /// <summary>
    /// The access right of one group to one area: the value last loaded from the clock
    /// (OldPermissions) and the value now chosen (NewPermissions).
    /// </summary>
    class NewGroupAccess
    {
        int MyGroupIndex;
        string MyArea;
        AccessType MyOldPermissions;

        public NewGroupAccess(int groupIndex, string area, AccessType initial)
        {
            MyGroupIndex = groupIndex;
            MyArea = area;
            MyOldPermissions = initial;
            NewPermissions = initial;
        }

        public AccessType NewPermissions { get; set; }

        public AccessType OldPermissions
        {
            get { return MyOldPermissions; }
        }

        public bool PermissionsChanged
        {
            get { return NewPermissions != MyOldPermissions; }
        }

        /// <summary>
        /// Takes a value from the clock. Unless updateOnly, it also becomes the loaded value that
        /// changes are measured from.
        /// </summary>
        public void SetAccess(AccessType access, bool updateOnly)
        {
            NewPermissions = access;
            if (!updateOnly)
                MyOldPermissions = access;
        }
    }
}
