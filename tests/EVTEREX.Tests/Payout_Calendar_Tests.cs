/*
 * Drives the app through scripted device sessions against a locally started API server and checks
 * the payout calendar screens against values recomputed from the sample data files. Pay_Dates
 * gives the expected dates per end number, and Two_Years_Of_Tabs and Target_Tab choose the month
 * tab to tap from today's date. Tests that need different server answers copy and edit sample
 * files into a fresh data directory and start a second server on it. Each session's output is
 * split on "\n> ", so element 0 is the start screen and element k is the screen after the k-th
 * command. Every started server is killed in a finally block so a failed assertion leaves no
 * process running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// The payout calendar against the server stand-in: calendar download, month detail, month
    /// list, year list, amount and bonus updates, news.
    /// </summary>
    public class Payout_Calendar_Tests
    {
        /// <summary>
        /// The sample data files that expected dates, amounts and news are derived from; tests that
        /// change server data copy these files rather than editing them in place.
        /// </summary>
        static readonly string Sample_Dir = Path.Combine(Device_Run.Repo_Root, "stubs", "ApiServer", "data");

        /// <summary>The server's pay dates: end number → dates.</summary>
        static Dictionary<int, List<DateTime>> Pay_Dates()
        {
            // Skip(1) drops the header row and blank lines are ignored; cell 0 is the date in
            // yyyy-MM-dd and cell 2 the end number. Each end number's dates are sorted ascending,
            // so First() finds the earliest match. A malformed row makes int.Parse or ParseExact
            // throw, and the file is read again on every call.
            return File.ReadAllLines(Path.Combine(Sample_Dir, "pay_dates.csv")).Skip(1).Where(line => line.Trim() != "")
                .Select(line => line.Split('|'))
                .GroupBy(cells => int.Parse(cells[2]), cells => DateTime.ParseExact(cells[0], "yyyy-MM-dd", CultureInfo.InvariantCulture))
                .ToDictionary(group => group.Key, group => group.OrderBy(date => date).ToList());
        }

        /// <summary>
        /// True only from October on, and only when end number 3 already has dates in next year;
        /// the tests then expect tabs for two years. Indexing [3] throws if the file has no rows
        /// for end number 3.
        /// </summary>
        static bool Two_Years_Of_Tabs()
        {
            return DateTime.Now.Month >= 10 && Pay_Dates()[3].Any(date => date.Year == DateTime.Now.Year + 1);
        }

        /// <summary>The month tab a month-detail test looks at: January of next year while next year's tabs show, else this month; and the number to tap.</summary>
        static (DateTime Month, string Tap) Target_Tab()
        {
            DateTime now = DateTime.Now;
            // Example: in May with one year of tabs the target is May 1st and the command is "tap
            // 6" (1 + 5); in November with next year's dates present it is January 1st of next
            // year, also "tap 6".
            return Two_Years_Of_Tabs() ? (new DateTime(now.Year + 1, 1, 1), "tap 6") : (new DateTime(now.Year, now.Month, 1), "tap " + (1 + now.Month));
        }

        /// <summary>Adds Anna (born 2015, with Kinderzuschlag 297 € until December in two years when asked) and Ben (born 2018), then goes back to the main screen.</summary>
        static string[] Two_Children(bool supplement)
        {
            // "type 2 3" enters end number 3, the number all expectations in this class use; the
            // first child is then added with a name and birth date.
            var commands = new List<string> { "type 2 3", "menu", "tap 8", "type 1 Anna", "date 2 2015-03-01" };
            // With the supplement the toggle is switched on, 297 is typed and the end month and
            // year are picked before saving; without it the child is saved directly.
            commands.AddRange(supplement ? new[] { "toggle 6", "type 7 297", "tap 8", "pick 3 11", "pick 4 1", "tap 6", "tap 10" } : new[] { "tap 7" });
            commands.AddRange(new[] { "tap 1", "type 1 Ben", "date 2 2018-06-10", "tap 7", "back" });
            return commands.ToArray();
        }

        /// <summary>
        /// Invariant M/d/yyyy without leading zeros, e.g. 5 March 2026 gives "3/5/2026", the form
        /// the month detail and year list screens are matched against.
        /// </summary>
        static string Date_Text(DateTime date) => date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

        [Fact]
        public void Calendar_Download_Leaves_The_Sync_View_And_The_Button_Loads_New_Dates()
        {
            string data = Device_Run.New_Data_Dir();
            // With no server URL the session cannot download anything, so the screen stays on the
            // loading notice.
            Assert.Contains("The payout dates are being loaded", Device_Run.Last_Screen(Device_Run.Session(data, null, "type 2 3")));

            // The first server has no pay dates for this year yet, the second one has them.
            string year = DateTime.Now.Year.ToString();
            string old_Dir = Device_Run.New_Data_Dir();
            // Drops every row whose date starts with the current year; the header does not start
            // with a year and is kept.
            File.WriteAllLines(Path.Combine(old_Dir, "pay_dates.csv"), File.ReadAllLines(Path.Combine(Sample_Dir, "pay_dates.csv")).Where(line => !line.StartsWith(year + "-")));
            using var old_Server = Device_Run.Start_Server(out string old_Url, old_Dir);
            using var new_Server = Device_Run.Start_Server(out string new_Url);
            try
            {
                // "wait 1" gives the download time to finish; the server answers but has no dates
                // for this year, so the app leaves the loading view and shows the not-loaded
                // notice instead.
                string stored = Device_Run.Last_Screen(Device_Run.Session(data, old_Url, "wait 1"));
                Assert.DoesNotContain("The payout dates are being loaded", stored);
                Assert.Contains("The payout dates for this year have not been loaded yet", stored);

                // Without a connection the button keeps the stored dates.
                Device_Run.Session(data, null, "tap 2", "wait 1");
                // After a tap without a connection the stored table must still hold rows, i.e. the
                // button does not clear stored dates when the download fails.
                using (var db = new SQLite.SQLiteConnection(Path.Combine(data, "home", ".config", "kindergeld.db3")))
                {
                    Assert.NotEqual(0, db.ExecuteScalar<int>("select count(*) from pay_date_list"));
                }

                string loaded = Device_Run.Last_Screen(Device_Run.Session(data, new_Url, "tap 2"));
                Assert.Contains("Payout dates for end number 3", loaded);
                // Counts date texts ending in "/year" followed by whitespace and "(", one per
                // monthly row with its weekday, so twelve rows for the current year.
                Assert.Equal(12, Regex.Matches(loaded, "/" + year + @"\s+\(").Count);
            }
            finally
            {
                old_Server.Kill(true);
                new_Server.Kill(true);
            }
        }

        [Fact]
        public void Month_Detail_Shows_Pay_Day_Account_Date_Marker_And_The_Sum_Of_Two_Children()
        {
            (DateTime month, string tap) = Target_Tab();
            using var server = Device_Run.Start_Server(out string url);
            try
            {
                string output = Device_Run.Session(Device_Run.New_Data_Dir(), url, Two_Children(true).Append(tap).ToArray());
                string screen = Device_Run.Last_Screen(output);

                // The account date is the day after payout, moved to Monday on a weekend: payout
                // on a Friday gives Saturday plus two, payout on a Saturday gives Sunday plus one.
                // The Saturday check runs first, so a date it moves never reaches the Sunday
                // check.
                DateTime pay = Pay_Dates()[3].First(date => date.Year == month.Year && date.Month == month.Month);
                DateTime account = pay.AddDays(1);
                if (account.DayOfWeek == DayOfWeek.Saturday) account = account.AddDays(2);
                if (account.DayOfWeek == DayOfWeek.Sunday) account = account.AddDays(1);
                // The trailing "\n" makes the pattern match the whole date, so "3/1/2026" cannot
                // pass as a prefix of a longer value.
                Assert.Matches(@"Payout date:\s+" + Regex.Escape(Date_Text(pay)) + "\n", screen);
                Assert.Matches(@"In your account:\s+" + Regex.Escape(Date_Text(account)) + "\n", screen);
                // Prefixing every line with "| " lets the day number match either at the start of
                // a line or after a cell separator, so day 5 cannot match inside 15. Only one day
                // may carry the marker.
                Assert.Matches(@"(^|\| )" + pay.Day + @" +\[#9ED034\]", screen.Replace("\n", "\n| "));
                Assert.Single(Regex.Matches(screen, @"\[#9ED034\]"));
                // Hand calculation: Anna and Ben are children 1 and 2 at 259 € each (rate of 2026
                // and 2027, no bonus month in the sample data), plus Anna's Kinderzuschlag of 297 €.
                Assert.Matches(@"Amount:\s+815 €", screen);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Month_List_Shows_Every_End_Number_Highlights_The_Own_And_Asks_For_A_Missing_One()
        {
            // The tapped index depends on the tab count: 14 with twelve tabs, 18 with sixteen.
            int box = 2 + (Two_Years_Of_Tabs() ? 16 : 12);
            using var server = Device_Run.Start_Server(out string url);
            try
            {
                // No end number is entered first, so screen 2 shows the list with the prompt and
                // screen 3 the number page; after typing 3 and reopening the list through the
                // menu, screen 6 shows it again.
                string[] screens = Device_Run.Session(Device_Run.New_Data_Dir(), url, "tap 5", "wait 1", "tap " + box, "type 1 3", "menu", "tap 6").Split("\n> ");
                var pay_Dates = Pay_Dates();
                foreach (int shown in new[] { 2, 6 })
                {
                    // A row holds the end number, the date as dd.MM.yyyy, the weekday in
                    // parentheses and an optional grey marker.
                    var rows = Regex.Matches(screens[shown], @"^(\d)  (\d\d\.\d\d\.\d{4})  \((\w+)\)( \[#E6E6E6\])?$", RegexOptions.Multiline);
                    // Exactly the end numbers 0 to 9, in this order.
                    Assert.Equal(Enumerable.Range(0, 10), rows.Select(row => int.Parse(row.Groups[1].Value)));
                    foreach (Match row in rows)
                    {
                        DateTime date = DateTime.ParseExact(row.Groups[2].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                        Assert.Contains(date, pay_Dates[int.Parse(row.Groups[1].Value)]);
                        Assert.Equal(date.DayOfWeek.ToString(), row.Groups[3].Value);
                        // The marker appears only on screen 6 and only on end number 3's row; on
                        // screen 2 no number is set yet, so no row is marked.
                        Assert.Equal(shown == 6 && row.Groups[1].Value == "3", row.Groups[4].Success);
                    }
                }
                Assert.Contains("Enter your end number now", screens[2]);
                Assert.Contains("(pageChild_Benefit_Number)", screens[3]);
                Assert.DoesNotContain("Enter your end number now", screens[6]);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Year_List_Shows_The_Own_Pay_Dates_And_Highlights_The_Next_Pay_Month()
        {
            bool two_Years = Two_Years_Of_Tabs();
            using var server = Device_Run.Start_Server(out string url);
            try
            {
                string[] commands = two_Years ? new[] { "type 2 3", "wait 1", "tap 3" } : new[] { "type 2 3", "wait 1" };
                // Skips the start screen and the screen after typing the number, leaving one
                // screen per year tab, so the tab index equals the year offset from now.
                string[] screens = Device_Run.Session(Device_Run.New_Data_Dir(), url, commands).Split("\n> ").Skip(2).Take(commands.Length - 1).ToArray();

                // The next pay month: this month's pay day plus five days (past a weekend) not yet
                // over, else the next month.
                DateTime now = DateTime.Now;
                List<DateTime> own = Pay_Dates()[3];
                // Throws if end number 3 has no date in the current month.
                DateTime this_Month = own.First(date => date.Year == now.Year && date.Month == now.Month);
                DateTime over = this_Month.AddDays(5);
                if (over.DayOfWeek == DayOfWeek.Saturday) over = over.AddDays(2);
                if (over.DayOfWeek == DayOfWeek.Sunday) over = over.AddDays(1);
                // Example: payout on the 3rd gives a limit of the 8th; on the 10th the limit has
                // passed, so the next month's date is expected to be highlighted.
                DateTime next = over < now ? own.First(date => date > this_Month) : this_Month;

                var highlighted = new List<DateTime>();
                for (int tab = 0; tab < screens.Length; tab++)
                {
                    Assert.Contains("Payout dates for end number 3", screens[tab]);
                    var rows = Regex.Matches(screens[tab], @"^\w+  (\d+/\d+/\d{4})  \((\w+)\)( \[#E6E6E6\])?$", RegexOptions.Multiline);
                    Assert.Equal(own.Where(date => date.Year == now.Year + tab).Select(Date_Text), rows.Select(row => row.Groups[1].Value));
                    highlighted.AddRange(rows.Where(row => row.Groups[3].Success).Select(row => DateTime.ParseExact(row.Groups[1].Value, "M/d/yyyy", CultureInfo.InvariantCulture)));
                }
                // Across all tabs exactly one row is highlighted, and it is the computed date.
                Assert.Equal(new[] { next }, highlighted);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Amount_And_Bonus_Updates_From_The_Server_Change_The_Sums()
        {
            (DateTime month, string tap) = Target_Tab();
            string data = Device_Run.New_Data_Dir();
            using var server = Device_Run.Start_Server(out string url);
            string before;
            try
            {
                before = Device_Run.Last_Screen(Device_Run.Session(data, url, Two_Children(false).Append(tap).ToArray()));
            }
            finally
            {
                server.Kill(true);
            }
            // Without the supplement each of the two children gets 259 €, 518 € in all.
            Assert.Matches(@"Amount:\s+518 €", before);
            Assert.DoesNotContain("child bonus", before);

            // A month later the server has a new rate for the year and a bonus for the month.
            string new_Dir = Device_Run.New_Data_Dir();
            // Raising Amount_Version is what the edited amounts travel with; the rate replacement
            // below writes the file unchanged if the key text is not found.
            File.WriteAllText(Path.Combine(new_Dir, "config.json"), File.ReadAllText(Path.Combine(Sample_Dir, "config.json")).Replace("\"Amount_Version\": 1005", "\"Amount_Version\": 1006"));
            File.WriteAllText(Path.Combine(new_Dir, "amounts.json"), File.ReadAllText(Path.Combine(Sample_Dir, "amounts.json")).Replace("\"Child_Benefit_" + month.Year + "_1\": \"259\"", "\"Child_Benefit_" + month.Year + "_1\": \"270\""));
            // One bonus falls in the target month; the other two are in 2020 and do not affect it.
            File.WriteAllText(Path.Combine(new_Dir, "bonus_months.json"), "[ { \"Month\": \"" + month.ToString("yyyy-MM") + "\", \"Amount\": 150 }, { \"Month\": \"2020-09\", \"Amount\": 200 }, { \"Month\": \"2020-10\", \"Amount\": 100 } ]");
            string preferences_File = Path.Combine(data, "Preferences.json");
            JsonNode preferences = JsonNode.Parse(File.ReadAllText(preferences_File));
            foreach (string key in new[] { "KG_Config_Last_Update_DateTime", "Month_Bonus_Last_Check_DateTime" })
            {
                // Moving both last-check times back thirty days makes the next session fetch
                // config and bonus data again.
                preferences[key]["Value"] = DateTime.Now.AddDays(-30).ToString("o", CultureInfo.InvariantCulture);
            }
            File.WriteAllText(preferences_File, preferences.ToJsonString());

            using var new_Server = Device_Run.Start_Server(out string new_Url, new_Dir);
            try
            {
                string after = Device_Run.Last_Screen(Device_Run.Session(data, new_Url, tap));
                // (270 € + 150 € bonus) for each of the two children.
                Assert.Matches(@"Amount:\s+840 €", after);
                // 300 € is the 150 € bonus for each of the two children.
                Assert.Contains("child bonus of 300 €", after);
            }
            finally
            {
                new_Server.Kill(true);
            }

            // A server with only one bonus month leaves the other two slots empty.
            File.WriteAllText(Path.Combine(new_Dir, "bonus_months.json"), "[ { \"Month\": \"" + month.ToString("yyyy-MM") + "\", \"Amount\": 160 }, { \"Month\": \"\", \"Amount\": 0 }, { \"Month\": \"\", \"Amount\": 0 } ]");
            preferences = JsonNode.Parse(File.ReadAllText(preferences_File));
            // Only the bonus check is moved back here; the config with the new rate was already
            // fetched. 2 × (270 € + 160 €) gives 860 €.
            preferences["Month_Bonus_Last_Check_DateTime"]["Value"] = DateTime.Now.AddDays(-30).ToString("o", CultureInfo.InvariantCulture);
            File.WriteAllText(preferences_File, preferences.ToJsonString());
            using var one_Bonus_Server = Device_Run.Start_Server(out string one_Bonus_Url, new_Dir);
            try
            {
                Assert.Matches(@"Amount:\s+860 €", Device_Run.Last_Screen(Device_Run.Session(data, one_Bonus_Url, tap)));
            }
            finally
            {
                one_Bonus_Server.Kill(true);
            }
        }

        [Fact]
        public void News_Are_Downloaded_Once_A_Day_Newest_First_And_A_Link_Goes_To_The_Launcher()
        {
            string data = Device_Run.New_Data_Dir();
            using var server = Device_Run.Start_Server(out string url);
            string[] screens;
            try
            {
                // Screen 3 is the news list after the first "tap 3", screen 4 the item opened by
                // the second, screen 5 the result of tapping the link.
                screens = Device_Run.Session(data, url, "type 2 3", "menu", "tap 3", "tap 3", "tap 2").Split("\n> ");
            }
            finally
            {
                server.Kill(true);
            }
            string list = screens[3];
            Assert.Contains("(pageNews)", list);
            // IndexOf returns -1 for a missing title, so requiring newest > 0 with the ordering
            // checks that all three titles are present and newest first; the list is the failure
            // message.
            int newest = list.IndexOf("Änderungen rechtzeitig melden"), middle = list.IndexOf("Kindergeld 2026: 259 Euro pro Kind"), oldest = list.IndexOf("Kindergeld steigt 2025 auf 255 Euro");
            Assert.True(newest > 0 && newest < middle && middle < oldest, list);
            Assert.Contains("(pageNewsDetail)", screens[4]);
            Assert.Contains("Versäumte Meldungen können zu Rückforderungen führen.", screens[4]);
            Assert.Contains("Launcher: open https://www.arbeitsagentur.de/familie-und-kinder", screens[5]);

            // The same day a server with a newer item is not asked again.
            string new_Dir = Device_Run.New_Data_Dir();
            JsonArray news = JsonNode.Parse(File.ReadAllText(Path.Combine(Sample_Dir, "news.json"))).AsArray();
            // The added item is dated one hour ago, so it is newer than every sample item.
            news.Add(new JsonObject { ["News_ID"] = 4, ["News_Title"] = "Neue Nachricht von heute", ["News_Text"] = "<p>Neu.</p>", ["News_DateTime"] = DateTime.Now.AddHours(-1).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) });
            File.WriteAllText(Path.Combine(new_Dir, "news.json"), news.ToJsonString());
            using var new_Server = Device_Run.Start_Server(out string new_Url, new_Dir);
            try
            {
                // Same data directory on the same day: the list still shows the stored items and
                // not the new one, so the second server was not asked.
                string again = Device_Run.Last_Screen(Device_Run.Session(data, new_Url, "menu", "tap 3"));
                Assert.Contains("Änderungen rechtzeitig melden", again);
                Assert.DoesNotContain("Neue Nachricht von heute", again);
            }
            finally
            {
                new_Server.Kill(true);
            }
        }
    }
}
