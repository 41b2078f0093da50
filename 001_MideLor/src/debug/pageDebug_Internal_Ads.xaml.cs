/*
 * Debug page for trying out internal ads by entering a numeric ad ID and pressing one of three
 * buttons. The constructor binds the page to the shared debug pagemodel. A single click handler
 * works out which button was pressed and queues the work on the main thread: it shows an
 * interstitial, or builds a banner or text-link view for the current platform, loads it and places
 * it in its layout. Errors are passed to CoreExceptionHandler.
 */
using System;

using MideLor;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDebug_Internal_Ads : ContentPage
    {
        public pageDebug_Internal_Ads()
        {
            InitializeComponent();

            try 
            {
                // If reading the pagemodel throws, the page stays without a binding context and
                // the error is reported, so construction still completes.
                BindingContext = MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
            }

            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// All three buttons share this handler, and the branch is chosen by comparing sender with
        /// each named button.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (sender == Ads_Interstitial_Display_Button)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Empty or non-numeric text such as "abc" makes TryParse fail, so the tap
                        // is silently ignored, while "12" gives adsId 12.
                        if (!int.TryParse(Ads_ID.Text, out int adsId)) return;

                        CrossCoreAds.InternalAds.DisplayInterstitial(adsId);
                    });
                }

                else if (sender == Ads_Banner_Display_Button)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (!int.TryParse(Ads_ID.Text, out int adsId)) return;

						MideLor.ads.Adview Ads = new MideLor.ads.Adview(75)
						{
							Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Banner_Placement_ID_Android,
						};

						Ads.VerticalOptions = LayoutOptions.FillAndExpand;
                        // The banner placement is chosen by platform: iOS gets the iOS placement
                        // and every other system gets the Android one.
                        if (MideLor.config.CoreConfig.Operation_System == MideLor.CoreDevice.iOS)
                        {
                            Ads.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Banner_Placement_ID_iOS;
                        }
                        else
                        {
                            Ads.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Banner_Placement_ID_Android;
                        }
                        

						Ads.LoadAd(adsId);

                        // Clearing first keeps at most one banner in the layout, so repeated taps
                        // replace the banner instead of stacking them.
                        AdBannerLayout.Children.Clear();
                        AdBannerLayout.Children.Add(Ads);

					});
                }

                else if (sender == Ads_Textlink_Display_Button)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (!int.TryParse(Ads_ID.Text, out int adsId)) return;

						MideLor.ads.Textview Ads = new MideLor.ads.Textview()
						{
							Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Banner_Placement_ID_Android,
						};

						Ads.VerticalOptions = LayoutOptions.FillAndExpand;
                        // Same platform choice as the banner, but using the text-link placements.
                        if (MideLor.config.CoreConfig.Operation_System == MideLor.CoreDevice.iOS)
                        {
                            Ads.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS;
                        }
                        else
                        {
                            Ads.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android;
                        }


						Ads.LoadAd(adsId);

                        // Each load replaces the previous text link in this layout.
                        AdTextlinkLayout.Children.Clear();
                        AdTextlinkLayout.Children.Add(Ads);
					});
                }
            }

            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
