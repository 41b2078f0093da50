using System;
using MideLor.interfaces;

namespace MideLor
{
    /// <summary>
    /// Cross platform access to the store implementation
    /// </summary>
    public static class CrossCoreStore
    {
        /// <summary>
        /// One CoreStoreImplementation is shared once published. PublicationOnly does not cache a
        /// constructor exception.
        /// </summary>
        static Lazy<IStore> _impl = new Lazy<IStore>(() => CreateCrossCoreStoreImplementation(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly. You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }

        static IStore CreateCrossCoreStoreImplementation() => new CoreStoreImplementation();

        /// <summary>
        /// Gets if the plugin is supported on the current platform.
        /// </summary>
        public static bool IsSupported => _impl.Value != null;

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IStore Current
        {
            get
            {
                // Value is read twice, but Lazy returns the same published instance both times.
                if (_impl.Value == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }

                return _impl.Value;
            }
        }
    }
}
