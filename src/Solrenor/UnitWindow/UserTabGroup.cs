using System.Collections.Generic;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The network pages of one Ethernet port, shown together when the port is picked in the
    /// network summary.
    /// </summary>
    internal class UserTabGroup
    {
        private string MyName;
        private int MyPortIndex;
        private List<UserTabControl> MyControls = new List<UserTabControl>();

        public UserTabGroup(string name, int portIndex)
        {
            MyName = name;
            MyPortIndex = portIndex;
        }

        public List<UserTabControl> Controls
        {
            get { return MyControls; }
        }

        public void Add(UserTabControl tab)
        {
            MyControls.Add(tab);
        }

        /// <summary>
        /// The page whose panel name is tabName, or null.
        /// </summary>
        public UserTabControl Find(string tabName)
        {
            return MyControls.Find(x => x.PanelName == tabName);
        }

        public override string ToString()
        {
            return MyName;
        }
    }
}
