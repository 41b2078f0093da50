/*
 * Lazily creates the push notification manager. It also records which provider is in use: Firebase
 * when Google services are available, otherwise None.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;
using MideLor.push;
using System;

namespace MideLor
{
    /// <summary>
    /// Initializer for SwitchPushNotification
    /// </summary>
    public static class CrossSwitchPushNotification
    {
        /// <summary>
        /// With PublicationOnly, racing first reads may run the factory more than once. Each run
        /// re-checks Google service availability and overwrites Used_Provider.
        /// </summary>
        static Lazy<ISwitchPushNotification> implementation = new Lazy<ISwitchPushNotification>(() => CreateSwitchPushNotification(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => implementation.Value == null ? false : true;


        /// <summary>
        /// Set only as a side effect of the factory. It keeps its default value until Current or
        /// IsSupported is first read.
        /// </summary>
        public static NotificationProvider Used_Provider { get; private set; }

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static ISwitchPushNotification Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static ISwitchPushNotification CreateSwitchPushNotification()
        {
            // The availability check decides the provider only; the manager returned is the same
            // type either way.
            if (CrossGoogleService.Current.GoogleServiceAvailable())
            {
                Used_Provider = NotificationProvider.Firebase;
            }
            else
            {
                Used_Provider = NotificationProvider.None;
            }
            CoreLog.debug("CrossSwitchPushNotification CreateSwitchPushNotification start with " + Used_Provider.ToString(), false);
            return new SwitchPushNotificationManager();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
