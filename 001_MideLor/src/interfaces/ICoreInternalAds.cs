/*
 * Contract for an internal interstitial ad source. Callers set enablement, ID, personalization and
 * test devices, call DisplayInterstitial with an optional ad ID that defaults to 0, and learn the
 * outcome through the load and failure events.
 */
using System;
using System.Threading.Tasks;

namespace MideLor.interfaces
{
    public interface ICoreInternalAds
    {
        /*Ads set loading*/
        event EventHandler On_InternalAds_Loading_Allowed;

        void MOn_InternalAds_Loading_Allowed();

        /*Base Things*/
        bool Is_Enabled { get; set; }
        String Ads_Id { get; set; }
        bool Ads_Personalized { get; set; }

        System.Collections.Generic.List<String> Test_Devices { get; set; }

        /*Vars*/
        Task DisplayInterstitial(int Ads_ID = 0);

        event EventHandler OnInterstitialAdLoaded;
        event EventHandler<AdsEventArgs> OnInterstitialAdFailedToLoad;
    }
}
