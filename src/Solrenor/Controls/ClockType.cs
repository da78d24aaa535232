namespace Solrenor.Controls
{
    /// <summary>
    /// How a clock face shows the time. TimeTab steps through these in this order on a click.
    /// </summary>
    public enum ClockType
    {
        Analog,
        Digital12,
        Digital24
    }
}
