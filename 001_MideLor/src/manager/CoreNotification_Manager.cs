/*
 * Keeps the device's scheduled local notifications in step with the configured notification types.
 * A resync cancels each type's entries recorded in the notification_list table, both in the
 * platform notification center and as table rows. It then asks the platform INotification_Manager
 * to create them again, passing an interval read from preferences for types that use one, and
 * stamps a per-type last-sync time. Full and single-type resyncs share a static running flag, so a
 * call made while another runs is dropped, not queued; the prefilled resync and the cancel methods
 * do not check it. Errors are passed to the Sentry exception handler and swallowed.
 */
using System;
using MideLor.db;
using System.Collections.Generic;
using MideLor.debug;
using Xamarin.Forms;
using Xamarin.Essentials;
using MideLor.interfaces;

namespace MideLor.manager
{
    public class CoreNotification_Manager
    {
        /// <summary>
        /// The flag is reset in the catch block if an exception is thrown during a sync, so later
        /// full and single-type resyncs can still run.
        /// </summary>
        static bool Notification_Sync_Is_Running = false;
        static List<string> Notification_Must_Sync_After_Run = new List<string>();

        /// <summary>
        /// Hands the check to the platform INotification_Manager resolved through the
        /// DependencyService.
        /// </summary>
        public static void Check_All_Notification()
        {
            DependencyService.Get<INotification_Manager>().Check_All_Notification();
        }

        public static void Resync_All_Notification()
        {
            CoreLog.debug("CoreNotification_Manager Resync_All_Notification", false);

            try
            {
                // While another full or single-type resync is running, this call does nothing and
                // is not retried later.
                if (!Notification_Sync_Is_Running)
                {
                    Notification_Sync_Is_Running = true;

                    if (config.CorePushConfig.Notification_Type_Possible_List.Count > 0)
                    {
                        foreach (string Notification_Type_In in config.CorePushConfig.Notification_Type_Possible_List)
                        {
                            viewmodelCoreNotification_Interval Notification_Interval = null;

                            // Only types in the interval list get an interval, built from the
                            // string stored under Notification_Interval_<type>; all other types
                            // pass null to the creator.
                            if (config.CorePushConfig.Notification_Type_With_Interval_List.Count > 0 && config.CorePushConfig.Notification_Type_With_Interval_List.Contains(Notification_Type_In))
                            {
                                Notification_Interval = new viewmodelCoreNotification_Interval(Notification_Type_In, CoreRun.Get<string>("Notification_Interval_" + Notification_Type_In));
                            }

                            // Cancel_Type_Notification contains no await, so its query and row
                            // deletes finish before it returns. Its platform cancels are queued to
                            // the main thread ahead of the create queued below.
                            Cancel_Type_Notification(Notification_Type_In);

                            // Notification_Type_In is the foreach variable and is captured fresh
                            // on each pass, so each queued create uses its own type and the
                            // interval built in that pass.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DependencyService.Get<INotification_Manager>().Create_Type_Notification(Notification_Type_In, Notification_Interval);
                            });

                            // The sync time is written when the create is queued, before the
                            // create runs on the main thread.
                            CoreRun.Save<DateTime>("Notification_" + Notification_Type_In + "_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                        }
                    }

                    Notification_Sync_Is_Running = false;
                }
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
                Notification_Sync_Is_Running = false;
            }
        }

