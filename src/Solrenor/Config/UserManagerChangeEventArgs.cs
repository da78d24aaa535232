/*
 * Event data that holds whether changes are available, together with a KavSet named delta.
 */
using System;

namespace Solrenor.Config
{
    class UserManagerChangeEventArgs : EventArgs
    {
        internal bool changesAvailable;
        internal KAV.KavSet delta;

        internal UserManagerChangeEventArgs(bool c, KAV.KavSet delta)
        {
            changesAvailable = c;
            this.delta = delta;
        }
    }
}
