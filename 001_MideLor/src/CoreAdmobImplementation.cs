/*
 * Wraps Google Mobile Ads on Android: it holds ad-request settings, builds ad requests from them
 * and shows interstitials. The constructor hands this object to an AdmobInterstitialService, and
 * the M-prefixed methods turn callbacks into .NET events. DisplayInterstitial subscribes to those
 * events and asks the service to load. It shows the ad once the loaded event fires, and it
 * completes its task when the ad closes or fails. GetRequest is static and reads its settings from
 * the CrossCoreAds.Admob singleton, not from the instance it is called on, so settings must be set
 * on that singleton.
 */
using System.Collections.Generic;

using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Gms.Ads;
using System;
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;

namespace MideLor
{
    /// <summary>
    /// Implementation for InterstitialAd for Android
    /// </summary>
    
    public class CoreAdmobImplementation 
        : InterstitialAdLoadCallback, ICoreAdmob
    {

        /// <summary>
        /// Created once in the constructor with a reference to this object; DisplayInterstitial
        /// loads through it and InterstitialListener_OnAdLoaded shows through it.
        /// </summary>
        readonly AdmobInterstitialService interstitialService;

        #region public events
        public event EventHandler On_Admob_Loading_Allowed;
        /// <summary>
        /// Called by the private CrossCoreAds.Admob_Loading_Allowed setter when that flag changes
        /// to true; raises On_Admob_Loading_Allowed with this object as sender.
        /// </summary>
        public virtual void MOn_Admob_Loading_Allowed()
        {
            On_Admob_Loading_Allowed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region user propeties
        public string Ads_Id
        {
            get;
            set;
        }
        /// <summary>
        /// If the app wants to allow personalized Admob ads.
        /// </summary>
        public bool Ads_Personalized
        {
            get;
            set;
        } = false;
        /// <summary>
        /// A test device is a hardware device that is dedicated to performing testing by a developer to test out the code and fix bugs in advance. 
        /// To be able to recieve test ads which can be tested and checked prior to its launch, a test device needs to be added to the test device array list.
        /// </summary>
        public List<string> Test_Devices
        {
            get;
            set;
        }
        /// <summary>
        /// When true, GetRequest puts the "rdp" extra into the request's network extras bundle.
        /// </summary>
        public bool Use_Restricted_Data_Processing
        {
            get;
            set;
        } = false;

        public bool Comply_With_Family_Policies
        {
            get;
            set;
        } = false;
        #endregion

        #region android user prpeties
        /// <summary>
        /// sets the content rating size of the banner add (Android only)
        /// </summary>
        public MTMaxAdContentRating Max_Ad_Content_Rating
        {
            get;
            set;
        }
        /// <summary>
        /// DisplayInterstitial checks this on the CrossCoreAds.Admob singleton; when false it
        /// returns null at once and loads nothing.
        /// </summary>
        public bool Is_Enabled
        {
            get;
            set;
        } = true;
        /// <summary>
        /// Sets whether an ad request is child-directed. (Android only)
        /// </summary>
        public MTTagForChildDirectedTreatment Tag_For_Child_Directed_Treatment
        {
            get;
            set;
        } = MTTagForChildDirectedTreatment.TagForChildDirectedTreatmentUnspecified;
        /// <summary>
        /// Sets whether the ad request is subject to GDPR. (Android only)
        /// </summary>
        public MTTagForUnderAgeOfConsent Tag_For_Under_Age_Of_Consent
        {
            get;
            set;
        } = MTTagForUnderAgeOfConsent.TagForUnderAgeOfConsentUnspecified;
        #endregion

        #region public events
        public event EventHandler On_Interstitial_Loaded;
        public event EventHandler On_Interstitial_Opened;
        public event EventHandler On_Interstitial_Closed;
        public event EventHandler<AdsEventArgs> On_Interstitial_Failed_To_Load;
        public event EventHandler<AdsEventArgs> On_Interstitial_Failed_To_Show;
        public event EventHandler On_Interstitial_Impression;
        public event EventHandler On_Interstitial_Clicked;

        public virtual void MOnInterstitialLoaded()
        {
            this.On_Interstitial_Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the error's code, message and domain into AdsEventArgs; DisplayInterstitial
        /// treats this event like a close and completes its task.
        /// </summary>
        public virtual void MOnInterstitialFailedToLoad(LoadAdError error)
        {
            this.On_Interstitial_Failed_To_Load?.Invoke(this, new AdsEventArgs { ErrorCode = Convert.ToInt32(error.Code), ErrorMessage = error.Message, ErrorDomain = error.Domain });
        }

        public virtual void MOnInterstitialImpression()
        {
            On_Interstitial_Impression?.Invoke(this, EventArgs.Empty);
        }

        public virtual void MOnInterstitialOpened()
        {
            this.On_Interstitial_Opened?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Same mapping as the load failure, for an ad that loaded but could not be shown;
        /// DisplayInterstitial also completes on this event.
        /// </summary>
        public virtual void MOnInterstitialFailedToShow(Android.Gms.Ads.AdError error)
        {
            this.On_Interstitial_Failed_To_Show?.Invoke(this, new AdsEventArgs { ErrorCode = Convert.ToInt32(error.Code), ErrorMessage = error.Message, ErrorDomain = error.Domain });
        }

        public virtual void MOnInterstitialClosed()
        {
            this.On_Interstitial_Closed?.Invoke(this, EventArgs.Empty);
        }

        public virtual void MOnInterstitialClicked()
        {
            On_Interstitial_Clicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Implementation for InterstitialAd
        /// </summary>
        public CoreAdmobImplementation()
        {
            this.interstitialService = new AdmobInterstitialService(this);
        }

        /// <summary>
        /// AD building request
        /// </summary>
        /// <returns></returns>
        public static AdRequest.Builder GetRequest()
        {
            // Set when any extra goes into args; with Ads_Personalized true and restricted
            // processing off, the builder is returned without a network extras bundle.
            Boolean REQUEST_WITH_ADDITIONAL_FLAG = false;
            
            Bundle args = new Bundle();
            AdRequest.Builder requestBuilder = new AdRequest.Builder();

            RequestConfiguration.Builder BRCB = new RequestConfiguration.Builder();

            #region SET ADMOB TEST DEVICES
            // When the list is null, no test device ids are set on the configuration builder.
            if (CrossCoreAds.Admob.Test_Devices != null)
                BRCB.SetTestDeviceIds(CrossCoreAds.Admob.Test_Devices);
            #endregion

            #region SET ADMOB FLAGS
            // Allow personalized advertisements
            if (CrossCoreAds.Admob.Ads_Personalized == false)
            {
                args.PutString("npa", "1");
                REQUEST_WITH_ADDITIONAL_FLAG = true;
            }
            // Data Use
            if (CrossCoreAds.Admob.Use_Restricted_Data_Processing == true)
            {
                args.PutString("rdp", "1");
                REQUEST_WITH_ADDITIONAL_FLAG = true;
            }
            #endregion

            // This assigns the process-wide MobileAds.RequestConfiguration as a side effect, so
            // each call replaces the configuration used for all later requests. An unrecognised
            // content rating passes an empty string.
            MobileAds.RequestConfiguration = BRCB
                // Directed
                .SetTagForChildDirectedTreatment((int)CrossCoreAds.Admob.Tag_For_Child_Directed_Treatment)
                // Consent
                .SetTagForUnderAgeOfConsent((int)CrossCoreAds.Admob.Tag_For_Under_Age_Of_Consent)
                // Advertisement content
                .SetMaxAdContentRating(CrossCoreAds.Admob.GetAdContentRatingString())
                .Build();

            if (REQUEST_WITH_ADDITIONAL_FLAG == true)
            {
                // Attaches args as network extras keyed to the AdMob adapter class; "npa" is
                // present when Ads_Personalized is false.
                requestBuilder = requestBuilder.AddNetworkExtrasBundle(Java.Lang.Class.FromType(typeof(Google.Ads.Mediation.Admob.AdMobAdapter)), args);
            }

            return requestBuilder;
        }

        public Task DisplayInterstitial()
        {
            CoreLog.debug("Ads CoreAdmob DisplayInterstitial");
            // Returns null, not a task, when the singleton is disabled, so a caller that awaits
            // the result must check for null first.
            if (CrossCoreAds.Admob.Is_Enabled == false) return null;
            
            // The task completes with true on close, on either failure, on an empty ad unit id or
            // on an exception, so its value doesn't tell whether an ad was shown.
            var TaskCompletionSource = new TaskCompletionSource<bool>();
            EventHandler onClosed = null;
            EventHandler<AdsEventArgs> onFailed = null;
            // Unsubscribes the close and failure handlers and completes the task; TrySetResult
            // makes a second call, such as a show failure after a load failure, harmless.
            Action finish = () =>
            {
                On_Interstitial_Closed -= onClosed;
                On_Interstitial_Failed_To_Load -= onFailed;
                On_Interstitial_Failed_To_Show -= onFailed;
                TaskCompletionSource.TrySetResult(true);
            };
            // Assigned after finish is built because finish captures these variables and needs
            // them to unsubscribe the same delegates.
            onClosed = (s, e) => finish();
            onFailed = (s, e) => finish();
            
            CoreLog.debug("Ads AdmobInterstitial show");
            try
            {
                if (CoreAdsConfig.Admob_Interstitial_AdUnitId_Android != "")
                {
                    // Removing before adding leaves at most one copy of the loaded handler,
                    // however many times DisplayInterstitial runs.
                    On_Interstitial_Loaded -= InterstitialListener_OnAdLoaded;
                    On_Interstitial_Loaded += InterstitialListener_OnAdLoaded;
                    On_Interstitial_Closed += onClosed;
                    On_Interstitial_Failed_To_Load += onFailed;
                    On_Interstitial_Failed_To_Show += onFailed;
                    // load ad first, then show it inside event OnAdLoaded
                    this.interstitialService.LoadInterstitial(CoreAdsConfig.Admob_Interstitial_AdUnitId_Android);
                }
                else
                {
                    // With an empty ad unit id nothing loads, so the task completes at once.
                    finish();
                }
            }
            catch (Exception ex)
            {
                // Any exception from subscribing or loading is reported and the task still
                // completes, so an awaiting caller doesn't hang.
                CoreExceptionHandler.SentryMideLorException(ex);
                finish();
            }

            // WhenAll over a single task completes when that task does.
            return Task.WhenAll(TaskCompletionSource.Task);
        }

        /// <summary>
        /// Ad loaded now show this add.. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InterstitialListener_OnAdLoaded(object sender, EventArgs e)
        {
            // Shows only when the service reports a loaded ad; otherwise no ad is shown from here.
            if (this.interstitialService.IsLoaded())
                this.interstitialService.ShowInterstitial();
        }

        /// <summary>
        ///  for immediate global effect
        /// </summary>
        /// <param name="muted"> set ad muted </param>
        public void SetAppMuted(bool muted)
        {
            MobileAds.SetAppMuted(muted);
        }

        /// <summary>
        /// Sets the app's global volume for the apps adds.
        /// </summary>
        /// <param name="volume"></param>
        public void SetAppVolume(float volume) 
        {
            MobileAds.SetAppVolume(volume);
        }
        
        public string GetAdContentRatingString()
        {
            // Maps the rating to the string GetRequest passes to SetMaxAdContentRating; any other
            // value gives an empty string.
            switch (Max_Ad_Content_Rating)
            {
                case MTMaxAdContentRating.MaxAdContentRatingG:
                    return "G";
                case MTMaxAdContentRating.MaxAdContentRatingPg:
                    return "PG";
                case MTMaxAdContentRating.MaxAdContentRatingT:
                    return "T";
                case MTMaxAdContentRating.MaxAdContentRatingMa:
                    return "MA";
                default:
                    return "";
            }
        }
    }
}
