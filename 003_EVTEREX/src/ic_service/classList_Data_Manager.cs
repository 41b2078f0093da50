/*
 * Reacts to a list of changed table names. When sync is requested and the user is logged in, it
 * first syncs user data, and it refreshes child content and its notifications only when the
 * inverted sync result is true.
 */
using System;
using System.Collections.Generic;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using MideLor.manager;
using EVTEREX.ic_db;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using static MideLor.CoreRun;

namespace EVTEREX.ic_service
{
    class classList_Data_Manager : MideLor.interfaces.IList_Data_Manager
    {
        /// <summary>
        /// An empty list does nothing. Without Sync_Change or a positive stored User_ID, no sync
        /// happens and Sync_Works stays true.
        /// </summary>
        public void Content_Updated(List<string> What_Has_Changed_List,bool Sync_Change=true)
        {
            Boolean Sync_Works = true;
            try
            {
                if (What_Has_Changed_List.Count > 0)
                {
                    if (Sync_Change && MideLor.CoreRun.Get<int>("User_ID", (object)null, false) > 0)
                    {
                        // Sync_Works becomes the inverse of Sync_User_Data's result, so the
                        // refresh below runs only when that call returns false.
                        Sync_Works = MideLor.CoreValue.InvertBool( DependencyService.Get<MideLor.interfaces.IUser_Manager>().Sync_User_Data());
                    }

                    if (Sync_Works)
                    {

                        // Only the "child_list" entry triggers work. Other names are ignored, and
                        // a duplicate "child_list" entry repeats the refresh and both notification
                        // resyncs.
                        foreach (var Change_What in What_Has_Changed_List)
                        {
                            if (Change_What == "child_list")
                            {
                                App.Refresh_Child_Content();
                                CoreNotification_Manager.Resync_Type_Notification("Child_Birthday");
                                CoreNotification_Manager.Resync_Type_Notification("KGZAlarm");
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
    }
}
