/*
 * Holds one shared instance of each of five types as static properties, so every caller reading a
 * given property gets the same object. Each property builds its object on first read and keeps it
 * in a private static field. Later reads return that stored object, and nothing here replaces or
 * clears it.
 */
using MideLor.viewmodel;

namespace MideLor
{
    public class CoreViewmodel
    {
        /// <summary>
        /// Stays null until the property below is first read.
        /// </summary>
        private static viewmodelCoreNavigation coreNavigation_Instance;
        public static viewmodelCoreNavigation CoreNavigation_Instance
        {
            get
            {
                // Because of this null check, construction happens only on the first read. If the
                // constructor throws, the field stays null and the next read tries again.
                if (coreNavigation_Instance == null)
                {
                    coreNavigation_Instance = new viewmodelCoreNavigation();
                }
                return coreNavigation_Instance;
            }
        }

        private static MideLor.service.CoreLayerNavigation coreLayerNavigation_Instance;
        public static MideLor.service.CoreLayerNavigation CoreLayerNavigation_Instance
        {
            get
            {
                if (coreLayerNavigation_Instance == null)
                {
                    coreLayerNavigation_Instance = new MideLor.service.CoreLayerNavigation();
                }
                return coreLayerNavigation_Instance;
            }
        }

        private static viewmodelCoreMenu coreMenu_Instance;
        public static viewmodelCoreMenu CoreMenu_Instance
        {
            get
            {
                if (coreMenu_Instance == null)
                {
                    coreMenu_Instance = new viewmodelCoreMenu();
                }
                return coreMenu_Instance;
            }
        }

        private static viewmodelCoreRun_Storage coreRun_Storage_Instance;
        /// <summary>
        /// This one is internal rather than public, so only code in the same assembly can reach it.
        /// </summary>
        internal static viewmodelCoreRun_Storage CoreRun_Storage_Instance
        {
            get
            {
                if (coreRun_Storage_Instance == null)
                {
                    coreRun_Storage_Instance = new viewmodelCoreRun_Storage();
                }
                return coreRun_Storage_Instance;
            }
        }

        private static viewmodelCoreRun_Property coreRun_Property_Instance;
        public static viewmodelCoreRun_Property CoreRun_Property_Instance
        {
            get
            {
                if (coreRun_Property_Instance == null)
                {
                    coreRun_Property_Instance = new viewmodelCoreRun_Property();
                }
                return coreRun_Property_Instance;
            }
        }
    }
}
