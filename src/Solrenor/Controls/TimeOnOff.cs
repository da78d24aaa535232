namespace Solrenor.Controls
{
    /// <summary>
    /// One daylight-saving transition rule: the Instance-th DayOfWeek of Month, at Hour:Minute.
    /// DayOfWeek is 1-based (Sunday = 1) and Instance 5 means the last one in the month. A
    /// DayOfWeek of 0 makes it a fixed-date rule, with Instance as the day of the month.
    /// </summary>
    public class TimeOnOff
    {
        public int Month { get; set; }
        public int DayOfWeek { get; set; }
        public int Instance { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
    }
}
