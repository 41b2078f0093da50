/*
 * Calls the MideLor library directly, with no device process: the CoreClock date helpers,
 * CoreRun's cached settings over CorePreferences, CoreDB's SQLite wrapper and
 * viewmodelCoreNotification_Interval. The settings and database tests change static state
 * (CoreConfig values, the cache, the database prepared by Test_Environment.Core_DB) that is shared
 * by the whole test process.
 */
using System;
using System.Globalization;
using MideLor;
using MideLor.config;
using MideLor.db;
using Xunit;

namespace EVTEREX.Tests
{
    public class MideLor_Core_Tests
    {
        [Fact]
        public void CoreClock_Differences_Count_Whole_Spans()
        {
            DateTime now = DateTime.UtcNow;
            // 27.5 hours back counts as 27, so only whole hours are counted.
            Assert.Equal(27, CoreClock.getHoursDiffs(now.AddHours(-27.5), CoreClockFormat.Clock_Format_UTC));
            // true once the given number of days has passed: 3 days and a minute pass a limit of
            // 3, 2 days do not, and DateTime.MinValue passes 30.
            Assert.True(CoreClock.checkDaysDiffs(now.AddDays(-3).AddMinutes(-1), CoreClockFormat.Clock_Format_UTC, 3));
            Assert.False(CoreClock.checkDaysDiffs(now.AddDays(-2), CoreClockFormat.Clock_Format_UTC, 3));
            Assert.True(CoreClock.checkDaysDiffs(DateTime.MinValue, CoreClockFormat.Clock_Format_UTC, 30));
            // 119 minutes is short of 2 whole hours.
            Assert.False(CoreClock.checkHoursDiffs(now.AddMinutes(-119), CoreClockFormat.Clock_Format_UTC, 2));
            Assert.True(CoreClock.getMinutesDiffs(now.AddMinutes(-11), CoreClockFormat.Clock_Format_UTC, 10));
        }

        [Fact]
        public void CoreClock_Formats_Names_And_Ranges()
        {
            var de = new CultureInfo("de-DE");
            var date = new DateTime(2024, 3, 10);
            // 10 March 2024 is a Sunday, which the day-name, next-weekday and zodiac checks rely
            // on.
            Assert.Equal("10.03.2024", CoreClock.getDate(date, CoreClockFormat.Local, de));
            Assert.Equal("2024-03-10", CoreClock.getDateUS(date, CoreClockFormat.Clock_Format_Local));
            Assert.Equal("März", CoreClock.getMonthName(3, de));
            Assert.Equal("Sonntag", CoreClock.getDayName(date, CoreClockFormat.Local, CultureInfo.InvariantCulture, de));
            Assert.Equal(date.AddDays(-14), CoreClock.subtractRange(date, "2W"));
            Assert.Equal(date.AddMonths(-1), CoreClock.subtractRange(date, "1M"));
            Assert.Equal(date, CoreClock.subtractRange(date, "Today"));
            Assert.Equal(new DateTime(2024, 3, 11), CoreClock.GetNextWeekday(date, DayOfWeek.Monday));
            // The next Sunday from a Sunday is a week later, not the same day.
            Assert.Equal(new DateTime(2024, 3, 17), CoreClock.GetNextWeekday(date, DayOfWeek.Sunday));
            Assert.Equal("mdi-zodiac-pisces", CoreClock.GetZodiacIcon(date, CoreClockFormat.Local));
            Assert.Equal("mdi-zodiac-capricorn", CoreClock.GetZodiacIcon(new DateTime(2020, 1, 5), CoreClockFormat.Local));
            // Worked example: for someone born 31.12.2000, on 01.06.2025 the expected value is
            // 2025 - 2000 - 1 = 24. Only on 31 December is the 1 not subtracted.
            Assert.Equal(DateTime.Today.Year - 2000 - (DateTime.Today < new DateTime(DateTime.Today.Year, 12, 31) ? 1 : 0), CoreClock.getAge(new DateTime(2000, 12, 31)));
        }

