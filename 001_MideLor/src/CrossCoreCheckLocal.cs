/*
 * Exposes one shared ICoreCheckLocal, created as a CoreCheckLocalImplementation the first time
 * Current or IsSupported is read. The Lazy uses PublicationOnly, so concurrent first reads may
 * each build an instance, but all callers receive the single published one. Current throws the
 * exception from NotImplementedInReferenceAssembly when the stored value is null.
 */
using System;

using Android.Content;

using Android.OS;
using Android.Telephony;
using Xamarin.Essentials;
using MideLor;
using MideLor.config;
using MideLor.interfaces;
using Java.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Android.Gms.Ads;

namespace MideLor
{
    /// <summary>
    /// Cross platform access to the local check implementation
    /// </summary>
    public static class CrossCoreCheckLocal
    {
        /// <summary>
        /// IsSupported also reads Value, so checking support creates the implementation too.
        /// </summary>
        private static readonly Lazy<ICoreCheckLocal> Implementation = new Lazy<ICoreCheckLocal>(() => CreateCoreCheckLocal(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => Implementation.Value != null;

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static ICoreCheckLocal Current
        {
            get
            {
                ICoreCheckLocal ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }

                return ret;
            }
        }

        static ICoreCheckLocal CreateCoreCheckLocal() => new CoreCheckLocalImplementation();

        /// <summary>
        /// Builds the exception without throwing it; Current throws it.
        /// </summary>
        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
