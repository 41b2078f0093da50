/*
 * Routes a menu identifier either to a cached ContentPage or to a one-off action such as buying,
 * sharing, opening a link or composing mail. Navigate_To checks the static Menu_Page_List cache
 * and the project page manager first, then falls back to a switch that either adds a newly built
 * page to the cache under the identifier or runs an action and turns navigation off. After that
 * the flyout menu is closed through Hide_Menu, and if a page is cached for the identifier it is
 * opened through the shared CoreNavigation_Instance. The static Open_Command_Running flag drops
 * new requests while one is still running, and Remove and Remove_Last hand page removal to the
 * same navigation instance.
 */
using MideLor.manager;
using MideLor.viewmodel;
using Forms9Patch;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MideLor
{
    public class CoreMenu
    {
        /// <summary>
        /// Force_Store is only passed on to Open_Page, which decides what it does. Being async
        /// void, callers cannot await this method or see its exceptions, so every failure is caught
        /// and reported inside it.
        /// </summary>
        public static async void Navigate_To(string Page_Navigation_Name, bool Force_Store = false)
        {
            // Logs the guard flag as well, so a request dropped because another one is still
            // running shows up in the log.
            MideLor.debug.CoreLog.debug("CoreMenu Navigate_To " + Page_Navigation_Name + " " + CoreMenu.Open_Command_Running.ToString());
            // Starts as true; every action case sets it to false so that nothing is opened after
            // the action runs.
            bool Do_Navigate_To = true;

            try
            {
                // An empty name or a request made while another is still running returns at once,
                // without even closing the menu. Since several cases await, a second tap while the
                // share sheet or mail composer is open is ignored.
                if (Page_Navigation_Name != "" && !Open_Command_Running)
                {
                    // The flag is cleared at the end of the try block, or in the catch block if
                    // anything throws before that.
                    CoreMenu.Open_Command_Running = true;

                    // The page manager is only asked for identifiers that are not cached yet. If
                    // it returns true the core switch is skipped, and the step below opens a page
                    // only if the identifier is in Menu_Page_List by then. A cached identifier
                    // skips the switch, so each page is built once and the same instance is reused
                    // on every later visit.
                    if (!Menu_Page_List.ContainsKey(Page_Navigation_Name) && !DependencyService.Get<MideLor.interfaces.IPage_Manager>().Open_Project_Page(Page_Navigation_Name))
                    {
                        // ### CORE ###
                        switch (Page_Navigation_Name)
                        {
                            case "menu_noads":
                                // The billing calls are not awaited, so the guard is cleared while
                                // a purchase or restore may still be in progress.
                                MideLor.CoreBilling.Purchase_No_Ads();
                                Do_Navigate_To = false;
                                break;

                            case "menu_restore_noads":
                                MideLor.CoreBilling.Check_No_Ads(true);
                                Do_Navigate_To = false;
                                break;

                            case "menu_app_recommendations":
                                // Page cases only add to the cache; the actual opening happens
                                // after the switch, in the same way for every page.
                                Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageApp_Recommendations());
                                break;

                            case "menu_app_share":
                                ShareTextRequest Share_Text_Request = new ShareTextRequest
                                {
                                    Text = CoreMaster.App_Share_Text(),
                                    Title = MideLor.helper.Translator.Instance["App_Name"] + " APP",
                                    PresentationSourceBounds = Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
                                };

                                // Awaited, so the guard flag stays set until the share sheet
                                // finishes.
                                await Share.RequestAsync(Share_Text_Request);

                                Do_Navigate_To = false;
                                break;

                            case "menu_website":
                                await Launcher.OpenAsync(MideLor.config.CoreConfig.Project_Url);

                                Do_Navigate_To = false;
                                break;

                            case "menu_app_rating":
                                CrossCoreStore.Current.Open_Store_Review();

                                Do_Navigate_To = false;
                                break;

                            case "menu_facebook":
                                MideLor.manager.CoreLayer_Manager.Launch_Facebook();

                                Do_Navigate_To = false;
                                break;

                            case "menu_contact":
                                // The subject gathers the app name, device ID, version and
                                // platform; with device ID 42 and version 1.2.3 on Android it
                                // reads "<App_Name> APP (42) V1.2.3 Android".
                                string Email_Subject_Value = MideLor.helper.Translator.Instance["App_Name"] + " APP (" + MideLor.CoreRun.Get<int>("Mobile_Device_ID").ToString() + ")";

                                Email_Subject_Value = Email_Subject_Value + " V" + AppInfo.VersionString;

                                // Any platform other than iOS is labelled Android.
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    Email_Subject_Value = Email_Subject_Value + " iPhone";
                                }
                                else
                                {
                                    Email_Subject_Value = Email_Subject_Value + " Android";
                                }
                                // A device without mail support throws
                                // FeatureNotSupportedException, which is swallowed so that nothing
                                // happens; any other exception goes to the outer catch.
                                try
                                {
                                    await Email.ComposeAsync(new EmailMessage
                                    {
                                        Subject = Email_Subject_Value,
                                        To = new List<string> { MideLor.config.CoreConfig.Project_Contact_Mail }
                                    });
                                }
                                catch (FeatureNotSupportedException)
                                {

                                }

                                Do_Navigate_To = false;
                                break;

                            case "menu_impress":
                                await Launcher.OpenAsync(MideLor.config.CoreConfig.Project_Impress_Url);

                                Do_Navigate_To = false;
                                break;

                            case "menu_resync_user":
                                // The menu is closed before the sync starts; the second Hide_Menu
                                // call after the switch then does nothing, because it checks
                                // IsPresented.
                                Hide_Menu();

                                DependencyService.Get<MideLor.interfaces.IUser_Manager>().Sync_User_Data(true);

                                Do_Navigate_To = false;
                                break;

                            case "menu_screenshot_make":
                                Hide_Menu();

                                // The screenshot selection opens as a layer through the layer
                                // navigation, not as a cached page.
                                MideLor.CoreViewmodel.CoreLayerNavigation_Instance.Open(new MideLor.debug.layerScreenshot_Selection());

                                Do_Navigate_To = false;
                                break;

                            case "menu_debug":
                                Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug());
                                break;

                            case "error_list":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageError_List());
                                break;

                            case "menu_debug_cache":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Cache());
                                break;

                            case "menu_debug_notification":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Notification());
                                break;

                            case "menu_debug_internal_ads":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Internal_Ads());
                                break;

                            case "menu_debug_function":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Function());
                                break;

                            case "menu_debug_push_me":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Push_Me());
                                break;

                            case "menu_debug_log":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Log());
                                break;

                            case "menu_debug_version":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.debug.pageDebug_Version());
                                break;

                            case "menu_user_add":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUser_Add());
                                break;

                            case "menu_user_login":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUser_Login());
                                break;

                            case "menu_user_self_edit":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUser_Self_Edit());
                                break;

                            case "menu_user_forgotten_select":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUser_Forgotten_Select());
                                break;

                            case "menu_user_forgotten_activate":
                                // Three identifiers share this page type and differ only in the
                                // constructor argument, so each one gets its own cached instance.
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUserForgotten("activate"));
                                break;

                            case "menu_user_forgotten_password":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUserForgotten("password"));
                                break;

                            case "menu_user_forgotten_login":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageUserForgotten("user_login"));
                                break;

                            case "menu_debug_fake_login":
                                // Runs a login directly instead of opening a page.
                                CoreUserMaster.User_Login("testanmeldung", "test123");

                                Do_Navigate_To = false;
                                break;

                            case "settingAboutus":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageSettingsAboutUs());

                                break;

                            case "settingAccount":
                                CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new MideLor.page.pageSettingsAccount());

                                break;
                        }
                    }

                    // Runs for every accepted request, including actions and identifiers that no
                    // case matches.
                    Hide_Menu();

                    if (Do_Navigate_To)
                    {
                        // An identifier that no case or manager handled reaches this point with
                        // Do_Navigate_To still true but with no cache entry, so nothing opens.
                        if (Menu_Page_List.ContainsKey(Page_Navigation_Name))
                        {
                            MideLor.CoreViewmodel.CoreNavigation_Instance.Open_Page(Menu_Page_List[Page_Navigation_Name], Force_Store);
                        }
                    }

                    CoreMenu.Open_Command_Running = false;
                }
            }
            catch (Exception ex)
            {
                CoreMenu.Open_Command_Running = false;
                // The exception is reported and not rethrown; the guard was cleared just before,
                // so the next request can go ahead.
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Only pages held in Menu_Page_List can be removed this way, and unknown names are
        /// ignored. The cache entry is kept, so a later Navigate_To opens the same page instance
        /// again.
        /// </summary>
        public static async void Remove(string Page_Name)
        {
            MideLor.debug.CoreLog.debug("CoreMenu Remove " + Page_Name);

            try
            {
                if (Menu_Page_List.ContainsKey(Page_Name))
                {
                    MideLor.CoreViewmodel.CoreNavigation_Instance.Remove_Page(Menu_Page_List[Page_Name]);
                }
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Removes whatever page is last in the navigation instance, whether or not it came from
        /// Menu_Page_List.
        /// </summary>
        public static async void Remove_Last()
        {
            MideLor.debug.CoreLog.debug("CoreMenu Remove_Last");

            try
            {
                CoreViewmodel.CoreNavigation_Instance.Remove_Last();
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Acts only when the main page is a FlyoutPage whose menu is open; any other main page is
        /// left alone. The log line reads MainPage's type, so Application.Current.MainPage must
        /// already be set.
        /// </summary>
        public static void Hide_Menu()
        {
            MideLor.debug.CoreLog.debug("CoreMenu Hide_Menu MainPage type " + Application.Current.MainPage.GetType().ToString());

            if (Application.Current.MainPage is FlyoutPage && ((FlyoutPage)Application.Current.MainPage).IsPresented)
            {
                Task.Delay(10);
                ((FlyoutPage)Application.Current.MainPage).IsPresented = false;
            }
        }

        /// <summary>
        /// Shared by all callers. Only Navigate_To sets or clears it, and it is cleared on both the
        /// normal path and the exception path.
        /// </summary>
        static bool Open_Command_Running = false;

        /// <summary>
        /// Each Id here matches a case in Navigate_To's switch, so selecting an entry either opens
        /// its debug page or runs its action.
        /// </summary>
        public static List<Menu_Item> Debug_Menu_List = new List<Menu_Item>()
        {
                new Menu_Item { Id = "menu_debug", Icon = "fas-box-open", Text_Color = "#22b8cf", Title = "Debug"},
                new Menu_Item { Id = "menu_debug_cache", Icon = "fas-book", Text_Color = "#026873", Title = "Debug cache"},
                new Menu_Item { Id = "menu_debug_notification", Icon = "fas-bell", Text_Color = "#BF7C2A", Title = "Debug notification"},
                new Menu_Item { Id = "menu_debug_function", Icon = "fas-rocket", Text_Color = "#474073", Title = "Debug function"},
                new Menu_Item { Id = "menu_debug_push_me", Icon = "fas-comment", Text_Color = "#03585D", Title = "Push Me"},
                new Menu_Item { Id = "menu_debug_internal_ads", Icon = "fas-ad", Text_Color = "#3a2300", Title = "Debug internal ads"},
                new Menu_Item { Id = "menu_debug_log", Icon = "fas-list", Text_Color = "#9ed034", Title = "Debug log"},
                new Menu_Item { Id = "menu_debug_version", Icon = "fas-v", Text_Color = "#c334eb", Title = "Debug Version"},
                new Menu_Item { Id = "menu_resync_user", Icon = "fas-sync", Text_Color = "#fd7776", Title = "User resync force"},
                new Menu_Item { Id = "menu_screenshot_make", Icon = "fas-camera", Text_Color = "#8C162C", Title = "Screenshot"},
                new Menu_Item { Id = "menu_debug_fake_login", Icon = "fas-user-secret", Text_Color = "#038C4C", Title = "Fake Login"}
        };

        /// <summary>
        /// Cache of built pages, keyed by menu identifier. Nothing in this class removes entries,
        /// so once built, a page instance is kept and reused.
        /// </summary>
        public static Dictionary<string, Xamarin.Forms.ContentPage> Menu_Page_List = new Dictionary<string, Xamarin.Forms.ContentPage>();
    }

}
