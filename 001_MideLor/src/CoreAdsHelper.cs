using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using MideLor.config;
using MideLor.debug;
using MideLor.layer;
using Xamarin.Essentials;
using Application = Android.App.Application;

namespace MideLor
{
    /// <summary>
    /// Start-up of the ads: starts the AdMob SDK and the own ad server, and asks for the tracking
    /// consent (iOS 14 ATT) once. Ads load only when both are done: CrossCoreAds opens its
    /// Admob_Loading_Allowed and InternalAds_Loading_Allowed gates once Ads_ATT_Requested and the
    /// matching *_Initialize_Finish are true.
    /// </summary>
    public static class CoreAdsHelper
    {
        /// <summary>
        /// Called when the main page has started. Asked before: the stored answer stands. Not
        /// asked yet: iOS shows the explanation layer, whose button calls Start_ATT_Request;
        /// Android has no tracking prompt, so it is granted at once.
        /// </summary>
        public static void Check_ATT_Request()
        {
            CoreLog.debug("CoreAdsHelper Check_ATT_Request", false);
            try
            {
                Ads_Initialize();

                if (CoreRun.Get<bool>("Ads_ATT_Requested"))
                {
                    Set_ATT_Requested();
                }
                else if (CoreConfig.Operation_System == CoreDevice.iOS)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerAds_ATT_Description());
                    });
                }
                else
                {
                    Start_ATT_Request();
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// The tracking request is answered: it is stored, so it is not asked again, and the ads
        /// may load.
        /// </summary>
        public static void Start_ATT_Request()
        {
            CoreLog.debug("CoreAdsHelper Start_ATT_Request", false);
            try
            {
                CoreRun.Save<bool>("Ads_ATT_Requested", true);
                Set_ATT_Requested();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        private static void Set_ATT_Requested()
        {
            // The user's stored choice, when there is one, decides about personalized ads.
            if (CorePreferences.ContainsKey("Ads_Personalized"))
            {
                CrossCoreAds.Ads_Personalized = CoreRun.Get<bool>("Ads_Personalized");
            }
            CrossCoreAds.Ads_ATT_Requested = true;
        }

        /// <summary>
        /// Starts both ad services once per run. The AdMob SDK reports later that it is ready;
        /// the own ad server needs no set-up beyond its placement ids.
        /// </summary>
        private static void Ads_Initialize()
        {
            if (!CrossCoreAds.Admob_Initialize_Start)
            {
                CrossCoreAds.Admob_Initialize_Start = true;
                try
                {
                    MobileAds.Initialize(Application.Context, new Admob_Initialize_Listener());
                }
                catch (Exception ex)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
            }

            if (!CrossCoreAds.InternalAds_Initialize_Start)
            {
                CrossCoreAds.InternalAds_Initialize_Start = true;
                CrossCoreAds.InternalAds_Initialize_Finish = true;
            }
        }

        private class Admob_Initialize_Listener : Java.Lang.Object, IOnInitializationCompleteListener
        {
            public void OnInitializationComplete(IInitializationStatus initializationStatus)
            {
                CoreLog.debug("CoreAdsHelper Admob initialized", false);
                CrossCoreAds.Admob_Initialize_Finish = true;
            }
        }
    }
}
