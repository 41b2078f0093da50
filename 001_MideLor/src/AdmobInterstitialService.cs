/*
 * LoadInterstitial starts an asynchronous load whose result arrives in Load_Callback, which stores
 * the ad in this service's interstitialAd field and then notifies the owner. IsLoaded reads that
 * same field. ShowInterstitial takes the ad out of the field, attaches a Content_Callback and
 * shows it over the current activity. The order of calls is load, wait for the owner's loaded
 * notice, then show; a show before any ad has arrived returns without effect.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using MideLor.debug;
using Xamarin.Essentials;
using Application = Android.App.Application;

namespace MideLor
{
    /// <summary>
    /// Loads and shows AdMob interstitials for CoreAdmobImplementation and forwards every SDK
    /// callback to the owner's MOnInterstitial* methods. The loaded ad is kept until it is shown
    /// once.
    /// </summary>
    public class AdmobInterstitialService
    {
        readonly CoreAdmobImplementation owner;
        InterstitialAd interstitialAd;

        public AdmobInterstitialService(CoreAdmobImplementation owner)
        {
            this.owner = owner;
        }

        public void LoadInterstitial(string adUnitId)
        {
            CoreLog.debug("Ads AdmobInterstitialService LoadInterstitial " + adUnitId, false);
            // GetRequest is called and built anew for each load, and the callback keeps a
            // reference to this service so the result can be stored back into it.
            InterstitialAd.Load(Application.Context, adUnitId, CoreAdmobImplementation.GetRequest().Build(), new Load_Callback(this));
        }

        public bool IsLoaded()
        {
            return interstitialAd != null;
        }

        public void ShowInterstitial()
        {
            InterstitialAd Ad = interstitialAd;
            // With nothing loaded (never loaded, failed to load, or already shown), the call does
            // nothing and no owner callback fires.
            if (Ad == null)
            {
                return;
            }
            // An interstitial can be shown only once.
            interstitialAd = null;
            // The content callback is attached before Show so the events of this showing reach the
            // owner.
            Ad.FullScreenContentCallback = new Content_Callback(owner);
            // Platform.CurrentActivity is cast to an Android Activity, since the ad is shown over
            // an activity.
            Ad.Show((Android.App.Activity)Platform.CurrentActivity);
        }

        class Load_Callback : InterstitialAdLoadCallback
        {
            readonly AdmobInterstitialService service;

            public Load_Callback(AdmobInterstitialService service)
            {
                this.service = service;
            }

            public override void OnAdLoaded(InterstitialAd interstitialAd)
            {
                CoreLog.debug("Ads AdmobInterstitialService OnAdLoaded", false);
                // The ad is stored before the owner is told, so the owner can already call
                // IsLoaded or ShowInterstitial from its handler.
                service.interstitialAd = interstitialAd;
                service.owner.MOnInterstitialLoaded();
            }

            public override void OnAdFailedToLoad(LoadAdError error)
            {
                CoreLog.debug("Ads AdmobInterstitialService OnAdFailedToLoad " + error?.Code + " " + error?.Message, false);
                // A failed load also drops any ad kept from an earlier load, so IsLoaded turns
                // false.
                service.interstitialAd = null;
                service.owner.MOnInterstitialFailedToLoad(error);
            }
        }

        class Content_Callback : FullScreenContentCallback
        {
            readonly CoreAdmobImplementation owner;

            public Content_Callback(CoreAdmobImplementation owner)
            {
                this.owner = owner;
            }

            public override void OnAdShowedFullScreenContent() => owner.MOnInterstitialOpened();
            public override void OnAdDismissedFullScreenContent() => owner.MOnInterstitialClosed();
            public override void OnAdFailedToShowFullScreenContent(AdError adError) => owner.MOnInterstitialFailedToShow(adError);
            public override void OnAdImpression() => owner.MOnInterstitialImpression();
            public override void OnAdClicked() => owner.MOnInterstitialClicked();
        }
    }
}
