using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Renderers;
using MideLor;
using MideLor.debug;

namespace EVTEREX.evnetix
{
    /// <summary>
    /// Settings overview ("menu_settings"): one row per settings page, opened through
    /// CoreMenu.Navigate_To, and the remove-ads button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageSettings : ContentPage
    {
        /// <summary>
        /// The remove-ads button of the page last built; classPage_Manager.Hide_All_Ads hides it
        /// once ads are switched off. Null until the page is first opened.
        /// </summary>
        public static ButtonCell this_Settings_Remove_Ads_Button;

        public pageSettings()
        {
            CoreLog.debug("pageSettings start");

            try
            {
                InitializeComponent();
                NavigationPage.SetHasBackButton(this, true);

                // "settingGeneral" and "menu_notification" are opened by classPage_Manager,
                // "settingAccount" and "settingAboutus" by MideLor's CoreMenu.
                Setting_General.Command = new Command(() => CoreMenu.Navigate_To("settingGeneral"));
                Setting_Notification.Command = new Command(() => CoreMenu.Navigate_To("menu_notification"));
                Setting_Account.Command = new Command(() => CoreMenu.Navigate_To("settingAccount"));
                Setting_About_Us.Command = new Command(() => CoreMenu.Navigate_To("settingAboutus"));

                // "menu_noads" starts the no-ads purchase (CoreBilling.Purchase_No_Ads) and opens
                // no page.
                Remove_Ads_Button.Command = new Command(() => CoreMenu.Navigate_To("menu_noads"));
                this_Settings_Remove_Ads_Button = Remove_Ads_Button;
                // Shown under the same rule as the menu's remove-ads entry.
                Remove_Ads_Button.IsVisible = !CrossCoreAds.HideToolbarAndMenu();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }
    }
}
