using MideLor;
using MideLor.debug;
using EVTEREX.ic_db;
using EVTEREX.ic_appsys;

namespace EVTEREX.ic_class
{
    class Screenshot_Maker
    {

        /// <summary>
        /// Empty body; calling it does nothing.
        /// </summary>
        public static async void Do()
        {
        }


        public static void Fake_Child_List()
        {
        }
    }
}
