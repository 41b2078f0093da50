using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// The store screenshot run and its sample children, reached by push links as the maker
    /// reaches them.
    /// </summary>
    public class Screenshot_Tests
    {
        [Fact]
        public void Sample_Children_Then_The_Run_Uploads_Each_Main_Screen_In_De_Then_The_Fallback()
        {
            var server = Device_Run.Start_Server(out string api);
            try
            {
                // Ten uploads means five screens times two languages; this predicate is what ends
                // the run.
                Func<bool> two_Languages = () => Debug_Errors_Push_DB_Tests.Received(server, "screenshot").Count >= 10;
                var commands = new List<string>
                {
                    "type 2 5", Debug_Errors_Push_DB_Tests.Push("Kids", "Notify_Just_Show", "\"Link\":\"menu_fake_child_list\""), "notifications", "notify 1", "menu", "tap 8",
                    Debug_Errors_Push_DB_Tests.Push("Screens", "Notify_Just_Show", "\"Link\":\"menu_screenshot_make\""), "notifications", "notify 1", "tap 4",
                };
                // Forty two-second waits keep the session alive while the maker works through its
                // screens.
                commands.AddRange(Enumerable.Repeat("wait 2", 40));
                // Each element after the split is the screen printed after one command, so s[6] is
                // a fixed step in the command list.
                string[] s = Debug_Errors_Push_DB_Tests.Run(Device_Run.New_Data_Dir(), api, two_Languages, commands.ToArray()).Split("\n> ");

                Assert.Contains("(pageChild)", s[6]);
                // Mia's entry must show a child benefit amount, and Paul and Emma must follow as
                // entries 3 and 4.
                Assert.Matches("Mia\n.*\n.*\n.*entitled to child benefit  \\d+€\n\\[3\\] Paul\n[\\s\\S]*\\[4\\] Emma\n", s[6]);
                string[] screens = { "menu_home", "menu_calendar", "menu_year_calendar", "menu_child", "menu_news" };
                var uploads = Debug_Errors_Push_DB_Tests.Received(server, "screenshot").Take(10)
                    .Select(r => r["Fields"]["Device_System"] + " " + r["Fields"]["App_Image_Screenshot_Source"] + " " + r["Fields"]["App_Image_Hash"]);
                // Order matters: all "de" screens in screen order, then all "en" ones.
                Assert.Equal(new[] { "de", "en" }.SelectMany(l => screens.Select(x => "Android_5 " + l + " " + x)), uploads);
            }
            finally
            {
                server.Kill(true);
            }
        }
    }
}
