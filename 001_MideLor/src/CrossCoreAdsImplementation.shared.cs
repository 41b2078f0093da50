/*
 * Keeps app-wide ad state and hands out the ad implementations as lazily built singletons. Each
 * readiness flag is a static property whose setter logs the old and new value and assigns only on
 * change. When the tracking-request flag and an SDK's initialise-finish flag are both true, in
 * either order, that SDK's loading-allowed flag switches on. That raises the loading-allowed
 * notification on the matching implementation. HideAds, HideToolbarAndMenu and LoadAdmob decide
 * from screenshot mode, the stored Ads_Allowed_Show setting, billing, Google services and whether
 * IsTestDevice matches.
 */
using System;
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;
using Xamarin.Essentials;

namespace MideLor
{
    /// <summary>
    /// Cross platform CrossCoreAds implementations
    /// </summary>
    public static class CrossCoreAds
    {
        public static event EventHandler On_NoAds_Change;

        #region Settings Admob
        /// <summary>
        /// Raises On_NoAds_Change with a null sender, since the class is static.
        /// </summary>
        internal static void MOn_NoAds_Change()
        {
            On_NoAds_Change?.Invoke(null, EventArgs.Empty);
        }
        /// <summary>
        /// Defaults to true, while CoreAdmobImplementation.Ads_Personalized defaults to false; the
        /// two are separate values and GetRequest reads only the latter.
        /// </summary>
        private static bool ads_Personalized { get; set; } = true;
        public static bool Ads_Personalized
        {
            get
            {
                return ads_Personalized;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change Ads_Personalized " + ads_Personalized.ToString() + " to " + value.ToString());
                if (ads_Personalized != value)
                {
                    ads_Personalized = value;
                }
            }
        }

        private static bool ads_ATT_Requested { get; set; } = false;
        public static bool Ads_ATT_Requested
        {
            get
            {
                return ads_ATT_Requested;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change Ads_ATT_Requested " + ads_ATT_Requested.ToString() + " to " + value.ToString());
                if (ads_ATT_Requested != value)
                {
                    ads_ATT_Requested = value;

                    // Both checks run after the assignment, so whichever flag becomes true last
                    // switches loading on. For example, Admob_Initialize_Finish set true while
                    // this is false changes nothing; setting this true afterwards sets
                    // Admob_Loading_Allowed and raises the event.
                    if (Ads_ATT_Requested && Admob_Initialize_Finish)
                        Admob_Loading_Allowed = true;
                    if (Ads_ATT_Requested && InternalAds_Initialize_Finish)
                        InternalAds_Loading_Allowed = true;
                }
            }
        }

        /// <summary>
        /// Only stored and logged here; no other member of this class reads it.
        /// </summary>
        private static bool admob_Initialize_Start { get; set; } = false;
        public static bool Admob_Initialize_Start
        {
            get
            {
                return admob_Initialize_Start;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change Admob_Initialize_Start " + admob_Initialize_Start.ToString() + " to " + value.ToString());
                if (admob_Initialize_Start != value)
                {
                    admob_Initialize_Start = value;
                }
            }
        }
        private static bool admob_Initialize_Finish { get; set; } = false;
        public static bool Admob_Initialize_Finish
        {
            get
            {
                return admob_Initialize_Finish;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change Admob_Initialize_Finish " + admob_Initialize_Finish.ToString() + " to " + value.ToString());
                if (admob_Initialize_Finish != value)
                {
                    admob_Initialize_Finish = value;

                    // Mirrors the check in Ads_ATT_Requested for the case where initialisation
                    // finishes after the tracking request.
                    if (Ads_ATT_Requested && Admob_Initialize_Finish)
                        Admob_Loading_Allowed = true;
                }
            }
        }
        private static bool admob_Loading_Allowed { get; set; } = false;
        public static bool Admob_Loading_Allowed
        {
            get
            {
                return admob_Loading_Allowed;
            }
            // Private, and only ever set to true within this class, so its change event fires at
            // most once per process.
            private set
            {
                CoreLog.debug("Ads CrossCoreAds change Admob_Loading_Allowed " + admob_Loading_Allowed.ToString() + " to " + value.ToString());
                if (admob_Loading_Allowed != value)
                {
                    admob_Loading_Allowed = value;
                    // Reading Admob here builds the CoreAdmobImplementation if it doesn't exist
                    // yet.
                    Admob.MOn_Admob_Loading_Allowed();
                }
            }
        }
        #endregion
        
