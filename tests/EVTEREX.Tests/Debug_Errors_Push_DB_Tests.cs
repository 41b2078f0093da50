/*
 * Runs the app as a child process, fed a stdin script by Run, with every outside URL pointing at
 * one server process per test. The output holds one screen per command, split by "\n> ", so s[k]
 * is the screen after the k-th command. Received reads what the server stored under "Received" in
 * state.json, filtered by kind. Some tests change the app's files between runs, such as the DB
 * version, a corrupted database or a settings store in the old format, and check how the next
 * start handles them. Alive_Push_Tests uses Run's done check to stop the device as soon as the
 * server has recorded its answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// The debug area, error reporting, remote push, the screenshot layer, the DB life-cycle
    /// layers and the start-up migration, run as a user does on the device with the server stand-in.
    /// </summary>
    public class Debug_Errors_Push_DB_Tests
    {
        /// <summary>From the main screen: settings, about, the version tapped 11 times, the password.</summary>
        static readonly string[] Open_Debug = new[] { "menu", "tap 11", "tap 4" }
            .Concat(Enumerable.Repeat("tap 1", 11))
            .Concat(new[] { "type 1 DEBUG_PASSWORD_PLACEHOLDER", "tap 2" }).ToArray();

        /// <summary>
        /// Matches a "Jan" row of the calendar followed by a date, which proves the calendar has
        /// loaded.
        /// </summary>
        static readonly Regex Month_Row = new Regex(@"\nJan  \d+/\d+/\d{4}");

        [Fact]
        public void Debug_Area_Opens_After_The_Password_And_Its_Pages_Work()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // Worked indices: "type 2 5" is s[1], the 11 version taps are s[5] to s[15], and
                // s[15] already shows pageDebug's password gate.
                var commands = new List<string> { "type 2 5", "menu", "tap 11", "tap 4" };
                commands.AddRange(Enumerable.Repeat("tap 1", 11));
                commands.AddRange(new[]
                {
                    "type 1 secret", "tap 2",                                  // wrong password: the gate stays
                    "type 1 DEBUG_PASSWORD_PLACEHOLDER", "tap 2",
                    "tap 1", "tap 22", "type 23 End_Number", "tap 25", "back", // cache: reset Remote_Config, search
                    "tap 3", "tap 11", "back",                                 // function: test_api
                    "tap 6", "type 1 Server_DateTime", "tap 5", "back",        // log
                    "tap 2", "tap 1", "tap 2", "back", "notifications",        // notification: test in 15 s, pending list
                    "tap 4", "tap 5", "back",                                  // push me: Notify_Just_Show
                    "tap 5", "back", "tap 7", "back",                          // internal ads, version
                    "tap 9", "menu",                                           // fake login: no such account on the server
                });
                string[] s = Run(data, api, commands.ToArray()).Split("\n> ");

                Assert.Contains("(pageSettingsAboutUs)", s[14]);
                Assert.Contains("(pageDebug)", s[15]);
                // s[17] follows the wrong password, so the gate is still shown and the cache list
                // is not.
                Assert.Contains("Entry \"Passwort\"", s[17]);
                Assert.DoesNotContain("(Cache list)", s[17]);
                // s[19] follows the right password, showing the debug menu, and "tap 1" makes
                // s[20] the cache page.
                Assert.Contains("(Fake Login)", s[19]);
                Assert.Contains("(pageDebug_Cache)", s[20]);
                Assert.Contains("App_Rating\n[5] Entry: Never", s[20]);
                Assert.Matches(@"Remote_Config\n\[20\] Entry: [^\n]+h  \[21\] Entry: 0  \[22\] \(Reset\)", s[20]);
                // s[23] is the search for "End_Number", which matches the end-number key but not
                // DB_Version.
                Assert.Contains("Child_Benefit_End_Number  String", s[23]);
                Assert.DoesNotContain("DB_Version", s[23]);
                // The reset sets the sync time to DateTime.MinValue, which is stored as
                // "0001-01-01…".
                Assert.Matches("\"Remote_Config_Last_Sync_DateTime\": \\{\\s*\"Type\": \"DateTime\",\\s*\"Value\": \"0001-01-01", File.ReadAllText(Path.Combine(data, "Preferences.json")));
                Assert.Contains("1 entries", s[30]);
                Assert.Contains("\"Received\":{\"page\":\"test_api\"", s[30]);
                Assert.Contains("Test Nachricht, die in 15 Sekunden kommt", s[34]);
                Assert.Contains("Test Nachricht", s[36]);
                // "Push me" sends a request that the server stores under "push", with its category
                // field.
                Assert.Contains(Received(server, "push"), r => r["Fields"]["Push_Cat"].ToString() == "Notify_Just_Show");
                Assert.Contains("(pageDebug_Internal_Ads)", s[40]);
                Assert.Contains("Ads_ID", s[40]);
                Assert.Contains("MideLor Version", s[42]);
                Assert.Contains("EVTEREX: ", s[42]);
                // The fake login finds no account on the server, so s[45] still offers to log in.
                Assert.Contains("Log in / register", s[45]);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Error_List_Checks_Name_And_Mail_Then_Sends_And_Reports_Reach_The_Server()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // s[6] follows the send with empty fields, s[10] follows the send with "bad-mail",
                // and s[13] follows the send with a valid address.
                var commands = new List<string> { "type 2 5", "menu", "tap 11", "tap 4", "tap 3", "tap 4", "tap 1", "type 1 Max", "type 2 bad-mail", "tap 4", "tap 1", "type 2 max@example.org", "tap 4", "tap 1" };
                commands.AddRange(Enumerable.Repeat("tap 1", 11));
                commands.AddRange(new[] { "type 1 DEBUG_PASSWORD_PLACEHOLDER", "tap 2", "tap 3", "tap 10", "back", "back", "back", "tap 1", "toggle 5", "wait 2" });
                string[] s = Run(data, api, commands.ToArray()).Split("\n> ");

                Assert.Contains("Please enter your name.", s[6]);
                Assert.Contains("Please enter your email address.", s[6]);
                Assert.Contains("The email address is not valid.", s[10]);
                Assert.Contains("The error log has been sent.", s[13]);
                var sent = Assert.Single(Received(server, "app_error_list"));
                Assert.Equal("Max", sent["Fields"]["User_Name"].ToString());
                Assert.Equal("max@example.org", sent["Fields"]["User_Mail"].ToString());
                Assert.Contains("Error Step Log:", sent["Fields"]["App_Error_Text"].ToString());
                // The debug test event must reach the error-report endpoint, which the server
                // stores under "sentry".
                Assert.Contains(Received(server, "sentry"), r => r["Text"].ToString().Contains("Test Event"));
                Assert.Contains("Send diagnostic data  [5] Switch: on", s[s.Length - 2]);
                // Diagnostic data is not received within this run; the next run, with "wait 1",
                // sends it along with the performance log.
                Assert.Empty(Received(server, "diagnostic_data"));

                Run(data, api, "wait 1");
                Assert.Contains(Received(server, "diagnostic_data"), r => r["Fields"]["Performance_Log_V1"].ToString().Contains("MideLor.CoreRun"));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Pushes_Are_Filtered_Shown_Tapped_And_Reach_The_Receivers()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // The first run opens the debug area and sends "push me", and that request's data
                // field is replayed as a push below.
                Run(data, api, new[] { "type 2 5" }.Concat(Open_Debug).Concat(new[] { "tap 4", "tap 5" }).ToArray());
                string pushed = Assert.Single(Received(server, "push"))["Fields"]["data"].ToString();
                Assert.Contains("\"Notify_Just_Show\"", pushed);

                File.WriteAllText(Path.Combine(data, "home", ".local", "share", "Debug_Activate.txt"), "");
                string output = Run(data, api,
                    Push("News", "Notify_Just_Show", "\"Link\":\"menu_news\""),
                    "push data='" + pushed + "'",
                    Push("Lang DE", "Notification_Lang", "\"Lang\":\"DE\""),
                    Push("Lang EN", "Notification_Lang", "\"Lang\":\"en\""),
                    Push("Old version", "Notification_Version", "\"Version\":\"android1300\""),
                    Push("This version", "Notification_Version", "\"Version\":\"android1348\""),
                    Push("Not for me", "Notify_Just_Show", "\"ANA\":[\"android1348\"]"),
                    Push("No action", "", ""),
                    "notifications", "notify 1",
                    "push-action open title=Hallo action_notification_id=5", "push-dismiss title=Hallo");
                string[] s = output.Split("\n> ");
                // The 8 pushes are s[1] to s[8], "notifications" is s[9] and "notify 1" is s[10].
                string listed = s[9];
                Assert.Contains("News — m", listed);
                Assert.Contains("Test: Notify_Just_Show", listed);
                Assert.Contains("Lang EN", listed);
                Assert.Contains("This version", listed);
                // Expected filtering: only the lowercase "en" language push, the android1348
                // version push and pushes with an action are listed. The push whose ANA list holds
                // android1348 is not listed.
                Assert.DoesNotContain("Lang DE", listed);
                Assert.DoesNotContain("Old version", listed);
                Assert.DoesNotContain("Not for me", listed);
                Assert.DoesNotContain("No action", listed);
                Assert.Matches(@"\n  1\) [^\n]*  News — m", listed);
                // Entry 1 is the News push, and opening it follows its menu_news link to pageNews.
                Assert.Contains("(pageNews)", s[10]);
                string logcat = File.ReadAllText(Path.Combine(data, "logcat.txt"));
                Assert.Contains("ActionId: open", logcat);
                Assert.Contains("NotificationManager: cancel notification 5", logcat);
                Assert.Contains("CoreNotification_Center Dismissed", logcat);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Screenshot_Layer_From_A_Push_Link_Registers_The_Run_At_The_Screenshot_Service()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                // s[4] follows "notify 1" and shows the screenshot layer, and "tap 4" picks
                // Android 5, which closes it in s[5].
                string[] s = Run(Device_Run.New_Data_Dir(), api, "type 2 5", Push("Screens", "Notify_Just_Show", "\"Link\":\"menu_screenshot_make\""), "notifications", "notify 1", "tap 4", "wait 1").Split("\n> ");
                Assert.Contains("-- layer (layerScreenshot_Selection) --", s[4]);
                Assert.Contains("1080/1920", s[4]);
                Assert.Contains("[4] (Android 5)\n", s[4]);
                Assert.Contains("(iPhone 6.5) (disabled)", s[4]);
                Assert.DoesNotContain("-- layer", s[5]);
                var init = Assert.Single(Received(server, "screenshot_init"));
                Assert.Equal("Android_5", init["Fields"]["Device_System"].ToString());
                Assert.Equal("28", init["Fields"]["Lang_Count"].ToString());
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void DB_Version_Bump_Renews_The_DB_And_Keeps_The_Calendar()
        {
            var server = Device_Run.Start_Server(out string api);
            // data is created outside try because the second run, after the server is killed, uses
            // it.
            string data = Device_Run.New_Data_Dir();
            try
            {
                Assert.Matches(Month_Row, Device_Run.Last_Screen(Run(data, api, "type 2 5")));
            }
            finally
            {
                server.Kill(true);
            }
            string preferences = Path.Combine(data, "Preferences.json");
            var stored = JsonNode.Parse(File.ReadAllText(preferences));
            // With the stored DB_Version set to 75, the next start renews the database and stores
            // 76.
            stored["DB_Version"]["Value"] = 75;
            File.WriteAllText(preferences, stored.ToJsonString());

            // No server now: the calendar can only come from the renewed DB.
            Assert.Matches(Month_Row, Device_Run.Last_Screen(Run(data, "http://127.0.0.1:9/1.0/", "wait 1")));
            Assert.Equal(76, (int)JsonNode.Parse(File.ReadAllText(preferences))["DB_Version"]["Value"]);
        }

        [Fact]
        public void Corrupt_DB_Shows_The_Repair_Layer_Whose_Button_Repairs_It()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                Run(data, api, "type 2 5");
                string db = Path.Combine(data, "home", ".config", "kindergeld.db3");
                using (var connection = new SQLite.SQLiteConnection(db))
                {
                    // The TRUNCATE checkpoint writes the WAL into the main file, so the overwrite
                    // below reaches all of the data.
                    connection.ExecuteScalar<int>("PRAGMA wal_checkpoint(TRUNCATE)");
                }
                byte[] bytes = File.ReadAllBytes(db);
                // The first 4096 bytes are kept and every byte after them becomes 0x5A, and the
                // WAL and shared-memory files are emptied.
                Array.Fill(bytes, (byte)0x5A, 4096, bytes.Length - 4096);
                File.WriteAllBytes(db, bytes);
                File.WriteAllBytes(db + "-wal", new byte[0]);
                File.WriteAllBytes(db + "-shm", new byte[0]);

                // The error report goes out in the background, so the phone stays on a little longer.
                string[] s = Run(data, api, "tap 2", "tap 2", "wait 3").Split("\n> ");
                Assert.Contains("-- layer (layerDB_Must_Be_Repaired) --", s[0]);
                Assert.DoesNotContain("-- layer", s[1]);
                Assert.Contains("(Download payout dates)", s[1]);
                Assert.Matches(Month_Row, s[3]);
                Assert.Contains(Received(server, "sentry"), r => r["Text"].ToString().Contains("\"Error_Version\""));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Old_Property_Store_Moves_Into_The_Settings_Once()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                string data = Device_Run.New_Data_Dir();
                // The first run creates the AppFiles folder; Single throws unless exactly one
                // exists.
                Run(data, api);
                // An install of the old app: its settings only in PropertyStore.forms.
                string store = Path.Combine(Directory.GetDirectories(data, "AppFiles", SearchOption.AllDirectories).Single(), "PropertyStore.forms");
                // Removing the settings and every database file leaves PropertyStore.forms as the
                // only source of the settings.
                File.Delete(Path.Combine(data, "Preferences.json"));
                foreach (string file in Directory.GetFiles(Path.Combine(data, "home", ".config"), "kindergeld.db3*")) File.Delete(file);
                Write_Property_Store(store);

                Run(data, api);
                string preferences = File.ReadAllText(Path.Combine(data, "Preferences.json"));
                Assert.Matches("\"Child_Benefit_End_Number\": \\{\\s*\"Type\": \"String\",\\s*\"Value\": \"7\"", preferences);
                // Notification_Show_Vibrate from the old store must arrive as
                // Notification_Vibrate.
                Assert.Matches("\"Notification_Vibrate\": \\{\\s*\"Type\": \"Boolean\",\\s*\"Value\": false", preferences);
                Assert.Contains("Payout dates for end number 7", Device_Run.Last_Screen(Run(data, api, "wait 1")));
            }
            finally
            {
                server.Kill(true);
            }
        }

        static void Write_Property_Store(string file)
        {
            // Mixes null, string, int and bool values, written as binary XML by
            // DataContractSerializer.
            var properties = new Dictionary<string, object>
            {
                ["User_Name"] = null,
                ["Child_Benefit_End_Number"] = "7",
                ["App_Version_Now"] = 1200,
                ["Notification_Show_Vibrate"] = false,
                ["Error_Log_List"] = "[]",
            };
            using var stream = File.Create(file);
            using var writer = XmlDictionaryWriter.CreateBinaryWriter(stream);
            new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, properties);
        }

        /// <summary>The device's push command with a message as the push service delivers it.</summary>
        internal static string Push(string title, string action, string more)
        {
            // Push("News", "Notify_Just_Show", "\"Link\":\"menu_news\"") gives push
            // data='{"title":"News","message":"m","payload":{"Action":"Notify_Just_Show","Link":"menu_news"}}'.
            // An empty action gives payload {} and drops more. No value is escaped.
            string payload = action == "" ? "{}" : "{\"Action\":\"" + action + "\"" + (more == "" ? "" : "," + more) + "}";
            return "push data='{\"title\":\"" + title + "\",\"message\":\"m\",\"payload\":" + payload + "}'";
        }

        /// <summary>What the server stand-in stored of this kind (state.json in its data folder).</summary>
        internal static List<JsonNode> Received(Process server, string kind)
        {
            // Argument 4 of the server's start is taken as its data folder. A missing file or kind
            // gives an empty list.
            string file = Path.Combine(server.StartInfo.ArgumentList[4], "state.json");
            if (!File.Exists(file)) return new List<JsonNode>();
            return JsonNode.Parse(File.ReadAllText(file))["Received"]?[kind]?.AsArray().ToList() ?? new List<JsonNode>();
        }

        internal static string Run(string data, string api_Url, params string[] commands)
        {
            return Run(data, api_Url, null, commands);
        }

        /// <summary>
        /// One start of the app as run.sh starts it: every outside address of the app at the server.
        /// With done, the phone is switched off as soon as done() holds (checked while it runs).
        /// </summary>
        internal static string Run(string data, string api_Url, Func<bool> done, params string[] commands)
        {
            // The build configuration is the name of the folder above the test's base directory,
            // for example "Debug" for bin/Debug/net10.0, and picks the same Device.dll build.
            string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(Device_Run.Repo_Root, "stubs", "Device", "bin", config, "net10.0", "Device.dll"));
            var server = new Uri(api_Url);
            // Every outside URL of the app shares the API URL's host and port.
            string address = server.Host + ":" + server.Port;
            info.Environment["EVTEREX_DATA_DIR"] = data;
            info.Environment["EVTEREX_API_URL"] = api_Url;
            info.Environment["EVTEREX_ADS_URL"] = "http://" + address + "/ads/";
            info.Environment["EVTEREX_LEAD_URL"] = "http://" + address + "/lead/track.lead.php";
            info.Environment["EVTEREX_SCREENSHOT_URL"] = "http://" + address + "/screenshot/";
            info.Environment["EVTEREX_SENTRY_DSN"] = "http://public@" + address + "/1";
            using var process = Process.Start(info);
            // Reading stdout and stderr before writing stdin keeps full pipe buffers from blocking
            // the child.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            // "quit" ends the script, and closing stdin signals that no more commands follow.
            foreach (var line in commands.Append("quit")) process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            var clock = Stopwatch.StartNew();
            // Checks every 500 ms and kills the process tree once done() holds or 300 s have
            // passed.
            while (!process.WaitForExit(500))
            {
                if ((done != null && done()) || clock.Elapsed > TimeSpan.FromSeconds(300))
                {
                    process.Kill(true);
                    break;
                }
            }
            process.WaitForExit();
            // The result is stdout followed by stderr.
            return output.Result + error.Result;
        }
    }

    /// <summary>The device's alive answer comes 1 to 120 s after the push; this test waits for it.</summary>
    public class Alive_Push_Tests
    {
        [Fact]
        public void Fake_Login_Registers_The_Device_And_An_MDA_Push_Answers_Alive()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                using (var client = new HttpClient())
                {
                    var form = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["page"] = "user_add", ["User_Login_New"] = "testanmeldung", ["User_Mail_New"] = "test@example.org",
                        ["User_Password1"] = "dGVzdDEyMw==", ["User_Password2"] = "dGVzdDEyMw==", ["agb"] = "1",
                    });
                    // The account is registered directly at the API before the device logs in with
                    // it.
                    Assert.Contains("\"Status\":\"1\"", client.PostAsync(api, form).Result.Content.ReadAsStringAsync().Result);
                }
                string state = Path.Combine(server.StartInfo.ArgumentList[4], "state.json");
                // A device counts as alive once its Last_Alive no longer starts with "0001",
                // DateTime.MinValue.
                Func<bool> alive = () => File.Exists(state) && JsonNode.Parse(File.ReadAllText(state))["Devices"].AsArray().Any(d => !d["Last_Alive"].ToString().StartsWith("0001"));

                var commands = new List<string> { "type 2 5" };
                commands.AddRange(new[] { "menu", "tap 11", "tap 4" });
                commands.AddRange(Enumerable.Repeat("tap 1", 11));
                commands.AddRange(new[] { "type 1 DEBUG_PASSWORD_PLACEHOLDER", "tap 2", "tap 9", "wait 6", "menu", "menu" });
                commands.Add(Debug_Errors_Push_DB_Tests.Push("", "MDA", ""));
                // 65 waits of 2 s give the 130 s named in the assertion message, and done() stops
                // the run early.
                commands.AddRange(Enumerable.Repeat("wait 2", 65));
                string output = Debug_Errors_Push_DB_Tests.Run(Device_Run.New_Data_Dir(), api, alive, commands.ToArray());

                // s[20] is the screen after the second "menu", counting "type 2 5" (1), three menu
                // steps (4), 11 taps (15), the password (17), "tap 9" (18) and "wait 6" (19).
                Assert.Matches(@"\[1\] .*testanmeldung", output.Split("\n> ")[20]);
                Assert.True(alive(), "no mobile_device_alive within 130 s");
                // The server must have stored fields with MDNS set to "True".
                Assert.Matches("\"Fields\": \\{[^}]*\"MDNS\": \"True\"", File.ReadAllText(state));
            }
            finally
            {
                server.Kill(true);
            }
        }
    }
}
