/*
 * Loads and shows an interstitial ad on request. DisplayInterstitial builds a new InterstitialAd
 * with its own listener, and the listener callbacks show the ad once it loads and re-raise load
 * success or failure to subscribers of this class's events. The task it returns is complete before
 * loading finishes, so callers learn the outcome only through OnInterstitialAdLoaded and
 * OnInterstitialAdFailedToLoad.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using MideLor.ads;
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;
using Application = Android.App.Application;
using View = Android.Views.View;

namespace MideLor
{
    // https://www.androidhive.info/admob/admob-interstitial-ads-android
    public class CoreInternalAdsImplementation : ICoreInternalAds
    {
        public event EventHandler On_InternalAds_Loading_Allowed;
        public bool Is_Enabled { get; set; } = true;

        /// <summary>
        /// Raises On_InternalAds_Loading_Allowed with this instance as sender; nothing happens when
        /// no handler is attached.
        /// </summary>
        public virtual void MOn_InternalAds_Loading_Allowed()
        {
            On_InternalAds_Loading_Allowed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Admob, could change
        /// </summary>
        public string Ads_Id { get; set; }
        /// <summary>
        /// FALSE for GRPD
        /// </summary>
        public bool Ads_Personalized { get; set; }
        /// <summary>
        /// Just send the number you see when ads failled
        /// Ads_Loader.FailedReason = "one or more testdeviceid values is invalid. Examples" + Environment.NewLine;
        /// Ads_Loader.FailedReason += "of valid ID formats: emulator, or 33BE2250B43518CCDA7DE426D04EE231";
        /// </summary>
        public List<string> Test_Devices { get; set; }
        /// <summary>
        /// Holds the most recently created ad. Each DisplayInterstitial call replaces it, and the
        /// loaded handler shows whichever ad this field points to at that moment.
        /// </summary>
        InterstitialAd _ad;

        public event EventHandler OnInterstitialAdLoaded;
        public event EventHandler<AdsEventArgs> OnInterstitialAdFailedToLoad;
        public Task DisplayInterstitial(int Ads_ID = 0)
        {
            CoreLog.debug("Ads CoreInternalAds DisplayInterstitial", false);

            var task = new TaskCompletionSource<bool>();

            // An empty placement ID skips loading entirely, yet the returned task still completes
            // with true.
            if (CoreAdsConfig.InternalAds_Interstitial_Placement_ID_Android != "")
            {
                try
                {
                    AdsListener _Listener = new AdsListener();
                    _Listener.AdLoaded += InterstitialListener_OnAdLoaded;
                    _Listener.AdFailedToLoad += InterstitialListener_OnAdFailedToLoad;

                    _ad = new InterstitialAd
                    {
                        Placement_ID = CoreAdsConfig.InternalAds_Interstitial_Placement_ID_Android,
                        AdListener = _Listener
                    };

                    _ad.LoadAd(Ads_ID);
                }
                catch (Exception e)
                {
                    // Errors while creating or loading the ad are reported and swallowed, so the
                    // task below is still completed.
                    CoreExceptionHandler.SentryMideLorException(e);
                }

            }

            task.TrySetResult(true);
            return Task.WhenAll(task.Task);
        }

        private void InterstitialListener_OnAdLoaded(object sender, EventArgs e)
        {
            // Show runs only for an ad that reports IsLoaded. The event is raised either way and
            // forwards the listener's sender rather than this object.
            if (_ad.IsLoaded)
                _ad.Show();

            if (OnInterstitialAdLoaded != null)
            { OnInterstitialAdLoaded(sender, e); }
        }

        private void InterstitialListener_OnAdFailedToLoad(object sender, AdsEventArgs e)
        {
            CoreLog.debug("Ads CoreInternalAds InterstitialListener_OnAdFailedToLoad", false);


            if (OnInterstitialAdFailedToLoad != null)
            { OnInterstitialAdFailedToLoad(sender, e); }
        }

    }
}
