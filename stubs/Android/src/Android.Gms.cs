// Stand-in for the Google Play services bindings (Xamarin.GooglePlayServices.Ads / .Basement):
// Android.Gms.Ads (banner AdView, interstitial load, request configuration), Android.Gms.Common and the
// AdMob mediation adapter class. It is a plain ad SDK with no ad inventory: it loads no ad, and answers every
// load the way the real SDK answers when no ad can be had, with ERROR_CODE_NO_FILL (3, "No fill.") on the
// main thread, so the app's listeners run and its fallback to its own ads takes over.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Ads
{
    /// <summary>An ad request, built with AdRequest.Builder.</summary>
    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNoFill = 3;

        readonly Dictionary<Type, Bundle> network_extras;

        AdRequest(Dictionary<Type, Bundle> networkExtras)
        {
            network_extras = networkExtras;
        }

        /// <summary>The extras given for the adapter class, or null.</summary>
        public Bundle GetNetworkExtrasBundle(Java.Lang.Class adapterClass)
        {
            return network_extras.TryGetValue(adapterClass.Type, out var bundle) ? bundle : null;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Dictionary<Type, Bundle> network_extras = new Dictionary<Type, Bundle>();

            public Builder AddNetworkExtrasBundle(Java.Lang.Class adapterClass, Bundle networkExtras)
            {
                network_extras[adapterClass.Type] = new Bundle(networkExtras);
                return this;
            }

            public AdRequest Build() => new AdRequest(new Dictionary<Type, Bundle>(network_extras));
        }

        /// <summary>The answer the SDK gives when it has no ad for a request.</summary>
        internal static LoadAdError No_Fill() => new LoadAdError(ErrorCodeNoFill, "No fill.", MobileAds.ErrorDomain);
    }

    /// <summary>An error of the SDK: code, message and domain.</summary>
    public class AdError : Java.Lang.Object
    {
        public AdError(int code, string message, string domain)
        {
            Code = code;
            Message = message;
            Domain = domain;
        }

        public int Code { get; }
        public string Message { get; }
        public string Domain { get; }

        public override string ToString() => "{ Code: " + Code + ", Message: " + Message + ", Domain: " + Domain + " }";
    }

    /// <summary>The error of a failed ad load.</summary>
    public class LoadAdError : AdError
    {
        public LoadAdError(int code, string message, string domain) : base(code, message, domain) { }
    }

    /// <summary>Listener of a banner's ad events; every callback does nothing unless overridden.</summary>
    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClicked() { }
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
        public virtual void OnAdImpression() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    /// <summary>Size of a banner in dp.</summary>
    public class AdSize : Java.Lang.Object
    {
        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// An anchored adaptive banner for the given width (dp): its height is 15% of the display height,
        /// but at least 50 dp and at most 90 dp.
        /// </summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width)
        {
            var metrics = context.Resources.DisplayMetrics;
            var heightDp = metrics.HeightPixels / metrics.Density;
            var height = (int)Math.Round(Math.Clamp(heightDp * 0.15, 50, 90));
            return new AdSize(width, height);
        }

        public override string ToString() => Width + "x" + Height + "_as";
    }

    /// <summary>A banner ad view.</summary>
    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// Starts loading an ad. Size and unit id must be set first (else IllegalStateException, as in the
        /// SDK). The result arrives later on the main thread: with no ad inventory it is always
        /// OnAdFailedToLoad with ERROR_CODE_NO_FILL.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (AdSize == null || string.IsNullOrEmpty(AdUnitId))
                throw new Java.Lang.IllegalStateException("The ad size and ad unit ID must be set before loadAd is called.");
            var listener = AdListener;
            var error = AdRequest.No_Fill();
            Console.WriteLine("MobileAds: banner " + AdUnitId + " " + AdSize + ": " + error.Message);
            Host_Callback.Post_Later(() => listener?.OnAdFailedToLoad(error));
        }
    }

    /// <summary>Callbacks of a full-screen ad once it is shown; each does nothing unless overridden.</summary>
    public abstract class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdClicked() { }
        public virtual void OnAdDismissedFullScreenContent() { }
        public virtual void OnAdFailedToShowFullScreenContent(AdError adError) { }
        public virtual void OnAdImpression() { }
        public virtual void OnAdShowedFullScreenContent() { }
    }

    /// <summary>
    /// Callback of Interstitial.InterstitialAd.Load (the SDK declares it in Android.Gms.Ads.Interstitial; the
    /// project's file names it through Android.Gms.Ads, so it stands here).
    /// </summary>
    public abstract class InterstitialAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(Android.Gms.Ads.Interstitial.InterstitialAd interstitialAd) { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    /// <summary>Global settings of the SDK.</summary>
    public static class MobileAds
    {
        public const string ErrorDomain = "com.google.android.gms.ads";

        static RequestConfiguration request_configuration = new RequestConfiguration.Builder().Build();

        public static RequestConfiguration RequestConfiguration
        {
            get => request_configuration;
            set => request_configuration = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static bool Is_Initialized { get; private set; }
        public static bool AppMuted { get; private set; }
        public static float AppVolume { get; private set; } = 1f;

        /// <summary>Starts the SDK; the listener hears, on the main thread, that it is ready.</summary>
        public static void Initialize(Context context, Initialization.IOnInitializationCompleteListener listener)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            Is_Initialized = true;
            if (listener != null)
                Host_Callback.Post_Later(() => listener.OnInitializationComplete(new Initialization.InitializationStatus()));
        }

        public static void Initialize(Context context) => Initialize(context, null);

        public static void SetAppMuted(bool muted) => AppMuted = muted;

        /// <summary>Volume of ads relative to the app, 0 (silent) to 1.</summary>
        public static void SetAppVolume(float volume)
        {
            if (volume < 0 || volume > 1) throw new ArgumentException("The app volume must be a value between 0 and 1 inclusive.");
            AppVolume = volume;
        }
    }

    /// <summary>Global request settings: test devices, child and under-age tags, maximum content rating.</summary>
    public class RequestConfiguration : Java.Lang.Object
    {
        public const int TagForChildDirectedTreatmentUnspecified = -1;
        public const int TagForUnderAgeOfConsentUnspecified = -1;

        RequestConfiguration(IList<string> testDeviceIds, int childDirected, int underAge, string maxRating)
        {
            TestDeviceIds = testDeviceIds;
            TagForChildDirectedTreatment = childDirected;
            TagForUnderAgeOfConsent = underAge;
            MaxAdContentRating = maxRating;
        }

        public IList<string> TestDeviceIds { get; }
        public int TagForChildDirectedTreatment { get; }
        public int TagForUnderAgeOfConsent { get; }
        public string MaxAdContentRating { get; }

        public class Builder : Java.Lang.Object
        {
            IList<string> test_device_ids = new List<string>();
            int child_directed = TagForChildDirectedTreatmentUnspecified;
            int under_age = TagForUnderAgeOfConsentUnspecified;
            string max_rating = "";

            public Builder SetTestDeviceIds(IList<string> testDeviceIds)
            {
                test_device_ids = new List<string>(testDeviceIds ?? new List<string>());
                return this;
            }

            public Builder SetTagForChildDirectedTreatment(int tag)
            {
                child_directed = tag;
                return this;
            }

            public Builder SetTagForUnderAgeOfConsent(int tag)
            {
                under_age = tag;
                return this;
            }

            /// <summary>"G", "PG", "T", "MA", or "" for no limit.</summary>
            public Builder SetMaxAdContentRating(string maxAdContentRating)
            {
                max_rating = maxAdContentRating ?? "";
                return this;
            }

            public RequestConfiguration Build() => new RequestConfiguration(test_device_ids, child_directed, under_age, max_rating);
        }
    }
}

