using System.Collections.Generic;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The summary values of one network port, by object name.
    /// </summary>
    internal class NodeInfo
    {
        public Dictionary<string, string> variables = new Dictionary<string, string>();

        /// <summary>
        /// Stores the value and returns true when it differs from the one held before.
        /// </summary>
        public bool set(string var, string value)
        {
            string old;
            if (variables.TryGetValue(var, out old) && old == value)
                return false;
            variables[var] = value;
            return true;
        }
    }
}
