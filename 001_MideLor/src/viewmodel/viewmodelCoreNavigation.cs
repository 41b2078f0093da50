using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideLor.debug;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.viewmodel
{
    /// <summary>
    /// Opens and closes pages on the page stack of the app: the Detail NavigationPage of the
    /// FlyoutPage when the main page is one, otherwise the main page itself (e.g. the
    /// NavigationPage of the first start). Layers (modal pages) are handled by
    /// CoreLayerNavigation, which pushes them on FlyoutPage_Navigation.
    /// </summary>
    public class viewmodelCoreNavigation
    {
        /// <summary>
        /// Page kept by Open_Page(..., Force_Store: true) while no main page existed; it is opened
        /// as soon as the flyout registers itself.
        /// </summary>
        private ContentPage Page_Stored;

        private FlyoutPage flyoutPage_Navigation;
        /// <summary>
        /// The FlyoutPage shown as main page; indexDefault registers itself here when it appears.
        /// Reads null once another main page has replaced it, so nothing is pushed on a page that
        /// is no longer shown.
        /// </summary>
        public FlyoutPage FlyoutPage_Navigation
        {
            get
            {
                if (flyoutPage_Navigation != null && Application.Current != null && Application.Current.MainPage != null && Application.Current.MainPage != flyoutPage_Navigation)
                {
                    return null;
                }
                return flyoutPage_Navigation;
            }
            set
            {
                CoreLog.debug("viewmodelCoreNavigation FlyoutPage_Navigation set " + (value == null ? "null" : value.GetType().ToString()));
                flyoutPage_Navigation = value;

                // A page that waited for the navigation is opened now
                if (value != null && Page_Stored != null)
                {
                    ContentPage Page_To_Open = Page_Stored;
                    Page_Stored = null;
                    Open_Page(Page_To_Open, false);
                }
            }
        }

        /// <summary>
        /// Brings the page to the top of the page stack: pushes it, or moves it to the top when it
        /// is already in the stack. With no main page yet, Force_Store keeps the page and opens it
        /// once the flyout is there (used when a notification opens a page at start); without it
        /// the call is dropped.
        /// </summary>
        public void Open_Page(ContentPage Page_To_Open, bool Force_Store)
        {
            CoreLog.debug("viewmodelCoreNavigation Open_Page " + (Page_To_Open == null ? "null" : Page_To_Open.GetType().ToString()) + " " + Force_Store.ToString());

            if (Page_To_Open == null)
            {
                return;
            }

            Run_On_Main_Thread(async () =>
            {
                INavigation Navigation = Get_Page_Navigation();
                if (Navigation == null)
                {
                    CoreLog.debug("viewmodelCoreNavigation Open_Page no navigation, stored " + Force_Store.ToString());
                    if (Force_Store)
                    {
                        Page_Stored = Page_To_Open;
                    }
                    return;
                }

                IReadOnlyList<Page> Navigation_Stack = Navigation.NavigationStack;
                int Page_Index = Index_Of(Navigation_Stack, Page_To_Open);

                // Already on top
                if (Page_Index >= 0 && Page_Index == Navigation_Stack.Count - 1)
                {
                    return;
                }

                // The root page cannot be removed, go back to it
                if (Page_Index == 0)
                {
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Move an open page to the top
                if (Page_Index > 0)
                {
                    Navigation.RemovePage(Page_To_Open);
                }

                await Navigation.PushAsync(Page_To_Open);
            });
        }

        /// <summary>
        /// Closes the given page: pops it when it is on top, removes it from the stack otherwise.
        /// The root page and pages not in the stack are left alone.
        /// </summary>
        public void Remove_Page(Page Page_To_Remove)
        {
            CoreLog.debug("viewmodelCoreNavigation Remove_Page " + (Page_To_Remove == null ? "null" : Page_To_Remove.GetType().ToString()));

            if (Page_To_Remove == null)
            {
                return;
            }

            Run_On_Main_Thread(async () =>
            {
                if (Page_Stored == Page_To_Remove)
                {
                    Page_Stored = null;
                }

                INavigation Navigation = Get_Page_Navigation();
                if (Navigation == null)
                {
                    return;
                }

                IReadOnlyList<Page> Navigation_Stack = Navigation.NavigationStack;
                int Page_Index = Index_Of(Navigation_Stack, Page_To_Remove);

                if (Page_Index <= 0)
                {
                    return;
                }

                if (Page_Index == Navigation_Stack.Count - 1)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    Navigation.RemovePage(Page_To_Remove);
                }
            });
        }

        /// <summary>
        /// Closes the top page of the stack, unless it is the root page.
        /// </summary>
        public void Remove_Last()
        {
            CoreLog.debug("viewmodelCoreNavigation Remove_Last");

            Run_On_Main_Thread(async () =>
            {
                INavigation Navigation = Get_Page_Navigation();
                if (Navigation != null && Navigation.NavigationStack.Count > 1)
                {
                    await Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// Navigation of the page stack now shown, or null while there is no main page.
        /// </summary>
        private INavigation Get_Page_Navigation()
        {
            Page Main_Page = Application.Current?.MainPage;

            if (Main_Page is FlyoutPage Flyout_Main)
            {
                return Flyout_Main.Detail?.Navigation;
            }

            if (Main_Page != null)
            {
                return Main_Page.Navigation;
            }

            return flyoutPage_Navigation?.Detail?.Navigation;
        }

        private static int Index_Of(IReadOnlyList<Page> Navigation_Stack, Page Page_To_Find)
        {
            for (int i = 0; i < Navigation_Stack.Count; i++)
            {
                if (Navigation_Stack[i] == Page_To_Find)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Page changes must run on the UI thread; callers on other threads are moved there.
        /// </summary>
        private void Run_On_Main_Thread(Func<Task> Navigation_Work)
        {
            if (MainThread.IsMainThread)
            {
                _ = Run_Safe(Navigation_Work);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () => await Run_Safe(Navigation_Work));
            }
        }

        private async Task Run_Safe(Func<Task> Navigation_Work)
        {
            try
            {
                await Navigation_Work();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
