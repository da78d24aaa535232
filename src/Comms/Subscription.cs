using System;
using System.Collections.Generic;

namespace Comms
{
    /// <summary>
    /// Keeps track of the subscription status and handler of its associated keys, added and removed in <see cref="Comms.Channel"/>
    /// </summary>
    /// <seealso cref="Comms.Channel.subscribe"/>
    /// <seealso cref="Comms.Channel.unsubscribe"/>
    class Subscription
    {
        /// <summary>
        /// Comms keys monitored by this subscription
        /// </summary>
        public List<string> keys;
        /// <summary>
        /// The rate at which to monitor the keys in this subscription
        /// </summary>
        public Rate rate;
        /// <summary>
        /// Event added to each key on subscribing, and to be removed when unsubscribing
        /// </summary>
        public EventHandler<NotificationEventArgs> handler;

        /// <summary>
        /// Monitoring frequencies with which to check comms see <see cref="Channel.subscriptionRate"/>
        /// </summary>
        public enum Rate
        {
            /// <summary>
            /// Ordered from least to most frequent checking. STATIC is the first member, so an
            /// unassigned Rate field reads as STATIC.
            /// </summary>
            STATIC, SLOW, FAST
        }
    }
}
