/*
 * Drives the app on a device process through scripted sessions that all share one data folder, so
 * settings written with Set between sessions decide which prompt layer, interstitial or banner the
 * next start shows. A session's output is a run of screens split by "\n> ": First_Screen is the
 * screen at start, before any command, and Device_Run.Last_Screen is the one at the end. Each test
 * starts its own server process, which Server kills on Dispose. Session_With_Ads points the app's
 * ad and lead URLs at an ad server through environment variables. Results are read back from
 * Preferences.json, logcat.txt and the server's state.json.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace EVTEREX.Tests
{
    /// <summary>
    /// Prompt layers, ads (banner, interstitial, text link) and the no-ads purchase, run on
    /// the device with the server stand-in as ad and lead server.
    /// </summary>
    public class Ads_Layers_Tests
    {
        // ---- prompt layers ----

        [Fact]
        public void Prompt_Layers_Show_One_At_A_Time_When_Due_And_Keep_The_Choice()
        {
            // With using var, the server process is killed even when an assertion throws part way
            // through.
            using var server = new Server();
            string api = server.Api;
            // 100 days after the first start every prompt is due; the interstitial was just shown.
            string data = New_Data(api, 100);

            // All prompts are due, yet the start screen must hold exactly one "-- layer" marker;
            // "tap 3" then acts on that no-ads layer.
            string no_Ads = Session(data, api, "tap 3");
            Assert.Single(Regex.Matches(First_Screen(no_Ads), "-- layer"));
            Assert.Contains("-- layer (layerNo_Ads) --", First_Screen(no_Ads));
            // The purchase runs but is not paid, so the layer closes and the toolbar entry to
            // remove ads stays.
            Assert.Contains("InAppBilling: purchase noadskg1 not paid", Log(data));
            Assert.DoesNotContain("-- layer", Device_Run.Last_Screen(no_Ads));
            Assert.Contains("toolbar: [1] Remove ads", Device_Run.Last_Screen(no_Ads));
            Assert.NotNull(Pref(data, "No_Ads_Layer_Last_DateTime"));
            // Closing the no-ads layer only records when it was shown, while the rating, follow
            // and recommendations layers below store "Yes" to hide for good.
            Assert.Null(Pref(data, "No_Ads_Layer_Hide_Forever"));

            // Moving Last_Layer_DateTime a day back before each later session lets the next layer
            // in turn show at start.
            Set(data, ("Last_Layer_DateTime", DateTime.UtcNow.AddDays(-1)));
            string rating = Session(data, api, "tap 4");
            Assert.Contains("-- layer (layerApp_Rating) --", First_Screen(rating));
            // The rating layer's button opens a market link, and that choice alone sets its
            // hide-forever flag.
            Assert.Contains("Launcher: open market://details?id=", rating);
            Assert.Equal("Yes", Pref(data, "App_Rating_Layer_Hide_Forever"));

            Set(data, ("Last_Layer_DateTime", DateTime.UtcNow.AddDays(-1)));
            // "back" dismisses the registration layer, which only records its last-shown time.
            string user_Reg = Session(data, api, "back");
            Assert.Contains("-- layer (layerUser_Reg) --", First_Screen(user_Reg));
            Assert.DoesNotContain("-- layer", Device_Run.Last_Screen(user_Reg));
            Assert.NotNull(Pref(data, "User_Reg_Layer_Last_DateTime"));

            Set(data, ("Last_Layer_DateTime", DateTime.UtcNow.AddDays(-1)));
            string facebook = Session(data, api, "tap 5");
            Assert.Contains("-- layer (layerFacebook) --", First_Screen(facebook));
            Assert.Contains("Follow us on Facebook", First_Screen(facebook));
            Assert.Equal("Yes", Pref(data, "Facebook_Layer_Hide_Forever"));

            Set(data, ("Last_Layer_DateTime", DateTime.UtcNow.AddDays(-1)));
            string recommendations = Session(data, api, "tap 4");
            Assert.Contains("-- layer (layerApp_Recommendations) --", First_Screen(recommendations));
            Assert.Equal("Yes", Pref(data, "App_Recommendations_Layer_Hide_Forever"));
        }

        // ---- banner ----

        [Fact]
        public void Banner_On_Main_Documents_And_Contact_Is_Cached_Two_Hours_And_Tap_Opens_The_Click_Url()
        {
            using var server = new Server();
            string api = server.Api;
            // New_Data(api, 0) means a first start today, with the interstitial just shown, so no
            // layer covers the banner.
            string data = New_Data(api, 0);

            // The server's first banner is an image banner: the phone shows it only once its
            // image has loaded from the ad server.
            string first = Session(data, api, "tap 5", "menu", "tap 4", "menu", "tap 17");
            string[] screens = first.Split("\n> ");
            Assert.Contains("[5] (image)", screens[0]);
            // The trailing "\n" pins the launched URL, so no query such as a sub code may follow
            // it.
            Assert.Contains("Launcher: open https://play.google.com/store/apps/details?id=example.familie.haushaltsbuch\n", first);
            Assert.Contains("(pageDocuments)", screens[3]);
            Assert.Contains("] (image)", screens[3]);
            Assert.Contains("(pageContactInfo)", screens[5]);
            Assert.Contains("] (image)", screens[5]);

            // Within 2 hours the cached banner is shown; after that the next one is fetched.
            Assert.Contains("] (image)", Session(data, api));
            // IADSBanner holds the cached banner as a JSON string. Setting its Last_DateTime 3
            // hours back goes past the 2-hour cache, so the next session fetches the following
            // banner, a text one.
            JsonNode cached = JsonNode.Parse(Pref(data, "IADSBanner"));
            cached["Last_DateTime"] = DateTime.UtcNow.AddHours(-3).ToString("O", CultureInfo.InvariantCulture);
            Set(data, ("IADSBanner", cached.ToJsonString()));
            Assert.Contains("Schulferien 2027 für alle Bundesländer", Session(data, api));
        }

        // ---- interstitial ----

        [Fact]
        public void Interstitials_Of_Five_Types_Show_After_Admob_Fails_With_Close_After_Delay_And_Open_Link()
        {
            using var server = new Server();
            string api = server.Api;
            // A day after the first start: the interstitial is due, no prompt layer is.
            string data = New_Data(api, 1, ("Interstitial_Last_DateTime", null));

            // "wait 5" gives the ad network time to fail with "No fill", after which the app's own
            // interstitial shows.
            string install = Session(data, api, "wait 5", "tap 2");
            Assert.Contains("No fill", Log(data));
            Assert.Contains("-- layer (P_InterstitialAd_Install) --", First_Screen(install));
            // The close element is missing at start and appears as [2] only in screens[1], after
            // the wait, where "tap 2" closes the layer.
            Assert.DoesNotContain("(tap StackLayout)", First_Screen(install));
            Assert.Contains("[2] (tap StackLayout)", install.Split("\n> ")[1]);
            Assert.DoesNotContain("-- layer", Device_Run.Last_Screen(install));

            // Each block resets the last interstitial a day back so that one more is due; the
            // server hands out the types in turn.
            Set(data, ("Interstitial_Last_DateTime", DateTime.UtcNow.AddDays(-1)));
            string screens = Session(data, api, "wait 5", "tap 4");
            Assert.Contains("-- layer (P_InterstitialAd_Install_With_Screens) --", First_Screen(screens));
            Assert.Equal("https://play.google.com/store/apps/details?id=example.schulferien.kalender", Launched(screens));

            Set(data, ("Interstitial_Last_DateTime", DateTime.UtcNow.AddDays(-1)));
            string big_Icon = Session(data, api, "tap 2");
            Assert.Contains("-- layer (P_InterstitialAd_Install_Big_Icon) --", First_Screen(big_Icon));
            Assert.Equal("https://play.google.com/store/apps/details?id=example.familie.haushaltsbuch", Launched(big_Icon));

            Set(data, ("Interstitial_Last_DateTime", DateTime.UtcNow.AddDays(-1)));
            string banner = Session(data, api, "tap 2");
            Assert.Contains("-- layer (P_InterstitialAd_Banner) --", First_Screen(banner));
            Assert.Equal("https://play.google.com/store/apps/details?id=example.schulferien.kalender", Launched(banner));

            Set(data, ("Interstitial_Last_DateTime", DateTime.UtcNow.AddDays(-1)));
            // No commands: only the content of the web view interstitial on the start screen is
            // checked.
            string web = Session(data, api);
            Assert.Contains("-- layer (P_InterstitialAd_WebView) --", First_Screen(web));
            Assert.Contains("Web: Schulferien Kalender Nie wieder Ferienbeginn verpassen.", First_Screen(web));
        }

        // ---- text link ----

        [Fact]
        public void Text_Link_Under_The_Calendar_Views_Opens_Its_Link_With_The_Sub_Code_And_The_Lead_Is_Sent()
        {
            using var server = new Server();
            string api = server.Api;
            string data = New_Data(api, 0);

            // On the start screen "tap 4" is the text link; "menu" and "tap 6" then reach a view
            // whose last screen still carries it.
            string output = Session(data, api, "tap 4", "menu", "tap 6");
            Assert.Contains("[4] Advertisement\n    Familienbudget planen: Haushaltsbuch Familie", First_Screen(output));
            // Launched returns the first opened URL, and the SubCode query names the view the link
            // was tapped in.
            Assert.Equal("https://play.google.com/store/apps/details?id=example.familie.haushaltsbuch&SubCode=Calendar_Year", Launched(output));
            Assert.Contains("Advertisement", Device_Run.Last_Screen(output));
            Assert.Contains("End number  Payout date", Device_Run.Last_Screen(output));

            // state.json in the server's data folder records a "lead" entry, which shows the click
            // was reported to the lead URL.
            string state = File.ReadAllText(Path.Combine(server.Data_Dir, "state.json"));
            Assert.Contains("\"lead\"", state);
        }

        // ---- remove ads ----

        [Fact]
        public void Remove_Ads_Stays_Unpaid_And_Without_Ads_Allowed_Banner_Toolbar_And_Menu_Item_Are_Gone()
        {
            using var server = new Server();
            string api = server.Api;
            string data = New_Data(api, 0);

            // The ad is removed once from the toolbar ("tap 1") and once from the menu item ("tap
            // 10"), hence two unpaid purchase lines in the log.
            string unpaid = Session(data, api, "tap 1", "menu", "tap 10");
            Assert.Contains("[10] <fas-ad>  Remove ads", unpaid);
            Assert.Equal(2, Regex.Matches(Log(data), "InAppBilling: purchase noadskg1 not paid").Count);
            Assert.Contains("toolbar: [1] Remove ads", Device_Run.Last_Screen(unpaid));
            Assert.Contains("] (image)", Device_Run.Last_Screen(unpaid));

            // As a paid purchase leaves it.
            Set(data, ("Ads_Allowed_Show", false), ("Ads_Allowed_Show_Last_DateTime", DateTime.UtcNow));
            string paid = Session(data, api, "menu", "tap 4");
            // With that, the toolbar, banner image, text link and menu item are all gone, even on
            // the documents page.
            Assert.DoesNotContain("toolbar:", First_Screen(paid));
            Assert.DoesNotContain("(image)", paid);
            Assert.DoesNotContain("Advertisement", paid);
            Assert.DoesNotContain("Remove ads", paid);
            Assert.Contains("(pageDocuments)", Device_Run.Last_Screen(paid));
        }

        // ---- faults on these paths ----

        [Fact]
        public void A_Failed_Banner_Reply_Does_Not_Stop_Later_Banner_Requests()
        {
            using var server = new Server();
            string api = server.Api;
            // An ad server whose first banner reply is empty; later ones carry a text banner.
            var ads = new HttpListener();
            int port = Free_Port();
            ads.Prefixes.Add("http://127.0.0.1:" + port + "/ads/");
            ads.Start();
            int banner_Requests = 0;
            Task.Run(() =>
            {
                // The loop ends when Stop makes GetContext throw, which returns from the task.
                while (ads.IsListening)
                {
                    HttpListenerContext context;
                    try { context = ads.GetContext(); } catch (Exception) { return; }
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // A form without "BANNER" gets status 0. The first banner request gets an
                    // empty body, and every later one gets the text banner.
                    string reply = !form.Contains("BANNER") ? "{\"Status\":\"0\"}"
                        : ++banner_Requests == 1 ? ""
                        : "{\"Status\":\"1\",\"Ad\":{\"Hash\":\"t1\",\"Type\":\"Text\",\"Image_Url\":\"\",\"Full_BackgroundColor\":\"#FFFFFF\",\"Full_BorderColor\":\"#000000\",\"Text\":\"Second banner\",\"TextColor\":\"#000000\",\"ButtonColor\":\"#9ED034\",\"Button_Text\":\"Go\",\"Button_TextColor\":\"#FFFFFF\",\"WebView_Html\":\"\",\"Click_Url\":\"https://example.org/?a=1\"}}";
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                string data = New_Data(api, 0, ("IADSBanner", null));
                File.WriteAllText(Path.Combine(data, "home", ".local", "share", "Debug_Activate.txt"), "");
                // The app's ad URL points at the local listener, while the lead URL still goes to
                // the server.
                string output = Session_With_Ads("http://127.0.0.1:" + port + "/ads/", data, api, "menu", "tap 4");
                Assert.DoesNotContain("Second banner", First_Screen(output));
                Assert.Contains("Second banner", Device_Run.Last_Screen(output));
                // The first banner's listener hears of its failure, and only the second one of the second banner.
                Assert.Single(Regex.Matches(Log(data), "Ads AdsListener OnAdFailedToLoad"));
                Assert.Single(Regex.Matches(Log(data), "Ads AdsListener OnAdLoaded"));
            }
            finally
            {
                // Stopping in finally also ends the background loop when an assertion fails.
                ads.Stop();
            }
        }

        [Fact]
        public void The_Install_Page_With_Screens_Shows_The_Three_Screens_Of_The_Ad()
        {
            // Forms must be set up before a page is built outside the device.
            Xamarin.Forms.Forms.Init(null, null);
            // The three screenshot sources are set on the model, and the test then checks that
            // these same ImageSource objects are among the page's images.
            var ad = new MideLor.ads.InterstitialAd { Interstitial_Model = new MideLor.ads.PM_Interstitial() };
            ad.Interstitial_Model.Screen_1_Url = Xamarin.Forms.ImageSource.FromUri(new Uri("http://127.0.0.1:9/img/screen_1.png"));
            ad.Interstitial_Model.Screen_2_Url = Xamarin.Forms.ImageSource.FromUri(new Uri("http://127.0.0.1:9/img/screen_2.png"));
            ad.Interstitial_Model.Screen_3_Url = Xamarin.Forms.ImageSource.FromUri(new Uri("http://127.0.0.1:9/img/screen_3.png"));

            var page = new MideLor.ads.P_InterstitialAd_Install_With_Screens(ad);

            // Images walks the page's ContentToPrepare tree and collects every Image in it.
            var shown = Images(page.ContentToPrepare).Select(image => image.Source).ToList();
            Assert.Contains(ad.Interstitial_Model.Screen_1_Url, shown);
            Assert.Contains(ad.Interstitial_Model.Screen_2_Url, shown);
            Assert.Contains(ad.Interstitial_Model.Screen_3_Url, shown);
        }

        // ---- helpers ----

        static System.Collections.Generic.IEnumerable<Xamarin.Forms.Image> Images(Xamarin.Forms.View view)
        {
            // Recursive walk: an Image yields itself, a ScrollView descends into its Content, and
            // a Layout<View> descends into each child. Any other view yields nothing, so images
            // inside other kinds of container are not found.
            switch (view)
            {
                case Xamarin.Forms.Image image:
                    return new[] { image };
                case Xamarin.Forms.ScrollView scroll:
                    return Images(scroll.Content);
                case Xamarin.Forms.Layout<Xamarin.Forms.View> layout:
                    return layout.Children.SelectMany(Images);
                default:
                    return Enumerable.Empty<Xamarin.Forms.Image>();
            }
        }

        /// <summary>
        /// A phone started once (end number 5, the diagnostic-data question already drawn), then
        /// moved to the given days after its first start; the interstitial was just shown.
        /// </summary>
        static string New_Data(string api, int first_Start_Days_Ago, params (string Key, object Value)[] values)
        {
            // Starts from an empty Preferences.json with the diagnostic layer hidden. One session
            // types end number 5 into field 2 and must end on pageMain.
            string data = Device_Run.New_Data_Dir();
            File.WriteAllText(Path.Combine(data, "Preferences.json"), "{}");
            Set(data, ("Send_Diagnostic_Data_Layer_Hide_Forever", true));
            Assert.Contains("(pageMain)", Device_Run.Last_Screen(Session(data, api, "type 2 5")));
            // For example, New_Data(api, 100) puts First_Start_DateTime 100 days back, and the
            // interstitial counts as shown now.
            Set(data, ("First_Start_DateTime", DateTime.UtcNow.AddDays(-first_Start_Days_Ago)), ("Interstitial_Last_DateTime", DateTime.UtcNow));
            // The caller's values are applied last, so they override the dates above.
            Set(data, values);
            return data;
        }

        /// <summary>Writes stored settings as the phone keeps them (null removes one).</summary>
        static void Set(string data, params (string Key, object Value)[] values)
        {
            string file = Path.Combine(data, "Preferences.json");
            JsonObject prefs = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            foreach ((string key, object value) in values)
            {
                // Removing first means a null value leaves the key absent. A value that is not a
                // DateTime, bool or string fails the string cast with InvalidCastException.
                prefs.Remove(key);
                // Each setting is kept as {"Type", "Value"}, and times are kept in round-trip "O"
                // format.
                if (value is DateTime time) prefs[key] = new JsonObject { ["Type"] = "DateTime", ["Value"] = time.ToString("O", CultureInfo.InvariantCulture) };
                else if (value is bool flag) prefs[key] = new JsonObject { ["Type"] = "Boolean", ["Value"] = flag };
                else if (value != null) prefs[key] = new JsonObject { ["Type"] = "String", ["Value"] = (string)value };
            }
            File.WriteAllText(file, prefs.ToJsonString());
        }

        static string Pref(string data, string key)
        {
            // Returns null when the key or its Value is missing; string values come back without
            // quotes, for example "Yes".
            JsonNode value = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "Preferences.json")))[key]?["Value"];
            return value?.ToString();
        }

        static string Log(string data) => File.ReadAllText(Path.Combine(data, "logcat.txt"));

        /// <summary>A session with the ad and lead addresses on the server stand-in.</summary>
        static string Session(string data, string api, params string[] commands)
        {
            return Session_With_Ads(api.Replace("/1.0/", "/ads/"), data, api, commands);
        }

        static string Session_With_Ads(string ads, string data, string api, params string[] commands)
        {
            // The variables are set on this test process only around the session and cleared in
            // finally, so later sessions do not see them.
            Environment.SetEnvironmentVariable("EVTEREX_ADS_URL", ads);
            Environment.SetEnvironmentVariable("EVTEREX_LEAD_URL", api.Replace("/1.0/", "/lead/track.lead.php"));
            try
            {
                return Device_Run.Session(data, api, commands);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVTEREX_ADS_URL", null);
                Environment.SetEnvironmentVariable("EVTEREX_LEAD_URL", null);
            }
        }

        /// <summary>
        /// The text before the first "\n&gt; " separator is the screen at start.
        /// </summary>
        static string First_Screen(string output) => output.Split("\n> ")[0];

        /// <summary>
        /// Returns an empty string when nothing was launched.
        /// </summary>
        static string Launched(string output) => Regex.Match(output, @"Launcher: open (\S+)").Groups[1].Value;

        static int Free_Port()
        {
            // Binding port 0 on loopback lets the system pick a free port, which is read and then
            // released for the listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The server stand-in on a free port, stopped at the end of the test.</summary>
        sealed class Server : IDisposable
        {
            readonly Process process;
            public readonly string Api;
            public readonly string Data_Dir;

            public Server()
            {
                process = Device_Run.Start_Server(out Api);
                // The server's data folder is the argument that follows "--data" in its start
                // arguments.
                Data_Dir = process.StartInfo.ArgumentList[process.StartInfo.ArgumentList.IndexOf("--data") + 1];
            }

            public void Dispose()
            {
                // Kill(true) ends the whole process tree, and the wait is bounded to 10 s.
                process.Kill(true);
                process.WaitForExit(10000);
                process.Dispose();
            }
        }
    }
}
