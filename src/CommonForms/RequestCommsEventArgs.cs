using System;
using Comms;

namespace CommonForms
{
    /// <summary>
    /// Asks the owner of the connections for a dispatcher to the clock that a user logs in to.
    /// The handler fills in dispatcher, or leaves it null when the clock cannot be reached.
    /// </summary>
    internal class RequestCommsEventArgs : EventArgs
    {
        public RequestCommsEventArgs(string username, ClockConnectionInfo info)
        {
            this.username = username;
            this.info = info;
        }

        public string username { get; }

        public ClockConnectionInfo info { get; }

        public Dispatcher dispatcher { get; set; }
    }
}
