/*
 * Lazily creates one IPictureService implementation on the first read of Current and hands out
 * that same instance afterwards. An implementation exception is thrown only if the stored value is
 * null.
 */
using System;
using MideLor.interfaces;

namespace MideLor
{
    /// <summary>
    /// Initializer for PictureService.
    /// </summary>
    public class PictureService
    {
        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IPictureService Current
        {
            get
            {
                // Reading Value runs CreatePictureService on first use. With PublicationOnly,
                // threads racing on that first read may each create an instance, but only one is
                // stored and returned to all of them.
                var ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static Lazy<IPictureService> Implementation = new Lazy<IPictureService>(() => CreatePictureService(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Creates new picture service instance.
        /// </summary>
        static IPictureService CreatePictureService()
        {
            // A new implementation is created here, and Lazy caches it for later reads.
            return new PictureServiceImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
