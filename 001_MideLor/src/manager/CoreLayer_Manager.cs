/*
 * Decides, on a background task, which prompt layer or interstitial ad to show at app start, and
 * opens it. Init_Real first tries an interstitial, then applies a two-hour gate from the stored
 * Last_Layer_DateTime, then walks the no-ads, rating, user-registration, Facebook and
 * app-recommendation checks in that order, stopping at the first that shows. Each check reads
 * preference keys for a hide-forever flag, a last-shown time or the first-start time and compares
 * the elapsed days or hours with its thresholds. When a check passes, it calls the static
 * Show_Layer, which builds the matching page and opens it on the main thread. Interstitials go
 * through a priority pick between AdMob and internal ads, with event handlers that wait for
 * loading to be allowed and fall back to the other service once on a load failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MideLor.interfaces;
using Sentry;
using Xamarin.Essentials;

namespace MideLor.manager
{
    /// <summary>
    /// The switches and thresholds are per instance, but the ad and page helpers are static, so
    /// their event subscriptions and Last_Load_With_Prio are shared by all instances.
    /// </summary>
    public class CoreLayer_Manager
    {
        /// <summary>
        /// Becomes true once any step in Init_Real has shown something or the two-hour gate
        /// applies, and every later step is then skipped. Nothing in this class sets it back to
        /// false, so a second Init on the same instance after a show runs no checks.
        /// </summary>
        bool Show_Layer_Return;
        /// <summary>
        /// The six Layer_*_Show switches default to false, so a check runs only for the kinds the
        /// caller turns on before Init.
        /// </summary>
        public bool Layer_Rating_Show;
        public bool Layer_User_Reg_Show;
        public bool Layer_Facebook_Show;
        public bool Layer_App_Recommendations_Show;
        public bool Layer_No_Ads_Show;
        public bool Layer_Interstitial_Show;

        /// <summary>
        /// Day thresholds passed to CoreClock.checkDaysDiffs. Each *_Show_First_Days value is
        /// measured from First_Start_DateTime until the layer has a last-shown key, and each
        /// *_Reshow_After_Days value is measured from that last-shown time afterwards.
        /// </summary>
        public int Layer_Rating_Show_First_Days = 3;
        public int Layer_Rating_Reshow_After_Days = 30;
        public int Layer_User_Reg_Show_First_Days = 5;
        public int Layer_User_Reg_Reshow_After_Days = 60;
        public int Layer_Facebook_Show_First_Days = 10;
        public int Layer_Facebook_Reshow_After_Days = 60;
        public int Layer_App_Recommendations_Show_First_Days = 30;
        public int Layer_App_Recommendations_Reshow_After_Days = 90;
        public int Layer_No_Ads_Show_First_Days = 60;
        public int Layer_No_Ads_Reshow_After_Days = 120;
        /// <summary>
        /// Interstitial thresholds are in hours and go to checkHoursDiffs instead: 2 from first
        /// start, then 4 from the last interstitial attempt.
        /// </summary>
        public int Layer_Interstitial_Show_First_Hours = 2;
        public int Layer_Interstitial_Reshow_After_Hours = 4;

        /// <summary>
        /// Holds the service picked by the latest Interstitial_Check. The failure handlers compare
        /// against it, so each display chain falls back at most once.
        /// </summary>
        static string Last_Load_With_Prio = "";

        /// <summary>
        /// Returns at once; the checks run on a thread-pool task and never while a screenshot run
        /// is active. Exceptions inside Init_Real stay on that task and do not reach the caller.
        /// </summary>
        public void Init()
        {
            if (!debug.CoreScreenshot.Screenshot_Is_Running)
            {
                Task.Run(async () => { await Init_Real(); });
            }
        }

        private async Task Init_Real()
        {
            debug.CoreLog.debug("CoreLayer_Manager Init_Real Layer_Facebook_Show "+ Layer_Facebook_Show.ToString(),false);

            // Seeds the ads switch to true on first run, so the Get below reads a stored value; a
            // stored false turns off the interstitial step.
            if (!CorePreferences.ContainsKey("Ads_Allowed_Show"))
            {
                CoreRun.Save<bool>("Ads_Allowed_Show", (bool)true);
            }

            // The interstitial runs before the two-hour gate below, so only its own hour
            // thresholds limit it.
            if (Layer_Interstitial_Show && CoreRun.Get<bool>("Ads_Allowed_Show") && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Interstitial start", false);
                Show_Layer_Return = Check_Layer_Interstitial();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Interstitial end", false);
            }

            if (!CorePreferences.ContainsKey("Last_Layer_DateTime"))
            {
                // Seeded at UTC now minus five hours, which is more than the two hours tested
                // next, so a first run is not stopped by the gate. This seed is the only write of
                // the key in this class.
                CoreRun.Save<DateTime>("Last_Layer_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC).AddHours(-5));
            }

            // Within two hours of Last_Layer_DateTime, none of the layer checks below run.
            if (CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("Last_Layer_DateTime"), CoreClockFormat.Clock_Format_UTC) < 2)
            {
                Show_Layer_Return = true;
            }

            // The order sets priority: no-ads, rating, user registration, Facebook, app
            // recommendations. Each check runs only if nothing before it showed, so at most one
            // layer opens per call.
            if (Layer_No_Ads_Show && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_No_Ads start", false);
                Show_Layer_Return = Check_Layer_No_Ads();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_No_Ads end", false);
            }

            if (Layer_Rating_Show && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Rating start", false);
                Show_Layer_Return = Check_Layer_Rating();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Rating end", false);
            }

            if (Layer_User_Reg_Show && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_User_Reg start", false);
                Show_Layer_Return = Check_Layer_User_Reg();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_User_Reg end", false);
            }

            if (Layer_Facebook_Show && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Facebook start", false);
                Show_Layer_Return = Check_Layer_Facebook();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Facebook end", false);
            }

            if (Layer_App_Recommendations_Show && !Show_Layer_Return)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_App_Recommendations start", false);
                Show_Layer_Return = Check_Layer_App_Recommendations();
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_App_Recommendations end", false);
            }
        }

        /// <summary>
        /// Rule shared by the layer checks: a Hide_Forever key blocks the layer whatever its value.
        /// If a last-shown key exists, the reshow threshold applies (30 days here); otherwise the
        /// first-use threshold from First_Start_DateTime applies (3 days here). The keys are only
        /// read, so this method by itself never moves the reshow window.
        /// </summary>
        public bool Check_Layer_Rating()
        {
            bool Show = false;

            debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Rating 1", false);
            if (!CorePreferences.ContainsKey("App_Rating_Layer_Hide_Forever"))
            {
                if (CorePreferences.ContainsKey("App_Rating_Layer_Last_DateTime"))
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("App_Rating_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Rating_Reshow_After_Days))
                    {
                        Show = true;
                    }
                }
                else
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Rating_Show_First_Days))
                    {
                        Show = true;
                    }
                }
            }

            // Opening is queued to the main thread, so the stats call runs and true is returned
            // before the page appears.
            if (Show)
            {
                Show_Layer("App_Rating");
                CoreRun.Call_Stats("New_Layer_App_Rating");
            }

            return Show;
        }

        public bool Check_Layer_User_Reg()
        {
            bool Show = false;

            // Only a User_ID of 0 leads to the registration prompt; any other ID returns false
            // without looking at dates.
            if (CoreRun.Get<int>("User_ID") == 0)
            {
                if (!CorePreferences.ContainsKey("User_Reg_Layer_Hide_Forever"))
                {
                    if (CorePreferences.ContainsKey("User_Reg_Layer_Last_DateTime"))
                    {
                        if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("User_Reg_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_User_Reg_Reshow_After_Days))
                        {
                            Show = true;
                        }
                    }
                    else
                    {
                        if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_User_Reg_Show_First_Days))
                        {
                            Show = true;
                        }
                    }
                }

                if (Show)
                {
                    Show_Layer("User_Reg");
                    CoreRun.Call_Stats("New_Layer_User_Reg");
                }

            }

            return Show;
        }

        /// <summary>
        /// Same rule as the rating check, with 10 first days and 60 reshow days under the
        /// Facebook_Layer_* keys.
        /// </summary>
        public bool Check_Layer_Facebook()
        {
            bool Show = false;

            if (!CorePreferences.ContainsKey("Facebook_Layer_Hide_Forever"))
            {
                if (CorePreferences.ContainsKey("Facebook_Layer_Last_DateTime"))
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Facebook_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Facebook_Reshow_After_Days))
                    {
                        Show = true;
                    }
                }
                else
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Facebook_Show_First_Days))
                    {
                        Show = true;
                    }
                }
            }

            if (Show)
            {
                Show_Layer("Facebook");
                CoreRun.Call_Stats("New_Layer_Facebook");
            }

            return Show;
        }

        /// <summary>
        /// Same rule, with 30 first days and 90 reshow days under the App_Recommendations_Layer_*
        /// keys.
        /// </summary>
        public bool Check_Layer_App_Recommendations()
        {
            bool Show = false;

            if (!CorePreferences.ContainsKey("App_Recommendations_Layer_Hide_Forever"))
            {
                if (CorePreferences.ContainsKey("App_Recommendations_Layer_Last_DateTime"))
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("App_Recommendations_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_App_Recommendations_Reshow_After_Days))
                    {
                        Show = true;
                    }
                }
                else
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_App_Recommendations_Show_First_Days))
                    {
                        Show = true;
                    }
                }
            }

            if (Show)
            {
                Show_Layer("App_Recommendations");
                CoreRun.Call_Stats("New_Layer_App_Recommendations");
            }

            return Show;
        }

        /// <summary>
        /// Same rule, with 60 first days and 120 reshow days under the No_Ads_Layer_* keys;
        /// Init_Real runs this check first among the layers.
        /// </summary>
        public bool Check_Layer_No_Ads()
        {
            bool Show = false;

            if (!CorePreferences.ContainsKey("No_Ads_Layer_Hide_Forever"))
            {
                if (CorePreferences.ContainsKey("No_Ads_Layer_Last_DateTime"))
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("No_Ads_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_No_Ads_Reshow_After_Days))
                    {
                        Show = true;
                    }
                }
                else
                {
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_No_Ads_Show_First_Days))
                    {
                        Show = true;
                    }
                }
            }

            if (Show)
            {
                Show_Layer("No_Ads");
                CoreRun.Call_Stats("New_Layer_No_Ads");
            }

            return Show;
        }

        /// <summary>
        /// Without a First_Start_DateTime key, no interstitial is shown. Otherwise checkHoursDiffs
        /// compares the time since the last attempt with 4 hours or, before any attempt, the time
        /// since first start with 2 hours.
        /// </summary>
        public bool Check_Layer_Interstitial()
        {
            bool Show = false;

            if (CorePreferences.ContainsKey("First_Start_DateTime"))
            {
                if (CorePreferences.ContainsKey("Interstitial_Last_DateTime"))
                {
                    debug.CoreLog.debug("CoreLayer_Manager Interstitial_Last_DateTime hour ago " + CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("Interstitial_Last_DateTime"), CoreClockFormat.Clock_Format_UTC) + " " + CoreRun.Get<DateTime>("Interstitial_Last_DateTime").ToString(), false);

                    if (CoreClock.checkHoursDiffs(CoreRun.Get<DateTime>("Interstitial_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Interstitial_Reshow_After_Hours))
                    {
                        Show = true;
                    }
                }
                else
                {
                    debug.CoreLog.debug("CoreLayer_Manager First_Start_DateTime hour ago " + CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC) + " " + CoreRun.Get<DateTime>("First_Start_DateTime").ToString(), false);

                    if (CoreClock.checkHoursDiffs(CoreRun.Get<DateTime>("First_Start_DateTime"), CoreClockFormat.Clock_Format_UTC, Layer_Interstitial_Show_First_Hours))
                    {
                        Show = true;
                    }
                }
            }

            if (Show)
            {
                debug.CoreLog.debug("CoreLayer_Manager Check_Layer_Interstitial show", false);

                // The attempt time is saved before the ad is requested, so the next window counts
                // from here even if neither service manages to display an ad.
                CoreRun.Save<DateTime>("Interstitial_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                Interstitial_Check();
            }

            return Show;
        }

        /// <summary>
        /// Queues all six layers on the main thread in this order, with no timing checks, stats
        /// calls or hide-forever checks.
        /// </summary>
        public static void Show_All_Layer_Now()
        {
            Show_Layer("App_Rating");
            Show_Layer("User_Reg");
            Show_Layer("Facebook");
            Show_Layer("App_Recommendations");
            Show_Layer("Need_To_User_Reg");
            Show_Layer("No_Ads");
        }

        public static void Show_Need_To_User_Reg()
        {
            Show_Layer("Need_To_User_Reg");
        }

        /// <summary>
        /// An unknown name leaves Layer null and returns after the first log line, so a misspelt
        /// name shows nothing and raises no error.
        /// </summary>
        static void Show_Layer(string Layer_Name)
        {
            debug.CoreLog.debug("CoreLayer_Manager Show_Layer " + Layer_Name, false);

            helper.LayerPage Layer = null;

            switch (Layer_Name)
            {
                case "App_Rating":
                    Layer = new layer.layerApp_Rating();
                    break;
                case "User_Reg":
                    Layer = new layer.layerUser_Reg();
                    break;
                case "Facebook":
                    Layer = new layer.layerFacebook();
                    break;
                case "App_Recommendations":
                    Layer = new layer.layerApp_Recommendations();
                    break;
                case "Need_To_User_Reg":
                    Layer = new layer.layerNeed_To_User_Reg();
                    break;
                case "No_Ads":
                    Layer = new layer.layerNo_Ads();
                    break;
                default:
                    break;
            }

            if (Layer == null)
            {
                return;
            }

            debug.CoreLog.debug("CoreLayer_Manager Show_Layer show page with type " + Layer.GetType() + "", false);

            // The page opens through the shared layer navigation on the main thread. The method
            // returns before that runs, so the next log line marks only the queued call.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                CoreViewmodel.CoreLayerNavigation_Instance.Open(Layer);
            });
            
            debug.CoreLog.debug("CoreLayer_Manager Show_Layer showed", false);
        }

        /// <summary>
        /// Tries the Facebook app scheme with the configured page ID first, then the web page URL;
        /// if neither can be opened, nothing happens. The result is true on every path, so it does
        /// not tell whether anything opened.
        /// </summary>
        public static async Task<bool> Launch_Facebook()
        {
            debug.CoreLog.debug("open page facebook start fb://page/" + config.CoreConfig.Facebook_ID, false);

            if (await Launcher.CanOpenAsync("fb://page/" + config.CoreConfig.Facebook_ID))
            {
                debug.CoreLog.debug("open page facebook page work fb://page/" + config.CoreConfig.Facebook_ID, false);

                await Launcher.OpenAsync("fb://page/" + config.CoreConfig.Facebook_ID);
            }
            else if (await Launcher.CanOpenAsync(config.CoreConfig.Facebook_Page_Url))
            {
                debug.CoreLog.debug("open page facebook page url work " + config.CoreConfig.Facebook_Page_Url, false);

                await Launcher.OpenAsync(config.CoreConfig.Facebook_Page_Url);
            }

            return true;
        }

        /// <summary>
        /// iOS gets the App Store name; Android and every other platform get the Play Store name.
        /// </summary>
        public static string get_app_store_name()
        {
            string Store_Name = config.CoreConfig.Play_Store_Name;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Store_Name = config.CoreConfig.APP_Store_Name;
            }

            return Store_Name;
        }

        /// <summary>
        /// Uses the same platform split as get_app_store_name, with the store URLs built by
        /// CoreMaster.
        /// </summary>
        public static string get_app_store_url()
        {
            string Store_Url = CoreMaster.Play_Store_Url();
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Store_Url = CoreMaster.APP_Store_Url();
            }

            return Store_Url;
        }

        /// <summary>
        /// Shows an interstitial at once, skipping the hour thresholds, and does not update
        /// Interstitial_Last_DateTime.
        /// </summary>
        public static void Show_Interstitial_Layer_Now()
        {
            Interstitial_Check();
        }

        /// <summary>
        /// If the picked service is neither AdMob nor internal ads, nothing is shown. The pick is
        /// kept in the static field for the failure handlers.
        /// </summary>
        static void Interstitial_Check()
        {
            debug.CoreLog.debug("CoreLayer_Manager Interstitial_Check", false);

            Last_Load_With_Prio = ads.AdsSwitch.Load_With_Prio_Select(ads.AdsSwitch.Type_Interstitial);

            if (Last_Load_With_Prio == ads.AdsSwitch.Service_Admob)
            {
                Interstitial_Admob_Show();
            }

            if (Last_Load_With_Prio == ads.AdsSwitch.Service_InternalAds)
            {
                Interstitial_InternalAds_Show();
            }
        }

        /// <summary>
        /// When AdMob may load, the ad is displayed on the main thread. When it may not, the method
        /// subscribes to On_Admob_Loading_Allowed, removing the handler first so only one
        /// subscription exists, and retries through On_Admob_Check_PropertyChanged when that event
        /// fires.
        /// </summary>
        static void Interstitial_Admob_Show()
        {
            if (CrossCoreAds.Admob_Loading_Allowed)
            {
                // Unsubscribing here ends a wait set up by an earlier call, so a later
                // loading-allowed event does not display a second ad.
                CrossCoreAds.Admob.On_Admob_Loading_Allowed -= On_Admob_Check_PropertyChanged;
                debug.CoreLog.debug("CoreLayer_Manager Interstitial_Admob_Show Admob_Loading_Allowed is true", false);

                // The handler is removed before it is added, so repeated calls keep one
                // subscription and one load failure runs the fallback once.
                CrossCoreAds.Admob.On_Interstitial_Failed_To_Load -= On_Admob_InterstitialAdFailedToLoad_PropertyChanged;
                CrossCoreAds.Admob.On_Interstitial_Failed_To_Load += On_Admob_InterstitialAdFailedToLoad_PropertyChanged;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CrossCoreAds.Admob.DisplayInterstitial();
                });

            }
            else
            {
                CrossCoreAds.Admob.On_Admob_Loading_Allowed -= On_Admob_Check_PropertyChanged;
                CrossCoreAds.Admob.On_Admob_Loading_Allowed += On_Admob_Check_PropertyChanged;
                debug.CoreLog.debug("CoreLayer_Manager Interstitial_Admob_Show Admob_Loading_Allowed is false", false);
            }
        }

        static void On_Admob_Check_PropertyChanged(object sender, EventArgs e)
        {
            debug.CoreLog.debug("CoreLayer_Manager On_Admob_Check_PropertyChanged", false);

            Interstitial_Admob_Show();
        }

        /// <summary>
        /// Falls back only when AdMob was the first pick. Example: the pick is AdMob, AdMob fails
        /// and internal ads are shown; if those fail too, the internal handler sees
        /// Last_Load_With_Prio still set to AdMob and stops, so the two services never alternate.
        /// </summary>
        static void On_Admob_InterstitialAdFailedToLoad_PropertyChanged(object sender, AdsEventArgs e)
        {
            debug.CoreLog.debug("CoreLayer_Manager On_Admob_InterstitialAdFailedToLoad_PropertyChanged", false);

            if (Last_Load_With_Prio == ads.AdsSwitch.Service_Admob)
            {
                if (ads.AdsSwitch.Interstitial_Service_Allowed.Contains(ads.AdsSwitch.Service_InternalAds))
                {
                    Interstitial_InternalAds_Show();
                }
            }
        }

        /// <summary>
        /// Mirrors Interstitial_Admob_Show for internal ads: it displays on the main thread when
        /// loading is allowed, and otherwise waits for On_InternalAds_Loading_Allowed with a single
        /// subscription.
        /// </summary>
        static void Interstitial_InternalAds_Show()
        {
            if (CrossCoreAds.InternalAds_Loading_Allowed)
            {
                CrossCoreAds.InternalAds.On_InternalAds_Loading_Allowed -= On_InternalAds_Check_PropertyChanged;
                debug.CoreLog.debug("CoreLayer_Manager Interstitial_InternalAds_Show On_InternalAds_Loading_Allowed is true", false);

                CrossCoreAds.InternalAds.OnInterstitialAdFailedToLoad -= On_InternalAds_InterstitialAdFailedToLoad_PropertyChanged;
                CrossCoreAds.InternalAds.OnInterstitialAdFailedToLoad += On_InternalAds_InterstitialAdFailedToLoad_PropertyChanged;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CrossCoreAds.InternalAds.DisplayInterstitial(0);
                });

            }
            else
            {
                CrossCoreAds.InternalAds.On_InternalAds_Loading_Allowed -= On_InternalAds_Check_PropertyChanged;
                CrossCoreAds.InternalAds.On_InternalAds_Loading_Allowed += On_InternalAds_Check_PropertyChanged;
                debug.CoreLog.debug("CoreLayer_Manager Interstitial_InternalAds_Show On_InternalAds_Loading_Allowed is false", false);
            }
        }


        static void On_InternalAds_Check_PropertyChanged(object sender, EventArgs e)
        {
            debug.CoreLog.debug("CoreLayer_Manager On_InternalAds_Check_PropertyChanged", false);

            Interstitial_InternalAds_Show();
        }

        /// <summary>
        /// Falls back to AdMob only when internal ads were the first pick and AdMob is in the
        /// allowed interstitial services.
        /// </summary>
        static void On_InternalAds_InterstitialAdFailedToLoad_PropertyChanged(object sender, AdsEventArgs e)
        {
            debug.CoreLog.debug("CoreLayer_Manager On_InternalAds_InterstitialAdFailedToLoad_PropertyChanged", false);

            if (Last_Load_With_Prio == ads.AdsSwitch.Service_InternalAds)
            {
                if (ads.AdsSwitch.Interstitial_Service_Allowed.Contains(ads.AdsSwitch.Service_Admob))
                {
                    Interstitial_Admob_Show();
                }
            }
        }
    }
}
