/*
 * Schedules local reminders for three types: KGZAlarm, Child_Birthday and Child_Benefit.
 * Check_All_Notification runs on a background task and asks
 * CoreNotification_Manager.Resync_Type_Notification to rebuild a type when its stored last-sync
 * time passes CoreClock.checkDaysDiffs with 14. The birthday and benefit types are also gated by
 * their on/off settings, but KGZAlarm is not. Create_Type_Notification builds the reminders for
 * one type, either from the shared child list in Pagemodel_Holder or from the pay_date_list table,
 * and hands each one to CoreNotification.Send. Both methods read settings through CoreRun and
 * report exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using MideLor;
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using MideLor.manager;
using MideLor.service;
using MideLor.viewmodel;
using EVTEREX.ic_class;
using EVTEREX.ic_db;
using EVTEREX.evnetix;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EVTEREX.ic_service
{
    /// <summary>
    /// Service for handling Notifications of this App
    /// </summary>
    class classNotification_Manager : INotification_Manager
    {
        /// <summary>
        /// Check all notification if has to resync and is notification activated
        /// </summary>
        public void Check_All_Notification()
        {
            CoreLog.debug("classNotification_Manager Check_All_Notification start");
            // Fire-and-forget: the caller returns at once. Because the task is discarded, the
            // try/catch inside the lambda is the only place its exceptions are seen.
            _ = Task.Run(async () => {
                try
                {
                    // KGZAlarm has no on/off setting here, so it is resynced whenever its last
                    // sync time passes the 14-day check.
                    if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Notification_KGZAlarm_Last_Sync_DateTime"), CoreClockFormat.DateAndTime, 14))
                    {
                        CoreNotification_Manager.Resync_Type_Notification("KGZAlarm");
                    }
                    // The && short-circuits, so when the toggle is off the last sync time is not
                    // even read.
                    if (CoreRun.Get<bool>("Notification_Child_Birthday") && CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Notification_Child_Birthday_Last_Sync_DateTime"), CoreClockFormat.DateAndTime, 14))
                    {
                        CoreNotification_Manager.Resync_Type_Notification("Child_Birthday");
                    }
                    if (CoreRun.Get<bool>("Notification_Child_Benefit") && CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Notification_Child_Benefit_Last_Sync_DateTime"), CoreClockFormat.DateAndTime, 14))
                    {
                        CoreNotification_Manager.Resync_Type_Notification("Child_Benefit");
                    }
                }
                catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
            });
        }
        
        /// <summary>
        /// Create a Notification for a specific type
        /// </summary>
        public void Create_Type_Notification(string Notification_Type_In, viewmodelCoreNotification_Interval CoreNotification_Interval_In)
        {
            CoreLog.debug("classNotification_Manager Create_Type_Notification " + Notification_Type_In + " start");
            try
            {
                // Get Entry Hour
                double Notification_Hour_Additional = Math.Round(TimeSpan.Parse("10:00:00").TotalSeconds, 0);

                if (Notification_Type_In == "Child_Benefit")
                {
                    // The setting is expected as hours and minutes, and ':00' adds the seconds, so
                    // '08:30' becomes '08:30:00', which is 30600 seconds. A value TimeSpan.Parse
                    // rejects throws and ends the whole call in the catch at the end.
                    Notification_Hour_Additional = Math.Round(TimeSpan.Parse(CoreRun.Get<string>("Notification_Hour_Child_Benefit") + ":00").TotalSeconds, 0);
                }
                else if (Notification_Type_In == "Child_Birthday")
                {
                    Notification_Hour_Additional = Math.Round(TimeSpan.Parse(CoreRun.Get<string>("Notification_Hour_Child_Birthday") + ":00").TotalSeconds, 0);
                }

                CoreLog.debug("SyncNotification add seconds " + Notification_Hour_Additional.ToString());

                if (Notification_Type_In == "KGZAlarm")
                {
                    CoreLog.debug("SyncNotification Resync add KGZAlarm");
                    // Works on a copy of Child_List_OC, so the loop sees a fixed snapshot even if
                    // the shared collection changes meanwhile.
                    List<EVTEREX.ic_viewmodel.viewmodelChild_List_Row> Child_List_Local = new List<EVTEREX.ic_viewmodel.viewmodelChild_List_Row>(Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC);

                    for (int i = 0; i < Child_List_Local.Count; i++)
                    {
                        EVTEREX.ic_viewmodel.viewmodelChild_List_Row Child_Row = Child_List_Local[i];

                        // Only children whose remember date is still ahead get a reminder. Because
                        // a non-negative hour offset is then added, the notify time is also in the
                        // future.
                        if (Child_Row.Child_Supplement_Valid_Remember_DateTime > CoreClock.DateTimeNow(CoreClockFormat.DateAndTime))
                        {
                            CoreLog.debug("SyncNotification Resync add KGZAlarm to notification list " + Child_Row.Child_Supplement_Valid_Remember_DateTime.ToString());
                            // Remember date plus time of day: a remember date at midnight plus
                            // 36000 seconds fires at 10:00 that day.
                            DateTime Notify_DateTime_Local = Child_Row.Child_Supplement_Valid_Remember_DateTime.AddSeconds(Notification_Hour_Additional);

                            CoreLog.debug("SyncNotification Resync add KGZAlarm notification in " + Notify_DateTime_Local.ToString());

                            // Reminders more than six months ahead are not scheduled in this pass.
                            // The child ID goes into Notification_Key, giving one reminder per
                            // child.
                            if (Notify_DateTime_Local < (CoreClock.DateTimeNow().AddMonths(6)))
                            {
                                // Send Notification
                                CoreNotification.Send(new NotificationWELSATRA()
                                {
                                    Channel_ID = CorePushConfig.Notification_ID_Global,
                                    Color = System.Drawing.Color.Green.ToArgb(),
                                    Icon = "notification_icon",
                                    Title = Translator.Instance["App_Name"],
                                    Message = string.Format(Translator.Instance["Child_Benefit_Supplement_Expired"], Child_Row.Child_Supplement_Valid_Till_Date_DE),
                                    Vibrate = CoreRun.Get<bool>("Notification_Vibrate"),
                                    Notify_DateTime_Local = Notify_DateTime_Local,
                                    Notification_Type = Notification_Type_In,
                                    Notification_Key = Child_Row.Child_ID.ToString()
                                });
                            }
                        }
                    }
                }

                // Unlike the KGZAlarm branch, this branch checks the birthday toggle itself, so a
                // direct call with the toggle off schedules nothing.
                if (Notification_Type_In == "Child_Birthday" && CoreRun.Get<bool>("Notification_Child_Birthday"))
                {
                    CoreLog.debug("SyncNotification Resync add Child_Birthday");
                    List<EVTEREX.ic_viewmodel.viewmodelChild_List_Row> Child_List_Local = new List<EVTEREX.ic_viewmodel.viewmodelChild_List_Row>(Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC);

                    for (int i = 0; i < Child_List_Local.Count; i++)
                    {
                        EVTEREX.ic_viewmodel.viewmodelChild_List_Row Child_Row = Child_List_Local[i];

                        CoreLog.debug("SyncNotification Resync add Child_Birthday to notification list " + Child_Row.Child_Birthday_Next_Local.ToString());
                        // Moves the next birthday back by the interval string in
                        // Notification_Interval_Before_Child_Birthday via CoreClock.subtractRange,
                        // then adds the time of day.
                        DateTime Notify_DateTime_Local = CoreClock.subtractRange(Child_Row.Child_Birthday_Next_Local, CoreRun.Get<string>("Notification_Interval_Before_Child_Birthday")).AddSeconds(Notification_Hour_Additional);
                        CoreLog.debug("SyncNotification Resync add Child_Birthday notification in " + Notify_DateTime_Local.ToString());
                        
                        // Subtracting the lead interval can put the notify time in the past, and
                        // such reminders are skipped.
                        if (Notify_DateTime_Local > CoreClock.DateTimeNow())
                        {
                            // The message receives the name, the date of the next birthday and
                            // Child_Age + 1 as its three format arguments.
                            if (Notify_DateTime_Local < (CoreClock.DateTimeNow().AddMonths(6)))
                            {
                                // Send Notification
                                CoreNotification.Send(new NotificationWELSATRA()
                                {
                                    Channel_ID = CorePushConfig.Notification_ID_Global,
                                    Color = System.Drawing.Color.Green.ToArgb(),
                                    Icon = "notification_icon",
                                    Title = Translator.Instance["Notification_Child_Birthday_Title"],
                                    Message = string.Format(Translator.Instance["Notification_Child_Birthday_Text"], Child_Row.Child_Name, CoreClock.getDate(Child_Row.Child_Birthday_Next_Local), Child_Row.Child_Age + 1),
                                    Vibrate = CoreRun.Get<bool>("Notification_Vibrate"),
                                    Notify_DateTime_Local = Notify_DateTime_Local,
                                    Notification_Type = Notification_Type_In,
                                    Notification_Key = Child_Row.Child_ID.ToString()
                                });
                            }
                        }
                    }
                }

                // Runs only when the toggle is on and the stored end number is not "50"; for "50"
                // no pay-date reminders are created.
                if (Notification_Type_In == "Child_Benefit" && CoreRun.Get<bool>("Notification_Child_Benefit") && CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                {
                    CoreLog.debug("SyncNotification Resync add Child_Benefit");
                    // Selects pay dates for the stored end number that lie strictly between now
                    // and four months ahead, earliest first.
                    List<table_pay_date_list> Pay_Date_List = CoreDB.Query<table_pay_date_list>("select * from pay_date_list where Child_Pay_Number=? and Pay_Date>? and Pay_Date<? order by Pay_Date ASC", CoreRun.Get<string>("Child_Benefit_End_Number"), CoreClock.DateTimeNow(), CoreClock.DateTimeNow().AddMonths(4));

                    foreach (table_pay_date_list Pay_Row in Pay_Date_List)
                    {
                        CoreLog.debug("SyncNotification Resync add Child_Benefit to notification list " + Pay_Row.Pay_Date);
                        // Pay_Date is text and must be exactly yyyy-MM-dd. Any other form throws
                        // FormatException, which the outer catch handles, and the remaining rows
                        // are then not scheduled.
                        DateTime date_parsed = DateTime.ParseExact(Pay_Row.Pay_Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        // A parsed pay date is at midnight, so with the setting '08:30' the
                        // reminder fires at 08:30 on the pay date.
                        DateTime Notify_DateTime_Local = date_parsed.AddSeconds(Notification_Hour_Additional);
                        CoreLog.debug("SyncNotification Resync add Child_Benefit notification in " + Notify_DateTime_Local.ToString());
                        
                        // No Notification_Key is set for these reminders, unlike the two
                        // child-based types.
                        if (Notify_DateTime_Local < (CoreClock.DateTimeNow().AddMonths(6)))
                        {
                            // Send Notification
                            CoreNotification.Send(new NotificationWELSATRA()
                            {
                                Channel_ID = CorePushConfig.Notification_ID_Global,
                                Color = System.Drawing.Color.Green.ToArgb(),
                                Icon = "notification_icon",
                                Title = Translator.Instance["Notification_Child_Benefit_Transferred"],
                                Message = Translator.Instance["Notification_Child_Benefit"],
                                Vibrate = CoreRun.Get<bool>("Notification_Vibrate"),
                                Notify_DateTime_Local = Notify_DateTime_Local,
                                Notification_Type = Notification_Type_In
                            });
                        }
                    }
                } 
            }
            catch (Exception ex) { CoreExceptionHandler.SentryException(ex, true); }
        }
    }
}
