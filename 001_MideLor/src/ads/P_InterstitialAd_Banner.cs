/*
 * Shows an interstitial ad page bound to the ad's Interstitial_Model, starting its close interval
 * and calling the listener's OnAdOpened when built. The close tap calls OnAdClosed and removes the
 * page from the layer navigation. The open tap calls OnAdClosed, launches the ad link, appending
 * SubCode when present, then removes the page.
 */
using Plugin.LocalNotification;
using Sentry;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;
using MideLor.helper;
using MideLor.render;

namespace MideLor.ads
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class P_InterstitialAd_Banner : LayerPage
    {
        private InterstitialAd InterstitialAd_Model;

        public P_InterstitialAd_Banner(InterstitialAd InterstitialAd_In)
        {
            InterstitialAd_Model = InterstitialAd_In;
            InitializeComponent();

            // 綁定資料
            BindingContext = InterstitialAd_Model.Interstitial_Model;
            InterstitialAd_Model.Interstitial_Model.Start_Close_Interval();

            // AdListener is optional, so each callback is null-checked.
            if (InterstitialAd_Model.AdListener != null)
                InterstitialAd_Model.AdListener.OnAdOpened();
        }

        // 點下關閉廣告
        private void Close_Tapped(object sender, EventArgs e)
        {
            CoreLog.debug("P_InterstitialAd_Banner Close_Tapped", false);

            if (InterstitialAd_Model.AdListener != null)
                InterstitialAd_Model.AdListener.OnAdClosed();

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }

        // 點下廣告的開啟連結
        private async void Open_Tapped(object sender, EventArgs e)
        {
            CoreLog.debug("P_InterstitialAd_Banner Open_Tapped", false);

            // A blank or whitespace link makes this tap do nothing: no listener call, and the page
            // stays open.
            if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
            {
                if (InterstitialAd_Model.AdListener != null)
                    InterstitialAd_Model.AdListener.OnAdClosed();

                if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
                    await Xamarin.Essentials.Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode=" + InterstitialAd_Model.SubCode);
                else
                    await Xamarin.Essentials.Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);

                // The page closes only after the launch call completes.
                CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
            }
        }
    }
}
