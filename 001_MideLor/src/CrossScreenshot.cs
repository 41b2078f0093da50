using System;
using MideLor.interfaces;
using Xamarin.Forms;
using System.Linq;
using MideLor;

namespace MideLor
{
    /// <summary>
    /// Initializer for CrossScreenshot.
    /// </summary>
    public static class CrossScreenshot
    {
        /// <summary>
        /// PublicationOnly lets racing threads each run the factory, but all of them get the first
        /// published instance. A throwing factory is not cached, so the next access tries again.
        /// </summary>
        static Lazy<IScreenshot> implementation = new Lazy<IScreenshot>(() => CreateScreenshot(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => implementation.Value == null ? false : true;

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IScreenshot Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    // A null implementation surfaces as NotImplementedException, so Current never
                    // returns null.
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        /// <summary>
        ///  Creates new screenshot instance.
        /// </summary>
        static IScreenshot CreateScreenshot()
        {
            return new ScreenshotImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
