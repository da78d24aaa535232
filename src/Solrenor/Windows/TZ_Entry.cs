/*
 * Describes one time zone as a UTC offset in minutes plus optional daylight-saving start and end
 * rules held as TimeOnOff values, along with a readable summary of those rules. One constructor
 * takes the rules directly; the other reads them from a TimeZoneInfo, using only its first
 * adjustment rule that has no end year. The two AdjustmentRuleString overloads format either form,
 * and ToString gives the display name, which only the TimeZoneInfo constructor sets.
 */
using System;
using System.Globalization;
using Solrenor.Controls;
namespace Solrenor.Windows {
    class TZ_entry {
        string MyName;
        string MySummary;

        public TimeOnOff StartTime {
            get { return MyStartTime; }
        }
        public TimeOnOff EndTime {
            get { return MyEndTime; }
        }

        public string Summary {
            get { return MySummary; }
        }
        public int UtcOffset {
            get { return MyUtcOffset; }
        }
        public int DaylightDelta {
            get { return MyDaylightDelta; }
        }
        public bool DstObserved {
            get { return MySupportsDaylightSavingTime; }
        }

        TimeOnOff MyStartTime = new TimeOnOff();
        TimeOnOff MyEndTime = new TimeOnOff();
        int MyUtcOffset;
        int MyDaylightDelta;
        bool MySupportsDaylightSavingTime;

        public TZ_entry( TimeOnOff start, TimeOnOff end, int utcOffset, int daylightDelta ) {
            MyStartTime = start;
            MyEndTime = end;
            MyUtcOffset = utcOffset;
            MyDaylightDelta = daylightDelta;
            // A zero delta means the zone observes no daylight-saving time.
            MySupportsDaylightSavingTime = daylightDelta != 0;
            MySummary = String.Format("ON: {0}{1}OFF: {2}", AdjustmentRuleString(start), Environment.NewLine, AdjustmentRuleString(end));

        }

        /// <summary>
        /// Rules that do end are passed over, each one overwriting the summary with the no-DST
        /// text. A zone with no open-ended rule therefore keeps that text, a zero delta and
        /// DstObserved false.
        /// </summary>
        public TZ_entry(TimeZoneInfo tzi) {
            MyName =  tzi.DisplayName;
            MyUtcOffset = (int)tzi.BaseUtcOffset.TotalMinutes;
            if (tzi.SupportsDaylightSavingTime) {
                foreach (TimeZoneInfo.AdjustmentRule odr in tzi.GetAdjustmentRules()) {
                    // *** Fix-Up Zones that don't end ***
                    if (odr.DateEnd.Year == 9999) {
                        MySupportsDaylightSavingTime = true;
                        MySummary = String.Format("ON: {0}{1}OFF: {2}", AdjustmentRuleString(odr.DaylightTransitionStart), Environment.NewLine, AdjustmentRuleString(odr.DaylightTransitionEnd));
                        MyDaylightDelta = (int)odr.DaylightDelta.TotalMinutes;
                        // ON
                        MyStartTime.Month = odr.DaylightTransitionStart.Month;
                        MyStartTime.Hour = odr.DaylightTransitionStart.TimeOfDay.Hour;
                        MyStartTime.Minute = odr.DaylightTransitionStart.TimeOfDay.Minute;
                        // OFF
                        MyEndTime.Month = odr.DaylightTransitionEnd.Month;
                        MyEndTime.Hour = odr.DaylightTransitionEnd.TimeOfDay.Hour;
                        MyEndTime.Minute = odr.DaylightTransitionEnd.TimeOfDay.Minute;
                        // else it's Nth day of the Month.
                        if (odr.DaylightTransitionStart.IsFixedDateRule) {
                            MyStartTime.Instance = odr.DaylightTransitionStart.Day;
                            MyEndTime.Instance = odr.DaylightTransitionEnd.Day;
                        } else {
                            // ON
                            MyStartTime.DayOfWeek = (int)odr.DaylightTransitionStart.DayOfWeek + 1;
                            MyStartTime.Instance = odr.DaylightTransitionStart.Week;
                            // OFF
                            MyEndTime.DayOfWeek = (int)odr.DaylightTransitionEnd.DayOfWeek + 1;
                            MyEndTime.Instance = odr.DaylightTransitionEnd.Week;
                        } // end else
                        break;
                    } else {
                        MySummary = "No Daylight Saving Time";
                    }
                }
            } else {
                MySummary = "No Daylight Saving Time";
            }

        }

        public override string ToString() {
            return MyName;
        }


        /// <summary>
        /// Fixed-date rules give an empty string. Otherwise Week 2, Sunday, March at 2:00 yields
        /// "2nd Sunday of March at" followed by the short time, with English month names rather
        /// than culture names.
        /// </summary>
        string AdjustmentRuleString(TimeZoneInfo.TransitionTime time) {
            string[] months = {"January", "February", "March",     "April",   "May",      "June",
                               "July",    "August",   "September", "October", "November", "December"};
            if (time.IsFixedDateRule)
                return "";
            else
                return String.Format("{0} {1} of {2} at {3:t}", weeknames[time.Week-1], time.DayOfWeek, months[time.Month-1], time.TimeOfDay);
        }

        /// <summary>
        /// A zero DayOfWeek gives an empty string; otherwise DayOfWeek 1 is Sunday in DayNames, and
        /// the fixed date only carries Hour and Minute into the short-time format.
        /// </summary>
        string AdjustmentRuleString(TimeOnOff time) {
            DateTimeFormatInfo dtfi = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;

            if (time.DayOfWeek == 0)
                return "";
 
            DateTime t1 = new DateTime( 2011, 1, 1, time.Hour, time.Minute, 0 );
            return String.Format("{0} {1} of {2} at {3:t}", weeknames[time.Instance-1], dtfi.DayNames[time.DayOfWeek-1], dtfi.MonthNames[time.Month-1], t1);
        }

        /// <summary>
        /// Indexed by week or instance minus 1, so values 1 to 5 are valid and 5 reads "last".
        /// </summary>
        static readonly string[] weeknames = { "1st", "2nd", "3rd", "4th", "last" };
       
    }
}
