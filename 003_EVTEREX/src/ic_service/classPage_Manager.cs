/*
 * Routes navigation names to app pages and builds the side menu whose item Ids are those names.
 * Open_Project_Page either switches the shared main page's tab and navigates to it, or adds a new
 * page instance to CoreMenu.Menu_Page_List under the same name. It returns false for names it does
 * not handle. Check_Flyout_Default_Page chooses the root page depending on whether a child benefit
 * end number is stored. Hide_All_Ads strips ad elements from open pages, and Lang_Changed_Before
 * resets all pagemodels. Changes to the live UI are posted to the main thread.
 */
using System;
using System.Collections.Generic;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using MideLor.manager;
using MideLor.page;
using MideLor.viewmodel;
using EVTEREX.ic_class;
using EVTEREX.evnetix;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EVTEREX.ic_service
{
    /// <summary>
    /// Service for handling Pages of this App
    /// </summary>
    class classPage_Manager : IPage_Manager
    {
        /// <summary>
        /// Returns false for any name not listed, such as menu_user_login or menu_noads from
        /// Create_Menu. If a matched case throws, the exception is reported and true is still
        /// returned, because Page_Open is cleared only in the default branch.
        /// </summary>
        public bool Open_Project_Page(string Page_Navigation_Name)
        {
            CoreLog.debug("classPage_Manager Open_Project_Page " + Page_Navigation_Name);
            bool Page_Open = true;

            try
            {
                switch (Page_Navigation_Name)
                {
                    case "menu_home":
                        // Home, calendar and year calendar all open the single pageMain.thisMain
                        // and differ only in the TabType set on the main pagemodel before
                        // navigating.
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_Detail);
                        CoreViewmodel.CoreNavigation_Instance.Open_Page(pageMain.thisMain, false);
                        break;
                    case "menu_news":
                        // Pages in cases like this are not navigated to here. A new instance is
                        // created on every call and added to Menu_Page_List, keyed by the
                        // navigation name.
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageNews());
                        break;
                    case "menu_news_detail":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageNewsDetail());
                        break;
                    case "menu_documents":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageDocuments());
                        break;
                    case "menu_calendar":
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_List);
                        CoreViewmodel.CoreNavigation_Instance.Open_Page(pageMain.thisMain, false);
                        break;
                    case "menu_year_calendar":
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Year_List);
                        CoreViewmodel.CoreNavigation_Instance.Open_Page(pageMain.thisMain, false);
                        break;
                    case "menu_screen_calendar":
                        // Only the tab changes for this name; no navigation happens.
                        Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_None);
                        break;
                    case "menu_settings":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageSettings());
                        break;
                    case "menu_child":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageChild());
                        break;
                    case "menu_notification":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageSettingsNotification());
                        break;
                    case "settingGeneral":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageSettingsGeneral());
                        break;
                    case "pageChild_Benefit_Number":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageChild_Benefit_Number());
                        break;
                    case "pageFirst_Start_Info":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageFirst_Start_Info());
                        break;
                    case "menu_contact_info":
                        CoreMenu.Menu_Page_List.Add(Page_Navigation_Name, new pageContactInfo());
                        break;
                    case "menu_fake_child_list":
                        // Fills the child list with sample data, then calls
                        // App.Refresh_Child_Content.
                        Screenshot_Maker.Fake_Child_List();
                        App.Refresh_Child_Content();
                        break;
                    case "menu_screenshot_make_real":
                        Screenshot_Maker.Do();
                        break;
                    default:
                        Page_Open = false;
                        break;
                }
            }
            catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }

            return Page_Open;
        }
        public void Create_Menu()
        {
            CoreLog.debug("classPage_Manager Create_Menu");
            MainThread.BeginInvokeOnMainThread(() => {
                // The order of the Add calls is the order of the finished list. The whole list is
                // built inside one main-thread callback and then assigned, so MenuList is replaced
                // in one step.
                var Menu = new Menu_List();
                Menu.AddRange(new Menu_List
                {
                    new Menu_Item { Id = "menu_home", Icon = "fas-home", Title = Translator.Instance["Nav_Home"] },
                    new Menu_Item { Id = "menu_news", Icon = "fas-newspaper", Title = Translator.Instance["Nav_News"] },
                    new Menu_Item { Id = "menu_documents", Icon = "far-file-alt", Title = Translator.Instance["Nav_Documents"] }
                });

                // The login item appears only when User_Login is an empty string.
                if (CoreRun.Get<string>("User_Login") == "")
                {
                    Menu.Add(new Menu_Item { Id = "menu_user_login", Icon = "fas-user", Title = Translator.Instance["Nav_User_Login"] });
                }

                Menu.Add(new Menu_Item { Id = "menu_calendar", Icon = "fas-clock", Title = Translator.Instance["Nav_Auszahlungstermine"] });
                Menu.Add(new Menu_Item { Id = "menu_year_calendar", Icon = "fas-list", Title = Translator.Instance["Nav_Year_List"] });
                Menu.Add(new Menu_Item { Id = "menu_child", Icon = "fas-child", Title = Translator.Instance["Nav_Kind_Eintragen"] });
                Menu.Add(new Menu_Item { Id = "menu_app_recommendations", Icon = "fas-box-open", Title = Translator.Instance["Nav_App_Recommendations"] });

                // The remove-ads item is added only while CrossCoreAds.HideToolbarAndMenu()
                // returns false. Hide_All_Ads calls this method again after a first purchase, so
                // this check runs again.
                if (! CrossCoreAds.HideToolbarAndMenu())
                    Menu.Add(new Menu_Item { Id = "menu_noads", Icon = "fas-ad", Text_Color = "#c91d20", Title = Translator.Instance["Remove_Ads"] });

                // Is_Line_Break is set on this first settings item and on menu_app_rating, the
                // first item of Menu_Other.
                Menu.Add(new Menu_Item { Id = "menu_settings", Icon = "fas-cog", Title = Translator.Instance["Nav_Settings"], Is_Line_Break = true });
                Menu.Add(new Menu_Item { Id = "menu_notification", Icon = "fas-bell", Title = Translator.Instance["Nav_Settings_Notification"] });

                var Menu_Other = new Menu_List
                {
                    new Menu_Item { Id = "menu_app_rating", Icon = "fas-thumbs-up", Title = Translator.Instance["Nav_App_Rating"], Is_Line_Break = true },
                    new Menu_Item { Id = "menu_app_share", Icon = "fas-share-alt", Title = Translator.Instance["Nav_App_Recommentation"] },
                    new Menu_Item { Id = "menu_website", Icon = "fas-desktop", Title = Translator.Instance["Nav_Website"] },
                    new Menu_Item { Id = "menu_facebook", Icon = "fab-facebook", Title = Translator.Instance["Nav_Facebook"] },
                    new Menu_Item { Id = "menu_contact_info", Icon = "fas-envelope", Title = Translator.Instance["Nav_Contact"] },
                    new Menu_Item { Id = "menu_impress", Icon = "fas-building", Title = Translator.Instance["Nav_Impress"] },
                };

                Menu.AddRange(Menu_Other);

                CoreViewmodel.CoreMenu_Instance.MenuList = Menu;
            });
        }
        public void Hide_All_Ads(bool First_Purchased)
        {
            CoreLog.debug("classPage_Manager Hide_All_Ads " + First_Purchased.ToString());
            // Runs on the main thread because it edits the live layouts of pageMain and
            // pageSettings. Each page is touched only if its static reference is set.
            MainThread.BeginInvokeOnMainThread(() => {
                try
                {
                    if (pageMain.thisMain != null)
                    {
                        // Drops the banner and replaces all grid rows with a single star row, so
                        // the remaining content takes the full height. The toolbar items are
                        // cleared as well.
                        pageMain.Grid_Layout.Children.Remove(pageMain.Banner_Layout);
                        pageMain.Grid_Layout.RowDefinitions.Clear();
                        pageMain.Grid_Layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                        pageMain.thisMain.ToolbarItems.Clear();
                    }

                    if (First_Purchased == true)
                    {
                        // Create_Menu posts its own main-thread callback, so the rebuilt menu is
                        // assigned after this callback has finished.
                        Create_Menu();
                    }

                    if (pageSettings.this_Settings_Remove_Ads_Button != null)
                    {
                        pageSettings.this_Settings_Remove_Ads_Button.IsVisible = false;
                    }
                }
                catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
            });
        }
        public void Check_Flyout_Default_Page(bool Reset_All_Content = false)
        {
            CoreLog.debug("classPage_Manager Check_Flyout_Default_Page " + Reset_All_Content.ToString());
            try
            {
                // With no Child_Benefit_End_Number stored, the root becomes the first-start page;
                // otherwise it becomes indexDefault wrapping a new pageMain. Reset_All_Content
                // forces the root to be replaced even when the wanted page is already shown.
                if (CoreRun.Get<string>("Child_Benefit_End_Number") == "")
                {
                    CoreLog.debug("classPage_Manager Check_Flyout_Default_Page no Child_Benefit_End_Number");

                    // App.Page_Open_Right_Now stops repeated calls from replacing the first-start
                    // page with a new one.
                    if (App.Page_Open_Right_Now != "Child_Benefit_Number" || Reset_All_Content == true || Application.Current.MainPage == null)
                    {
                        // This is set before the main-thread post, so a second call that arrives
                        // before the post runs already sees the page as open.
                        App.Page_Open_Right_Now = "Child_Benefit_Number";

                        // The first-start page is built on the calling thread, and only the
                        // MainPage assignment is posted.
                        var First_Start_Page = new NavigationPage(new pageFirst_Start()) { Title = Translator.Instance["App_Name"] };

                        MainThread.BeginInvokeOnMainThread(() => {
                            Application.Current.MainPage = First_Start_Page;
                        });
                    }
                }
                else
                {
                    CoreLog.debug("classPage_Manager Check_Flyout_Default_Page has Child_Benefit_End_Number");

                    // Any MainPage that is not a FlyoutPage is replaced. An existing FlyoutPage is
                    // kept unless Reset_All_Content is true.
                    if (!(Application.Current.MainPage is FlyoutPage) || Reset_All_Content == true || Application.Current.MainPage == null)
                    {
                        CoreLog.debug("classPage_Manager Check_Flyout_Default_Page open MasterDetail");
                        App.Page_Open_Right_Now = "MasterDetail";

                        MainThread.BeginInvokeOnMainThread(() => {
                            // Unlike the first-start branch, the pages here are built inside the
                            // main-thread callback.
                            Application.Current.MainPage = new indexDefault(new pageMain());
                            CoreLog.debug("classPage_Manager Check_Flyout_Default_Page has opened MasterDetail");
                        });
                    }
                }
            }
            catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
        }
        public void Lang_Changed_Before()
        {
            CoreLog.debug("classPage_Manager Lang_Changed_Before");
            // Reset All Pagemodel
            try
            {
                // Exceptions from the reset are reported here and not passed to the caller.
                Pagemodel_Holder.Reset_All();
            }
            catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
        }
    }
}
