/*
 * Shows a full-screen interstitial ad as a navigation layer bound to the ad's inner model. The
 * constructor starts that model's close interval and reports the ad as opened to an optional
 * listener. Tapping close reports the ad closed and removes the layer. Tapping open, when a link
 * exists, reports closed, launches the link and then removes the layer.
 */
using System;
using MideLor.debug;
using MideLor.helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.render;

namespace MideLor.ads
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class P_InterstitialAd_Install_With_Screens : LayerPage
    {
        /// <summary>
        /// Assigned once in the constructor; it supplies the bound model, the optional listener and
        /// the SubCode.
        /// </summary>
        private InterstitialAd InterstitialAd_Model;

        public P_InterstitialAd_Install_With_Screens(InterstitialAd InterstitialAd_In)
        {
            InterstitialAd_Model = InterstitialAd_In;
            InitializeComponent();

            VerticalPosition = LayoutOptions.FillAndExpand;
            HorizontalPosition = LayoutOptions.FillAndExpand;

            // XAML bindings resolve against the inner interstitial model, not the ad wrapper.
            BindingContext = InterstitialAd_Model.Interstitial_Model;

            InterstitialAd_Model.Interstitial_Model.Start_Close_Interval();

            // The listener is optional, so every callback in this page is null-checked.
            if (InterstitialAd_Model.AdListener != null)
            {
                InterstitialAd_Model.AdListener.OnAdOpened();
            }
        }
        void Close_Tapped(object sender, EventArgs e)
        {
            CoreLog.debug("P_InterstitialAd_Install_With_Screens Close_Tapped");

            if (InterstitialAd_Model.AdListener != null)
            {
                InterstitialAd_Model.AdListener.OnAdClosed();
            }

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }

        async void Open_Tapped(object sender, EventArgs e)
        {
            CoreLog.debug("P_InterstitialAd_Install_With_Screens Open_Tapped");

            // With a blank link the tap does nothing: no callback fires and the page stays open.
            if (!String.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
            {
                if (InterstitialAd_Model.AdListener != null)
                {
                    InterstitialAd_Model.AdListener.OnAdClosed();
                }

                // SubCode is appended with "&", so "x?a=1" with SubCode "7" opens
                // "x?a=1&SubCode=7".
                if (!String.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
                    await Xamarin.Essentials.Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode="+ InterstitialAd_Model.SubCode);
                else await Xamarin.Essentials.Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);

                // The layer closes only after the launcher call has been awaited.
                CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
            }
        }
    }
}
