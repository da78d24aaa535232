namespace Asn1Ber
{
    /// <summary>
    /// The element tags of values on the wire, as the BerTag constants number them.
    /// </summary>
    internal enum BerType : uint
    {
        Boolean = BerTag.UniversalBoolean,
        Integer = BerTag.UniversalInteger,
        OctetString = BerTag.UniversalOctetString,
        Null = BerTag.UniversalNull,
        ObjectIdentifier = BerTag.UniversalOid,
        IPAddress = BerTag.SnmpIpAddress,
        Counter = BerTag.SnmpCounter32,
        Gauge = BerTag.SnmpGuage32,
        TimeTicks = BerTag.SnmpTimeTicks,
        Opaque = BerTag.SnmpOpaque,
        Counter64 = BerTag.SnmpCounter64,
        NoSuchObject = BerTag.NullNoSuchObject,
        NoSuchInstance = BerTag.NullNoSuchInstance,
        EndOfMibView = BerTag.NullEndOfMibView,
        AccessDenied = BerTag.NullNoAccess,
        BadValue = BerTag.NullBadValue
    }
}
