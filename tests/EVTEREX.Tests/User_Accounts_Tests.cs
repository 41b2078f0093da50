using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using SkiaSharp;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// User accounts and sync, driven on the device against the server stand-in: register, login,
    /// logout, account settings, forgotten data, self edit, delete, sync between two installs,
    /// device registration.
    /// </summary>
    public class User_Accounts_Tests
    {
        // Menu numbers: logged out 1 = "Log in / register", 8 = My children, 11 = Settings;
        // logged in 1 = the user header, 7 = My children, 10 = Settings.

        static Dictionary<string, string> Post(string api_Url, params string[] key_Values)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // key_Values alternates name and value, so it must have an even length; with three
            // items, key_Values[3] is out of range.
            for (int i = 0; i < key_Values.Length; i += 2) fields.Add(new KeyValuePair<string, string>(key_Values[i], key_Values[i + 1]));
            using var client = new HttpClient();
            // Blocks on .Result because the tests are synchronous.
            string reply = client.PostAsync(api_Url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
            using var json = JsonDocument.Parse(reply);
            // Every value becomes a string: numbers keep their text, and arrays or objects keep
            // their JSON text, so "Status" compares to "1" and nested lists can be parsed again.
            return json.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
        }

        /// <summary>
        /// For example, "ab" is sent as "YWI=".
        /// </summary>
        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        static Dictionary<string, string> Login(string api_Url, string login, string password)
        {
            return Post(api_Url, "page", "login", "User_Login", login, "User_Password", B64(password));
        }

        static void Add_Account(string api_Url, string login, string password, string mail)
        {
            // Both password fields match, the terms are accepted and the newsletter is declined; a
            // refused setup fails the test here and not later.
            var reply = Post(api_Url, "page", "user_add", "User_Login_New", login, "User_Mail_New", mail, "User_Password1", B64(password), "User_Password2", B64(password), "agb", "1", "User_Newsletter_Add", "0");
            Assert.Equal("1", reply["Status"]);
        }

        /// <summary>
        /// Carriage returns are stripped so asserts hold on either line ending.
        /// </summary>
        static string Preferences(string data) => File.ReadAllText(Path.Combine(data, "Preferences.json")).Replace("\r", "");

        static string Stored(string data, string key)
        {
            using var json = JsonDocument.Parse(Preferences(data));
            // Each entry is an object holding a "Value"; a missing key gives null, not an
            // exception.
            return json.RootElement.TryGetProperty(key, out var entry) ? entry.GetProperty("Value").ToString() : null;
        }

        /// <summary>A 300x200 picture file, as a user's photo that is not square.</summary>
        static string Wide_Picture()
        {
            // Each picture gets a unique name inside the run's data folder.
            string path = Path.Combine(Test_Environment.Data_Dir, "photo-" + Guid.NewGuid().ToString("N") + ".png");
            using var bitmap = new SKBitmap(300, 200);
            using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.SteelBlue);
            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        static string[] Login_From_Main(string login, string password)
        {
            // From the main screen, menu item 1 is "Log in / register" while logged out; the wait
            // gives the login reply time to arrive.
            return new[] { "type 2 5", "menu", "tap 1", "type 1 " + login, "type 2 " + password, "wait 2" };
        }

        [Fact]
        public void Register_Checks_The_Form_Then_Creates_The_Account_Shows_The_User_And_Stores_The_Device_ID()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                // Both sessions share this folder, so the second one continues the first one's
                // install.
                string data = Device_Run.New_Data_Dir();
                // Empty form, then everything but the terms (Return in the mail entry sends it).
                string first = Device_Run.Session(data, api, "type 2 5", "menu", "tap 1", "tap 5", "tap 7", "tap 1",
                    "type 1 anna", "type 2 secret1", "type 3 anna@example.org");
                // Screen i is the output after command i, which makes the indexes below fixed
                // points in the command list.
                string[] screens = first.Split("\n> ");
                Assert.Contains("(pageUser_Add)", screens[4]);
                // All four form errors are listed together, in field order.
                Assert.Contains("Please enter a login name.\nPlease enter a password.\nPlease enter your email address.\nPlease accept the terms and conditions.", screens[5].Replace("\r", ""));
                Assert.Contains("-- dialog: Note --\nPlease accept the terms and conditions.\n[1] (OK)", Device_Run.Last_Screen(first).Replace("\r", ""));
                // The refused form must not have created the account on the server.
                Assert.NotEqual("1", Login(api, "anna", "secret1")["Status"]);

                // Toggles 4 and 6 fill in what the first attempt left out; typing the mail with
                // Return sends the form.
                string second = Device_Run.Session(data, api, "menu", "tap 1", "tap 5", "type 1 anna", "type 2 secret1", "toggle 4", "toggle 6", "type 3 anna@example.org", "wait 6", "menu");
                Assert.Contains("  anna  <fas-edit>", Device_Run.Last_Screen(second));
                Assert.Equal("1", Login(api, "anna", "secret1")["Status"]);
                // On a fresh server the first account gets ID 1.
                Assert.Equal("1", Stored(data, "User_ID"));
                // The server numbers the devices; this is its first.
                Assert.Equal("1", Stored(data, "Mobile_Device_ID"));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Login_Wrong_And_Right_Password_Logout_And_Account_Settings_By_State()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                // The account exists beforehand so the device only logs in.
                Add_Account(api, "anna", "secret1", "anna@example.org");
                // Item 11 is Settings while logged out; "wrong" is sent first, then "secret1" in
                // the same entry.
                string output = Device_Run.Session(Device_Run.New_Data_Dir(), api, "type 2 5", "menu", "tap 11", "tap 3", "tap 1",
                    "type 1 anna", "type 2 wrong", "type 2 secret1", "wait 1", "back", "tap 3", "tap 1", "menu");
                string[] screens = output.Split("\n> ");
                // Logged out, the account page offers only "Log in".
                Assert.Contains("(pageSettingsAccount)", screens[4]);
                Assert.Contains("[1] Log in", screens[4]);
                // The wrong password: the login page stays, nobody is logged in.
                Assert.Contains("(pageUser_Login)", screens[7]);
                // The right one: back on the account page, which now offers logout and delete.
                Assert.Contains("(pageSettingsAccount)", screens[8]);
                // Carriage returns are removed so the two items can match across the line break.
                Assert.Contains("[1] Log out\n[2] Delete account", screens[8].Replace("\r", ""));
                // Opened again later from the settings: still by state.
                Assert.Contains("[1] Log out\n[2] Delete account", screens[11].Replace("\r", ""));
                // After the last tap 1 (log out), the page falls back to "Log in".
                Assert.Contains("[1] Log in", screens[12]);
                Assert.DoesNotContain("Log out", screens[12]);
                // The menu header shows the logged-out entry again.
                Assert.Contains("[1] <fas-user>  Log in / register", Device_Run.Last_Screen(output));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Forgotten_Login_Password_And_Activation_Are_Sent_And_Unknown_Ones_Refused()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                // The mail used by the device below must belong to a known account.
                Add_Account(api, "anna", "secret1", "anna@example.org");
                // Return in an entry sends the request; a refused one leaves the page open.
                string output = Device_Run.Session(Device_Run.New_Data_Dir(), api, "type 2 5", "menu", "tap 1", "tap 4",
                    "tap 1", "type 1 nobody@example.org", "wait 1", "type 1 anna@example.org", "wait 1",
                    "tap 4", "tap 2", "type 1 anna", "type 2 nobody@example.org", "wait 1", "type 2 anna@example.org", "wait 1",
                    "tap 4", "tap 3", "type 1 bob", "type 2 anna@example.org", "wait 1", "type 1 anna", "wait 1");
                string[] screens = output.Split("\n> ");
                // Each form takes an unknown mail or login first, which keeps it open; the known
                // one then returns to the login page two screens later.
                Assert.Contains("== Forgot your login name? == (pageUserForgotten)", screens[7]);
                Assert.Contains("(pageUser_Login)", screens[9]);
                Assert.Contains("== Forgot your password? == (pageUserForgotten)", screens[14]);
                Assert.Contains("(pageUser_Login)", screens[16]);
                Assert.Contains("== Confirmation link lost? == (pageUserForgotten)", screens[21]);
                Assert.Contains("(pageUser_Login)", screens[23]);
                // The password request reached the server: the old password is no longer valid.
                Assert.NotEqual("1", Login(api, "anna", "secret1")["Status"]);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Self_Edit_Changes_Mail_Password_And_A_Square_Picture_Shown_In_The_Menu_And_Uploaded()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                Add_Account(api, "anna", "secret1", "anna@example.org");
                string data = Device_Run.New_Data_Dir();
                // Entries 4 to 6 are the old password and the new one twice, and 7 sends them;
                // then the mail changes and a picture is chosen and saved.
                var commands = Login_From_Main("anna", "secret1").Concat(new[] { "menu", "tap 1",
                    "type 4 wrong", "type 5 secret2", "type 6 secret2", "tap 7", "wait 1", "type 4 secret1", "tap 7", "wait 1",
                    "type 1 anna.new@example.org", "tap 2", "tap 4", Wide_Picture(), "wait 2", "tap 3", "wait 3", "menu" });
                string output = Device_Run.Session(data, api, commands.ToArray());
                string[] screens = output.Split("\n> ");
                // Wrong old password: refused, the entries stay; right one: accepted, cleared.
                Assert.Matches(@"\[4\] Entry: \*{5}\r?\n.*\r?\n\[5\] Entry: \*{7}\r?\n", screens[12]);
                // After the accepted change all three password entries are empty.
                Assert.Matches(@"\[4\] Entry: \r?\n.*\r?\n\[5\] Entry: \r?\n.*\r?\n\[6\] Entry: \r?\n", screens[16]);
                // The 300x200 photo appears as a 200x200 picture in the menu header.
                Assert.Contains("[1] (picture 200x200)  anna  <fas-edit>", Device_Run.Last_Screen(output));

                // The new password works on the server.
                var login = Login(api, "anna", "secret2");
                Assert.Equal("1", login["Status"]);
                // The forgotten-login request is accepted for the new mail, which proves the mail
                // change reached the server.
                Assert.Equal("1", Post(api, "page", "user_forgot_login", "User_Mail", "anna.new@example.org")["Status"]);
                // A sync with an empty last-sync time; its reply carries the user's picture list
                // as JSON text.
                var sync = Post(api, "page", "user_sync", "User_Login_ID", login["User_ID"], "User_Login_Hash", login["User_Login_Hash"], "User_Last_Sync_DateTime", "");
                string picture_Hash = JsonDocument.Parse(sync["Picture_List_From_DB_Return"]).RootElement[0].GetProperty("Picture_Hash_For_Server").GetString();
                // The first listed picture is fetched by its hash, with the login ID and hash as
                // credentials.
                var picture = Post(api + "picture_get/", "User_Login_ID", login["User_ID"], "User_Login_Hash", login["User_Login_Hash"], "Picture_Hash_For_Server", picture_Hash);
                using var uploaded = SKBitmap.Decode(Convert.FromBase64String(picture["Picture_Bas64"]));
                // The server holds the square version, not the 300x200 original.
                Assert.Equal(200, uploaded.Width);
                Assert.Equal(200, uploaded.Height);
                // The install keeps a local copy of the user's picture.
                Assert.StartsWith("User_Pic_", Stored(data, "Login_Cache_User_Picture_Path_Local"));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Delete_Account_Asks_Then_Removes_It_On_The_Server_And_Wipes_The_Install()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                Add_Account(api, "anna", "secret1", "anna@example.org");
                string data = Device_Run.New_Data_Dir();
                // Adds the child Mia, opens the user page and taps 9 (delete) twice: the first
                // dialog is answered with 2, the second with 1.
                var commands = Login_From_Main("anna", "secret1").Concat(new[] { "menu", "tap 7", "type 1 Mia", "date 2 2020-05-04", "tap 7",
                    "menu", "tap 1", "tap 9", "tap 2", "tap 9", "tap 1", "wait 1", "menu", "tap 8" });
                string output = Device_Run.Session(data, api, commands.ToArray());
                string[] screens = output.Split("\n> ");
                Assert.Contains("[2] Mia", screens[11]);
                // Delete asks before acting.
                Assert.Contains("-- dialog: Are you sure? --", screens[14]);
                // Answering 2 leaves the self-edit page open and the account intact.
                Assert.Contains("(pageUser_Self_Edit)", screens[15]);
                Assert.Contains("[1] <fas-user>  Log in / register", screens[19]);
                Assert.DoesNotContain("Mia", Device_Run.Last_Screen(output));
                // User_ID goes back to "0" on the device.
                Assert.Equal("0", Stored(data, "User_ID"));
                // The account is also gone on the server.
                Assert.NotEqual("1", Login(api, "anna", "secret1")["Status"]);
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void Sync_Children_And_Picture_Between_Two_Installs_Of_One_User()
        {
            using var server = Device_Run.Start_Server(out string api);
            try
            {
                Add_Account(api, "anna", "secret1", "anna@example.org");
                string first = Device_Run.New_Data_Dir();
                string second = Device_Run.New_Data_Dir();
                // The first install adds Mia and sets a picture while logged in.
                Device_Run.Session(first, api, Login_From_Main("anna", "secret1").Concat(new[] { "menu", "tap 7", "type 1 Mia", "date 2 2020-05-04", "tap 7",
                    "menu", "tap 1", "tap 2", "tap 4", Wide_Picture(), "wait 2", "tap 3", "wait 3" }).ToArray());

                // The second install logs in as the same user and waits for the sync, then opens
                // Mia from its children list and removes her with taps 8 and 1.
                string other = Device_Run.Session(second, api, Login_From_Main("anna", "secret1").Concat(new[] { "wait 2", "menu", "tap 7", "tap 2", "tap 8", "tap 1", "wait 1", "menu" }).ToArray());
                string[] screens = other.Split("\n> ");
                // The picture set on the first install is shown here as well.
                Assert.Contains("[1] (picture 200x200)  anna  <fas-edit>", screens[8]);
                // Mia is listed on the second install too.
                Assert.Contains("[2] Mia", screens[9]);
                Assert.Contains("(picture 200x200)  anna", Device_Run.Last_Screen(other));

                // The server asks the first install to sync (push action SUC): the child is gone there.
                string again = Device_Run.Session(first, api, "menu", "tap 7", "push data='{\"title\":\"\",\"message\":\"\",\"payload\":{\"Action\":\"SUC\"}}'", "wait 2");
                // The child removed on the second install is gone on the first one after its sync.
                Assert.DoesNotContain("Mia", Device_Run.Last_Screen(again));
            }
            finally
            {
                server.Kill(true);
            }
        }
    }
}
