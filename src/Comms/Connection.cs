/*
 * Declares the enumerations a communications layer uses for authentication and privacy methods,
 * debug levels, login states, reboot levels and result codes.
 */
namespace Comms
{
    internal enum AuthenticationMethod
    {
        AUTH_NONE = 0,
        /// <summary>
        /// An alias with the same value as AUTH_NONE, so both names compare equal.
        /// </summary>
        NONE = AUTH_NONE,
        AUTH_MD5 = 1,
        AUTH_SHA = 2
    }

    internal enum CommsDebugLevel
    {
        RX_MESSAGE_PRE = 0,
        TX_MESSAGE_PRE = 1,
        DECODE_DEBUG = 2,
        ENCODE_DEBUG = 3
    }

    internal enum LoginStatus
    {
        LOGIN_ONLINE = 0,
        LOGIN_CONNECTING = 1,
        LOGIN_OFFLINE = 2,
        LOGIN_FAILED = 3,
        LOGIN_TIMEDOUT = 4
    }

    internal enum PrivacyMethod
    {
        PRIV_NONE = 0,
        PRIV_DES = 1,
        PRIV_AES = 4
    }

    internal enum RebootLevel
    {
        NO_RELOGIN = 0,
        COLD = 1,
        WARM = 2,
        HOT = 3,
        RL_SESSION = 4
    }

    internal enum Result
    {
        SUCCESS = 0,
        /// <summary>
        /// OK and Success share 0 with SUCCESS, so a switch can use only one of the three as a case
        /// label.
        /// </summary>
        OK = SUCCESS,
        Success = SUCCESS,
        BAD_OBJECT = 1,
        AUTH_FAILURE = 2,
        NO_ACCESS = 3,
        BAD_VALUE = 4,
        NEED_REBOOT = 5,
        CANCELLED = 6,
        TIMEOUT = 7,
        PROTOCOL_ERROR = 8,
        HARDWARE_ERROR = 9,
        TOO_BIG = 10,
        PASSWORD_CHANGE = 11,
        UNIMPLEMENTED = 12,
        RETRY = 13
    }
}