namespace Android.Gms.Ads.Initialization
{
    /// <summary>Hears that MobileAds.Initialize has finished.</summary>
    public interface IOnInitializationCompleteListener
    {
        void OnInitializationComplete(IInitializationStatus initializationStatus);
    }

    /// <summary>State of the SDK's adapters after initialization.</summary>
    public interface IInitializationStatus
    {
        IDictionary<string, string> AdapterStatusMap { get; }
    }

    /// <summary>The SDK's answer: its one (AdMob) adapter is ready.</summary>
    class InitializationStatus : IInitializationStatus
    {
        public IDictionary<string, string> AdapterStatusMap { get; } = new Dictionary<string, string>
        {
            { typeof(Google.Ads.Mediation.Admob.AdMobAdapter).FullName, "READY" },
        };
    }
}

namespace Android.Gms.Ads.Interstitial
{
    /// <summary>
    /// A full-screen interstitial ad. Load reports the ad or the failure to the callback on the main
    /// thread; this SDK has no ad inventory, so it always reports ERROR_CODE_NO_FILL and no instance is
    /// ever handed out.
    /// </summary>
    public abstract class InterstitialAd : Java.Lang.Object
    {
        public abstract string AdUnitId { get; }
        public abstract FullScreenContentCallback FullScreenContentCallback { get; set; }
        public abstract void Show(Android.App.Activity activity);

        public static void Load(Context context, string adUnitId, AdRequest adRequest, InterstitialAdLoadCallback loadCallback)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (string.IsNullOrEmpty(adUnitId)) throw new ArgumentException("Ad unit ID must not be empty.");
            if (adRequest == null) throw new ArgumentNullException(nameof(adRequest));
            if (loadCallback == null) throw new ArgumentNullException(nameof(loadCallback));
            var error = AdRequest.No_Fill();
            Console.WriteLine("MobileAds: interstitial " + adUnitId + ": " + error.Message);
            Host_Callback.Post_Later(() => loadCallback.OnAdFailedToLoad(error));
        }
    }
}

namespace Google.Ads.Mediation.Admob
{
    /// <summary>The AdMob network adapter; its class is the key of the AdMob extras in an AdRequest.</summary>
    public sealed class AdMobAdapter : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common
{
    /// <summary>Result codes of the Play services availability check.</summary>
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>Whether Google Play services are on the device: the headless phone has them.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>Status codes of Google API calls.</summary>
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int NetworkError = 7;
        public const int InternalError = 8;

        public static string GetStatusCodeString(int statusCode)
        {
            switch (statusCode)
            {
                case Success: return "SUCCESS";
                case NetworkError: return "NETWORK_ERROR";
                case InternalError: return "INTERNAL_ERROR";
                default: return "unknown status code: " + statusCode;
            }
        }
    }
}
