/*
 * Exposes one shared IGoogleService, built as a GoogleServiceManager the first time Current or
 * IsSupported is read; CrossCoreAds uses it to check whether Google services are available. The
 * Lazy uses PublicationOnly, so concurrent first access may run the factory more than once, but
 * only one instance is published.
 */
using System;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Util;
using MideLor.interfaces;

namespace MideLor
{
    /// <summary>
    /// Cross platform access to the Google service implementation
    /// </summary>
    public static class CrossGoogleService
    {
        static Lazy<IGoogleService> implementation = new Lazy<IGoogleService>(() => CreateSwitchPushNotification(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => implementation.Value != null;

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IGoogleService Current
        {
            get
            {
                IGoogleService ret = implementation.Value;
                if (ret == null)
                {
                    // Reached only if the factory yields null; NotImplementedInReferenceAssembly
                    // creates the exception and this line throws it.
                    throw NotImplementedInReferenceAssembly();
                }

                return ret;
            }
        }

        /// <summary>
        /// Creates the GoogleServiceManager that Current returns.
        /// </summary>
        static IGoogleService CreateSwitchPushNotification() => new GoogleServiceManager();

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
