/*
 * Manages one shared SQLite connection and the database file behind it: finding a writable folder,
 * building the file from embedded resources or from table types, and rebuilding it when the stored
 * version numbers are lower than the code's. Initialize hands off to InitializeDB, which runs
 * Check_Path, then Create_DB when needed, then Create_Connection, and then either Renew_DB or
 * marks the database perfect. Renew_DB reads the rows of the existing tables, deletes and
 * recreates the files, and writes the rows back. The public query and write wrappers report
 * failures and pass SQLite error messages to Catch_Exception, which opens repair or initial layers
 * on the main thread. They then return empty or zero results instead of throwing. All state lives
 * in static fields and in the shared CoreDB_Property view model.
 */
using MideLor.config;
using MideLor.db;
using MideLor.debug;
using MideLor.interfaces;
using MideLor.layer;
using MideLor.manager;
using MideLor.viewmodel;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor
{
    /// <summary>
    /// Static database gateway: the class keeps a single connection in Database_Sync, and every
    /// wrapper below goes through it, so the order of Close_DB, Delete_DB and Create_Connection
    /// calls decides which file they act on.
    /// </summary>
    public class CoreDB
    {
        /// <summary>
        /// When true, Initialize runs InitializeDB on a thread-pool task and returns at once;
        /// callers must then wait for the Initialize_Finish flag instead of assuming the database
        /// is ready.
        /// </summary>
        public static Boolean DB_Connection_Run_In_Task { get; set; } = false;
        /// <summary>
        /// Shared status object whose flags (Initialize_Start, Initialize_Finish, DB_Is_Perfect,
        /// DB_Renewed and so on) and open layer references are read and written by the methods
        /// below.
        /// </summary>
        public static viewmodelCoreDB CoreDB_Property = new viewmodelCoreDB();

        /// <summary>
        /// The one open connection; it is null before Create_Connection and after Close_DB, and it
        /// is replaced only by calling Close_DB and then Create_Connection.
        /// </summary>
        static SQLiteConnection Database_Sync;
        /// <summary>
        /// Read-only accessor used by the wrappers; while the connection is null, calls through it
        /// throw inside the wrappers' try blocks and end in their default results.
        /// </summary>
        static SQLiteConnection Connection_Sync
        {
            get
            {
                return Database_Sync;
            }
        }
        /// <summary>
        /// Set by Check_Path when a database file is found; InitializeDB calls Create_DB only while
        /// this is false, and no shown code sets it back to false.
        /// </summary>
        static Boolean Database_File_Exist = false;
        /// <summary>
        /// Set when Create_DB copied exactly three matching embedded resources; Renew_DB reads it
        /// to decide whether prefilled tables come from the fresh copy instead of the backup.
        /// </summary>
        public static Boolean Database_Created_From_Raw = false;
        static Boolean Database_Fresh_Created_From_Tablesview = false;

        /// <summary>
        /// Full path of the main database file, set by Check_Path or Create_Clean_DB_For_Copy; the
        /// -shm and -wal companion files are this path with those suffixes.
        /// </summary>
        static String Database_Path_Cache = null;

        /// <summary>
        /// Must be set to a non-blank file name before Initialize, or InitializeDB throws; it also
        /// selects embedded resources by substring match.
        /// </summary>
        public static String DB_Name = "";
        /// <summary>
        /// Maps each table name to the type whose mapping defines that table; InitializeDB adds
        /// three core tables if they are missing, and every create, backup, restore and wipe loop
        /// walks this dictionary.
        /// </summary>
        public static Dictionary<String, Type> App_Databases { get; set; }
        /// <summary>
        /// Names of tables whose content ships with the app; Wipe_DB_To_Factory_Setting leaves them
        /// alone, and Renew_DB skips restoring them when the file came from embedded resources.
        /// </summary>
        public static List<String> App_Databases_Prefilled { get; set; }

        /// <summary>
        /// Holds rows read by Renew_DB before the files are deleted, keyed by table name; it is
        /// replaced with an empty dictionary once the rows have been restored.
        /// </summary>
        static Dictionary<String, List<Object>> App_Databases_Backup_Old_Tables { get; set; }

        public static readonly Int32 Core_DB_Version_Now = 12; // Core 12 exist
        /// <summary>
        /// Must be nonzero before Initialize, or InitializeDB throws; a stored DB_Version below
        /// this value triggers Renew_DB.
        /// </summary>
        public static Int32 DB_Version_Now = 0; // production/app-DB version
        public static Boolean Force_App_Database_Fake_Long_Loading { get; set; } = false; // fake long app db loading
        public static Boolean Force_App_Database_Renew { get; set; } = false; // force app db reneu
        /// <summary>
        /// Copied from preferences before any renewal, so callers can compare the version the app
        /// started with against the current one.
        /// </summary>
        public static Int32 DB_Version_At_Start = 0; // app version into app return
        public static Int32 Core_DB_Version_At_Start = 0; // core version into app return

        /// <summary>
        /// Public entry point; it may be called again later, because the reset below lets
        /// InitializeDB's guard pass a second time.
        /// </summary>
        public static void Initialize() // create db connection
        {
            CoreLog.debug("CoreDB Initialize " + DB_Version_Now.ToString());

            // A previous run already started, so every status flag is cleared; without this,
            // InitializeDB would see Initialize_Start true and do nothing.
            if (CoreDB_Property.Initialize_Start == true)
            {
                CoreDB_Property.Initialize_Start = false;
                CoreDB_Property.Initialize_Finish = false;
                CoreDB_Property.DB_Fresh_Created = false;
                CoreDB_Property.DB_Renewed = false;
                CoreDB_Property.DB_Is_Filled = false;
                CoreDB_Property.DB_Is_Perfect = false;
            }

            if (DB_Connection_Run_In_Task == true)
            {
                Task.Run(() =>
                {
                    InitializeDB();
                }).ConfigureAwait(false);
            }
            else
            {
                InitializeDB();
            }
        }

        static void InitializeDB() // create db connection
        {
            // Test switch: blocks the initializing thread for 20000 ms, which is 20 seconds, so
            // slow-start handling can be exercised.
            if (Force_App_Database_Fake_Long_Loading)
            {
                CoreLog.debug("CoreDB Fake_Long_Loading");
                System.Threading.Thread.Sleep(20000); // make long app start or app into for testing
            }

            // Guard against running twice; Initialize_Start is set at once so a second call that
            // arrives during this run does nothing.
            if (CoreDB_Property.Initialize_Start == false)
            {
                CoreDB_Property.Initialize_Start = true;

                CorePerformance.Track("CoreDB InitializeDB", true);

                // These three checks run outside the try below, so a missing name, a zero version
                // or an empty table map throws to the caller, while Initialize_Start is already
                // true.
                if (String.IsNullOrWhiteSpace(DB_Name))
                {
                    throw new Exception("CoreDB DB_Name are empty");
                }
                if (DB_Version_Now == 0)
                {
                    throw new Exception("CoreDB DB_Version_Now are empty");
                }
                if (App_Databases.Count == 0)
                {
                    throw new Exception("CoreDB App_Databases are empty");
                }

                try
                {
                    // Makes sure a DB_Version key exists, so a fresh install reads 0 and the
                    // comparison below always sees it as outdated.
                    if (CorePreferences.ContainsKey("DB_Version") == false)
                    {
                        CoreRun.Save<Int32>("DB_Version", 0);
                    }

                    // The core tables are added to the app's map here, before any creation or
                    // renewal, so they are built, backed up and restored like the app's own
                    // tables.
                    if (App_Databases.ContainsKey("picture_list") == false)
                    {
                        App_Databases.Add("picture_list", typeof(table_picture_list));
                    }
                    if (App_Databases.ContainsKey("notification_list") == false)
                    {
                        App_Databases.Add("notification_list", typeof(table_notification_list));
                    }

                    if (App_Databases.ContainsKey("stat_sync") == false)
                    {
                        App_Databases.Add("stat_sync", typeof(table_stat_sync));
                    }

                    // Must run first: it sets Database_Path_Cache and Database_File_Exist, and
                    // both steps below depend on them.
                    Check_Path();

                    CoreLog.debug("CoreDB db Core_DB_Path " + CoreRun.Get<String>("Core_DB_Path"));

                    if (Database_File_Exist == false)
                    {
                        Create_DB();
                    }
                    // When Create_DB already opened the connection this call does nothing, because
                    // Create_Connection only opens while Database_Sync is null.
                    Create_Connection();

                    // Read before Renew_DB, which overwrites both stored versions with the current
                    // ones.
                    DB_Version_At_Start = CoreRun.Get<Int32>("DB_Version");
                    Core_DB_Version_At_Start = CoreRun.Get<Int32>("Core_DB_Version");

                    // Renewal runs when either stored version is lower than the code's, or when it
                    // is forced. Example: stored DB_Version 3 with DB_Version_Now 4 renews even if
                    // both core versions are 12.
                    if (CoreRun.Get<Int32>("DB_Version") < DB_Version_Now || CoreRun.Get<Int32>("Core_DB_Version") < Core_DB_Version_Now || Force_App_Database_Renew == true)
                    {
                        Renew_DB();
                        // The manager is notified on a background task in both branches, so its
                        // work does not block this thread, and it can run before the status flags
                        // below are set.
                        Task.Run(async () =>
                        {
                            DependencyService.Get<IDB_Manager>().DB_Is_Startet();
                        });
                    }
                    else
                    {
                        CoreLog.debug("CoreDB InitializeDB throw DB_Is_Perfect");
                        CoreDB_Property.DB_Is_Perfect = true;
                        CoreDB_Property.Initialize_Finish = true;
                        Task.Run(async () =>
                        {
                            DependencyService.Get<IDB_Manager>().DB_Is_Startet();
                        });
                        CoreLog.debug("CoreDB db perfect");
                    }

                    // Schema check against the mapped types, run only on debug devices.
                    if (CoreRun.Debug_Device == true)
                    {
                        Check_All_Tables();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during setup is reported and swallowed; Initialize_Finish is
                    // still set below, so waiting code continues even if DB_Is_Perfect never
                    // became true.
                    CoreExceptionHandler.SentryMideLorException(ex);
                }
                CoreDB_Property.Initialize_Finish = true;
                CorePerformance.Track("CoreDB InitializeDB", false);
            }
        }

        /// <summary>
        /// Picks the folder for the database, ApplicationData or Personal, stores the choice under
        /// the Core_DB_Path preference, and derives the three file paths from it.
        /// </summary>
        static void Check_Path()
        {
            CoreLog.debug("CoreDB Check_Path start");

            // The folder choice is made only once; after that the stored value is reused on every
            // start.
            if (String.IsNullOrWhiteSpace(CoreRun.Get<String>("Core_DB_Path")))// save path and look n old path is exist
            {
                CoreLog.debug("CoreDB Check_Path not path set");

                // save old path if old path found
                var filePathCheck = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DB_Name); // check path if working
                if (File.Exists(filePathCheck))
                {
                    CoreLog.debug("CoreDB Check_Path 1 not path set but db exist");
                    CoreRun.Save<String>("Core_DB_Path", "ApplicationData");
                    Database_File_Exist = true;
                }

                // Checked after ApplicationData, so when the file exists in both folders the
                // stored choice ends as Personal.
                var filePathCheckPersonal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name); // check path if working
                if (File.Exists(filePathCheckPersonal))
                {
                    CoreLog.debug("CoreDB Check_Path 2 not path set but db exist");
                    CoreRun.Save<String>("Core_DB_Path", "Personal");
                    Database_File_Exist = true;
                }

                // No existing file was found: the folder is tested by creating and deleting a
                // sibling .txt file, and if that throws, Personal is tried the same way.
                if (String.IsNullOrWhiteSpace(CoreRun.Get<String>("Core_DB_Path")))// check n new path working
                {
                    var path_1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DB_Name); // is the new path working
                    try
                    {
                        CoreLog.debug("CoreDB Check_Path 1 not path check path");
                        File.Create(path_1 + ".txt");
                        CoreRun.Save<String>("Core_DB_Path", "ApplicationData");
                        File.Delete(path_1 + ".txt");
                    }
                    catch (Exception)
                    {
                        var path_2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name); // is the new path working
                        CoreLog.debug("CoreDB Check_Path check " + path_2);
                        try
                        {
                            CoreLog.debug("CoreDB Check_Path 2 not path check path");
                            File.Create(path_2 + ".txt");
                            CoreRun.Save<String>("Core_DB_Path", "Personal");
                            File.Delete(path_2 + ".txt");
                        }
                        catch (Exception ex)
                        {
                            CoreExceptionHandler.SentryMideLorException(ex);
                        }
                    }
                }
            }

            // create path save path and link them
            var filePath = "";
            var filePath1 = "";
            // Any stored value other than ApplicationData, including none when both probes failed,
            // leads to the Personal folder.
            if (CoreRun.Get<String>("Core_DB_Path") == "ApplicationData")
            {
                Database_Path_Cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DB_Name);
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DB_Name + "-shm");
                filePath1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DB_Name + "-wal");
            }
            else
            {
                Database_Path_Cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name);
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name + "-shm");
                filePath1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name + "-wal");
            }
            if (File.Exists(Database_Path_Cache)) { CoreLog.debug("CoreDB Check_Path File exist " + Database_Path_Cache); } else { CoreLog.debug("CoreDB Check_Path File missing " + Database_Path_Cache); }
            if (File.Exists(filePath)) { CoreLog.debug("CoreDB Check_Path File exist " + filePath); } else { CoreLog.debug("CoreDB Check_Path File missing " + filePath); }
            if (File.Exists(filePath1)) { CoreLog.debug("CoreDB Check_Path File exist " + filePath1); } else { CoreLog.debug("CoreDB Check_Path File missing " + filePath1); }

            // The file only counts as present here when the main file and both WAL companions
            // exist; this branch only ever sets the flag to true.
            if (File.Exists(Database_Path_Cache) && File.Exists(filePath) && File.Exists(filePath1))
            {
                Database_File_Exist = true;
            }
        }

        /// <summary>
        /// Opens the shared connection with the path chosen by Check_Path, read-write, created if
        /// missing, fully serialized and with shared cache; WAL journaling is then switched on,
        /// which uses the -shm and -wal files.
        /// </summary>
        static void Create_Connection()
        {
            try
            {
                // Opens nothing when a connection is already there; to open a different file,
                // Close_DB must run first.
                if (Database_Sync == null)
                {
                    CoreLog.debug("CoreDB Create_Connection do");
                    Database_Sync = new SQLiteConnection(Database_Path_Cache, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, false);
                    Database_Sync.EnableWriteAheadLogging();
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Builds the database file: it copies matching embedded resources to disk, then either
        /// creates the tables from types or stamps the current versions onto the copied file.
        /// </summary>
        static void Create_DB()
        {
            // Set on every call, including when Renew_DB calls this method during a rebuild.
            CoreDB_Property.DB_Fresh_Created = true;

            CorePerformance.Track("CoreDB Create_DB", true);

            try
            {
                var get_embedded_resources = CoreConfig.Project_Assembly.GetManifestResourceNames();
                var found_db = 0;
                foreach (var x in get_embedded_resources)
                {
                    CoreLog.debug("CoreDB Create_DB found " + x);
                    // Matches by substring, so a resource name ending in DB_Name-shm or
                    // DB_Name-wal goes to the file with that suffix, and any other match is
                    // written to the main path.
                    if (x.Contains(DB_Name))
                    {
                        CoreLog.debug("CoreDB Create_DB work " + x);
                        found_db++;
                        var extens = "";
                        if (x.EndsWith(DB_Name + "-shm"))
                        {
                            extens = "-shm";
                        }
                        if (x.EndsWith(DB_Name + "-wal"))
                        {
                            extens = "-wal";
                        }

                        // Plain 2048-byte chunked copy; FileMode.Create overwrites a file already
                        // at the target path.
                        using (var reader = new BinaryReader(CoreConfig.Project_Assembly.GetManifestResourceStream(x)))
                        {
                            using (var writer = new BinaryWriter(new FileStream(Database_Path_Cache + extens, FileMode.Create)))
                            {
                                byte[] buffer = new byte[2048];
                                int length;
                                while ((length = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    writer.Write(buffer, 0, length);
                                }
                            }
                        }
                    }
                }

                // Three matches mean the main file and both WAL files came from resources, and
                // only then is the copy treated as a ready-made database.
                if (found_db == 3)
                {
                    CoreLog.debug("CoreDB Create_DB is hardcopy");
                    Database_Created_From_Raw = true;
                    DependencyService.Get<IDB_Manager>().DB_Is_Hardcopy();
                }

                // Neither a resource nor an earlier file supplied the main file, so the connection
                // creates an empty file and the tables are built from App_Databases.
                if (File.Exists(Database_Path_Cache) == false)
                {
                    Create_Connection();
                    CoreLog.debug("CoreDB Create_DB create from tables");
                    Create_DB_From_Tables();
                }
                else
                {
                    Create_Connection();
                    // A copied file is assumed to match the current schema, so both versions are
                    // stamped without checking the tables.
                    CoreRun.Save<Int32>("DB_Version", DB_Version_Now);
                    CoreRun.Save<Int32>("Core_DB_Version", Core_DB_Version_Now);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Create_DB", false);
        }

        /// <summary>
        /// Rebuilds the database while keeping user data. Order matters: the rows are read through
        /// the old connection, the connection is closed before its files are deleted, and the rows
        /// are written back through a new connection to the rebuilt file.
        /// </summary>
        static void Renew_DB()
        {
            CorePerformance.Track("CoreDB Renew_DB", true);
            try
            {
                if (App_Databases_Prefilled.Count > 0)
                {
                    foreach (var item in App_Databases_Prefilled)
                    {
                        CoreLog.debug("CoreDB Renew_DB App_Database_Prefilled " + item);
                    }
                }

                // Hook run before anything is read or deleted, so the manager can adjust the old
                // data first.
                DependencyService.Get<IDB_Manager>().Migrate_DB_Check_Before_Renew();

                App_Databases_Backup_Old_Tables = new Dictionary<string, List<object>>();

                foreach (var item in App_Databases)
                {
                    var table_App_Database_Name = item.Key;
                    var table_App_Database_Type = item.Value;

                    CoreLog.debug("CoreDB Renew_DB check if " + table_App_Database_Name + " needed Database_Created_From_Raw " + Database_Created_From_Raw + " " + App_Databases_Prefilled.Contains(table_App_Database_Name));

                    // Tables absent from the old file are skipped, so they start empty in the new
                    // one.
                    if (TableExists(table_App_Database_Name))
                    {
                        try
                        {
                            CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " exist");

                            // The rows are read as objects of the currently mapped type, so the
                            // same list can be passed straight to InsertAll after the rebuild.
                            var query = "SELECT * FROM " + table_App_Database_Name + " where 1";
                            var get_result = Query(new TableMapping(table_App_Database_Type), query);

                            CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " found " + get_result.Count + " entries");

                            // Each table's read is in its own try, so one unreadable table does
                            // not block backing up the rest.
                            App_Databases_Backup_Old_Tables.Add(table_App_Database_Name, get_result);
                        }
                        catch (Exception ex)
                        {
                            CoreExceptionHandler.SentryMideLorException(ex);
                        }
                    }
                }

                Close_DB();

                Delete_DB();

                // Rebuilds through the same path as a first install, so resources are copied again
                // and Database_Created_From_Raw can be set here.
                Create_DB();

                Create_Connection();


                //Rücksicherung der alten Daten in die Tabelle
                var old_backup_failed_but_app_need_prefilled_data = false;
                foreach (var item in App_Databases)
                {
                    var table_App_Database_Name = item.Key;
                    var table_App_Database_Type = item.Value;

                    Boolean correct_not__not = true;

                    // Prefilled tables from a resource copy keep the shipped content instead of
                    // the backup. If such a table is still empty, for example when the resource
                    // held no rows for it, the refresh layer is shown below.
                    if (App_Databases_Prefilled.Count > 0 && Database_Created_From_Raw == true && App_Databases_Prefilled.Contains(table_App_Database_Name))
                    {
                        CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " not needed");
                        correct_not__not = false;
                        var query = "SELECT * FROM " + table_App_Database_Name + " where 1";
                        if (Query(new TableMapping(table_App_Database_Type), query).Count == 0)
                        {
                            CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " is empty but must be filled");
                            old_backup_failed_but_app_need_prefilled_data = true;
                        }
                    }

                    // Backed-up rows are written back in one transaction; the count check below
                    // only logs a success and takes no other action.
                    if (App_Databases_Backup_Old_Tables.ContainsKey(table_App_Database_Name)
                        && correct_not__not == true)
                    {
                        var Backup_Rows = App_Databases_Backup_Old_Tables[table_App_Database_Name];
                        CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " add " + Backup_Rows.Count + " entries");

                        InsertAll(Backup_Rows, true);

                        var query = "SELECT * FROM " + table_App_Database_Name + " where 1";
                        if (Query(new TableMapping(table_App_Database_Type), query).Count == Backup_Rows.Count)
                        {
                            CoreLog.debug("CoreDB Renew_DB " + table_App_Database_Name + " works perfect!");
                        }
                    }
                }
                DependencyService.Get<IDB_Manager>().Migrate_DB_Check_After_Renew();

                // Drops the references to the restored rows so the lists can be collected.
                App_Databases_Backup_Old_Tables = new Dictionary<string, List<object>>();

                // The versions are stamped only after the restore, so a failure that throws
                // earlier leaves the old numbers and the next start renews again.
                CoreRun.Save<Int32>("DB_Version", DB_Version_Now);
                CoreRun.Save<Int32>("Core_DB_Version", Core_DB_Version_Now);

                // An empty prefilled table leaves DB_Is_Perfect false and asks the user to
                // refresh; otherwise the database is marked renewed and perfect, and prefilled
                // notifications are resynced.
                if (old_backup_failed_but_app_need_prefilled_data == true)
                {
                    CoreLog.debug("CoreDB Renew_DB Need_To_Fill_Prefilled_DB");
                    Layer_Show_Refresh();
                }
                else
                {
                    CoreLog.debug("CoreDB Renew_DB throw DB_Is_Perfect");
                    CoreDB_Property.DB_Renewed = true;
                    CoreDB_Property.DB_Is_Perfect = true;
                    CoreNotification_Manager.Resync_Prefilled_Notification();
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Renew_DB", false);
        }

        /// <summary>
        /// Public recovery path: it runs the same rebuild as a version upgrade and then sets
        /// DB_Repaired for the UI.
        /// </summary>
        public static void DB_Is_Currupt()
        {
            CoreLog.debug("CoreDB DB_Is_Currupt");
            Renew_DB();
            CoreDB_Property.DB_Repaired = true;
        }

        public static void Layer_Show_Refresh()
        {
            CoreLog.debug("CoreDB Layer_Show_Refresh");

            // Opens the refresh layer only when neither it nor the repair layer is already open,
            // so the user sees at most one of them.
            if (CoreDB_Property.Layer_Refresh == null && CoreDB_Property.Layer_Repaired == null)
            {
                CoreLog.debug("CoreDB Layer_Show_Refresh show");

                // The layer is created and opened on the main thread because it is UI; the
                // property is set inside that posted action.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CoreDB_Property.Layer_Refresh = new layerDB_Must_Be_Refreshed();
                    CoreViewmodel.CoreLayerNavigation_Instance.Open(CoreDB_Property.Layer_Refresh);
                });
            }
        }

        public static void Layer_Show_Initial()
        {
            CoreLog.debug("CoreDB Layer_Show_Initial");

            // Opens the still-initializing layer at most once; Catch_Exception calls this when a
            // table or column is missing before the database is marked perfect.
            if (CoreDB_Property.Layer_Initial == null)
            {
                CoreLog.debug("CoreDB Layer_Show_Initial show");

                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CoreDB_Property.Layer_Initial = new layerDB_Is_Initaling_Right_Now();
                    CoreViewmodel.CoreLayerNavigation_Instance.Open(CoreDB_Property.Layer_Initial);
                });
            }
        }

        /// <summary>
        /// Factory reset of user data: it empties every table that is not prefilled and resets its
        /// autoincrement counter, leaving shipped content as it is.
        /// </summary>
        public static void Wipe_DB_To_Factory_Setting()
        {
            CorePerformance.Track("CoreDB Wipe_DB_To_Factory_Setting", true);

            try
            {
                var list_refresh_be_fresh_needed = new List<String>();

                foreach (var item in App_Databases)
                {
                    var table_App_Database_Name = item.Key;

                    if (App_Databases_Prefilled.Contains(table_App_Database_Name) == false)
                    {
                        Execute("DELETE FROM " + table_App_Database_Name);
                        // Deleting the table's row in sqlite_sequence makes AUTOINCREMENT keys
                        // start again from 1; a table without AUTOINCREMENT has no row there, and
                        // the delete affects nothing.
                        Execute("DELETE FROM sqlite_sequence where name=?", table_App_Database_Name);
                        if (list_refresh_be_fresh_needed.Contains(table_App_Database_Name) == false)
                        {
                            list_refresh_be_fresh_needed.Add(table_App_Database_Name);
                        }
                    }
                }

                // The list manager is told only about tables that were actually emptied, so views
                // of prefilled tables are not reloaded.
                if (list_refresh_be_fresh_needed.Count > 0)
                {
                    DependencyService.Get<IList_Data_Manager>().Content_Updated(list_refresh_be_fresh_needed, false);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Wipe_DB_To_Factory_Setting", false);
        }

        /// <summary>
        /// Fallback used when no embedded database was found: each mapped table is dropped if
        /// present and created from its type.
        /// </summary>
        static void Create_DB_From_Tables()
        {
            CorePerformance.Track("CoreDB Create_DB_From_Tables", true);
            try
            {
                foreach (var item in App_Databases)
                {
                    var table_App_Database_Name = item.Key;
                    var table_App_Database_Type = item.Value;

                    CoreLog.debug("CoreDB Create_DB_From_Tables App_Database_Name " + table_App_Database_Name);

                    if (TableExists(table_App_Database_Name))
                    {
                        DropTable(new TableMapping(table_App_Database_Type));
                    }
                    CreateTable(table_App_Database_Type, CreateFlags.None);
                }

                // Set here, and not read by any code in this class.
                Database_Fresh_Created_From_Tablesview = true;

                // The versions are stamped so the next start sees a current database and does not
                // renew it.
                CoreRun.Save<Int32>("DB_Version", DB_Version_Now);
                CoreRun.Save<Int32>("Core_DB_Version", Core_DB_Version_Now);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Create_DB_From_Tables", false);
        }

        /// <summary>
        /// Closes the shared connection and nulls it, so the next Create_Connection opens a new
        /// one, on a different path if Database_Path_Cache changed.
        /// </summary>
        static void Close_DB()
        {
            CorePerformance.Track("CoreDB Close_DB", true);
            try
            {
                if (Database_Sync != null)
                {
                    Database_Sync.Close();
                    Database_Sync = null;
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
            CorePerformance.Track("CoreDB Close_DB", false);
        }

        /// <summary>
        /// Removes the main file and both WAL companions; File.Delete does not throw for a missing
        /// file, so a partial set is fine, but the connection must already be closed.
        /// </summary>
        static void Delete_DB()
        {
            CorePerformance.Track("CoreDB Delete_DB", true);

            try
            {
                File.Delete(Database_Path_Cache);
                File.Delete(Database_Path_Cache + "-shm");
                File.Delete(Database_Path_Cache + "-wal");
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Delete_DB", false);
        }

        /// <summary>
        /// Asks SQLite for the table's column list; an empty list means the table does not exist,
        /// and any exception, including a null connection, is also reported as false.
        /// </summary>
        public static Boolean TableExists(String tableName)
        {
            CoreLog.debug("CoreDB TableExists " + tableName);
            try
            {
                List<SQLiteConnection.ColumnInfo> list_columns_info = new List<SQLiteConnection.ColumnInfo>();
                list_columns_info = Connection_Sync.GetTableInfo(tableName);
                if (list_columns_info.Count > 0)
                {
                    CoreLog.debug("CoreDB TableExists " + tableName + " true");
                    return true;
                }

                CoreLog.debug("CoreDB TableExists " + tableName + " false");
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh database in the Personal folder, filled by the manager, and then ends the
        /// process, so the resulting file can be taken and shipped as the embedded copy.
        /// </summary>
        public static void Create_Clean_DB_For_Copy()
        {
            CoreLog.debug("CoreDB Create_Clean_DB_For_Copy");

            Close_DB();

            // The path is fixed to Personal here, whatever Check_Path chose, and Delete_DB then
            // clears any earlier file there.
            Database_Path_Cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_Name);

            Delete_DB();

            Create_Connection();

            foreach (var item in App_Databases)
            {
                var table_App_Database_Name = item.Key;
                var table_App_Database_Type = item.Value;

                CoreLog.debug("CoreDB Create_Clean_DB_For_Copy App_Database_Name " + table_App_Database_Name);

                if (TableExists("App_Database_Name"))
                {
                    DropTable(new TableMapping(table_App_Database_Type));
                }
                CreateTable(table_App_Database_Type, CreateFlags.None);
            }

            // The manager fills the empty tables before the process is killed, so its writes must
            // complete inside this call.
            DependencyService.Get<IDB_Manager>().Fill_Empty_DB_Force();

            CoreLog.debug("CoreDB Create_Clean_DB_For_Copy kill app");

            // Ends the app at once; nothing after this call runs, and the connection is never
            // closed.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Wraps table creation; on failure it reports the error and returns Created, so callers
        /// cannot tell a failure from success.
        /// </summary>
        public static CreateTableResult CreateTable(Type ty, CreateFlags createFlags = CreateFlags.None)
        {
            try
            {
                return Connection_Sync.CreateTable(ty, createFlags);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
            return CreateTableResult.Created;
        }

        /// <summary>
        /// Drops the table for the mapping; on failure it reports the error and returns 0.
        /// </summary>
        public static Int32 DropTable(TableMapping map)
        {
            try
            {
                return Connection_Sync.DropTable(map);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Untyped query that returns mapped objects; on failure, Catch_Exception may open a layer,
        /// the error is reported, and an empty list is returned, so callers cannot tell an error
        /// from no rows.
        /// </summary>
        public static List<Object> Query(TableMapping map, String query, params Object[] args)
        {
            try
            {
                return Connection_Sync.Query(map, query, args);
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                // Debug devices report with the one-argument form; all others pass true as the
                // second argument.
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }

            return new List<object>();
        }

        /// <summary>
        /// Typed query; it logs the SQL with its arguments filled in and the row count and time in
        /// milliseconds only on debug devices, and returns an empty list on any error.
        /// </summary>
        public static List<T> Query<T>(String query, params Object[] args) where T : new()
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;

            try
            {
                var return_result = Connection_Sync.Query<T>(query, args);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB Query " + ShowCommand(query, args.ToList()) + " return " + return_result.Count + " / rt " + ((Int32)timeMyDatabaseConstructorTook.TotalMilliseconds));
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return new List<T>();
        }

        /// <summary>
        /// Inserts one object and returns the count from the connection, or 0 after an error; the
        /// object is logged as JSON on debug devices before the attempt.
        /// </summary>
        public static Int32 Insert(Object obj)
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;
            if (CoreRun.Debug_Device == true)
            {
                CoreLog.debugJSON("CoreDB Insert", obj);
            }
            try
            {
                var return_result = Connection_Sync.Insert(obj);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB Insert return " + return_result + " / rt " + (Int32)timeMyDatabaseConstructorTook.TotalMilliseconds);
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// Same pattern as Insert, but replaces a row that has the same primary key; returns 0
        /// after an error.
        /// </summary>
        public static Int32 InsertOrReplace(Object obj)
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;
            if (CoreRun.Debug_Device == true)
            {
                CoreLog.debugJSON("CoreDB InsertOrReplace", obj);
            }
            try
            {
                var return_result = Connection_Sync.InsertOrReplace(obj);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB InsertOrReplace return " + return_result + " / rt " + (Int32)timeMyDatabaseConstructorTook.TotalMilliseconds);
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// Bulk insert, in one transaction by default, with no logging of the objects; Renew_DB
        /// uses it to restore backed-up rows. Returns 0 after an error.
        /// </summary>
        public static Int32 InsertAll(IEnumerable objects, Boolean runInTransaction = true)
        {
            try
            {
                return Connection_Sync.InsertAll(objects, runInTransaction);
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }

            return 0;
        }

        /// <summary>
        /// Updates the row matched by the object's primary key; returns 0 after an error, the same
        /// value as when no row matched.
        /// </summary>
        public static Int32 Update(Object obj)
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;
            if (CoreRun.Debug_Device == true)
            {
                CoreLog.debugJSON("CoreDB Update", obj);
            }
            try
            {
                var return_result = Connection_Sync.Update(obj);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB Update return " + return_result + " / rt " + (Int32)timeMyDatabaseConstructorTook.TotalMilliseconds);
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes the row matched by the object's primary key; returns 0 after an error, the same
        /// value as when no row matched.
        /// </summary>
        public static Int32 Delete(Object obj)
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;
            if (CoreRun.Debug_Device == true)
            {
                CoreLog.debugJSON("CoreDB Delete", obj);
            }
            try
            {
                var return_result = Connection_Sync.Delete(obj);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB Delete return " + return_result + " / rt " + (Int32)timeMyDatabaseConstructorTook.TotalMilliseconds);
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);

                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs non-query SQL with ? placeholders bound to args, as Wipe_DB_To_Factory_Setting does
        /// for sqlite_sequence; returns the count from the connection, or 0 after an error.
        /// </summary>
        public static Int32 Execute(String query, params Object[] args)
        {
            var timeMyDatabaseConstructorStarted = DateTime.Now;
            if (CoreRun.Debug_Device == true)
            {
                CoreLog.debug("CoreDB Execute " + ShowCommand(query, args.ToList()));
            }
            try
            {
                var return_result = Connection_Sync.Execute(query, args);
                if (CoreRun.Debug_Device == true)
                {
                    var timeMyDatabaseConstructorTook = DateTime.Now - timeMyDatabaseConstructorStarted;
                    CoreLog.debug("CoreDB Execute return " + return_result + " / rt " + (Int32)timeMyDatabaseConstructorTook.TotalMilliseconds);
                }
                return return_result;
            }
            catch (Exception ex)
            {
                Catch_Exception(ex);
                if (CoreRun.Debug_Device == true)
                {
                    CoreExceptionHandler.SentryException(ex);
                }
                else
                {
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// Doubles single quotes so text can be put inside a SQL string literal, for example it's
        /// becomes it''s; null is returned as null.
        /// </summary>
        public static string Escape(string s)
        {
            if (s == null)
            {
                return null;
            }
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Builds a readable copy of the SQL for the log only, replacing each ? in turn with the
        /// next argument in single quotes; the SQL that runs is not changed.
        /// </summary>
        private static String ShowCommand(String query, List<Object> args)
        {
            var enlassen = 0;
            var zaehler = 0;

            // Example: "a=? and b=?" with arguments 1 and 2 gives "a='1' and b='2'". The loop ends
            // when IndexOf finds no ? left and returns -1.
            if (args.Count > 0)
            {
                while (enlassen >= 0)
                {
                    enlassen = query.IndexOf("?");
                    if (enlassen >= 0)
                    {
                        var zwischen = args[zaehler].ToString();
                        query = query.Substring(0, enlassen) + "'" + zwischen + "'" + query.Substring(enlassen + 1);
                    }
                    zaehler++;
                }
            }
            return query;
        }

        /// <summary>
        /// Checks, on debug devices, that every column of each mapped type exists in the real
        /// table; names are compared without regard to case.
        /// </summary>
        private static void Check_All_Tables()
        {
            CoreLog.debug("CoreDB Check_All_Tables");

            try
            {
                Boolean working = false;

                foreach (var item in App_Databases)
                {
                    List<SQLiteConnection.ColumnInfo> list_columns;
                    list_columns = new List<SQLiteConnection.ColumnInfo>();
                    // A missing table returns no columns, so every property of its type is logged
                    // as missing.
                    list_columns = Connection_Sync.GetTableInfo(item.Key);

                    var type = item.Value;
                    var mapping_of_sqlclass = new TableMapping(type);

                    foreach (var propert_of_sqlclass in mapping_of_sqlclass.Columns)
                    {
                        var found = false;
                        foreach (var column_of_table in list_columns)
                        {
                            found = String.Compare(propert_of_sqlclass.Name, column_of_table.Name, StringComparison.OrdinalIgnoreCase) == 0;
                            if (found)
                            {
                                break;
                            }
                        }
                        if (!found)
                        {
                            working = true;
                            CoreLog.debug("CoreDB Check_All_Tables error in field missing " + item.Key + "." + propert_of_sqlclass.Name);
                        }
                    }
                }

                // One alert covers all missing columns, after every table has been checked and
                // logged.
                if (working == true)
                {
                    CoreLog.debug("CoreDB Check_All_Tables error in table");

                    CoreAlert.Dialog("Error in DB table. Create new sql file.");
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Reads SQLite error messages to choose a recovery screen; only matching message prefixes
        /// lead to any action, and other errors are only logged.
        /// </summary>
        static void Catch_Exception(Exception ex)
        {
            CoreLog.debug("CoreDB Catch_Exception " + ex.Message);
            // A missing table or column means broken data once the database is marked perfect;
            // before that it is taken to mean setup is still running, and the initial layer is
            // shown instead.
            if (ex.Message.StartsWith("no such table") || ex.Message.StartsWith("no such column"))
            {
                if (CoreDB_Property.DB_Is_Perfect == true)
                {
                    if (CoreDB_Property.Layer_Repaired == null)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CoreDB_Property.Layer_Repaired = new layerDB_Must_Be_Repaired();
                            CoreViewmodel.CoreLayerNavigation_Instance.Open(CoreDB_Property.Layer_Repaired);
                        });
                    }
                }
                else
                {
                    Layer_Show_Initial();
                }
            }

            // A malformed file always asks for repair, whatever the status flags are, unless the
            // repair layer is already open.
            if (ex.Message.StartsWith("database disk image is malformed"))
            {
                if (CoreDB_Property.Layer_Repaired == null)
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CoreDB_Property.Layer_Repaired = new layerDB_Must_Be_Repaired();
                        CoreViewmodel.CoreLayerNavigation_Instance.Open(CoreDB_Property.Layer_Repaired);
                    });
                }
            }
        }

        /// <summary>
        /// Overwrites the current database files with embedded resources whose names contain the
        /// given name, for example to install a deliberately broken copy, and stores the given
        /// version so the next start treats it as that version.
        /// </summary>
        public static void Copy_Corrupt(String Corrupt_DB_Name, Int32 Corrupt_DB_Version)
        {
            CorePerformance.Track("CoreDB Copy_Corrupt", true);

            try
            {
                // Run first so Database_Path_Cache points at the chosen folder before any file is
                // replaced.
                Check_Path();

                var get_embedded_resources = CoreConfig.Project_Assembly.GetManifestResourceNames();
                var found_db = 0;
                foreach (var x in get_embedded_resources)
                {
                    CoreLog.debug("CoreDB Copy_Corrupt found " + x);
                    if (x.Contains(Corrupt_DB_Name))
                    {
                        CoreLog.debug("CoreDB Copy_Corrupt work " + x);
                        found_db++;
                        var extens = "";
                        if (x.EndsWith(Corrupt_DB_Name + "-shm"))
                        {
                            extens = "-shm";
                        }
                        if (x.EndsWith(Corrupt_DB_Name + "-wal"))
                        {
                            extens = "-wal";
                        }

                        // Existing files are deleted before writing; the open connection is not
                        // closed here, so the new file is only picked up once a new connection
                        // opens.
                        if (File.Exists(Database_Path_Cache + extens))
                        {
                            File.Delete(Database_Path_Cache + extens);
                        }

                        using (var reader = new BinaryReader(CoreConfig.Project_Assembly.GetManifestResourceStream(x)))
                        {
                            using (var writer = new BinaryWriter(new FileStream(Database_Path_Cache + extens, FileMode.Create)))
                            {
                                byte[] buffer = new byte[2048];
                                int length;
                                while ((length = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    writer.Write(buffer, 0, length);
                                }
                            }
                        }
                    }
                }

                // The version is stored only when all three files were found; with fewer, the
                // files are still replaced but DB_Version is left as it was.
                if (found_db == 3)
                {
                    CoreRun.Save<Int32>("DB_Version", Corrupt_DB_Version);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

            CorePerformance.Track("CoreDB Copy_Corrupt", false);
        }

        /// <summary>
        /// Returns the main file path currently in use; it is null until Check_Path or
        /// Create_Clean_DB_For_Copy has set it.
        /// </summary>
        public static String Get_Path_Right_Now()
        {
            return Database_Path_Cache;
        }
    }
}
