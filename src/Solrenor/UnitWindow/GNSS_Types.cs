namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The satellite constellations a receiver reports.
    /// </summary>
    internal enum GNSS_Types
    {
        GPS,
        GALILEO,
        BEIDOU
    }
}
