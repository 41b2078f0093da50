/*
 * Shows contact details for the family benefits office and, depending on the "Ads_Allowed_Show"
 * setting, an ad banner and an internal text-link ad. The constructor records usage stats, builds
 * the banner on the main thread or hides its layout, runs Refresh_Ad_View once and subscribes to
 * CrossCoreAds.On_NoAds_Change so later changes rerun it. Button taps either open a web page,
 * start a phone call or move to the contact menu.
 */
using MideLor;
using MideLor.helper;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace EVTEREX.evnetix {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageContactInfo : ContentPage {
        public pageContactInfo() {
            MideLor.debug.CorePerformance.Track("pageContactInfo", true);
            CoreRun.Call_Stats("New_Contact_Info_Page");
            try {
                InitializeComponent();
                CoreRun.Call_Stats("New_Documents_Page");
                // The banner is built only when ads are allowed; otherwise its layout is hidden so
                // it takes no space.
                if (CoreRun.Get<bool>("Ads_Allowed_Show")) {
                    MainThread.BeginInvokeOnMainThread(() => {
                        var newBannerView = new AdsBanner();
                        newBannerView.VerticalOptions = LayoutOptions.StartAndExpand;
                        newBannerView.HeightRequest = 75;
                        newBannerView.BackgroundColor = Color.Transparent;
                        var layout = AdBannerLayout;
                        layout.Children.Add(newBannerView);
                    });
                } else {
                    AdBannerLayout.IsVisible = false;
                }
                // This runs in both branches, because Refresh_Ad_View checks the setting itself
                // and either fills or hides the text-link layout.
                Refresh_Ad_View();
                CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;

            } catch (Exception exception) {
                // Setup errors are reported instead of rethrown, so the page is still created and
                // the closing Track call still runs.
                MideLor.debug.CoreExceptionHandler.SentryException(exception);
            }
            MideLor.debug.CorePerformance.Track("pageDocuments");
        }
        void Ad_List_PropertyChanged(object sender, EventArgs e) {
            Refresh_Ad_View();
        }
        private void Refresh_Ad_View() {
            // The setting is read and the ad loaded on a background task, while every change to
            // visible elements is posted to the main thread.
            Task.Run(async () => {
                if (CoreRun.Get<bool>("Ads_Allowed_Show")) {
                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.IsVisible = true;
                    });
                    var InternalAdsTextlinkView = new MideLor.ads.Textview();
                    InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS;
                    InternalAdsTextlinkView.SubCode = "Contact_Info";
                    // Any platform other than "iOS" gets the Android placement ID.
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS") {
                        InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS;
                    } else {
                        InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android;
                    }
                    InternalAdsTextlinkView.LoadAd();
                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.Children.Add(InternalAdsTextlinkView);
                    });
                } else {
                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.IsVisible = false;
                    });
                }
            });
        }

        private void Button_ButtonClicked(object sender, System.EventArgs e2) {
            try {
                // The sender is compared by reference with the named XAML buttons, and a sender
                // that matches none of them does nothing.
                if (sender == All_Familienkassen) {
                    Launcher.OpenAsync("https://www.contact-directory.example/adressen.html");
                    CoreRun.Call_Stats("New_Contact_Info_Page_Familienkasse_See");
                } else if (sender == Familienkassen_Call) {
                    this.PlacePhoneCall("08004555530");
                    // PlacePhoneCall catches its own errors, so this stat is recorded even when no
                    // call could be placed.
                    CoreRun.Call_Stats("New_Contact_Info_Page_Familienkasse_Call");
                } else if (sender == Question_App) {
                    CoreMenu.Navigate_To("menu_contact");
                    CoreViewmodel.CoreNavigation_Instance.Remove_Page(this);
                }
            } catch (Exception exception) {
                MideLor.debug.CoreExceptionHandler.SentryException(exception);
            }
        }
        /// <summary>
        /// Every failure from PhoneDialer.Open is caught and ignored, so callers never see an
        /// exception and the user gets no message.
        /// </summary>
        public void PlacePhoneCall(string number) {

            try {
                PhoneDialer.Open(number);
            } catch (ArgumentNullException) {
                // Number was null or white space
            } catch (FeatureNotSupportedException) {
                // Phone Dialer is not supported on this device.
            } catch (Exception) {
                // Other error has occurred.
            }
        }
    }
}