        /// <summary>
        /// Follows the same steps as the full resync for one type, but the create runs on the
        /// calling thread. A type not in Notification_Type_Possible_List only sets and clears the
        /// flag.
        /// </summary>
        public static void Resync_Type_Notification(String Notification_Type_In)
        {
            CoreLog.debug("CoreNotification_Manager Resync_Type_Notification " + Notification_Type_In, false);

            try
            {
                if (!Notification_Sync_Is_Running)
                {
                    Notification_Sync_Is_Running = true;

                    if (config.CorePushConfig.Notification_Type_Possible_List.Contains(Notification_Type_In))
                    {
                        viewmodelCoreNotification_Interval Notification_Interval = null;

                        if (config.CorePushConfig.Notification_Type_With_Interval_List.Count > 0 && config.CorePushConfig.Notification_Type_With_Interval_List.Contains(Notification_Type_In))
                        {
                            Notification_Interval = new viewmodelCoreNotification_Interval(Notification_Type_In, CoreRun.Get<string>("Notification_Interval_" + Notification_Type_In));
                        }

                        Cancel_Type_Notification(Notification_Type_In);

                        DependencyService.Get<INotification_Manager>().Create_Type_Notification(Notification_Type_In, Notification_Interval);

                        CoreRun.Save<DateTime>("Notification_" + Notification_Type_In + "_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                    }

                    Notification_Sync_Is_Running = false;
                }
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
                Notification_Sync_Is_Running = false;
            }
        }

        /// <summary>
        /// Runs over the prefilled list without the running flag, so it can overlap a full or
        /// single-type resync; its creates run on the calling thread.
        /// </summary>
        public static void Resync_Prefilled_Notification()
        {
            CoreLog.debug("CoreNotification_Manager Resync_Prefilled_Notification", false);

            try
            {
                if (config.CorePushConfig.Notification_Type_Prefilled_List.Count > 0)
                {
                    foreach (string Notification_Type_In in config.CorePushConfig.Notification_Type_Prefilled_List)
                    {
                        viewmodelCoreNotification_Interval Notification_Interval = null;

                        if (config.CorePushConfig.Notification_Type_With_Interval_List.Count > 0 && config.CorePushConfig.Notification_Type_With_Interval_List.Contains(Notification_Type_In))
                        {
                            Notification_Interval = new viewmodelCoreNotification_Interval(Notification_Type_In, CoreRun.Get<string>("Notification_Interval_" + Notification_Type_In));
                        }

                        Cancel_Type_Notification(Notification_Type_In);

                        DependencyService.Get<INotification_Manager>().Create_Type_Notification(Notification_Type_In, Notification_Interval);

                        CoreRun.Save<DateTime>("Notification_" + Notification_Type_In + "_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                    }
                }
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
            }
        }

        public static void Cancel_All_Notification()
        {

            CoreLog.debug("CoreNotification_Manager Cancel_All_Notification", false);

            try
            {
                if (config.CorePushConfig.Notification_Type_Possible_List.Count > 0)
                {
                    foreach (string Notification_Type_In in config.CorePushConfig.Notification_Type_Possible_List)
                    {
                        // DateTime.MinValue marks each type as not synced since the cancel.
                        CoreRun.Save<DateTime>("Notification_" + Notification_Type_In + "_Last_Sync_DateTime", (DateTime)DateTime.MinValue);
                    }
                }

                // The where 1 condition matches every row, so the whole table is cleared before
                // the platform-wide cancel is queued.
                CoreDB.Execute("delete from notification_list where 1");

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Plugin.LocalNotification.LocalNotificationCenter.Current.CancelAll();
                });
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
            }
        }

        /// <summary>
        /// Rows are matched by type in the local table, oldest local time first. For each row, the
        /// platform notification is cancelled by its stored Notification_List_ID and the row is
        /// deleted. Notifications not recorded in the table are left alone.
        /// </summary>
        public static async void Cancel_Type_Notification(string Notification_Type_In)
        {
            CoreLog.debug("CoreNotification_Manager Cancel_Type_Notification " + Notification_Type_In, false);

            try
            {
                foreach (table_notification_list Notification_List_Data in CoreDB.Query<table_notification_list>("select * from notification_list where Notification_List_Type=? order by Notification_List_DateTime_Local ASC", Notification_Type_In))
                {
                    if (true)
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification Cancel_Type found notification " + Notification_List_Data.Notification_List_ID + " Notification_List_Type " + Notification_List_Data.Notification_List_Type + " Notification_List_DateTime_Local " + Notification_List_Data.Notification_List_DateTime_Local, false);

                        if (true)
                        {
                            CoreLog.debug("PushWELSATRA CoreNotification Cancel_Type delete notification " + Notification_List_Data.Notification_List_ID, false);

                            // Notification_List_Data is a new variable on each pass, so each
                            // queued cancel uses its own ID even though the row is deleted right
                            // after.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Plugin.LocalNotification.LocalNotificationCenter.Current.Cancel(Notification_List_Data.Notification_List_ID);
                            });

                            CoreDB.Delete(Notification_List_Data);
                        }
                    }
                }
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
            }
        }

        /// <summary>
        /// Works like Cancel_Type_Notification, but only rows matching both the type and the given
        /// Notification_List_Key are cancelled.
        /// </summary>
        public static async void Cancel_Type_Key_Notification(string Notification_Type_In, string Notification_List_Key_In)
        {
            CoreLog.debug("CoreNotification_Manager Cancel_Type_Key_Notification " + Notification_List_Key_In + " " + Notification_List_Key_In, false);

            try
            {
                foreach (table_notification_list Notification_List_Data in CoreDB.Query<table_notification_list>("select * from notification_list where Notification_List_Type=? and Notification_List_Key=? order by Notification_List_DateTime_Local ASC", Notification_Type_In, Notification_List_Key_In))
                {
                    if (true)
                    {
                        CoreLog.debug("CoreNotification_Manager Cancel_Type_Key_Notification found notification " + Notification_List_Data.Notification_List_ID + " Notification_List_Type " + Notification_List_Data.Notification_List_Type + " Notification_List_DateTime_Local " + Notification_List_Data.Notification_List_DateTime_Local, false);

                        if (true)
                        {
                            CoreLog.debug("CoreNotification_Manager Cancel_Type_Key_Notification delete notification " + Notification_List_Data.Notification_List_ID, false);

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Plugin.LocalNotification.LocalNotificationCenter.Current.Cancel(Notification_List_Data.Notification_List_ID);
                            });

                            CoreDB.Delete(Notification_List_Data);
                        }
                    }
                }
            }
            catch (Exception E)
            {
                CoreExceptionHandler.SentryMideLorException(E);
            }
        }
    }
}
