/*
 * Implements the core's database manager interface with hooks for database migration,
 * empty-database filling and app start. Migrate_DB_Check_Before_Renew copies rows from the old
 * children table into a freshly created child_list table and converts each job label into a
 * numeric case on the way. Migrate_DB_Check_After_Renew then fills in missing status and hash
 * values in child_list and clears sync times so that rows are sent to the server again.
 * DB_Is_Startet sets the global page model's pay-date flags, refreshes the child list and picks
 * the opening calendar tab. Every method logs on entry and reports any exception through
 * SentryException, so no exception leaves these hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using MideLor.manager;
using EVTEREX.ic_appsys;
using EVTEREX.ic_class;
using EVTEREX.ic_db;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using static MideLor.CoreRun;

namespace EVTEREX.ic_service
{
    class classDB_Manager : MideLor.interfaces.IDB_Manager
    {
        /// <summary>
        /// Runs only when the database started at version 62 or lower. The old children rows are
        /// read into memory first, then child_list is dropped and recreated, and each old row is
        /// converted and inserted.
        /// </summary>
        public void Migrate_DB_Check_Before_Renew()
        {
            CoreLog.debug("CoreDB IDB_Manager Migrate_DB_Check_Before_Renew");

            try
            {
                if (CoreDB.DB_Version_At_Start <= 62)
                {
                    // Stays empty when no children table exists, so child_list is still recreated,
                    // but left empty.
                    List<ic_db.table_children_v62> Child_List_Old = new List<table_children_v62>();
                    if (CoreDB.TableExists("children"))
                    {
                        string Query_Child = "SELECT * from children where 1 order by Children_ID ASC";
                        Child_List_Old = CoreDB.Query<table_children_v62>(Query_Child);
                    }

                    CoreLog.debug("CoreDB IDB_Manager Migrate_DB_Check_Before_Renew create table_child_list");
                    // Dropping child_list before creating it means any rows from an earlier run
                    // are gone, so only rows from children end up in the new table.
                    CoreDB.DropTable(new TableMapping(typeof(ic_db.table_child_list), CreateFlags.None));
                    CoreDB.CreateTable(typeof(ic_db.table_child_list), CreateFlags.None);

                    if (Child_List_Old.Count > 0)
                    { 
                        foreach (ic_db.table_children_v62 Children_Data in Child_List_Old)
                        {
                          // Each row has its own try, so one row that fails to convert or insert
                          // is reported and skipped while the remaining rows are still migrated.
                          try
                          {
                            int int_child_case = 0;
                            if (Children_Data.Children_Job == null)
                            {
                                Children_Data.Children_Job = "";
                            }
                            // A one-character job is parsed as the case number, so "3" gives case
                            // 3. A failed parse leaves 0, and a two-character job such as "12" is
                            // neither parsed nor looked up, so it stays 0.
                            if (Children_Data.Children_Job.Length == 1)
                            {
                                Int32.TryParse(Children_Data.Children_Job, out int_child_case);
                                CoreLog.debug("CoreDB IDB_Manager Migrate_DB_Check_Before_Renew has job " + int_child_case.ToString());
                            }

                            // Placeholder labels in several languages, and the current translation
                            // of Please_Select, reset the case to 0. Because these labels are
                            // longer than two characters, the lookup below still searches
                            // Child_Case_List for them.
                            string[] Select_Array = {  "Please chose", "الرجاء تحديد", "Molimo izabrao", "venligst valgte", "Gelieve koos", "S'il vous plaît choisir", "Bitte auswählen", "Παρακαλώ επέλεξε", "Si prega di scegliere", "Proszę wybrał", "Vă rugăm ales", "Пожалуйста, выберите", "eligió por favor", "seçti Lütfen", "Будь ласка, виберіть"};
                            if (Select_Array.Contains(Children_Data.Children_Job))
                            {
                                int_child_case = 0;
                            }
                            if (Children_Data.Children_Job == Translator.Instance["Please_Select"])
                            {
                                int_child_case = 0;
                            }
                            // This exact label maps straight to case 8, and because the case is no
                            // longer 0, the name lookup below is skipped.
                            if (Children_Data.Children_Job== "Keine Kindergeldberechtigung / Zählkind")
                            {
                                int_child_case = 8;
                            }
                            // Labels longer than two characters that are still case 0 are matched
                            // against Name_Old in Child_Case_List. Without a match the case stays
                            // 0.
                            if (Children_Data.Children_Job.Length > 2 && int_child_case == 0)
                            {
                                CoreLog.debug("CoreDB IDB_Manager Migrate_DB_Check_Before_Renew search for job " + Children_Data.Children_Job);

                                if (ConfigProject.Child_Case_List.Exists(x => x.Name_Old == Children_Data.Children_Job))
                                {
                                    int_child_case = ConfigProject.Child_Case_List.Find(x => x.Name_Old == Children_Data.Children_Job).ID;
                                }
                                else
                                {
                                    int_child_case = 0;
                                }
                            }
                            int int_count_child = 0;
                            // Only the string "1" marks a count-only child. Any other value,
                            // including null, gives 0.
                            if (Children_Data.Children_Only_Count == "1")
                            {
                                int_count_child = 1;
                            }

                            // DateTime.MinValue is left unchanged, and any other supplement date
                            // is converted to local time before it is copied.
                            if (Children_Data.Children_Supplement_Valid_Till_DateTime != DateTime.MinValue)
                            {
                                Children_Data.Children_Supplement_Valid_Till_DateTime = Children_Data.Children_Supplement_Valid_Till_DateTime.ToLocalTime();
                            }
                        
                            if (Children_Data.Children_Supplement_Valid_Remember_DateTime != DateTime.MinValue)
                            {
                                Children_Data.Children_Supplement_Valid_Remember_DateTime = Children_Data.Children_Supplement_Valid_Remember_DateTime.ToLocalTime();
                            }
                          
                            // The new row keeps the old ID and server fields, and the name passes
                            // through CoreDB.Escape. The last server sync time is set to the old
                            // last-update time, because the old row's own sync time is not carried
                            // over.
                            table_child_list Child_Data = new ic_db.table_child_list
                            {
                                Child_ID = Children_Data.Children_ID,
                                Child_Hash_For_Server = Children_Data.Children_Hash_For_Server,
                                Child_ID_On_Server = Children_Data.Children_ID_On_Server,
                                Child_Name = CoreDB.Escape(Children_Data.Children_Name),
                                Child_Birth_Date = Children_Data.Children_Birthday_Local,
                                Child_Case = int_child_case,
                                Child_Only_Count = int_count_child,
                                Child_Supplement_Amount = Children_Data.Children_Supplement_Amount,
                                Child_Supplement_Valid_Till_DateTime = Children_Data.Children_Supplement_Valid_Till_DateTime,
                                Child_Supplement_Valid_Remember_DateTime = Children_Data.Children_Supplement_Valid_Remember_DateTime,
                                Child_Insert_DateTime = Children_Data.Children_Insert_DateTime,
                                Child_Last_Update_DateTime = Children_Data.Children_Last_Update_DateTime,
                                Child_Last_Server_Sync_DateTime = Children_Data.Children_Last_Update_DateTime,
                                Child_Status_For_Server = Children_Data.Children_Status_For_Server
                            };

                            CoreLog.debugJSON("CoreDB", Child_Data);
                            CoreDB.Insert(Child_Data);
                          }
                          catch (Exception ex)
                          {
                            CoreExceptionHandler.SentryException(ex);
                          }
                        }
                    }
                }
                    
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Runs on every renew, with no version check for the first two steps: it fills in a null
        /// server status with "Active" and gives every row with a null or empty hash a new SyncHash
        /// and a MinValue sync time. For databases that started at version 60 or lower, it also
        /// resets the sync time of every child row.
        /// </summary>
        public void Migrate_DB_Check_After_Renew()
        {
            CoreLog.debug("CoreDB IDB_Manager Migrate_DB_Check_After_Renew");

            try
            {
                CoreDB.Execute("update child_list set Child_Status_For_Server=? where Child_Status_For_Server IS NULL", "Active");

                List<ic_db.table_child_list> Child_List_Hash_Zero = CoreDB.Query<ic_db.table_child_list>("select * from child_list where (Child_Hash_For_Server IS NULL or Child_Hash_For_Server='')");
                foreach (ic_db.table_child_list Data in Child_List_Hash_Zero)
                {
                    // Setting the sync time to MinValue together with the new hash marks the row
                    // as never synced.
                    Data.Child_Hash_For_Server = MideLor.CoreMaster.SyncHash();
                    Data.Child_Last_Server_Sync_DateTime = DateTime.MinValue;
                    CoreDB.Update(Data);
                }

                // The cutoff is lower than the one in the before-renew migration, so version 61 or
                // 62 databases get the hash backfill but not this full reset.
                if (CoreDB.DB_Version_At_Start <= 60)
                {
                    List<ic_db.table_child_list> Child_List_To_Sync = CoreDB.Query<ic_db.table_child_list>("select * from child_list where 1");
                    foreach (ic_db.table_child_list Data in Child_List_To_Sync)
                    {
                        Data.Child_Last_Server_Sync_DateTime = DateTime.MinValue;
                        CoreDB.Update(Data);
                    }
                }
                // The payout cache is reset on the main thread after the database updates are
                // queued, so the UI recomputes it from the changed child_list.
                MainThread.BeginInvokeOnMainThread(() => {
                    App.Reset_Child_Payout_Cache();
                });


            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Saves the Must_Fill_Empty_DB flag before starting the calendar fill, then switches the
        /// main page to the Calendar_None list on the main thread.
        /// </summary>
        public void Fill_Empty_DB_By_User()
        {
            CoreLog.debug("CoreDB IDB_Manager Fill_Empty_DB_By_User");

            try
            {
                MideLor.CoreRun.Save<bool>("Must_Fill_Empty_DB",true);
                ic_class.classSystem.Calendar_List_Force_Fill_Async();

                MainThread.BeginInvokeOnMainThread(() => {
                    Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_None);
                });
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Starts the calendar fill without setting the flag or changing the page.
        /// </summary>
        public void Fill_Empty_DB_Force()
        {
            CoreLog.debug("CoreDB IDB_Manager Fill_Empty_DB_Force");

            try
            {
                ic_class.classSystem.Calendar_List_Force_Fill_Async();

            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
            // This log line is outside the try block, so it is written even when starting the fill
            // throws.
            CoreLog.debug("CoreDB IDB_Manager Fill_Empty_DB_Force ende");
        }

        /// <summary>
        /// Stores the project's current calendar version under Calendar_Version.
        /// </summary>
        public void DB_Is_Hardcopy()
        {
            CoreLog.debug("CoreDB IDB_Manager DB_Is_Hardcopy");

            try
            {
                MideLor.CoreRun.Save<int>("Calendar_Version", ConfigProject.Calendar_Version);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Only ever sets the two pay-date flags to true. When no matching rows exist, the flags
        /// keep whatever value they already had.
        /// </summary>
        public void DB_Is_Startet()
        {
            CoreLog.debug("CoreDB IDB_Manager DB_Is_Startet");
          
            try
            {
                DateTime DateTimeNow = CoreClock.DateTimeNow();

                // Pay_Date_Year is compared as a string, so the year is passed as text. One
                // matching row is enough to set Got_Pay_Date_Year_Now.
                List<ic_db.table_pay_date_list> Calendar_List_Day_this_year = CoreDB.Query<ic_db.table_pay_date_list>("select * from pay_date_list where Pay_Date_Year=? limit 1", DateTimeNow.Year.ToString());
                CoreLog.debugJSON("Pagemodel_Main init item this year", Calendar_List_Day_this_year);
                if (Calendar_List_Day_this_year.Count > 0)
                {
                    evnetixmodel.Pagemodel_Holder.Pagemodel_Global_Instance.Got_Pay_Date_Year_Now = true;
                }

                // From October (month 10) onward, the next year's dates are also checked. For
                // example, in November of year Y the query looks for Y+1.
                if (DateTimeNow.Month >= 10)
                {
                    List<ic_db.table_pay_date_list> Calendar_List_Day_next_year = CoreDB.Query<ic_db.table_pay_date_list>("select * from pay_date_list where Pay_Date_Year=? order by Child_Pay_Number ASC limit 1", (DateTimeNow.Year + 1).ToString());
                    if (Calendar_List_Day_next_year.Count > 0)
                    {
                        evnetixmodel.Pagemodel_Holder.Pagemodel_Global_Instance.Got_New_Pay_Date_New_Year = true;
                    }
                }

                // The online config check runs on the thread pool and is not awaited, so the steps
                // below do not wait for it.
                Task.Run(() => {
                        ic_class.classSystem.Check_Config_Online();
                    });

                App.Refresh_Child_List();

                MainThread.BeginInvokeOnMainThread(() => {

                    // Month detail is the default tab. A stored "Month" or "Year" value for
                    // Tab_List_Last_Open chooses the month list or the year list instead.
                    TabType ChangeToList = TabType.Calendar_Month_Detail;
                    if (CoreRun.Get<string>("Tab_List_Last_Open", (object)null, false) == "Month")
                    {
                        ChangeToList = TabType.Calendar_Month_List;
                    }
                    if (CoreRun.Get<string>("Tab_List_Last_Open", (object)null, false) == "Year")
                    {
                        ChangeToList = TabType.Calendar_Year_List;
                    }

                    Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(ChangeToList);
                });

                // The notification check and the sync start run after the tab switch has been
                // queued, not after it has finished on the main thread.
                CoreNotification_Center.Check();

                CoreUserSync.Check_Sync_Init();

            }
            catch (Exception ex)
            {
              CoreExceptionHandler.SentryException(ex);
            }
        }
    }
}
