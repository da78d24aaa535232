/*
 * Event-argument types for the connection layer: one reports a lost connection with a reason code
 * and a requested flag, one reports an established connection, and one carries the old and new
 * address after a switch. Each type is a plain holder whose public fields are filled once by its
 * constructor.
 */
using System;
using KAV;

namespace Comms
{
    /// <summary>
    /// 切断チェック、一定時間の切断、切断、KickOffなどでイベントが発生。
    /// </summary>
    internal class ConnectionLostEventArgs : EventArgs
    {
        public ClockConnectionInfo connectionInfo;
        public Reason reason;
        public bool requested;

        public ConnectionLostEventArgs(ClockConnectionInfo info, Reason reason, bool requested)
        {
            this.connectionInfo = info;
            this.reason = reason;
            this.requested = requested;
        }
        /// <summary>
        /// Cause codes carried in the reason field. Nothing shown maps them to behaviour, so
        /// handlers decide what each one means.
        /// </summary>
        public enum Reason
        {
            UNKNOWN,
            TIMEOUT,
            PASS_CHANGE,
            KICKED_OFF,
            NO_RESULT,
            AUTO_REQUEST_FAILED,
        }
    }

    /// <summary>
    /// ConnectionForm によるクロックとの接続が確立した
    /// </summary>
    internal class ConnectionMadeEventArgs : EventArgs
    {
        public ClockConnectionInfo connectionInfo;

        public ConnectionMadeEventArgs(ClockConnectionInfo info)
        {
            this.connectionInfo = info;
        }
    }

    /// <summary>
    /// 接続先の IP アドレスが切り替わった
    /// </summary>
    internal class AddressChangedEventArgs : EventArgs
    {
        public string oldAddress;
        public string newAddress;

        public AddressChangedEventArgs(string oldAddress, string newAddress)
        {
            this.oldAddress = oldAddress;
            this.newAddress = newAddress;
        }
    }
}