        [Fact]
        public void CoreRun_Save_Get_Defaults_And_Cache_Wipe()
        {
            // Writes to the shared default table, so Get falls back to this value for a key that
            // was never saved.
            CoreConfig.App_Cache_Default["Test_Default_Hour"] = "10:00";
            Assert.Equal("10:00", CoreRun.Get<string>("Test_Default_Hour"));
            Assert.Equal(0, CoreRun.Get<int>("Test_Unknown_Number"));
            Assert.Equal("InternalAds", CoreRun.Get<string>("Banner_Service_Prio"));

            CoreRun.Save<string>("Test_Default_Hour", "07:30");
            CoreRun.Save<DateTime>("Test_Date", new DateTime(2024, 5, 1, 8, 0, 0));
            Assert.Equal("07:30", CoreRun.Get<string>("Test_Default_Hour"));
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), CoreRun.Get<DateTime>("Test_Date"));
            Assert.True(CorePreferences.GetAll().ContainsKey("Test_Date"));

            // a stored cache older than the build is wiped to the factory settings once
            new CoreRun();
            // Setting Cache_Version_Now one above the stored version makes the stored cache older
            // than the build.
            CoreConfig.Cache_Version_Now = CoreRun.Get<int>("Cache_Version") + 1;
            CoreRun.Remove("Test_Default_Hour");
            Assert.False(CoreRun.Validate_Cache());
            // This construction performs the wipe: the stored version is brought up to date and
            // the removed key falls back to its default of 10:00.
            new CoreRun();
            Assert.Equal(CoreConfig.Cache_Version_Now, CoreRun.Get<int>("Cache_Version"));
            Assert.True(CoreRun.Validate_Cache());
            Assert.Equal("10:00", CoreRun.Get<string>("Test_Default_Hour"));
        }

        [Fact]
        public void CoreDB_Creates_Tables_And_Runs_Parameterised_Queries()
        {
            Test_Environment.Core_DB();
            Assert.True(CoreDB.CoreDB_Property.DB_Is_Perfect);
            Assert.True(CoreDB.TableExists("stat_sync"));
            Assert.True(CoreDB.TableExists("notification_list"));

            CoreDB.Insert(new table_stat_sync { Stat_Sync_Date_US = "2024-05-01", Stat_Sync_Field = "O'Brien", Stat_Sync_Count = 2 });
            // Values go in as ? parameters, so the quote in O'Brien needs no escaping. The count
            // goes from 2 to 3.
            CoreDB.Execute("update stat_sync set Stat_Sync_Count=Stat_Sync_Count+1 where Stat_Sync_Field=?", "O'Brien");
            var rows = CoreDB.Query<table_stat_sync>("select * from stat_sync where Stat_Sync_Field=? and Stat_Sync_Date_US=?", "O'Brien", "2024-05-01");
            Assert.Single(rows);
            Assert.Equal(3, rows[0].Stat_Sync_Count);
            // A query on a missing table yields an empty list, not an exception.
            Assert.Empty(CoreDB.Query<table_stat_sync>("select * from no_such_table"));
        }

        [Fact]
        public void Notification_Interval_From_Code()
        {
            Test_Environment.Core_DB();
            DateTime before = DateTime.Now;
            var weeks = new viewmodelCoreNotification_Interval("Test_Interval", "2W");
            Assert.Equal("2W", weeks.Interval_Run);
            // Each range is bounded by times taken before and after the call, so clock movement
            // cannot fail the check. 2W starts two weeks ahead and ends four months ahead.
            Assert.InRange(weeks.Interval_Start_DateTime, before.AddDays(14), DateTime.Now.AddDays(14));
            Assert.InRange(weeks.Interval_End_DateTime, before.AddMonths(4), DateTime.Now.AddMonths(4));

            var monday = new viewmodelCoreNotification_Interval("Test_Interval", "Mon");
            // A weekday name becomes a weekly run that starts on the next such day and ends two
            // months ahead.
            Assert.Equal("1W", monday.Interval_Run);
            Assert.Equal(DayOfWeek.Monday, monday.Interval_Start_DateTime.DayOfWeek);
            Assert.InRange(monday.Interval_End_DateTime, before.AddMonths(2), DateTime.Now.AddMonths(2));
        }
    }
}
