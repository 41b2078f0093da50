/*
 * Shows an interstitial ad as a full-page layer whose body is HTML built from the ad model and
 * rendered in a WebView. The constructor binds the page to the ad's inner model, starts its close
 * interval, reports the ad as opened, then builds and loads the HTML. Focusing the WebView or
 * tapping open sends the user to the ad's link, reports the ad closed and closes the layer.
 * Tapping close only reports and closes.
 */
using MideLor.helper;
using MideLor.debug;
using MideLor.config;

using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using Xamarin.Forms.Xaml;

namespace MideLor.ads
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class P_InterstitialAd_WebView : LayerPage
    {

        /// <summary>
        /// Keeps the ad passed in, because the tap and focus handlers read its listener, link and
        /// SubCode after construction.
        /// </summary>
        private InterstitialAd InterstitialAd_Model;


        public P_InterstitialAd_WebView(InterstitialAd InterstitialAd_In)
        {
            InterstitialAd_Model = InterstitialAd_In;

            InitializeComponent();

            // Setup errors are sent to Sentry instead of being thrown, so the constructor still
            // finishes even if the ad data is incomplete.
            try
            {
                this.BindingContext = InterstitialAd_Model.Interstitial_Model;
                InterstitialAd_Model.Interstitial_Model.Start_Close_Interval();

                if (InterstitialAd_Model.AdListener != null)
                    InterstitialAd_Model.AdListener.OnAdOpened();

                HtmlWebViewSource CurrentHtmlWebViewSource = new HtmlWebViewSource();


                string HtmlOuting = "";
                // The colour is added after "#", so Full_BackgroundColor is expected without the
                // hash, e.g. "FFFFFF" gives "#FFFFFF". The config CSS comes after the base rule,
                // so it can override it.
                HtmlOuting = HtmlOuting + "<html><head><meta charset=\"UTF-8\"><meta name=\"viewport\" content=\"width=device-width\" /><style>" + "body,html{height:100%;margin:0px;padding:0px;color:black;font-size:17px;background-color: #" + InterstitialAd_Model.Interstitial_Model.Full_BackgroundColor + ";}" + CoreAdsConfig.WebView_CSS + "</style></head>";
                // The ad's HTML is inserted as it is, inside three nested divs that the config CSS
                // styles.
                HtmlOuting = HtmlOuting + "<body><div class=\"Ads_Div_Main6\"><div class=\"Ads_Div_Main_Outer6\"><div class=\"Ads_Div_Main_Inner6\">" + InterstitialAd_Model.Interstitial_Model.WebView_Html + "</div></div></div></body></html>";

                CurrentHtmlWebViewSource.Html = HtmlOuting;

                WebContent.Source = CurrentHtmlWebViewSource;


                // Focus stands in for a tap on the WebView. The handler unfocuses at the end so
                // the next tap raises Focused again. If Page_Link is blank, nothing opens and the
                // page stays open.
                this.WebContent.Focused += (object s, FocusEventArgs e)
                    =>
                {
                    CoreLog.debug("P_InterstitialAd_WebView Open_Tapped");

                    if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
                    {
                        if (InterstitialAd_Model.AdListener != null)
                            InterstitialAd_Model.AdListener.OnAdClosed();

                        // "&SubCode=" assumes the link already has a query string, e.g.
                        // "…/ad?id=5" becomes "…/ad?id=5&SubCode=X". The launch is not awaited
                        // here, so the layer closes right away.
                        if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
                            Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode=" + InterstitialAd_Model.SubCode);
                        else
                            Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);

                        CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
                    }
                    this.WebContent.Unfocus();
                };
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        private void Close_Tapped(object sender, EventArgs e)
        {

            CoreLog.debug("P_InterstitialAd_WebView Close_Tapped");

            if (InterstitialAd_Model.AdListener != null)
                InterstitialAd_Model.AdListener.OnAdClosed();

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }

        /// <summary>
        /// Does the same as the focus handler, but waits for the launch to finish before closing
        /// the layer.
        /// </summary>
        private async void Open_Tapped(object sender, EventArgs e)
        {

            CoreLog.debug("P_InterstitialAd_Banner Open_Tapped");

            if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
            {
                if (InterstitialAd_Model.AdListener != null)
                    InterstitialAd_Model.AdListener.OnAdClosed();

                if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
                    await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode=" + InterstitialAd_Model.SubCode);
                else
                    await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);

                CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
            }

        }
    }
}
