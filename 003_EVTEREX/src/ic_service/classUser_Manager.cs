/*
 * Syncs the child_list table with the server in both directions through CoreUserSync, but only
 * while User_ID is above zero. Local rows changed since the last sync are sent first. The reply is
 * then applied: returned delete IDs are removed and returned rows are inserted or updated. Tables
 * changed this way are reported to the global IList_Data_Manager through Content_Updated.
 */
using System;
using System.Collections.Generic;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using MideLor.manager;
using EVTEREX.ic_db;
using EVTEREX.evnetix;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EVTEREX.ic_service
{
    /// <summary>
    /// Service for handling User of this App
    /// </summary>
    class classUser_Manager : IUser_Manager
    {
        /// <summary>
        /// Returns true only when the server reply changed local data. It returns false when
        /// User_ID is not positive, when the reply has neither child key, or when an exception is
        /// caught. CoreUserSync.Init and Get_Last_DateTime run outside the try, so their exceptions
        /// reach the caller.
        /// </summary>
        public bool Sync_User_Data(bool Send_User_Content_To_API = true)
        {
            if (CoreRun.Get<int>("User_ID") > 0)
            {
                var Synced_Data_List = new List<string>();
                CoreUserSync.Init(Send_User_Content_To_API);
                DateTime Last_DateTime = CoreUserSync.Get_Last_DateTime();
                
                CoreLog.debug("classUser_Manager Sync_User_Data start");

                try
                {
                    // Sync_Version is sent on every sync, even when no child rows are.
                    var Send_Data = new Dictionary<string, string>()
                    {
                        ["Sync_Version"] = "1.4"
                    };

                    if (Send_User_Content_To_API == true)
                    {
                        // Child List From DB
                        List<table_child_list> Child_List_From_DB = CoreDB.Query<table_child_list>("select * from child_list where Child_Insert_DateTime>=? or Child_Last_Update_DateTime>=? or Child_Last_Server_Sync_DateTime=?", Last_DateTime, Last_DateTime, DateTime.MinValue);
                        // The query selects rows inserted or updated at or after the last sync
                        // time, plus rows whose server sync time is DateTime.MinValue. The key is
                        // added only when at least one row matched.
                        if (Child_List_From_DB.Count > 0)
                        {
                            Send_Data["Child_List_From_DB"] = CoreCoding.SerializeToJson(Child_List_From_DB);
                        }
                    }

                    // Sync All
                    var Get_Data = CoreUserSync.Start_To_Sync(Send_Data, Send_User_Content_To_API);

                    // Child Delete from server
                    if (Get_Data.ContainsKey("Child_List_Delete_ID_Return"))
                    {
                        // The presence of the key alone marks child_list as synced, even when the
                        // ID list is empty.
                        var Child_List_Delete_ID = CoreCoding.Convert<List<int>>(Get_Data["Child_List_Delete_ID_Return"]);

                        for (int i = 0; i < Child_List_Delete_ID.Count; i++)
                        {
                            var Child_List_Delete_ID_Row = Child_List_Delete_ID[i];

                            var NPB_Check = CoreDB.Execute("delete from child_list where Child_ID=?", Child_List_Delete_ID_Row);
                        }

                        if (!Synced_Data_List.Contains("child_list")) { Synced_Data_List.Add("child_list"); }
                    }

                    // Child Data from server
                    if (Get_Data.ContainsKey("Child_List_From_DB_Return"))
                    {
                        CoreLog.debug("classUser Sync_User_Data sync contains Child_List_From_DB_Return");

                        var Child_List_From_DB = CoreCoding.Convert<List<table_child_list>>(Get_Data["Child_List_From_DB_Return"]);

                        CoreLog.debug("classUser Sync_User_Data sync has Child to create or update " + Child_List_From_DB.Count.ToString());

                        for (int i = 0; i < Child_List_From_DB.Count; i++)
                        {
                            var Child_List_From_DB_Row = Child_List_From_DB[i];

                            // Blank fields from the server get defaults: status 'Active', or a new
                            // CoreMaster.SyncHash with the server sync time reset to
                            // DateTime.MinValue. That reset makes the next sync's query send this
                            // row back.
                            if (Child_List_From_DB_Row.Child_Status_For_Server == "") { Child_List_From_DB_Row.Child_Status_For_Server = "Active"; }
                            if (Child_List_From_DB_Row.Child_Hash_For_Server == "") { Child_List_From_DB_Row.Child_Hash_For_Server = CoreMaster.SyncHash(); Child_List_From_DB_Row.Child_Last_Server_Sync_DateTime = DateTime.MinValue; }

                            var Check_Child_Sql_Command = "SELECT * from child_list where Child_ID=?";

                            var Check_Child_Exist = CoreDB.Query<table_child_list>(Check_Child_Sql_Command, Child_List_From_DB_Row.Child_ID);

                            // Existing IDs are updated and unknown IDs inserted, so local rows
                            // keep the server's Child_ID.
                            if (Check_Child_Exist.Count > 0)
                            {
                                CoreLog.debug("classUser Sync_User_Data sync update Child " + Child_List_From_DB_Row.Child_ID.ToString());
                                CoreDB.Update(Child_List_From_DB_Row);
                            }
                            else
                            {
                                CoreLog.debug("classUser Sync_User_Data sync insert Child " + Child_List_From_DB_Row.Child_ID.ToString());
                                var NPB_Check = CoreDB.InsertOrReplace(Child_List_From_DB_Row);
                            }
                        }

                        // The Contains check keeps child_list from being listed twice when both
                        // deletes and updates arrive.
                        if (!Synced_Data_List.Contains("child_list")) { Synced_Data_List.Add("child_list"); }
                    }

                    if (Synced_Data_List.Count > 0)
                    {
                        // Listeners receive the names of the changed tables, which here can only
                        // be child_list.
                        DependencyService.Get<IList_Data_Manager>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).Content_Updated(Synced_Data_List);

                        return true;
                    }
                }
                catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
            }

            return false;
        }
        public void User_Has_Login() { }
        public void User_Has_Logout() { }
    }
}
