using System.Net;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// One notification subscription: where notifications go (IPv4 address), how (type) and, for
    /// SNMP, the security name. An address of 0.0.0.0 marks an empty slot.
    /// </summary>
    internal class ChanSubscriptions
    {
        /// <summary>
        /// The values are the device's subscription type numbers. HISTORIC and SYSLOG_OLD are the
        /// SNMPv1 and syslog kinds compatible with older units.
        /// </summary>
        public enum type
        {
            SNMPv1 = 0,
            SNMPv2c = 1,
            SNMPv3 = 3,
            SYSLOG = 7,
            HISTORIC = 128,
            SYSLOG_OLD = 135
        }

        private type MyType = type.SNMPv1;
        private IPAddress MyAddress = IPAddress.Any;
        private string MySecurityName = "";

        public type Type
        {
            set { MyType = value; }
        }

        public int TypeInt
        {
            get { return (int)MyType; }
            set { MyType = (type)value; }
        }

        /// <summary>
        /// A type number without a name is shown as the number.
        /// </summary>
        public string TypeString
        {
            get { return GetTypeString(MyType); }
        }

        public IPAddress IPV4Address
        {
            get { return MyAddress; }
            set { MyAddress = value; }
        }

        public string SecurityName
        {
            get { return MySecurityName; }
            set { MySecurityName = value; }
        }

        internal static string GetTypeString(type value)
        {
            switch (value)
            {
                case type.SNMPv1: return "SNMPv1";
                case type.SNMPv2c: return "SNMPv2";
                case type.SNMPv3: return "SNMPv3";
                case type.SYSLOG: return "Syslog";
                case type.HISTORIC: return "SNMPv1 (TTM compatable)";
                case type.SYSLOG_OLD: return "Syslog (TTM compatable)";
                default: return ((int)value).ToString();
            }
        }

        /// <summary>
        /// The inverse of TypeString. Text that names no type and is no number reads as SNMPv1.
        /// </summary>
        public static type DecodeTypeString(string text)
        {
            foreach (type t in System.Enum.GetValues(typeof(type)))
            {
                if (GetTypeString(t) == text)
                    return t;
            }
            int number;
            if (int.TryParse(text, out number))
                return (type)number;
            return type.SNMPv1;
        }

        public void TypeFromString(string text)
        {
            MyType = DecodeTypeString(text);
        }

        /// <summary>
        /// The text the change tracking compares.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", TypeString, MyAddress, MySecurityName);
        }
    }
}
