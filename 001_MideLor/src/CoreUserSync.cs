/*
 * Exchanges the signed-in user's changed app cache values and picture records with the server API
 * in one post, then applies the server's answer to local storage and the database. Start_To_Sync
 * drives this. It collects the cache keys edited since the stored last-sync time and the picture
 * rows whose server sync time is still DateTime.MinValue. It posts them with that time, saves the
 * new sync time, writes the returned cache values and deletes, updates or inserts picture rows. It
 * then starts background downloads through Get_Pictures_From_API and uploads through
 * Upload_Picture_To_API. Two static flags let only one sync run at a time and turn requests made
 * during a run into one follow-up sync through IUser_Manager, while Check_Sync_Init starts a sync
 * when one is due.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MideLor.db;
using MideLor.debug;
using MideLor.config;
using MideLor.interfaces;
using MideLor.pagemodel;
using Xamarin.Essentials;
using System.Linq;
using Xamarin.Forms;

namespace MideLor
{
    /// <summary>
    /// synchronizes the user's app cache values and pictures with the server
    /// changed app cache values and pictures not yet synced are sent to the server,
    /// the answer of the server is saved to the local app cache and database,
    /// missing pictures are downloaded and pictures requested by the server are uploaded
    /// </summary>
    public class CoreUserSync
    {

        /// <summary>
        /// Set while Start_To_Sync builds the request and applies the answer; a call made during
        /// that time does not post anything and only sets User_Sync_Must_Sync_After_Run.
        /// </summary>
        static bool User_Sync_Is_Running = false;
        /// <summary>
        /// Records that a sync was requested while another was running; after the running sync ends
        /// it is cleared and becomes exactly one new Sync_User_Data call, so several requests in
        /// that time collapse into one.
        /// </summary>
        static bool User_Sync_Must_Sync_After_Run = false;

        /// <summary>
        /// resets the last sync date when the stored sync version is older than the current one
        /// </summary>
        public static void Init(bool Send_User_Content_To_API)
        {
            // If the stored version is lower than the configured one (stored 1, current 2), the
            // last sync time is reset once and the new version saved, so later starts skip the
            // reset until the configured version rises again.
            if (CoreRun.Get<int>("User_Sync_Version") < CoreUserConfig.User_Sync_Version_Now)
            {
                Reset_Last_DateTime();
                CoreRun.Save<int>("User_Sync_Version", CoreUserConfig.User_Sync_Version_Now);
            }
        }

        public static void Check_Sync_Init()
        {
            // A sync is only considered for a signed-in user (User_ID above 0) and when CoreDB
            // reports DB_Is_Perfect.
            if (CoreRun.Get<int>("User_ID") > 0)
            {
                if (CoreDB.CoreDB_Property.DB_Is_Perfect)
                {
                    // CoreClock.getMinutesDiffs decides from the last sync time in UTC and the
                    // value 10 whether a new sync is due; only when it returns true is the
                    // platform user manager asked to sync.
                    if (CoreClock.getMinutesDiffs(CoreRun.Get<DateTime>("User_Last_Sync_DateTime"), CoreClockFormat.Clock_Format_UTC, 10))
                    {
                        DependencyService.Get<IUser_Manager>().Sync_User_Data(true);
                    }
                }
            }
        }

        public static DateTime Get_Last_DateTime()
        {
            // This is the same stored value that Start_To_Sync sends as the starting point and
            // that Get_User_App_Cache_List_To_Sync compares edit times against.
            return CoreRun.Get<DateTime>("User_Last_Sync_DateTime");
        }

        public static void Reset_Last_DateTime()
        {
            // Every DateTime is greater than or equal to DateTime.MinValue, so after this reset
            // every syncable key's _Last_ED_DT counts as changed and the next sync sends all
            // syncable cache values.
            CoreRun.Save<DateTime>("User_Last_Sync_DateTime", DateTime.MinValue);
        }

        /// <summary>
        /// Returns the server's decoded answer, or an empty dictionary when no user is signed in or
        /// another sync is running (that call is deferred instead). postMap is filled in place, so
        /// it must not be null. With Send_User_Content_To_API false only the last sync time is
        /// posted, but the answer is still applied.
        /// </summary>
        public static Dictionary<string, object> Start_To_Sync(Dictionary<string, string> postMap, bool Send_User_Content_To_API)
        {
            Dictionary<string, object> Return_Dictionary = new Dictionary<string, object>();

            // Collects active picture rows from the answer whose local file is missing; it is
            // filled while the answer rows are stored and handed to one background download
            // afterwards.
            List<table_picture_list> Need_PictureTo_Get_List_To_Server = new List<table_picture_list>();

            if (CoreRun.Get<int>("User_ID") > 0)
            {
                // Opens a performance measurement that the Track call at the end of the signed-in
                // branch closes.
                CorePerformance.Track("UserWELSATRA CoreUserSync Start_To_Sync", true);
                if (!User_Sync_Is_Running)
                {
                    // The flag is set before the try block and cleared after the catch, so a
                    // failing sync still frees the way for the next one.
                    User_Sync_Is_Running = true;
                    CoreLog.debug("UserWELSATRA CoreUserSync Start_To_Sync start");
                    try
                    {
                        if (Send_User_Content_To_API)
                        {
                            DateTime Last_User_Sync_DateTime = Get_Last_DateTime();

                            Dictionary<string, object> Data_To_API = Get_User_App_Cache_List_To_Sync();
                            CoreLog.debug("UserWELSATRA CoreUserSync Start_To_Sync Get_User_App_Cache_List_To_Sync count " + Data_To_API.Count);
                            // The cache list is added to the post only when at least one key
                            // changed; otherwise the server receives no User_App_Cache_List field.
                            if (Data_To_API.Count > 0)
                            {
                                postMap["User_App_Cache_List"] = CoreCoding.SerializeToJson(Data_To_API);
                            }

                            // A server sync time of DateTime.MinValue marks a row as not yet known
                            // to the server. This covers rows reset after a failed upload in
                            // Upload_Picture_To_API and returned rows that were given a new hash
                            // in the loop below.
                            List<table_picture_list> Picture_List = CoreDB.Query<table_picture_list>("select * from picture_list where Picture_Last_Server_Sync_DateTime=?", DateTime.MinValue);
                            if (Picture_List.Count > 0)
                            {
                                postMap["Picture_List_From_DB"] = CoreCoding.SerializeToJson(Picture_List);
                                if (CoreRun.Debug_Device)
                                {
                                    foreach (table_picture_list Picture_Data in Picture_List) {
                                        CoreLog.debugJSON("UserWELSATRA CoreUserSync Start_To_Sync Picture_List_From_DB", Picture_Data);
                                    }
                                }
                            }
                        }

                        postMap["CV"] = "2";
                        postMap["page"] = "user_sync";
                        // The stored last sync time, formatted by CoreClock.getSyncDateTime, tells
                        // the server the point from which it should answer with changes.
                        postMap["User_Last_Sync_DateTime"] = CoreClock.getSyncDateTime(CoreRun.Get<DateTime>("User_Last_Sync_DateTime"));
                        Return_Dictionary = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, postMap);

                        // Only a Status of "1" counts as success; a missing or different status
                        // leaves the stored sync time and all local data unchanged, and the raw
                        // answer is still returned.
                        if (Return_Dictionary.ContainsKey("Status") && Return_Dictionary["Status"].ToString() == "1")
                        {
                            if (Return_Dictionary.ContainsKey("New_User_Last_Sync_DateTime"))
                            {
                                // The new time is saved before the rest of the answer is applied,
                                // so it stays saved even if a later step throws into the catch
                                // below.
                                CoreRun.Save<DateTime>("User_Last_Sync_DateTime", DateTime.Parse(Return_Dictionary["New_User_Last_Sync_DateTime"].ToString()));
                            }

                            CoreLog.debug("UserWELSATRA CoreUserSync Start_To_Sync got answer");

                            if (Return_Dictionary.ContainsKey("User_App_Cache_List"))
                            {
                                CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data sync contains User_App_Cache_List");
                                Save_User_App_Cache_From_Sync(CoreCoding.Convert<Dictionary<string, object>>(Return_Dictionary["User_App_Cache_List"]));
                            }

                            if (Return_Dictionary.ContainsKey("Picture_List_Delete_ID_Return"))
                            {
                                // Rows listed by the server are deleted by Picture_ID; their local
                                // files are not touched here.
                                List<int> Picture_List_Delete_ID_Return = CoreCoding.Convert<List<int>>(Return_Dictionary["Picture_List_Delete_ID_Return"]);

                                for (int i = 0; i < Picture_List_Delete_ID_Return.Count; i++)
                                {
                                    int Picture_ID = Picture_List_Delete_ID_Return[i];
                                    CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data delete Picture " + Picture_ID);
                                    
                                    CoreDB.Execute("delete from picture_list where Picture_ID=?", Picture_ID);
                                }
                            }

                            if (Return_Dictionary.ContainsKey("Picture_List_From_DB_Return"))
                            {
                                CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data sync contains Picture_List_From_DB_Return");

                                List<table_picture_list> Picture_List_From_DB_Return = CoreCoding.Convert<List<MideLor.db.table_picture_list>>(Return_Dictionary["Picture_List_From_DB_Return"]);

                                CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data sync has Picture to create or update " + Picture_List_From_DB_Return.Count);
                                for (int i = 0; i < Picture_List_From_DB_Return.Count; i++)
                                {
                                    table_picture_list Return_Tablemodel = Picture_List_From_DB_Return[i];
                                    // An empty status is treated as "Active", so the row still
                                    // takes part in the missing-file check below.
                                    if (Return_Tablemodel.Picture_Status_For_Server == "")
                                    {
                                        Return_Tablemodel.Picture_Status_For_Server = "Active";
                                    }
                                    // A row without a hash gets a new one from CoreMaster.SyncHash
                                    // and a sync time of DateTime.MinValue, so the next sync sends
                                    // it back in Picture_List_From_DB and the server learns the
                                    // hash.
                                    if (Return_Tablemodel.Picture_Hash_For_Server == "")
                                    {
                                        Return_Tablemodel.Picture_Hash_For_Server = CoreMaster.SyncHash();
                                        Return_Tablemodel.Picture_Last_Server_Sync_DateTime = DateTime.MinValue;
                                    }

                                    // Whether a row with this Picture_ID already exists decides
                                    // between Update and InsertOrReplace.
                                    if (CoreDB.Query<table_picture_list>("SELECT * FROM picture_list where Picture_ID=?", Return_Tablemodel.Picture_ID).Count > 0)
                                    {
                                        CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data sync update Picture " + Return_Tablemodel.Picture_ID);
                                        CoreDB.Update(Return_Tablemodel);
                                    }
                                    else
                                    {
                                        CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data sync insert Picture " + Return_Tablemodel.Picture_ID);
                                        CoreDB.InsertOrReplace(Return_Tablemodel);
                                    }

                                    if (Return_Tablemodel.Picture_Status_For_Server == "Active")
                                    {
                                        // Active rows whose file does not exist at
                                        // Picture_Path_Local are queued for download from the
                                        // server.
                                        if (!CorePictureHelper.Picture_Exist(Return_Tablemodel.Picture_Path_Local))
                                        {
                                            Need_PictureTo_Get_List_To_Server.Add(Return_Tablemodel);
                                        }
                                    }

                                    if (Return_Tablemodel.Picture_Status_For_Server == "Delete")
                                    {
                                        // For "Delete" rows the local file is removed in a
                                        // background task that is not awaited; the row itself
                                        // stays in the table with status "Delete".
                                        if (CorePictureHelper.Picture_Exist(Return_Tablemodel.Picture_Path_Local))
                                        {
                                            _ = Task.Run(async () => {
                                                await CorePictureHelper.Delete_Just_File(Return_Tablemodel.Picture_Path_Local);
                                            });
                                        }
                                    }
                                }

                                if (Need_PictureTo_Get_List_To_Server.Count > 0)
                                {
                                    // All queued downloads run one after another in a single
                                    // background task, started only after every returned row is
                                    // stored.
                                    _ = Task.Run(async() =>{
                                        Get_Pictures_From_API(Need_PictureTo_Get_List_To_Server);
                                    });
                                }
                            }

                            if (Return_Dictionary.ContainsKey("Need_Picture_Hash_List_Return"))
                            {
                                // The server lists hashes it has no file for. Each hash is matched
                                // with the first active local row, and that picture is uploaded in
                                // its own background task if the file exists; hashes without a
                                // matching row are skipped.
                                List<string> Need_Picture_Hash_List_Return = CoreCoding.Convert<List<string>>(Return_Dictionary["Need_Picture_Hash_List_Return"]);
                                for (int i = 0; i < Need_Picture_Hash_List_Return.Count; i++)
                                {
                                    string Hash = Need_Picture_Hash_List_Return[i];
                                    CoreLog.debug("UserWELSATRA CoreUserSync Sync_User_Data need Picture " + Hash);

                                    List<table_picture_list> Picture_List = CoreDB.Query<table_picture_list>(
                                        "select * from picture_list where Picture_Hash_For_Server=? and Picture_Status_For_Server='Active'",
                                        Hash);

                                    if (Picture_List.Count > 0)
                                    {
                                        _ = Task.Run(async () => {
                                            if (CorePictureHelper.Picture_Exist(Picture_List[0].Picture_Path_Local))
                                            {
                                                Upload_Picture_To_API(Picture_List[0]);
                                            }
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are reported and swallowed, so the caller receives whatever
                        // answer was read before the failure, or an empty dictionary.
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                    User_Sync_Is_Running = false;

                    if (User_Sync_Must_Sync_After_Run)
                    {
                        CoreLog.debug("UserWELSATRA CoreUserSync Start_To_Sync do after start");
                        User_Sync_Must_Sync_After_Run = false;

                        // The follow-up runs only after the flag has been cleared, so a request
                        // made while this call is running can again be deferred.
                        DependencyService.Get<IUser_Manager>().Sync_User_Data(true);
                    }
                }
                else
                {
                    // A caller arriving during a running sync returns at once with an empty
                    // dictionary; repeated calls while the flag is set change nothing.
                    if (!User_Sync_Must_Sync_After_Run)
                    {
                        CoreLog.debug("UserWELSATRA CoreUserSync Start_To_Sync do later");
                        User_Sync_Must_Sync_After_Run = true;
                    }
                }
                CorePerformance.Track("UserWELSATRA CoreUserSync Start_To_Sync");
            }
            return Return_Dictionary;
        }

        /// <summary>
        /// Builds a map from cache key to current value for each key in
        /// User_App_Cache_Sync_Possible whose _Last_ED_DT is at or after the last sync time. A key
        /// edited exactly at that time is therefore sent again. If no key matches, the map is
        /// empty.
        /// </summary>
        static Dictionary<string, object> Get_User_App_Cache_List_To_Sync()
        {
            CoreLog.debug("UserWELSATRA CoreUserSync Get_User_App_Cache_List_To_Sync check against" + CoreRun.Get<DateTime>("User_Last_Sync_DateTime"));
            Dictionary<string, object> App_Cache_To_Sync = new Dictionary<string, object>();

            foreach (KeyValuePair<string, Type> App_Cache_Key in CoreUserConfig.User_App_Cache_Sync_Possible)
            {
                CoreLog.debug("UserWELSATRA CoreUserSync Get_User_App_Cache_List_To_Sync check " + App_Cache_Key.Key);
                if (CoreRun.Get<DateTime>(App_Cache_Key.Key + "_Last_ED_DT") >= CoreRun.Get<DateTime>("User_Last_Sync_DateTime"))
                {
                    CoreLog.debug("UserWELSATRA CoreUserSync Get_User_App_Cache_List_To_Sync is new " + App_Cache_Key.Key);
                    // The value type of each key is only known at runtime from the config map, so
                    // the generic CoreRun.GetReflection is made concrete by reflection and invoked
                    // with a null target because it is static.
                    var method = typeof(CoreRun).GetMethod("GetReflection").MakeGenericMethod(new Type[] { App_Cache_Key.Value });
                    object tmp_value = method.Invoke(null, new object[] { App_Cache_Key.Key });
                    App_Cache_To_Sync.Add(App_Cache_Key.Key, tmp_value);
                }
                else
                {
                    CoreLog.debug("UserWELSATRA CoreUserSync Get_User_App_Cache_List_To_Sync is old " + App_Cache_Key.Key + " " + CoreRun.Get<DateTime>(App_Cache_Key.Key + "_Last_ED_DT"));
                }
            }
            return App_Cache_To_Sync;
        }

        /// <summary>
        /// Writes values returned by the server through CoreRun_Storage_Instance using the type
        /// registered for the key. Keys found in neither config map are ignored, and a key found in
        /// both maps is written twice.
        /// </summary>
        static void Save_User_App_Cache_From_Sync(Dictionary<string, object> App_Cache_List_Return_List)
        {
            foreach (var App_Cache_Item in App_Cache_List_Return_List)
            {
                if (CoreUserConfig.User_App_Cache_Sync_Possible.ContainsKey(App_Cache_Item.Key))
                {
                    CoreViewmodel.CoreRun_Storage_Instance.Set_Value_From_Sync(App_Cache_Item.Key, App_Cache_Item.Value, CoreUserConfig.User_App_Cache_Sync_Possible[App_Cache_Item.Key]);
                }

                if (CoreUserConfig.User_System_App_Cache_Sync_Possible.ContainsKey(App_Cache_Item.Key))
                {
                    CoreViewmodel.CoreRun_Storage_Instance.Set_Value_From_Sync(App_Cache_Item.Key, App_Cache_Item.Value, CoreUserConfig.User_System_App_Cache_Sync_Possible[App_Cache_Item.Key]);

                    if (App_Cache_Item.Key == "Login_Cache_User_Picture_Path_Local")
                    {
                        // When the user picture path comes back empty, the menu picture binding is
                        // refreshed and an open self-edit page rereads its values from the app
                        // cache.
                        if (string.IsNullOrWhiteSpace(App_Cache_Item.Value.ToString()))
                        {
                            // Property change notifications and page updates are sent on the main
                            // thread because this method runs from the sync call.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                CoreViewmodel.CoreMenu_Instance.OnPropertyChanged("Login_Cache_User_Picture_Path_Local_ImageSource");
                                if (MideLor.pagemodel.Pagemodel_CoreHolder.pagemodel_User_Self_Edit_Instance != null)
                                {
                                    MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.Read_Or_Reset_From_App_Cache();
                                }
                            });
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Uploads one picture as Base64 to picture_upload/, identified by its server hash. A
        /// missing status or a status other than "1" resets the row's server sync time to
        /// DateTime.MinValue, so the next Start_To_Sync sends the row again. A row with an empty
        /// local path sends nothing, and exceptions are reported and swallowed.
        /// </summary>
        static void Upload_Picture_To_API(table_picture_list Picture_Data)
        {

            Dictionary<string, object> Return_Dictionary = new Dictionary<string, object>();
            CoreLog.debugJSON("UserWELSATRA CoreUserSync Upload_Picture_To_API start", Picture_Data);
            try
            {
                 
                if (!string.IsNullOrWhiteSpace(Picture_Data.Picture_Path_Local))
                {
                    CoreLog.debug("UserWELSATRA CoreUserSync Upload_Picture_To_API start send");
                    Dictionary<string, string> postMap = new Dictionary<string, string>();
                    postMap.Add("Picture_Hash_For_Server", Picture_Data.Picture_Hash_For_Server);
                    postMap.Add("Picture_Path_Local", Picture_Data.Picture_Path_Local);
                    postMap.Add("Picture_Path_Local_Base64", CorePictureHelper.ToBase64(Picture_Data.Picture_Path_Local));

                    Return_Dictionary = CoreAPP_API.PostJSONObjectToURL_Short(CoreConfig.API_URL + "picture_upload/", postMap);
                    if (Return_Dictionary.ContainsKey("Status"))
                    {
                        if (Return_Dictionary["Status"].ToString() != "1")
                        {
                            string PTUS_Failure_Reason = Return_Dictionary["Reason"].ToString();
                            CoreLog.debug("UserWELSATRA CoreUserSync Upload_Picture_To_API throw Exception to retry");
                            CoreDB.Execute("update picture_list set Picture_Last_Server_Sync_DateTime=? where Picture_ID=?", DateTime.MinValue, Picture_Data.Picture_ID);
                        }
                    }
                    else
                    {
                        CoreDB.Execute("update picture_list set Picture_Last_Server_Sync_DateTime=? where Picture_ID=?", DateTime.MinValue, Picture_Data.Picture_ID);
                    }
                }
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }

        /// <summary>
        /// Downloads each picture by hash from picture_get/ and writes the Base64-decoded bytes to
        /// its local path. The distinct Picture_Area_Get_Resync values of successful downloads are
        /// then passed to IList_Data_Manager. One try block covers the whole loop, so an exception
        /// stops the remaining downloads.
        /// </summary>
        internal static void Get_Pictures_From_API(List<table_picture_list> Picture_List)
        {
            Dictionary<string, object> Return_Dictionary = new Dictionary<string, object>();
            List<string> Artikel_Pic_Hash_List = new List<string>();

            CoreLog.debug("UserWELSATRA CoreUserSync Get_Pictures_From_API start");
            try
            {
                if (Picture_List.Count > 0)
                {
                    foreach (var Picture_Data in Picture_List)
                    {
                        if (!string.IsNullOrWhiteSpace(Picture_Data.Picture_Path_Local))
                        {
                            CoreLog.debug("UserWELSATRA CoreUserSync Get_Pictures_From_API start get " + Picture_Data.Picture_ID + " " + Picture_Data.Picture_Hash_For_Server);

                            Dictionary<string, string> postMap = new Dictionary<string, string>();
                            postMap["Picture_Hash_For_Server"] = Picture_Data.Picture_Hash_For_Server;

                            Return_Dictionary = CoreAPP_API.PostJSONObjectToURL_Short(CoreConfig.API_URL + "picture_get/", postMap);
                            if (Return_Dictionary.ContainsKey("Status"))
                            {
                                if (Return_Dictionary["Status"].ToString() == "1")
                                {
                                    string Picture_Bas64 = Return_Dictionary["Picture_Bas64"].ToString();

                                    CorePictureHelper.SaveByte(Picture_Data.Picture_Path_Local, Convert.FromBase64String(Picture_Bas64));

                                    if (Picture_Data.Picture_Area_Get_Resync != null && !string.IsNullOrWhiteSpace(Picture_Data.Picture_Area_Get_Resync))
                                    {
                                        // Each area is listed only once; three downloaded pictures
                                        // with the same area give one entry.
                                        if (!Artikel_Pic_Hash_List.Contains(Picture_Data.Picture_Area_Get_Resync))
                                        {
                                            Artikel_Pic_Hash_List.Add(Picture_Data.Picture_Area_Get_Resync);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (Artikel_Pic_Hash_List.Count > 0)
                {
                    DependencyService.Get<IList_Data_Manager>().Content_Updated(Artikel_Pic_Hash_List, false);

                    // The "user_pic" area additionally refreshes the menu's user picture and an
                    // open self-edit page on the main thread.
                    if (Artikel_Pic_Hash_List.Contains("user_pic")) {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CoreViewmodel.CoreMenu_Instance.OnPropertyChanged("Login_Cache_User_Picture_Path_Local_ImageSource");
                            if (MideLor.pagemodel.Pagemodel_CoreHolder.pagemodel_User_Self_Edit_Instance != null)
                            {
                                MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.Read_Or_Reset_From_App_Cache();
                            }
                        });
                    }
                }

            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }
    }
}