        #region Settings InternalAds
        private static bool fBAds_Initialize_Start { get; set; } = false;
        public static bool InternalAds_Initialize_Start
        {
            get
            {
                return fBAds_Initialize_Start;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change InternalAds_Initialize_Start " + fBAds_Initialize_Start.ToString() + " to " + value.ToString());
                if (fBAds_Initialize_Start != value)
                {
                    fBAds_Initialize_Start = value;
                }
            }
        }
        private static bool fBAds_Initialize_Finish { get; set; } = false;
        public static bool InternalAds_Initialize_Finish
        {
            get
            {
                return fBAds_Initialize_Finish;
            }
            set
            {
                CoreLog.debug("Ads CrossCoreAds change InternalAds_Initialize_Finish " + fBAds_Initialize_Finish.ToString() + " to " + value.ToString());
                if (fBAds_Initialize_Finish != value)
                {
                    fBAds_Initialize_Finish = value;
                    // Same ordering rule as for Admob: loading is allowed once this and
                    // Ads_ATT_Requested are both true.
                    if (Ads_ATT_Requested && InternalAds_Initialize_Finish)
                        InternalAds_Loading_Allowed = true;
                }
            }
        }
        private static bool fBAds_Loading_Allowed { get; set; } = false;
        public static bool InternalAds_Loading_Allowed
        {
            get
            {
                return fBAds_Loading_Allowed;
            }
            private set
            {
                CoreLog.debug("Ads CrossCoreAds change InternalAds_Loading_Allowed " + fBAds_Loading_Allowed.ToString() + " to " + value.ToString());
                if (fBAds_Loading_Allowed != value)
                {
                    fBAds_Loading_Allowed = value;
                    // Raises the loading-allowed notification on the InternalAds implementation,
                    // building it first if needed.
                    InternalAds.MOn_InternalAds_Loading_Allowed();
                }
            }
        }
        #endregion

        /// <summary>
        /// PublicationOnly lets concurrent first reads each run the factory, but only one result is
        /// kept and returned to every caller; a factory exception is not cached, so a later read
        /// retries.
        /// </summary>
        private static readonly Lazy<ICoreAdmob> AdmobImplementation = new Lazy<ICoreAdmob>(() => CreateCrossCoreAdsAdmob(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsAdmobSupported => AdmobImplementation.Value != null;
        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static ICoreAdmob Admob
        {
            get
            {
                // Throws NotImplementedException only if the factory produced null.
                ICoreAdmob ret = AdmobImplementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }

                return ret;
            }
        }
        static ICoreAdmob CreateCrossCoreAdsAdmob() => new CoreAdmobImplementation();

        #region FACEBOOK
        private static readonly Lazy<ICoreInternalAds> InternalAdsImplementation = new Lazy<ICoreInternalAds>(() => CreateCrossCoreAdsInternalAds(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsInternalAdsSupported => InternalAdsImplementation.Value != null;
        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static ICoreInternalAds InternalAds
        {
            get
            {
                ICoreInternalAds ret = InternalAdsImplementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }

                return ret;
            }
        }
        static ICoreInternalAds CreateCrossCoreAdsInternalAds() => new CoreInternalAdsImplementation();
        #endregion

        /// <summary>
        /// Returned, not thrown, so each getter throws it at its own site.
        /// </summary>
        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }

        
        
        
        
        
        public static bool HideToolbarAndMenu()
        {
            // Screenshot mode hides, whatever the stored setting says.
            if (CoreRun.Screenshot_Modus == true) return true;
            
            // A missing Ads_Allowed_Show counts as false, so ads and toolbar stay hidden until it
            // is saved as true.
            if (CoreRun.Get<bool>("Ads_Allowed_Show", null, false) == false)
                return true;
        
            return PlattformHideToolbarAndMenu();
        }
        
        /// <summary>
        /// Same as HideToolbarAndMenu without the platform check: ads show only outside screenshot
        /// mode with Ads_Allowed_Show true.
        /// </summary>
        public static bool HideAds()
        {
            if (CoreRun.Screenshot_Modus == true) return true;
            
            if (CoreRun.Get<bool>("Ads_Allowed_Show", null, false) == false)
                return true;
        
            return false;
        }

        /// <summary>
        /// Opposite sense to the hide checks: true means Admob may load.
        /// </summary>
        public static bool LoadAdmob()
        {
            if (CoreRun.Screenshot_Modus == true) return false;
            if (CoreRun.Get<bool>("Ads_Allowed_Show", null, false) == false)
                return false;
            return PlattformLoadAdmob();
        }

        private static bool PlattformHideToolbarAndMenu()
        {
            // With Android billing off this returns false and the toolbar shows. With billing on,
            // a test device hides it, and any other device hides it only when Google services are
            // unavailable.
            if (CoreBillingConfig.Billing_Android_Allowed == true)
            {
                if (IsTestDevice() == false)
                {
                    if (CrossGoogleService.Current.GoogleServiceAvailable() == true)
                        return false;
                    else
                        return true;
                }
                return true;
            }
            return false;
        }

        private static bool PlattformLoadAdmob()
        {
            if (IsTestDevice() == true)
            {
                // Saving false makes later calls to HideAds, HideToolbarAndMenu and LoadAdmob stop
                // at the stored-setting check on this device.
                CoreRun.Save<bool>("Ads_Allowed_Show", false);
                return false;
            }
            return true;
        }

        private static bool IsTestDevice()
        {
            // Compares the system setting with the string "true"; a missing setting reads as null
            // and doesn't match, so the device counts as not a test device.
            if (Android.Provider.Settings.System.GetString(Platform.AppContext.ContentResolver, "firebase.test.lab") == "true")
            {
                return true;
            }
            return false;
        }

    }
}
