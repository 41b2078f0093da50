/*
 * Drives the app's first start and the calendar example through Device_Run sessions, then checks
 * the printed screens and the stored Preferences.json. Output is split on "\n> ", so element i is
 * the screen printed after the i-th command and element 0 is the start screen.
 */
using System.IO;
using Xunit;

namespace EVTEREX.Tests
{
    public class App_Start_Tests
    {
        [Fact]
        public void First_Start_Checks_The_End_Number_And_Second_Start_Opens_The_Main_Screen()
        {
            string data = Device_Run.New_Data_Dir();
            // The refused inputs "12" and "x" come before "type 2 5", which ends on pageMain. The
            // second session reuses this folder, so the saved end number makes it skip
            // pageFirst_Start.
            string first = Device_Run.Session(data, null, "type 2 12", "tap 1", "type 2 x", "tap 1", "tap 3", "back", "pick 1 4", "type 2 5");
            Assert.StartsWith("Device:", first);
            Assert.Contains("(pageFirst_Start)", first);
            Assert.Contains("The end number must be a digit from 0 to 9.", first);
            Assert.Contains("(pageFirst_Start_Info)", first);
            Assert.Contains("Endziffer speichern", first);
            Assert.Contains("(pageMain)", Device_Run.Last_Screen(first));
            // Carriage returns are removed so the check on the indented JSON layout holds with
            // either line ending.
            Assert.Contains("\"Child_Benefit_End_Number\": {\n", File.ReadAllText(Path.Combine(data, "Preferences.json")).Replace("\r", ""));

            string second = Device_Run.Session(data, null);
            Assert.DoesNotContain("(pageFirst_Start)", second);
            Assert.Contains("(pageMain)", second);
            Assert.Contains("Kindergeld Kalender", second);
        }

        [Fact]
        public void Without_Number_Stores_50()
        {
            string data = Device_Run.New_Data_Dir();
            // An empty end number is accepted. The regex allows whitespace and other fields inside
            // the entry's braces before "50".
            string output = Device_Run.Session(data, null, "type 2 ", "tap 4", "tap 1", "tap 5");
            Assert.Contains("(pageMain)", Device_Run.Last_Screen(output));
            Assert.Matches("\"Child_Benefit_End_Number\":\\s*\\{[^}]*\"50\"", File.ReadAllText(Path.Combine(data, "Preferences.json")));
        }

        [Fact]
        public void Back_Closes_The_Top_Layer_Then_Pops_The_Page()
        {
            string output = Device_Run.Session(Device_Run.New_Data_Dir(), null, "tap 5", "menu", "tap 11", "tap 1", "tap 1", "back", "back");
            // Commands 1 to 5 open the language layer. The first back (screen 6) only closes the
            // layer, and the second (screen 7) leaves general settings.
            string[] screens = output.Split("\n> ");
            Assert.Contains("-- layer (layerLanguage_Change) --", screens[5]);
            Assert.DoesNotContain("-- layer", screens[6]);
            Assert.Contains("(pageSettingsGeneral)", screens[6]);
            Assert.Contains("(pageSettings)", screens[7]);
        }

        [Fact]
        public void Calendar_Example_Arrows_Change_The_Month_And_Markers_Show()
        {
            string output = Device_Run.Session(null, null, "tap 2", "tap 1", "tap 1");
            string[] screens = output.Split("\n> ");
            Assert.Matches(@"10 +\[#E53935\]", screens[0]);
            Assert.Contains("<fas-bell> [#1E88E5]", screens[0]);
            // A null data folder starts the calendar example. The month is read from the start
            // screen: tap 2 moves away from it, tap 1 returns to it, and a second tap 1 moves past
            // it, so the two arrows go in opposite directions.
            string month = System.Text.RegularExpressions.Regex.Match(screens[0], @"<fas-backward>\s+(\S+)").Groups[1].Value;
            Assert.DoesNotContain("<fas-backward>  " + month + " ", screens[1]);
            Assert.Contains("<fas-backward>  " + month + " ", screens[2]);
            Assert.DoesNotContain("<fas-backward>  " + month + " ", screens[3]);
        }
    }
}
