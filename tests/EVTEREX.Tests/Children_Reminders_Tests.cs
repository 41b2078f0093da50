using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// Children (add, edit, delete, entitlement cards, Kinderzuschlag date layer, missing-case layer) and
    /// local reminders (scheduling, settings page, taps), driven on the device as a user does.
    /// </summary>
    public class Children_Reminders_Tests
    {
        // The child page after "menu", "tap 8" with the add form open: [1] name, [2] birth date,
        // [3]/[4] only-count, [5]/[6] supplement switch; with the switch on [7] amount, [8] valid till,
        // [9] remind date, [10] add; an adult adds the case picker as [3] and shifts the rest by one.
        private static readonly string[] Add_Anna_With_Supplement =
        {
            "type 1 Anna O'Brien", "date 2 2015-03-20", "toggle 6", "type 7 120", "tap 8", "pick 3 5", "pick 4 0", "tap 6", "tap 10"
        };

        /// <summary>
        /// This is three years ahead of now. The supplement steps pick month index 5 and year index
        /// 0, and the card is then expected to read 30.06. of this year.
        /// </summary>
        private static string Valid_Till_Year => (DateTime.Now.Year + 3).ToString(CultureInfo.InvariantCulture);

        private static string Db_Path(string data) => Path.Combine(data, "home", ".config", "kindergeld.db3");

        private static string[] Screens(string output) => output.Split("\n> ");

        /// <summary>
        /// Reads the euro figure after "Amount:". If the screen has no such line, the group is
        /// empty and int.Parse throws FormatException.
        /// </summary>
        private static int Amount(string screen) => int.Parse(Regex.Match(screen, @"Amount:\s+(\d+) €").Groups[1].Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Flattens the groups in order; for example, groups of 5 and 6 commands become commands 1
        /// to 11, and the screen indices below follow that count.
        /// </summary>
        private static string Session(string data, string api, params string[][] parts)
        {
            return Device_Run.Session(data, api, parts.SelectMany(p => p).ToArray());
        }

        [Fact]
        public void Add_Child_Checks_Its_Fields_Stores_Once_And_Shows_A_Card_And_The_Month_Sum()
        {
            using Process server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // Screens checked below: 4 after adding with an empty name, 8 after an adult Ben
                // without a case, 16 after entering Ben a second time, and 24 after adding Anna's
                // supplement with no valid-till month.
                string output = Session(data, api,
                    new[] { "type 2 5", "menu", "tap 8", "tap 7", "tap 1" },
                    new[] { "type 1 Ben", "date 2 2005-01-01", "tap 8", "tap 1", "pick 3 2", "tap 8" },
                    new[] { "tap 1", "type 1 Ben", "date 2 2005-01-01", "pick 3 2", "tap 8", "tap 1", "tap 9", "tap 1" },
                    new[] { "type 1 Anna O'Brien", "date 2 2015-03-20", "toggle 6", "type 7 120", "tap 10", "tap 1" },
                    Add_Anna_With_Supplement.Skip(4).ToArray(),
                    new[] { "back" });
                string[] screens = Screens(output);

                Assert.Contains("Please enter the child's name.", screens[4]);
                Assert.Contains("Please select the child's situation (from 18 years on).", screens[8]);
                Assert.Contains("This child has already been entered.", screens[16]);
                // A supplement without its valid-till month is refused, not stored without an end.
                Assert.Contains("was not recognized as a valid DateTime", screens[24]);

                string list = screens[screens.Length - 3];
                Assert.Contains("(pageChild)", list);
                // Worked example: before 20 March of this year Anna is a year younger, so on
                // 19.03.2025 she is 9 and from 20.03.2025 she is 10.
                Assert.Contains("Anna O'Brien\n    Birthday  20.03.2015 (" + (DateTime.Today < new DateTime(DateTime.Today.Year, 3, 20) ? DateTime.Today.Year - 2016 : DateTime.Today.Year - 2015) + ")", list);
                Assert.Contains("Zodiac sign  Pisces", list);
                Assert.Contains("Situation  In first vocational training / studies", list);
                Assert.Contains("Child supplement  120€", list);
                Assert.Contains("Granted until  30.06." + Valid_Till_Year, list);
                // Ben appears once even though he was entered twice.
                Assert.Single(Regex.Matches(list, @"\] Ben\n"));
                // Adds up every benefit figure on the cards. The main screen's amount must equal
                // that sum plus the 120 € supplement.
                int benefits = Regex.Matches(list, @"entitled to child benefit  (\d+)€").Sum(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));

                string main = screens[screens.Length - 2];
                Assert.Contains("(pageMain)", main);
                Assert.Equal(benefits + 120, Amount(main));

                using var db = new SQLiteConnection(Db_Path(data));
                // Both children are stored as Active, and the apostrophe in O'Brien survives the
                // round trip.
                Assert.Equal(new[] { "Anna O'Brien", "Ben" }, db.QueryScalars<string>("select Child_Name from child_list where Child_Status_For_Server='Active' order by Child_Name").ToArray());
            }
            finally { server.Kill(true); }
        }

        [Fact]
        public void Edit_Keeps_Name_And_Supplement_Month_Cancel_Leaves_It_And_Delete_Marks_The_Row()
        {
            using Process server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // Edit form of a child with supplement: [8] valid till, [10] save, [11] delete, [12] cancel.
                string output = Session(data, api,
                    new[] { "type 2 5", "menu", "tap 8" },
                    Add_Anna_With_Supplement,
                    new[] { "tap 2", "tap 8", "tap 6", "tap 10" },
                    new[] { "tap 2", "type 1 Anna B", "tap 12" },
                    new[] { "tap 2", "type 1 Anna B", "tap 10" },
                    new[] { "tap 2", "tap 11", "tap 1", "back" });
                // Counting from command 13: screen 14 shows the valid-till picker, 16 the list
                // after saving, 19 after cancel, 22 after saving the new name, 24 the delete
                // question, 25 the list after confirming and 26 the main screen.
                string[] screens = Screens(output);

                // The stored June is preselected in the month list (German names) while the app speaks English.
                Assert.Contains("Picker: Juni ", screens[14]);
                Assert.Contains("Anna O'Brien\n", screens[16]);
                Assert.Contains("Granted until  30.06." + Valid_Till_Year, screens[16]);
                Assert.Contains("Anna O'Brien\n", screens[19]);
                Assert.DoesNotContain("Anna B", screens[19]);
                Assert.Contains("[2] Anna B\n", screens[22]);
                Assert.Contains("Do you really want to delete this child?", screens[24]);
                Assert.DoesNotContain("Anna B", screens[25]);
                Assert.Contains("(pageMain)", screens[26]);
                // With no active child left, the main screen shows no amount.
                Assert.DoesNotContain("Amount:", screens[26]);

                using var db = new SQLiteConnection(Db_Path(data));
                // Delete only marks the row: it remains, with the edited name and the status
                // 'Delete'.
                Assert.Equal(new[] { "Anna B|Delete" }, db.QueryScalars<string>("select Child_Name || '|' || Child_Status_For_Server from child_list").ToArray());
            }
            finally { server.Kill(true); }
        }

        [Fact]
        public void Adult_Child_Without_Case_Shows_The_Layer_Once_A_Day_And_Edit_Now_Opens_The_Child_Page()
        {
            using Process server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // The first session enters Ben as an under-age child, so no case is needed yet.
                Device_Run.Session(data, api, "type 2 5", "menu", "tap 8", "type 1 Ben", "date 2 2012-01-01", "tap 7");
                using (var db = new SQLiteConnection(Db_Path(data)))
                {
                    // Entered as a child, Ben has grown up since: 18 or over, and no case yet.
                    Assert.Equal(1, db.Execute("update child_list set Child_Birth_Date='2000-01-01T00:00:00.000' where Child_Name='Ben'"));
                }

                // At the next start the layer is on the start screen (0). Tap 3 leaves it for the
                // child page, where Ben's situation is still unset.
                string[] second = Screens(Device_Run.Session(data, api, "tap 3"));
                Assert.Contains("-- layer (layerChild_Case_Missing) --", second[0]);
                Assert.Contains("(pageChild)", second[1]);
                Assert.DoesNotContain("-- layer", second[1]);
                Assert.Contains("Situation  Please select", second[1]);

                // A third start on the same day no longer shows the layer.
                string third = Device_Run.Session(data, api);
                Assert.Contains("(pageMain)", third);
                Assert.DoesNotContain("layerChild_Case_Missing", third);
            }
            finally { server.Kill(true); }
        }

        [Fact]
        public void Notification_Settings_Reschedule_The_Reminders_Kept_In_Step_With_The_List_And_Across_Restarts()
        {
            using Process server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // The birthday is 40 days ahead and five years back, so Mia turns 5 and both the
                // 14-day and the 7-day reminder fall in the future.
                DateTime birthday = DateTime.Today.AddDays(40);
                string birth = birthday.AddYears(-5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Settings page: [3] benefit time, [4] birthday switch, [5] interval, [6] birthday time, [8] vibration.
                // The first wait lets the start's own reminder check finish, as a user's first look does.
                string output = Device_Run.Session(data, api,
                    "wait 2", "type 2 5", "menu", "tap 8", "type 1 Mia", "date 2 " + birth, "tap 7", "wait 2", "notifications",
                    "menu", "tap 12", "time 3 08:30", "wait 2", "notifications",
                    "pick 5 4", "time 6 07:15", "wait 2", "notifications",
                    "toggle 8", "wait 2", "notifications",
                    "toggle 4", "wait 2", "notifications");
                string[] screens = Screens(output);
                // Formats a day relative to the birthday; for example, Day(-14) is 26 days from
                // today.
                string Day(int days) => birthday.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                // The indices are the notifications commands: 9 with the defaults (birthday 14
                // days before at 10:00), 14 after the benefit time becomes 08:30, 18 after
                // interval index 4 and 07:15, 21 after the vibration switch, and 24 after the
                // birthday switch.
                Assert.Contains(Day(-14) + " 10:00  Birthday reminder — Mia turns 5 ", screens[9]);
                Assert.Matches(@"\d{4}-\d\d-\d\d 10:00  Child benefit transferred", screens[9]);
                Assert.Matches(@"\d{4}-\d\d-\d\d 08:30  Child benefit transferred", screens[14]);
                Assert.DoesNotContain("10:00  Child benefit", screens[14]);
                Assert.Contains(Day(-7) + " 07:15  Birthday reminder", screens[18]);
                // Changing the interval replaces the 14-day reminder rather than adding a second
                // one.
                Assert.DoesNotContain(Day(-14), screens[18]);
                Assert.Contains(Day(-7) + " 07:15  Birthday reminder", screens[21]);
                Assert.Matches(@"08:30  Child benefit transferred", screens[21]);
                Assert.DoesNotContain("Birthday reminder", screens[24]);
                int benefit_count = Regex.Matches(screens[24], "Child benefit transferred").Count;
                Assert.True(benefit_count > 0);

                // After a restart the phone still holds the same reminders, one notification_list row each.
                string again = Screens(Device_Run.Session(data, api, "notifications"))[1];
                // Compares from the heading "notifications:" onward, so the echoed command and
                // anything printed before it are ignored.
                Assert.Equal(screens[24].Substring(screens[24].IndexOf("notifications:")), again.Substring(again.IndexOf("notifications:")));
                using var db = new SQLiteConnection(Db_Path(data));
                // Each scheduled benefit reminder must have exactly one 08:30 row.
                Assert.Equal(benefit_count, db.ExecuteScalar<int>("select count(*) from notification_list where Notification_List_Type='Child_Benefit' and Notification_List_DateTime_Local like '%08:30%'"));
                // The table holds no other rows, so the switched-off birthday reminder left
                // nothing behind.
                Assert.Equal(benefit_count, db.ExecuteScalar<int>("select count(*) from notification_list"));
            }
            finally { server.Kill(true); }
        }

        [Fact]
        public void Tapping_A_Reminder_Opens_Its_Link_Once_Or_Its_Page()
        {
            using Process server = Device_Run.Start_Server(out string api);
            try
            {
                string output = Device_Run.Session(Device_Run.New_Data_Dir(), api, "wait 2", "type 2 5",
                    "push data='{\"title\":\"Read\",\"message\":\"News\",\"payload\":{\"Action\":\"Notify_Just_Show\",\"Link\":\"https://www.app-site.example/n\"}}'",
                    "notifications", "notify 1",
                    "push data='{\"title\":\"Kids\",\"message\":\"Check\",\"payload\":{\"Action\":\"Notify_Just_Show\",\"Link\":\"menu_child\"}}'",
                    "notifications", "notify 1");
                string[] screens = Screens(output);
                // Screen 4 lists the first reminder and screen 5 is its tap. Screen 7 is the list
                // after the second push, and screen 8 is the second tap.
                Assert.Contains("1) ", screens[4]);
                // Single requires the web link to be opened exactly once for the one tap.
                Assert.Single(Regex.Matches(screens[5], "Launcher: open https://www.app-site.example/n"));
                // A tapped reminder is removed from the list.
                Assert.DoesNotContain("Read — News", screens[7]);
                Assert.Contains("Kids — Check", screens[7]);
                // The in-app target menu_child opens the child page.
                Assert.Contains("(pageChild)", screens[8]);
            }
            finally { server.Kill(true); }
        }
    }
}
