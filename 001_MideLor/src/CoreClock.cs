using System;
using System.Globalization;
using MideLor.helper;

namespace MideLor
{
    /// <summary>
    /// Clock helpers with a format argument: now, differences against now, and culture names of
    /// days and months. The format-less bodies follow classClockLocal2.
    /// </summary>
    public static class CoreClock
    {
        #region Now

        /// <summary>
        /// Clock_Format_UTC gives UTC now; Date and Day give today's local date at midnight;
        /// every other format gives local now.
        /// </summary>
        public static DateTime DateTimeNow(CoreClockFormat Format = CoreClockFormat.Clock_Format_Local)
        {
            switch (Format)
            {
                case CoreClockFormat.Clock_Format_UTC:
                    return DateTime.UtcNow;
                case CoreClockFormat.Date:
                case CoreClockFormat.Day:
                    return DateTime.Today;
                default:
                    return DateTime.Now;
            }
        }

        public static string DateTimeMillisecondsNow()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unix seconds to a DateTime of the given format (UTC or local).
        /// </summary>
        public static DateTime ToDateTimeCorrect(long Timestamp, CoreClockFormat Format)
        {
            DateTime dtDateTime = DateTimeOffset.FromUnixTimeSeconds(Timestamp).UtcDateTime;
            return Format == CoreClockFormat.Clock_Format_UTC ? dtDateTime : dtDateTime.ToLocalTime();
        }

        /// <summary>
        /// The last sync time as the server reads it back with DateTime.Parse.
        /// </summary>
        public static string getSyncDateTime(DateTime Input)
        {
            return Input.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Differences

        public static long getDaysDiffs(DateTime DateTime_End, CoreClockFormat Format = CoreClockFormat.Clock_Format_Local)
        {
            return (long)DateTimeNow(Format).Subtract(DateTime_End).TotalDays;
        }

        /// <summary>
        /// Total hours since DateTime_End (not the hour part of the span).
        /// </summary>
        public static long getHoursDiffs(DateTime DateTime_End, CoreClockFormat Format)
        {
            return (long)DateTimeNow(Format).Subtract(DateTime_End).TotalHours;
        }

        /// <summary>
        /// True when at least Days days have passed since DateTime_Last.
        /// </summary>
        public static bool checkDaysDiffs(DateTime DateTime_Last, CoreClockFormat Format, int Days)
        {
            return DateTimeNow(Format).Subtract(DateTime_Last).TotalDays >= Days;
        }

        public static bool checkHoursDiffs(DateTime DateTime_Last, CoreClockFormat Format, int Hours)
        {
            return DateTimeNow(Format).Subtract(DateTime_Last).TotalHours >= Hours;
        }

        public static bool getMinutesDiffs(DateTime DateTime_Last, CoreClockFormat Format, int Minutes)
        {
            return DateTimeNow(Format).Subtract(DateTime_Last).TotalMinutes >= Minutes;
        }

        public static int getAge(DateTime Birth_Date, CoreClockFormat Format = CoreClockFormat.Local)
        {
            DateTime today = DateTimeNow(CoreClockFormat.Day);
            int age = today.Year - Birth_Date.Year;
            if (Birth_Date.Date > today.AddYears(-age))
            {
                age--;
            }
            return age;
        }

        /// <summary>
        /// Moves a date back by an interval code of digits plus D, W or M, such as "2W".
        /// </summary>
        public static DateTime subtractRange(DateTime Input, string Range)
        {
            if (string.IsNullOrEmpty(Range) || Range.Length < 2 || !int.TryParse(Range.Substring(0, Range.Length - 1), out int count))
            {
                return Input;
            }
            switch (Range.Substring(Range.Length - 1))
            {
                case "D": return Input.AddDays(-count);
                case "W": return Input.AddDays(-count * 7);
                case "M": return Input.AddMonths(-count);
                default: return Input;
            }
        }

        /// <summary>
        /// The first date after From that falls on Day.
        /// </summary>
        public static DateTime GetNextWeekday(DateTime From, DayOfWeek Day)
        {
            int daysToAdd = ((int)Day - (int)From.DayOfWeek + 7) % 7;
            return From.AddDays(daysToAdd == 0 ? 7 : daysToAdd);
        }

        #endregion

        #region Names

        private static CultureInfo Pick_Culture(CultureInfo Culture, CultureInfo Fallback = null)
        {
            if (Culture != null && !Culture.Equals(CultureInfo.InvariantCulture))
            {
                return Culture;
            }
            return Fallback ?? CoreRun.System_Culture;
        }

        public static string getDate(DateTime Input)
        {
            return getDate(Input, CoreClockFormat.Local, null);
        }

        public static string getDate(DateTime Input, CoreClockFormat Format, CultureInfo Culture)
        {
            CultureInfo culture = Pick_Culture(Culture);
            return Input.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }

        public static string getDateUS(DateTime Input, CoreClockFormat Format)
        {
            return Input.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string getDayName(DateTime Day)
        {
            return getDayName(Day, CoreClockFormat.Local, null, null);
        }

        public static string getDayName(DateTime Day, CoreClockFormat Format, CultureInfo Culture, CultureInfo Fallback = null)
        {
            return Day.ToString("dddd", Pick_Culture(Culture, Fallback));
        }

        public static string getShortMonthName(DateTime Month)
        {
            return Month.ToString("MMM", CoreRun.System_Culture);
        }

        public static string getMonthName(int Month, CultureInfo Culture = null, CultureInfo Fallback = null)
        {
            return Pick_Culture(Culture, Fallback).DateTimeFormat.MonthNames[Month - 1];
        }

        public static string getMonthName(DateTime Month, CoreClockFormat Format, CultureInfo Culture)
        {
            return getMonthName(Month.Month, Culture);
        }

        #endregion

        #region Zodiac

        // First day of each sign, from Capricorn (22 Dec) on, as month * 100 + day.
        private static readonly (int Start, string Sign)[] Zodiac_Table =
        {
            (120, "aquarius"), (219, "pisces"), (321, "aries"), (420, "taurus"), (521, "gemini"), (621, "cancer"),
            (723, "leo"), (823, "virgo"), (923, "libra"), (1023, "scorpio"), (1122, "sagittarius"), (1222, "capricorn")
        };

        private static string Zodiac_Sign(DateTime Birth_Date)
        {
            int key = Birth_Date.Month * 100 + Birth_Date.Day;
            string sign = "capricorn";
            foreach (var entry in Zodiac_Table)
            {
                if (key >= entry.Start)
                {
                    sign = entry.Sign;
                }
            }
            return sign;
        }

        /// <summary>
        /// The translated name of the sign (keys Zodiac_aries …).
        /// </summary>
        public static string GetZodiac(DateTime Birth_Date, CoreClockFormat Format)
        {
            return Translator.Instance["Zodiac_" + Zodiac_Sign(Birth_Date)];
        }

        /// <summary>
        /// The icon key of the sign for IconImage (mdi-zodiac-aries …).
        /// </summary>
        public static string GetZodiacIcon(DateTime Birth_Date, CoreClockFormat Format)
        {
            return "mdi-zodiac-" + Zodiac_Sign(Birth_Date);
        }

        #endregion
    }
}
