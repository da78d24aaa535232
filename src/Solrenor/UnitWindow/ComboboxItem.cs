/*
 * Wraps a UserTabControl for use as a combo box entry: the box displays ToString, which is the
 * panel's PanelName, and the selected item hands back the wrapped control through control.
 */
namespace Solrenor.UnitWindow
{
    // Combobox Item class
    /// <summary>
    /// Used for the unit combo boxes.
    /// </summary>
    internal class ComboboxItem
	{
		UserTabControl MyRoot;

        public string Text
        {
            get
            {
                return MyRoot.PanelName;
            }
        }

        public UserTabControl control
        {
            get
            {
                return MyRoot;
            }
        }

        public override string ToString()
        {
            return MyRoot.PanelName;
        }     

        public ComboboxItem(UserTabControl root)
		{
			MyRoot = root;
		}
	}
}
