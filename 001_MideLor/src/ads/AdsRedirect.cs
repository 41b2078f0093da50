/*
 * Opens the ad server's text-link click address when its command runs, handing the address to
 * Launcher so the device chooses the handler. The constructor keeps the ad hash and sub code.
 * Every read of Start_Click builds a new Command that composes the address from them, the
 * platform's redirect placement id and the current culture.
 */
using System;
using System.Text;
using Xamarin.Forms;

namespace MideLor.ads
{
    public class AdsRedirect
    {
        String Ads_Hash = "";
        String SubCode = "";
        /// <summary>
        /// Konstruktor
        /// </summary>
        public AdsRedirect(String Ads_Hash_In, String SubCode_In)
        {
            MideLor.debug.CoreLog.debug("AdsRedirect start");
            Ads_Hash = Ads_Hash_In;
            SubCode = SubCode_In;
        }

        public System.Windows.Input.ICommand Start_Click
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    try
                    {
                        String OS = "Android";
                        String Ads_ID = MideLor.config.CoreAdsConfig.InternalAds_Redirect_Placement_ID_Android;
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            OS = "iOS";
                            Ads_ID = MideLor.config.CoreAdsConfig.InternalAds_Redirect_Placement_ID_iOS;
                        }

                        // The Do value is the Base64 of a UTF-8 string that joins the version tag,
                        // placement, OS, culture and hash with slashes, for example "V3/" +
                        // placement + "/iOS/en-US/" + hash. The sub code follows as a plain query
                        // value.
                        Xamarin.Essentials.Launcher.OpenAsync((Environment.GetEnvironmentVariable("EVTEREX_ADS_URL") ?? "https://ads.adserver.example/") + "textlink.click.php?Do=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("V3/" + Ads_ID + "/" + OS + "/" + System.Globalization.CultureInfo.CurrentCulture.TextInfo.CultureName + "/" + Ads_Hash)) + "&SubCode=" + SubCode);
                    }
                    catch (Exception e)
                    {
                        MideLor.debug.CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }

    }
}
