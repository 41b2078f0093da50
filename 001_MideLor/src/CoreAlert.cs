/*
 * Shows plain alerts and accept/cancel questions on the UI thread, placing them on the top page of
 * the current navigation stack when there is one. Dialog texts that arrive before
 * Application.Current.MainPage exists are kept in CoreDialog_Show_After_List, and
 * Show_Stored_Dialog shows them once a main page is set. Button captions and the default title
 * come from Translator.Instance.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using static MideLor.CoreViewmodel;
using MideLor.debug;
using MideLor.helper;

namespace MideLor
{

    public class CoreAlert
    {
        /// <summary>
        /// Holds texts queued by Dialog while no main page exists. Titles are not kept, so stored
        /// texts are later shown under the Advice title.
        /// </summary>
        public static List<string> CoreDialog_Show_After_List { get; set; } = new List<string>();

        #region Functions

        public static void Snackbar(string Snackbar_Text, int Snackbar_Time)
        {
        }

        public static void Snackbar(string Snackbar_Text, string Button_Action, int Snackbar_Timeout)
        {
        }

        /// <summary>
        /// An empty text throws, though a null text passes the check. The try covers only the
        /// scheduling; the alert itself runs later on the main thread, outside this catch.
        /// </summary>
        public async static void Dialog(string Dialog_Title, string Dialog_Text)
        {
            if (Dialog_Text != "")
            {
                try
                {
                    if (Xamarin.Forms.Application.Current.MainPage != null)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Shows the alert on the last page of MainPage's navigation stack when
                            // the stack holds any page, and otherwise on MainPage itself.
                            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                            {
                                CoreLog.debug("CoreAlert Dialog on NavigationStack", false);
                                Application.Current.MainPage.Navigation.NavigationStack.Last().DisplayAlert(Dialog_Title, Dialog_Text, Translator.Instance["OK"]);
                            }
                            else
                            {
                                CoreLog.debug("CoreAlert Dialog on MainPage", false);
                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Dialog_Title, Dialog_Text, Translator.Instance["OK"]);
                            }
                        });
                    }
                    else
                    {
                        CoreLog.debug("CoreAlert Dialog store for later " + Dialog_Text, false);
                        CoreDialog_Show_After_List.Add(Dialog_Text);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                throw new System.Exception("Missing Dialog_Text");
            }
        }

        /// <summary>
        /// Shows an accept/cancel alert and runs Dialog_Do_If_True with a null parameter only on
        /// accept; cancel does nothing. An empty text throws at once, while errors inside the
        /// alert, including a null command, are swallowed.
        /// </summary>
        public static void Question(string Dialog_Title, string Dialog_Text, string Dialog_Accept, string Dialog_Cancel, System.Windows.Input.ICommand Dialog_Do_If_True)
        {
            if (Dialog_Text != "")
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The flyout detail stack must hold more than one page before its top page
                        // is used. With one page or no flyout the alert goes to MainPage, and with
                        // no MainPage nothing is shown.
                        if (CoreNavigation_Instance.FlyoutPage_Navigation != null && CoreNavigation_Instance.FlyoutPage_Navigation.Detail.Navigation.NavigationStack.Count > 1)
                        {
                            CoreLog.debug("CoreAlert Question on NavigationStack " + CoreNavigation_Instance.FlyoutPage_Navigation.Detail.Navigation.NavigationStack.Count.ToString(), false);
                            if (await CoreNavigation_Instance.FlyoutPage_Navigation.Detail.Navigation.NavigationStack.Last().DisplayAlert(Dialog_Title, Dialog_Text, Dialog_Accept, Dialog_Cancel))
                            {
                                CoreLog.debug("CoreAlert Question good", false);
                                Dialog_Do_If_True.Execute(null);
                            }
                        }
                        else
                        {
                            if (Xamarin.Forms.Application.Current.MainPage != null)
                            {
                                CoreLog.debug("CoreAlert Question on MainPage", false);
                                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Dialog_Title, Dialog_Text, Dialog_Accept, Dialog_Cancel))
                                {
                                    CoreLog.debug("CoreAlert Question good", false);
                                    Dialog_Do_If_True.Execute(null);
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                });
            }
            else
            {
                throw new System.Exception("Missing Dialog_Text");
            }
        }

        public async static void Dialog(string Dialog_Text)
        {
            Dialog(Translator.Instance["Advice"], Dialog_Text);
        }

        /// <summary>
        /// Shows each stored text as its own alert. The list is not cleared here, so a second call
        /// shows the same texts again, and nothing is shown while MainPage is still null.
        /// </summary>
        public async static void Show_Stored_Dialog()
        {
            foreach (var Dialog_Text in CoreDialog_Show_After_List)
            {
                if (Xamarin.Forms.Application.Current.MainPage != null)
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Translator.Instance["Advice"], Dialog_Text, Translator.Instance["OK"]);
                    });
                }
            }
        }

        #endregion
    }
}
