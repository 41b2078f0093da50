using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideLor;
using MideLor.debug;
using EVTEREX.ic_db;
using EVTEREX.ic_appsys;

namespace EVTEREX.ic_class
{
    class Screenshot_Maker
    {
        /// <summary>
        /// The app's main screens in capture order, by their navigation names; each name is also
        /// the App_Image_Hash of its upload.
        /// </summary>
        private static readonly string[] Screen_List = { "menu_home", "menu_calendar", "menu_year_calendar", "menu_child", "menu_news" };

        /// <summary>
        /// Shows each main screen in each language of the run (Screenshot_Prepare ran first) and
        /// uploads it; a screen whose upload fails is reported and the run goes on.
        /// </summary>
        public static async void Do()
        {
            CoreLog.debug("Screenshot_Maker Do");
            foreach (KeyValuePair<string, string> Lang_Loop in CoreScreenshot.Screenshot_Foreach_List())
            {
                // Set as the language layer sets it; the main page is then built again in it.
                ProjectViewmodel.CoreRun_Storage_Project_Instance.App_Cache_Data_Language_Selected = Lang_Loop.Key;
                await Task.Delay(2000);

                foreach (string Screen in Screen_List)
                {
                    try
                    {
                        CoreMenu.Navigate_To(Screen);
                        // Lets the screen draw before it is captured.
                        await Task.Delay(2000);
                        await CoreScreenshot.Screenshot_Send_Now(Screen);
                    }
                    catch (Exception ex) { CoreExceptionHandler.SentryException(ex); }
                }
            }
            CoreScreenshot.Screenshot_Finish();
        }

        /// <summary>
        /// Stores a few sample children the way pageChild adds a child, so the screens show names
        /// and amounts; the caller refreshes the screens.
        /// </summary>
        public static void Fake_Child_List()
        {
            CoreLog.debug("Screenshot_Maker Fake_Child_List");
            try
            {
                DateTime Today = CoreClock.DateTimeNow().Date;
                foreach (KeyValuePair<string, int> Child_Loop in new Dictionary<string, int>() { { "Emma", 3 }, { "Paul", 8 }, { "Mia", 12 } })
                {
                    CoreDB.Insert(new table_child_list()
                    {
                        Child_Hash_For_Server = CoreMaster.SyncHash(),
                        Child_Name = Child_Loop.Key,
                        Child_Birth_Date = Today.AddYears(-Child_Loop.Value),
                        Child_Insert_DateTime = CoreClock.DateTimeNow(CoreClockFormat.SQLITE),
                        Child_Last_Server_Sync_DateTime = DateTime.MinValue,
                        Child_Status_For_Server = "Active",
                    });
                }
            }
            catch (Exception ex) { CoreExceptionHandler.SentryException(ex); }
        }
    }
}
