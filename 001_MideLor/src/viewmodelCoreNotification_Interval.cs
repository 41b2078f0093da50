/*
 * Works out when a repeating notification starts, how often it repeats and when its schedule
 * window ends. The constructor takes the current local time as the start. If a notification of the
 * same type and interval is stored, the start becomes that notification's time; otherwise the
 * start moves forward by the interval. Interval_Run then gets the repeat step and End_DateTime the
 * window end, which is counted from the current time, not from the start. Interval_In must be set
 * before these helpers run.
 */
using System;

namespace MideLor
{
	public class viewmodelCoreNotification_Interval
    {
        public DateTime Interval_Start_DateTime { get; set; }
        public DateTime Interval_End_DateTime { get; set; }

        /// <summary>
        /// Codes are a digit followed by D, W or M, such as "2W", or a three-letter weekday such as
        /// "Mon".
        /// </summary>
        public String Interval_In { get; set; } = "";
        /// <summary>
        /// Stays "1D" when the code matches none of the forms Interval_Run_Check recognises.
        /// </summary>
        public String Interval_Run { get; set; } = "1D";

        public viewmodelCoreNotification_Interval(String Resync_Type, String Notification_Interval)
        {
            Boolean isNew = true;

            Interval_Start_DateTime = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_Local);
            // Set to now before the start changes, so End_DateTime measures from now even when the
            // start is moved or taken from a stored notification.
            Interval_End_DateTime = Interval_Start_DateTime;
            
            Interval_In = Notification_Interval;

            db.table_notification_list Today = CoreNotification.First_By_Type_And_Interval(Resync_Type, Interval_In);
            debug.CoreLog.debugJSON("viewmodelCoreNotification_Interval First_By_Type_And_Interval", Today);
            // A stored notification supplies the start and skips the forward shift in
            // Start_DateTime.
            if (Today != null)
            {
                Interval_Start_DateTime = Today.Notification_List_DateTime_Local;
                isNew = false;
            }

            if (isNew == true)
            {
                Start_DateTime();
            }

            Interval_Run_Check();

            End_DateTime();
            
            debug.CoreLog.debug("viewmodelCoreNotification_Interval Interval_Run " + Interval_Run + " Interval_Start_DateTime " + Interval_Start_DateTime.ToString() + " Interval_End_DateTime " + Interval_End_DateTime.ToString());
        }

        private void Start_DateTime()
        {
            // Only the first character is parsed as the count, so "2D" adds 2 days and "2W" adds
            // 14; a first character that isn't a digit, as in "xD", throws FormatException out of
            // the constructor.
            if (Interval_In.EndsWith("D") == true)
            {
                Interval_Start_DateTime = Interval_Start_DateTime.AddDays(Int16.Parse(Interval_In.Substring(0, 1)));
            }
            if (Interval_In.EndsWith("W") == true)
            {
                Interval_Start_DateTime = Interval_Start_DateTime.AddDays(Int16.Parse(Interval_In.Substring(0, 1)) * 7);
            }
            // AddMonths keeps the day of month where it can, so "1M" from 31 January lands on the
            // last day of February.
            if (Interval_In.EndsWith("M") == true)
            {
                Interval_Start_DateTime = Interval_Start_DateTime.AddMonths(Int16.Parse(Interval_In.Substring(0, 1)));
            }
            // Weekday codes end in a lowercase letter, and EndsWith is case-sensitive, so none of
            // them also matches the D, W or M checks above.
            if (Interval_In == "Mon") 
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Monday);
            }
            if (Interval_In == "Tue")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Tuesday);
            }
            if (Interval_In == "Wed")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Wednesday);
            }
            if (Interval_In == "Thu")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Thursday);
            }
            if (Interval_In == "Fri")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Friday);
            }
            if (Interval_In == "Sat")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Saturday);
            }
            if (Interval_In == "Sun")
            {
                Interval_Start_DateTime = CoreClock.GetNextWeekday(Interval_Start_DateTime, DayOfWeek.Sunday);
            }
        }

        private void Interval_Run_Check()
        {
            // Digit codes repeat at their own size; all seven weekday codes repeat weekly.
            if (Interval_In.EndsWith("D") == true)
            {
                Interval_Run = Interval_In;
            }
            if (Interval_In.EndsWith("W") == true)
            {
                Interval_Run = Interval_In;
            }
            if (Interval_In.EndsWith("M") == true)
            {
                Interval_Run = Interval_In;
            }
            if (Interval_In == "Mon")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Tue")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Wed")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Thu")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Fri")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Sat")
            {
                Interval_Run = "1W";
            }
            if (Interval_In == "Sun")
            {
                Interval_Run = "1W";
            }
        }
        
        /// <summary>
        /// Longer intervals get a longer window: "1D" gives 14 days from now, and "2W" and "1M"
        /// give four months. Other month codes end two months past their start. Remaining unlisted
        /// codes, weekdays among them, fall through to two months.
        /// </summary>
        private void End_DateTime()
        {
            if (Interval_In == "1D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddDays(14);
            }
            else if (Interval_In == "2D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(1);
            }
            else if (Interval_In == "3D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(1);
            }
            else if (Interval_In == "4D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(2);
            }
            else if (Interval_In == "5D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(2);
            }
            else if (Interval_In == "6D")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(2);
            }
            else if (Interval_In == "1W")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(2);
            }
            else if (Interval_In == "2W")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(4);
            }
            else if (Interval_In == "1M")
            {
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(4);
            }
            else if (Interval_In.EndsWith("M") == true)
            {
                // Month codes other than "1M" get their count plus two months: "3M" ends five
                // months from now.
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(Int16.Parse(Interval_In.Substring(0, 1)) + 2);
            }
            else
            {
                // Other codes, such as "7D", "3W" or a weekday, end two months from now.
                Interval_End_DateTime = Interval_End_DateTime.AddMonths(2);
            }
        }

    }
}
