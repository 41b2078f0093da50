/*
 * Static date helpers that convert between Unix seconds and DateTime, measure spans against the
 * current time, and take names and formats from CoreRun.System_Culture. The two replace methods
 * swap the tokens (WD:0) to (WD:6) in a string for localized weekday names.
 */
using System;
using System.Collections.Generic;

namespace MideLor
{
    public class classClockLocal2
    {
        #region Functions

        public static DateTime DateTimeNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Adds the seconds to the UTC epoch and converts the result to device local time, so 86400
        /// gives 1970-01-02 00:00 UTC shown in the local zone.
        /// </summary>
        public static DateTime ToDateTimeDP(long Timestamp)
        {
            debug.CoreLog.debug("classClockLocal ToDateTime " + Timestamp.ToString(), false);
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(Timestamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// ToUniversalTime treats an input of unspecified kind as local time. Fractions are
        /// truncated toward zero, so 1970-01-01 00:01:30.9 UTC gives 90.
        /// </summary>
        public static long ToUnixTimeDP(DateTime input)
        {
            long returnvalue = (long)input.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            return returnvalue;
        }

        /// <summary>
        /// The result is positive for a future input and negative for a past one; five minutes
        /// ahead gives 300.
        /// </summary>
        public static long TotalSecondsLeftDP(DateTime input)
        {
            // Both sides are in UTC, so the result does not depend on the device's UTC offset.
            long returnvalue = (long)input.ToUniversalTime().Subtract(DateTime.UtcNow).TotalSeconds;
            return returnvalue;
        }

        public static long UnixTimeNowDP()
        {
            // Integer division drops the milliseconds, so 1500 ms after a whole second still
            // returns that second.
            long returnvalue = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000;
            return returnvalue;
        }

        public static string getDate(DateTime input)
        {
            return input.ToString(CoreRun.System_Culture.DateTimeFormat.ShortDatePattern, CoreRun.System_Culture);
        }

        public static string getDateTimeShort(DateTime input)
        {
            return input.ToString(CoreRun.System_Culture.DateTimeFormat.ShortDatePattern + " " + CoreRun.System_Culture.DateTimeFormat.ShortTimePattern, CoreRun.System_Culture);
        }

        /// <summary>
        /// Uses a fixed year-month-day pattern, whatever the culture's own date order is.
        /// </summary>
        public static string getDateUS(DateTime input)
        {
            return input.ToString("yyyy-MM-dd", CoreRun.System_Culture);
        }

        public static long getHoursDiffs(DateTime DateTime_End)
        {
            // Total hours of the span, so a gap of 1 day 3 hours returns 27.
            return (long)DateTimeNow().Subtract(DateTime_End).TotalHours;
        }

        /// <summary>
        /// Days is the whole-day part of now minus the end, so 1 day 23 hours gives 1, and a past
        /// end gives a positive count.
        /// </summary>
        public static long getDaysDiffs(DateTime DateTime_End)
        {
            return DateTimeNow().Subtract(DateTime_End).Days;
        }

        public static long getDaysDiffs(DateTime DateTime_Start, DateTime DateTime_End)
        {
            return DateTime_End.Subtract(DateTime_Start).Days;
        }

        public static string getShortDayName(int day)
        {
            // Index 0 is Sunday through 6 for Saturday, following DayOfWeek; values outside 0 to 6
            // throw.
            return CoreRun.System_Culture.DateTimeFormat.AbbreviatedDayNames[day];
        }

        public static string getShortDayName(DateTime day)
        {
            return day.ToString("ddd", CoreRun.System_Culture);
        }

        public static string replaceShortDayName(string String_To_Replace)
        {
            // Each token (WD:n) becomes the culture's short name for day n, where 0 is Sunday; in
            // en-US, "(WD:1)" becomes "(Mon)".
            var lang_days = CoreRun.System_Culture.DateTimeFormat.AbbreviatedDayNames;
            String_To_Replace = String_To_Replace.Replace("(WD:0)", "(" + lang_days[0] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:1)", "(" + lang_days[1] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:2)", "(" + lang_days[2] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:3)", "(" + lang_days[3] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:4)", "(" + lang_days[4] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:5)", "(" + lang_days[5] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:6)", "(" + lang_days[6] + ")");
            return String_To_Replace;
        }

        public static string getDayName(int day)
        {
            return CoreRun.System_Culture.DateTimeFormat.DayNames[day];
        }

        public static string getDayName(DateTime day)
        {
            return day.ToString("dddd", CoreRun.System_Culture);
        }

        public static string replaceDayName(string String_To_Replace)
        {
            var lang_days = CoreRun.System_Culture.DateTimeFormat.DayNames;
            String_To_Replace = String_To_Replace.Replace("(WD:0)", "(" + lang_days[0] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:1)", "(" + lang_days[1] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:2)", "(" + lang_days[2] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:3)", "(" + lang_days[3] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:4)", "(" + lang_days[4] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:5)", "(" + lang_days[5] + ")");
            String_To_Replace = String_To_Replace.Replace("(WD:6)", "(" + lang_days[6] + ")");
            return String_To_Replace;
        }

        public static string getShortMonthName(int month)
        {
            // Month 1 to 12 maps to index 0 to 11. The .NET array has a 13th empty entry, so 13
            // returns an empty string and 0 throws.
            return CoreRun.System_Culture.DateTimeFormat.AbbreviatedMonthNames[month - 1];
        }

        public static string getShortMonthName(DateTime month)
        {
            return month.ToString("MMM", CoreRun.System_Culture);
        }

        public static string getMonthName(int month)
        {
            return CoreRun.System_Culture.DateTimeFormat.MonthNames[month - 1];
        }

        public static string getMonthName(DateTime month)
        {
            return month.ToString("MMMM", CoreRun.System_Culture);
        }

        /// <summary>
        /// Lazily yields each date from from to thru inclusive, at midnight, ignoring the time
        /// parts; a from later than thru yields nothing.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        #endregion
    }
}
