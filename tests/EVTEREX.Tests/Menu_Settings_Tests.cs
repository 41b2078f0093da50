/*
 * Drives the menu and settings pages on the device against a started server. It checks screen
 * texts, the host's Launcher, Share, PhoneDialer and Email lines, and files in the data folder.
 * Output is split on "\n> ", so element i follows the i-th command.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// The flyout menu, the settings overview and general settings, documents, contact,
    /// about, app recommendations and the links out of the app, driven on the device.
    /// </summary>
    public class Menu_Settings_Tests
    {
        /// <summary>
        /// A fresh data folder in which the one-off diagnostic-data layer (shown at random at the
        /// first start) was already answered, so the commands meet the same screens every run.
        /// </summary>
        private static string Session(string data, params string[] commands)
        {
            using Process server = Device_Run.Start_Server(out string api_Url);
            // Each call starts its own server and kills it afterwards, even if the session throws.
            // Only the data folder passed in carries state between calls.
            try { return Device_Run.Session(data, api_Url, commands); }
            finally { server.Kill(true); }
        }

        [Fact]
        public void Menu_Items_Open_Their_Pages_And_Calendar_Items_Return_To_The_Main_Screen()
        {
            string output = Session(Device_Run.New_Data_Dir(), "type 2 5",
                "menu", "tap 3", "menu", "tap 6",
                "menu", "tap 4", "menu", "tap 7",
                "menu", "tap 5", "menu", "tap 2",
                "menu", "tap 8", "menu", "tap 9", "menu", "tap 11", "menu", "tap 12", "menu", "tap 17");
            string[] screens = output.Split("\n> ");
            // Every even command opens the menu, so screen 2 is the menu and each odd screen from
            // 3 on is the page its item opened. Items 6, 7 and 2 land back on pageMain, each
            // showing its own section.
            Assert.Contains("[18] <fas-building>  Imprint", screens[2]);
            Assert.Contains("(pageNews)", screens[3]);
            Assert.Contains("(pageMain)", screens[5]);
            Assert.Contains("End number  Payout date", screens[5]);
            Assert.Contains("(pageDocuments)", screens[7]);
            Assert.Contains("(pageMain)", screens[9]);
            Assert.Contains("Payout dates for end number 5", screens[9]);
            Assert.Contains("(pageUser_Login)", screens[11]);
            Assert.Contains("(pageMain)", screens[13]);
            Assert.Contains("(pageChild)", screens[15]);
            Assert.Contains("(pageApp_Recommendations)", screens[17]);
            Assert.Contains("(pageSettings)", screens[19]);
            Assert.Contains("(pageSettingsNotification)", screens[21]);
            Assert.Contains("(pageContactInfo)", screens[23]);
        }

        [Fact]
        public void General_Settings_Are_Stored_And_Read_Back_After_A_Restart()
        {
            string data = Device_Run.New_Data_Dir();
            string output = Session(data, "type 2 5", "menu", "tap 11", "tap 1", "tap 1", "type 3 deu", "tap 4",
                "menu", "tap 11", "tap 1", "pick 2 3", "toggle 3", "toggle 4", "toggle 5", "back", "back");
            string[] screens = output.Split("\n> ");
            Assert.Contains("[1] General  >", screens[3]);
            Assert.Contains("[5] Remove ads", screens[3]);
            // Screen 5 is the language layer. Typing deu into field 3 (screen 6) narrows the list
            // to Deutsch alone, and tapping it switches the texts to German.
            Assert.Contains("-- layer (layerLanguage_Change) --", screens[5]);
            Assert.Contains("[4] Deutsch", screens[6]);
            Assert.DoesNotContain("[5]", screens[6]);
            Assert.Contains("Kindergeld Kalender", screens[7]);
            // The second visit sets end number 3 with pick and flips the three switches before
            // backing out.
            Assert.Contains("Auszahlungstermine für Endziffer 3", Device_Run.Last_Screen(output));
            Assert.Matches("\"Language_Selected\":\\s*\\{[^}]*\"Value\":\\s*\"de\"", File.ReadAllText(Path.Combine(data, "Preferences.json")));

            // A new session on the same folder must read every value back from storage.
            string again = Device_Run.Last_Screen(Session(data, "menu", "tap 11", "tap 1"));
            Assert.Contains("Sprache  Deutsch", again);
            Assert.Contains("\"Endziffer auswählen\": 3", again);
            Assert.Contains("Werbung  [3] Switch: off", again);
            Assert.Contains("Personalisierte Werbung  [4] Switch: on", again);
            Assert.Contains("Diagnosedaten senden  [5] Switch: on", again);
        }

        [Fact]
        public void Documents_Contact_And_About_Pages_Hand_On_Their_Links()
        {
            string output = Session(Device_Run.New_Data_Dir(), "type 2 5", "menu", "tap 4", "tap 1", "tap 2", "tap 3", "tap 4",
                "menu", "tap 17", "tap 1", "tap 2", "tap 3",
                "menu", "tap 11", "tap 4", "tap 2", "back", "tap 3");
            string[] screens = output.Split("\n> ");
            // Screens 4 to 7 are the four document entries and 10 to 12 the contact actions.
            // Screen 15 is the about page, and 16 and 18 are the pages reached from it.
            Assert.Contains("Launcher: open https://www.forms-portal.example/app_link.php?link_to=kindergeld-geburt", screens[4]);
            Assert.Contains("link_to=kindergeld-ab-18", screens[5]);
            Assert.Contains("link_to=veraenderungsmitteilung", screens[6]);
            Assert.Contains("link_to=kinderzuschlag", screens[7]);
            Assert.Contains("Launcher: open https://www.contact-directory.example/adressen.html", screens[10]);
            Assert.Contains("PhoneDialer: call 08004555530", screens[11]);
            Assert.Contains("Email: compose to app@app-project.example", screens[12]);
            Assert.Contains("App-Version  1.3.4.8", screens[15]);
            Assert.Contains("(pageContactInfo)", screens[16]);
            Assert.Contains("(pageError_List)", screens[18]);
        }

        [Fact]
        public void App_Recommendations_Share_Rating_And_Web_Links_Leave_The_App()
        {
            string data = Device_Run.New_Data_Dir();
            string output = Session(data, "type 2 5", "menu", "tap 10", "menu", "tap 13", "menu", "tap 14", "menu", "tap 15",
                "menu", "tap 16", "menu", "tap 18", "menu", "tap 9", "tap 1");
            string[] screens = output.Split("\n> ");
            // Each menu item here leaves the app. The odd screens 5 to 13 follow the items, 15 is
            // the recommendation list from the server and 16 is the tap on its first entry.
            Assert.Contains("Launcher: open market://details?id=", screens[5]);
            Assert.Contains("Share: text Have a look at this app", screens[7]);
            Assert.Contains("Google-Play-Store: https://play.google.com/store/apps/details?id=", screens[7]);
            Assert.Contains("Launcher: open https://www.app-project.example/", screens[9]);
            Assert.Contains("Launcher: open https://facebook.com/ExampleProjectPage", screens[11]);
            Assert.Contains("Launcher: open https://www.app-project.example/contact.html", screens[13]);
            Assert.Contains("[2] Schulferien Kalender", screens[15]);
            Assert.DoesNotContain("[3]", screens[15]);
            Assert.Contains("Launcher: open https://play.google.com/store/apps/details?id=example.familie.haushaltsbuch", screens[16]);
            // The purchase is checked in logcat.txt in the data folder rather than on a screen.
            Assert.Contains("InAppBilling: purchase noadskg1 not paid", File.ReadAllText(Path.Combine(data, "logcat.txt")));
        }

        [Fact]
        public void Without_Server_The_Recommendations_Page_Opens_Empty()
        {
            // A null API URL leaves the app without a reachable server, so the list has no
            // numbered entries and back returns to pageMain.
            string output = Device_Run.Session(Device_Run.New_Data_Dir(), null, "type 2 5", "menu", "tap 9", "back");
            string[] screens = output.Split("\n> ");
            Assert.Contains("(pageApp_Recommendations)", screens[3]);
            Assert.DoesNotContain("[1]", screens[3]);
            Assert.Contains("(pageMain)", screens[4]);
        }
    }
}
