using System;
using MideLor;
using MideLor.interfaces;
using Java.Util;

namespace MideLor
{
    /// <summary>
    /// Cross platform access to the device id implementation
    /// </summary>
    public class CrossCoreDeviceID
    {
        /// <summary>
        /// Same lazy pattern: one CoreDeviceIDManager is shared by all callers once published.
        /// </summary>
        static Lazy<ICoreDeviceID> implementation = new Lazy<ICoreDeviceID>(() => CreateDeviceInfo(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => implementation.Value != null;

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static ICoreDeviceID Current
        {
            get
            {
                ICoreDeviceID ret = implementation.Value;
                if (ret == null)
                {
                    // Thrown only when the factory yields null, which this factory never does.
                    throw NotImplementedInReferenceAssembly();
                }

                return ret;
            }
        }

        static ICoreDeviceID CreateDeviceInfo() => new CoreDeviceIDManager();

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
