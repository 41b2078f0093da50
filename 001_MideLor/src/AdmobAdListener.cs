using System;
using Android.Gms.Ads;
using MideLor.debug;

namespace MideLor.Listeners
{
    /// <summary>
    /// Listener of an AdMob banner: turns the SDK's callbacks into events. Disposing it drops the
    /// handlers, so a disposed banner no longer reaches its renderer.
    /// </summary>
    public class AdmobAdListener : AdListener
    {
        public event EventHandler AdLoaded;
        public event EventHandler<AdsEventArgs> AdFailedToLoad;

        public override void OnAdLoaded()
        {
            CoreLog.debug("Ads AdmobAdListener OnAdLoaded", false);
            base.OnAdLoaded();
            AdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public override void OnAdFailedToLoad(LoadAdError error)
        {
            CoreLog.debug("Ads AdmobAdListener OnAdFailedToLoad " + error?.Code + " " + error?.Message, false);
            base.OnAdFailedToLoad(error);
            AdFailedToLoad?.Invoke(this, new AdsEventArgs { ErrorCode = error?.Code, ErrorMessage = error?.Message, ErrorDomain = error?.Domain });
        }

        protected override void Dispose(bool disposing)
        {
            AdLoaded = null;
            AdFailedToLoad = null;
            base.Dispose(disposing);
        }
    }
}
