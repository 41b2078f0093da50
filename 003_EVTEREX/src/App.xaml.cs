/*
 * Sets up the app at startup and keeps the child, news and notification data in step with stored
 * settings and the local database. The constructor applies theme colours, builds the XAML
 * components, initialises the database, runs post-init work, attaches handlers for setting changes
 * and notification taps, and opens the main page. Each of these steps is timed with a pair of
 * CorePerformance.Track calls. A setting change is routed to the notification resync it affects.
 * Static helpers rebuild the child and news collections from the database, clear cached benefit
 * sums, and poll the API for bonus months.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using MideLor;
using MideLor.config;
using MideLor.debug;
using MideLor.manager;
using MideLor.render;
using EasyCalendarControl.Renderers;
using EVTEREX.ic_class;
using EVTEREX.ic_db;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using Plugin.LocalNotification;
using Plugin.LocalNotification.EventArgs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EVTEREX
{
    public partial class App : Application
    {
        public static string Page_Open_Right_Now = "";
        /// <summary>
        /// One shared German culture instance, created once when the class is first used.
        /// </summary>
        public static System.Globalization.CultureInfo CultureInfoDE = new System.Globalization.CultureInfo("de-DE");

        /// <summary>
        /// Refresh_Child_List sets this when an active child is 18 or older and has Child_Case 0.
        /// Nothing here sets it back to false, so once set it stays true for the life of the
        /// process.
        /// </summary>
        public static bool Show_Child_Missing_Case_Layer = false;
        /// <summary>
        /// The steps run in a fixed order. The property handler is attached only after
        /// CoreDB.Initialize and DoAfterInit, so changes raised during those calls are not seen by
        /// it.
        /// </summary>
        public App()
        {
            CorePerformance.Track("App", true);

            // If any step throws, every later step in this block is skipped. The exception goes to
            // CoreExceptionHandler, and the closing "App" Track below still runs because it sits
            // outside the try.
            try
            {
                CoreMaster.MainPageInit();

                // The colours are assigned before InitializeComponent, so anything that reads
                // CoreColor during component setup already sees these values.
                CoreColor.AppHighlight = Xamarin.Forms.Color.FromHex("#9ed034");
                CoreColor.AppUserBackground1 = Xamarin.Forms.Color.FromHex("#9ed034");
                CoreColor.AppUserBackground2 = Xamarin.Forms.Color.FromHex("#BCD123");
                CoreColor.HeaderBackgroundColor = Xamarin.Forms.Color.FromHex("#9ed034");
                CoreColor.AppUserRLButtonBackground = Xamarin.Forms.Color.FromHex("#BF0426");
                CoreColor.AppFrameBorderColor = Xamarin.Forms.Color.FromHex("#C4CDE0");

                EasyCalendarControl.Renderers.EasyCalendarControl.FontSize = CoreDoubleIdiom.Idiom(12);

                CorePerformance.Track("App InitializeComponent", true);
                InitializeComponent();
                CorePerformance.Track("App InitializeComponent", false);

                CorePerformance.Track("App CoreDB", true);
                CoreDB.Initialize();
                CorePerformance.Track("App CoreDB", false);

                CorePerformance.Track("App DoAfterInit", true);
                classSystem.DoAfterInit();
                CorePerformance.Track("App DoAfterInit", false);

                // The handler is async void, so it catches its own exceptions; nothing up the call
                // chain can observe them.
                CoreViewmodel.CoreRun_Property_Instance.PropertyChanged += CoreRun_Instance_PropertyChanged;

                // Each tapped notification action is logged as JSON and then passed to
                // CoreNotification_Open.Delegate.
                LocalNotificationCenter.Current.NotificationActionTapped += (NotificationActionEventArgs e) =>
                {
                    CoreLog.debugJSON("CorePush App NotificationTapped", e);
                    bool responce = CoreNotification_Open.Delegate(e);
                };

                // The same flyout check runs again when Child_Benefit_End_Number changes.
                DependencyService.Get<MideLor.interfaces.IPage_Manager>().Check_Flyout_Default_Page(false);

                // The notification center is set up only after the tap handler is attached.
                CoreNotification_Center.Init();

                CorePerformance.Track("App MainPageStarted", true);
                CoreMaster.MainPageStarted();
                CorePerformance.Track("App MainPageStarted", false);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }

            CorePerformance.Track("App", false);
        }

        /// <summary>
        /// The base resume runs first. The sync check is then queued on the thread pool and not
        /// awaited, so OnResume returns at once.
        /// </summary>
        protected override void OnResume()
        {
            CoreLog.debug("App OnResume");
            base.OnResume();

            Task.Run(async () =>
            {
                CoreUserSync.Check_Sync_Init();
            });
        }

        /// <summary>
        /// Setting names are grouped by the resync they need. The three birthday settings resync
        /// only "Child_Birthday" notifications. The two benefit settings resync only
        /// "Child_Benefit". Language and the silence, vibrate and LED flags need a full user sync
        /// plus a resync of all notifications. Any other property name is ignored.
        /// </summary>
        private async void CoreRun_Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                CoreLog.debug("App CoreRun_Instance_PropertyChanged " + e.PropertyName);
                switch (e.PropertyName)
                {
                    case "Notification_Hour_Child_Birthday":
                    case "Notification_Interval_Before_Child_Birthday":
                    case "Notification_Child_Birthday":
                        await Task.Run(async () => { CoreNotification_Manager.Resync_Type_Notification("Child_Birthday"); });
                        break;

                    case "Notification_Hour_Child_Benefit":
                    case "Notification_Child_Benefit":
                        await Task.Run(async () => { CoreNotification_Manager.Resync_Type_Notification("Child_Benefit"); });
                        break;

                    case "Language_Selected":
                    case "Notification_Silence":
                    case "Notification_Vibrate":
                    case "Notification_LED":
                        await Sync_User_And_Notification();
                        break;

                    case "Child_Benefit_End_Number":

                        // The flyout check, the benefit resync and the tab switch run in order.
                        // Because the resync is awaited, the calendar moves to month detail only
                        // after the notifications have been rebuilt.
                        Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IPage_Manager>().Check_Flyout_Default_Page(false);

                        await Task.Run(async () =>
                        {
                            CoreNotification_Manager.Resync_Type_Notification("Child_Benefit");
                        });

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_Detail);
                        });                        

                        break;
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }

        }

        /// <summary>
        /// The user data is synced before all notifications are resynced. Both run in that order on
        /// one background task, and the caller awaits both.
        /// </summary>
        private async Task Sync_User_And_Notification()
        {
            await Task.Run(async () =>
            {
                Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IUser_Manager>().Sync_User_Data();
                CoreNotification_Manager.Resync_All_Notification();
            });

        }

        /// <summary>
        /// "child_list" starts Refresh_Child_Content without awaiting it, since that method is
        /// async void. "news_list" is awaited, so an exception thrown there reaches the catch
        /// below.
        /// </summary>
        private async void CoreUserList_Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                CoreLog.debug("App CoreUserList_Instance_PropertyChanged " + e.PropertyName);
                switch (e.PropertyName)
                {
                    case "child_list":
                        Refresh_Child_Content();
                        break;

                    case "news_list":
                        await Refresh_News_List();
                        break;
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Switches the calendar view based on whether the child list went from empty to filled or
        /// from filled to empty. It then resyncs user data and the child-related notifications in
        /// the background. The payout cache is cleared first, so sums are recomputed for the new
        /// child set.
        /// </summary>
        public static async void Refresh_Child_Content()
        {
            CoreLog.debug("App Refresh_Child_Content start");

            Reset_Child_Payout_Cache();
            
            // This flag is true when the list was empty before the refresh. For example, 0
            // children before and 2 after sets both flags true and opens Calendar_Month_Detail. 3
            // before and 0 after leaves both false and opens Calendar_Month_List. 0 to 0 or 3 to 2
            // changes no tab.
            bool Old_Child_In_List = false;
            if (Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC.Count == 0)
            {
                Old_Child_In_List = true;
            }

            // Refresh_Child_List has no await inside, so it runs to completion right here. The
            // count read next therefore reflects the new list.
            Refresh_Child_List();
            bool Hash_Child_In_List = false;
            if (Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC.Count > 0)
            {
                // The result is stored, so the child/no-child state is also kept in CoreRun and
                // not only in these locals.
                CoreRun.Save<bool>("Hash_Child_In_List", true);
                Hash_Child_In_List = true;
            }
            else
            {
                CoreRun.Save<bool>("Hash_Child_In_List", false);
            }

            if (Old_Child_In_List && Hash_Child_In_List)
            {
                // The tab change is posted to the main thread. It happens only if the calendar is
                // not already on the target view, which avoids a redundant Change_List call.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (Pagemodel_Holder.Pagemodel_Main_Instance.Calendar_List_Is_Open != TabType.Calendar_Month_Detail)
                    {
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_Detail);
                    }
                });
                
            }

            if (!Old_Child_In_List && !Hash_Child_In_List)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (Pagemodel_Holder.Pagemodel_Main_Instance.Calendar_List_Is_Open != TabType.Calendar_Month_List)
                    {
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_List);
                    }
                });
            }

            try
            {
                // User data is synced first, then the birthday and KGZAlarm notifications are
                // rebuilt, all off the UI thread.
                await Task.Run(async () =>
                {
                    DependencyService.Get<MideLor.interfaces.IUser_Manager>().Sync_User_Data();
                    CoreNotification_Manager.Resync_Type_Notification("Child_Birthday");
                    CoreNotification_Manager.Resync_Type_Notification("KGZAlarm");
                });
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Loads only rows whose Child_Status_For_Server is "Active", sorted by Child_Name. Null
        /// rows are skipped. A child row is flagged when it has reached 18 without a case value.
        /// </summary>
        public static async Task<bool> Refresh_Child_List()
        {
            CoreLog.debug("App Refresh_Child_List");

            try
            {
                var Child_List_New = new ObservableCollection<viewmodelChild_List_Row>();

                var Child_Query = "SELECT * FROM child_list where Child_Status_For_Server=? order by Child_Name ASC";

                var Child_Rows = CoreDB.Query<ic_db.table_child_list>(Child_Query, "Active");
                CoreLog.debug("App Refresh_Child_List go to work " + Child_Rows.Count.ToString());
                CoreLog.debug("App Refresh_Child_List not null");

                if (Child_Rows.Count > 0)
                {

                    CoreLog.debug("App Refresh_Child_List over null Child_List_From_DB_New count " + Child_Rows.Count.ToString());
                    CoreLog.debugJSON("App Refresh_Child_List over null json", Child_Rows);

                    foreach (var Child_Row in Child_Rows)
                    {
                        CoreLog.debugJSON("App Refresh_Child_List while 1", Child_Row);

                        if (Child_Row != null)
                        {
                            var Child_List_Row = new viewmodelChild_List_Row(Child_Row);
                            Child_List_New.Add(Child_List_Row);

                            if (Child_List_Row.Child_Age >= 18 && Child_List_Row.Child_Case == 0)
                            {
                                Show_Child_Missing_Case_Layer = true;
                            }
                        }

                    }
                }

                // The page model's collection is replaced once with the complete new list, not
                // edited item by item. On an exception the existing list stays in place.
                Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC = Child_List_New;
                return (true);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }

            // Both the success path and the failure path return true, so the result does not tell
            // a caller whether the load worked.
            return (true);
        }

        public static async Task<bool> Refresh_News_List()
        {
            CoreLog.debug("App Refresh_News_List");

            try
            {
                var News_List_New = new ObservableCollection<viewmodelNews>();

                // "where 1" matches every row, and the rows are ordered newest News_DateTime
                // first.
                var News_Query = "SELECT * FROM news_list where 1 order by News_DateTime DESC";

                var News_Rows = CoreDB.Query<table_news_list>(News_Query);
                if (News_Rows.Count > 0)
                {
                    foreach (var News_Row in News_Rows)
                    {
                        News_List_New.Add(new viewmodelNews(News_Row));
                    }
                }
                else
                {
                    // With an empty table, the last news update time is moved back two days. For
                    // example, a current time of the 10th at 12:00 stores the 8th at 12:00. The
                    // empty collection is still assigned below.
                    CoreRun.Save<DateTime>("News_Last_Update_DateTime", CoreClock.DateTimeNow(CoreClockFormat.DateTime).AddDays(-2));
                }

                Pagemodel_Holder.Pagemodel_News_Instance.News_List_OC = News_List_New;
                return (true);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }

            return (true);
        }

        /// <summary>
        /// Sets the cache version to 0 and blanks 48 cached values: the Sum and Bonus_Sum for each
        /// of the 12 months of the current year and of the next year. The month is padded to two
        /// digits, so for year Y and month 3 the key is "Child_Benefit_Y-03_Sum". Keys for earlier
        /// years are left untouched.
        /// </summary>
        public static void Reset_Child_Payout_Cache()
        {
            CoreLog.debug("App Reset_Child_Payout_Cache");
            try
            {
                CoreRun.Save<int>("Child_Payout_Cache_Version", 0);
                var Year_DateTime = CoreClock.DateTimeNow();
                for(int Month = 1; Month<=12; Month++)
                {
                    CoreRun.Save<string>("Child_Benefit_" + Year_DateTime.Year.ToString() + "-" + Month.ToString("00") + "_Sum", "");
                    CoreRun.Save<string>("Child_Benefit_" + Year_DateTime.Year.ToString() + "-" + Month.ToString("00") + "_Bonus_Sum", "");
                }
                Year_DateTime = Year_DateTime.AddYears(1);
                for (int Month = 1; Month <= 12; Month++)
                {
                    CoreRun.Save<string>("Child_Benefit_" + Year_DateTime.Year.ToString() + "-" + Month.ToString("00") + "_Sum", "");
                    CoreRun.Save<string>("Child_Benefit_" + Year_DateTime.Year.ToString() + "-" + Month.ToString("00") + "_Bonus_Sum", "");
                }

            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// The check runs on a task that is not awaited, so the method returns true at once while
        /// the work goes on in the background.
        /// </summary>
        public static async Task<bool> Check_Kinderbonus()
        {
            CoreLog.debug("App Check_Kinderbonus start");
            var Check_Task = Task.Run(async () =>
            {
                try
                {
                    var Last_Check_DateTime = CoreRun.Get<DateTime>("Month_Bonus_Last_Check_DateTime");
                    CoreLog.debug("Month_Bonus_Last_Check_DateTime is " + Last_Check_DateTime.ToString());
                    // The call passes the last check time and 14 to CoreClock.checkDaysDiffs. Only
                    // when that returns true does the rest run.
                    if (CoreClock.checkDaysDiffs(Last_Check_DateTime, CoreClockFormat.DateTime, 14))
                    {

                        // The check time is saved before the API call. A failed or unsuccessful
                        // call still counts as a check for the next run.
                        CoreRun.Save<DateTime>("Month_Bonus_Last_Check_DateTime", CoreClock.DateTimeNow(CoreClockFormat.DateTime));


                        Dictionary<string, object> Result = new Dictionary<string, object>();
                        var Params = new Dictionary<string, string>
                        {
                            ["page"] = "kg_kinderbonus_check"
                        };

                        Result = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, Params);

                        if (Result.ContainsKey("Status"))
                        {
                            var Status = Result["Status"].ToString();
                            // The status is compared as the string "1", whatever type the JSON
                            // value had.
                            if (Status == "1")
                            {
                                if (Result.ContainsKey("Month_Bonus_1_Amount"))
                                {
                                    int Bonus_1_Amount = int.Parse(Result["Month_Bonus_1_Amount"].ToString());

                                    // Only the first bonus amount is compared with the stored
                                    // value. If it is unchanged, months 2 and 3 are not read or
                                    // updated either.
                                    if (Bonus_1_Amount != CoreRun.Get<int>("Month_Bonus_1_Amount"))
                                    {

                                        string Bonus_1_Month = Result["Month_Bonus_1"].ToString();
                                        CoreRun.Save<string>("Month_Bonus_1", Bonus_1_Month);
                                        CoreRun.Save<int>("Month_Bonus_1_Amount", Bonus_1_Amount);

                                        // If a month 2 or 3 key is missing or its amount is not an
                                        // integer, the exception is caught below. The month 1
                                        // values are already saved by then, and the cache reset
                                        // and list refresh do not run.
                                        string Bonus_2_Month = Result["Month_Bonus_2"].ToString();
                                        CoreRun.Save<string>("Month_Bonus_2", Bonus_2_Month);
                                        int Bonus_2_Amount = int.Parse(Result["Month_Bonus_2_Amount"].ToString());
                                        CoreRun.Save<int>("Month_Bonus_2_Amount", Bonus_2_Amount);

                                        string Bonus_3_Month = Result["Month_Bonus_3"].ToString();
                                        CoreRun.Save<string>("Month_Bonus_3", Bonus_3_Month);
                                        int Bonus_3_Amount = int.Parse(Result["Month_Bonus_3_Amount"].ToString());
                                        CoreRun.Save<int>("Month_Bonus_3_Amount", Bonus_3_Amount);

                                        // With new bonus amounts, the cached monthly sums are
                                        // cleared and the child list is rebuilt, so the figures
                                        // are computed with the new values.
                                        Reset_Child_Payout_Cache();
                                        Refresh_Child_List();
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
            });

            return (true);
        }

        /// <summary>
        /// User data is synced only when a positive User_ID is stored. Otherwise the method returns
        /// false without calling the user manager.
        /// </summary>
        public static bool Refresh_User_Content()
        {
            if (CoreRun.Get<int>("User_ID") > 0)
            {
                return Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IUser_Manager>().Sync_User_Data();
            }
            return (false);
        }
    }
}
