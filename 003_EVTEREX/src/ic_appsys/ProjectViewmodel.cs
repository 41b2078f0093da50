using EVTEREX.ic_viewmodel;


namespace EVTEREX.ic_appsys
{
    /// <summary>
    /// viewmodelCoreRun_Storage_Project Project specific
    /// Addon to general CoreRun_Storage
    /// </summary>
    public class ProjectViewmodel
    {
        // Project Cache from Local Storage / Static - DARF NICHT reseted werden, da sonst die Checks solange start() neu gemacht werden.
        private static viewmodelCoreRun_Storage_Project coreRun_Storage_Project_Instance;
        public static viewmodelCoreRun_Storage_Project CoreRun_Storage_Project_Instance
        {
            get
            {
                // Created on first read and never reset, so every caller shares this one instance
                // for the process lifetime.
                if (coreRun_Storage_Project_Instance == null)
                {
                    coreRun_Storage_Project_Instance = new viewmodelCoreRun_Storage_Project();
                }
                return coreRun_Storage_Project_Instance;
            }
        }
    }
}
