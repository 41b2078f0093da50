/*
 * Schedules local notifications through Plugin.LocalNotification and keeps a copy of each one in
 * the notification_list table so it can be issued again later. Send first asks for permission if
 * notifications are off, then gets an ID from Get_New_ID, stores the row if the database has
 * finished initializing, and shows the request at its SendTime. Refresh issues again every stored
 * row of one type, oldest first, reusing the stored IDs. First_By_Type_And_Interval finds the
 * earliest upcoming row for a type and interval. Get_New_ID keeps a running counter in CoreRun
 * under "Notification_List_ID_Highest", starting it from the highest stored ID or, if there is
 * none, from a random number.
 */
using System;
using System.Collections.Generic;

namespace MideLor
{
    public class CoreNotification
    {
        /// <summary>
        /// Being async void, callers cannot await this method; every failure is reported and
        /// swallowed here.
        /// </summary>
        public static async void Send(MideLor.viewmodel.NotificationWELSATRA NotificationWELSATRA_Data)
        {
            MideLor.debug.CoreLog.debugJSON("PushWELSATRA CoreNotification Send", NotificationWELSATRA_Data);

            try
            {

                int Push_ID = 0;

                // Only a non-empty Type and Url are added; the dictionary is serialized into the
                // request's ReturningData.
                Dictionary<string, string> notificationProperties = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(NotificationWELSATRA_Data.Notification_Type))
                {
                    notificationProperties.Add("Type", NotificationWELSATRA_Data.Notification_Type);
                }

                if (!string.IsNullOrEmpty(NotificationWELSATRA_Data.Notification_Url))
                {
                    notificationProperties.Add("Link", NotificationWELSATRA_Data.Notification_Url);
                }

                // Permission is requested only when notifications are off; the request then goes
                // ahead without looking at the answer.
                if (!await Plugin.LocalNotification.LocalNotificationCenter.Current.AreNotificationsEnabled())
                {
                    await Plugin.LocalNotification.LocalNotificationCenter.Current.RequestNotificationPermission();
                }

                // The ID is taken before the database insert, so the stored row and the scheduled
                // notification share it and Refresh can reschedule under the same ID.
                Push_ID = Get_New_ID();

                // ### SAVE DB ###
                if (CoreDB.CoreDB_Property.Initialize_Finish)
                {
                    CoreDB.Insert(new MideLor.db.table_notification_list
                    {
                        Notification_List_ID = Push_ID,
                        Notification_List_Type = NotificationWELSATRA_Data.Notification_Type,
                        Notification_List_Key = NotificationWELSATRA_Data.Notification_Key,
                        Notification_List_Interval = NotificationWELSATRA_Data.Notification_Interval,
                        Notification_List_Title = NotificationWELSATRA_Data.Title,
                        Notification_List_Message = NotificationWELSATRA_Data.Message,
                        Notification_List_Vibration = (NotificationWELSATRA_Data.Vibrate == true ? 1 : 0),
                        Notification_List_DateTime_Local = NotificationWELSATRA_Data.SendTime,
                        Notification_List_Android_Channel_ID = NotificationWELSATRA_Data.Channel_ID,
                        Notification_List_Android_Color = NotificationWELSATRA_Data.Color,
                        Notification_List_Android_LED_Color = NotificationWELSATRA_Data.Color,
                        Notification_List_Android_Icon_Name = NotificationWELSATRA_Data.Icon
                    });
                }

                // The pattern stays empty when vibration is off and becomes the single entry 500
                // when it is on; Refresh builds the same pattern from the stored 1 or 0.
                long[] vibrationPattern = new long[0];

                if (NotificationWELSATRA_Data.Vibrate)
                {
                    vibrationPattern = new long[] { 500 };
                }

                var request = new Plugin.LocalNotification.NotificationRequest
                {
                    NotificationId = Push_ID,
                    Title = NotificationWELSATRA_Data.Title,
                    Description = NotificationWELSATRA_Data.Message,
                    ReturningData = MideLor.CoreCoding.SerializeToJson(notificationProperties),
                    Schedule = new Plugin.LocalNotification.NotificationRequestSchedule
                    {
                        NotifyTime = NotificationWELSATRA_Data.SendTime
                    }
                };

                // The Android options are set only when the configured operating system is
                // Android; other platforms get just the shared fields.
                if (MideLor.config.CoreConfig.Operation_System == MideLor.CoreDevice.Android)
                {
                    request.Android.ChannelId = NotificationWELSATRA_Data.Channel_ID;
                    request.Android.Color = new Plugin.LocalNotification.AndroidOption.AndroidColor(NotificationWELSATRA_Data.Color);
                    request.Android.LedColor = NotificationWELSATRA_Data.Color;
                    request.Android.IconSmallName = new Plugin.LocalNotification.AndroidOption.AndroidIcon(NotificationWELSATRA_Data.Icon);
                    request.Android.VibrationPattern = vibrationPattern;
                }

                await Plugin.LocalNotification.LocalNotificationCenter.Current.Show(request);

                MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification Send show right");
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Calls Get_New_ID first, which moves the stored counter forward even though the result is
        /// discarded. It then rebuilds a request for each stored row of the type, oldest first,
        /// from the stored columns.
        /// </summary>
        public static async void Refresh(string Notification_Type_In)
        {
            // This call and the one at the end enclose the work, so the time Refresh takes is
            // recorded.
            debug.CorePerformance.Track("CoreNotification Refresh " + Notification_Type_In, true);
            try
            {
                Get_New_ID();

                foreach (var Notification_Local_Item in CoreDB.Query<MideLor.db.table_notification_list>("select * from notification_list where Notification_List_Type=? order by Notification_List_DateTime_Local ASC", new object[] { Notification_Type_In }))
                {
                    long[] vibrationPattern = new long[0];

                    if (Notification_Local_Item.Notification_List_Vibration == 1)
                    {
                        vibrationPattern = new long[] { 500 };
                    }

                    var request = new Plugin.LocalNotification.NotificationRequest
                    {
                        NotificationId = Notification_Local_Item.Notification_List_ID,
                        Title = Notification_Local_Item.Notification_List_Title,
                        Description = Notification_Local_Item.Notification_List_Message,
                        ReturningData = MideLor.CoreCoding.SerializeToJson(string.IsNullOrEmpty(Notification_Local_Item.Notification_List_Type) ? new Dictionary<string, string>() : new Dictionary<string, string> { { "Type", Notification_Local_Item.Notification_List_Type } }),
                        Schedule = new Plugin.LocalNotification.NotificationRequestSchedule
                        {
                            NotifyTime = Notification_Local_Item.Notification_List_DateTime_Local
                        }
                    };

                    if (MideLor.config.CoreConfig.Operation_System == MideLor.CoreDevice.Android)
                    {
                        request.Android.ChannelId = Notification_Local_Item.Notification_List_Android_Channel_ID;
                        request.Android.Color = new Plugin.LocalNotification.AndroidOption.AndroidColor(Notification_Local_Item.Notification_List_Android_Color);
                        request.Android.LedColor = Notification_Local_Item.Notification_List_Android_LED_Color;
                        request.Android.IconSmallName = new Plugin.LocalNotification.AndroidOption.AndroidIcon(Notification_Local_Item.Notification_List_Android_Icon_Name);
                        request.Android.VibrationPattern = vibrationPattern;
                    }

                    Plugin.LocalNotification.LocalNotificationCenter.Current.Show(request);
                }
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }

            debug.CorePerformance.Track("CoreNotification Refresh " + Notification_Type_In);
        }

        /// <summary>
        /// Returns null for an empty interval, when nothing matches, or when the query throws.
        /// Because rows are compared with the current local time, only rows due now or later are
        /// taken, and the earliest of them is returned.
        /// </summary>
        public static MideLor.db.table_notification_list First_By_Type_And_Interval(string Notification_Type_In, string Notification_Interval_In)
        {
            MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification First_By_Type_And_Interval " + Notification_Type_In + " " + Notification_Interval_In);

            try
            {
                if (string.IsNullOrEmpty(Notification_Interval_In))
                {
                    return null;
                }

                // The query follows the row layout used by Send, where
                // Notification_List_DateTime_Local holds SendTime and Notification_List_Interval
                // holds Notification_Interval.
                List<MideLor.db.table_notification_list> Notification_List_ = CoreDB.Query<MideLor.db.table_notification_list>("select * from notification_list where Notification_List_Type=? and Notification_List_Interval=? and Notification_List_DateTime_Local>=? order by Notification_List_DateTime_Local ASC limit 1", Notification_Type_In, Notification_Interval_In, CoreClock.DateTimeNow(MideLor.CoreClockFormat.Clock_Format_Local));

                if (Notification_List_.Count > 0)
                {
                    MideLor.debug.CoreLog.debugJSON("PushWELSATRA CoreNotification First_By_Type_And_Interval Found", Notification_List_[0]);

                    return Notification_List_[0];
                }

                MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification First_By_Type_And_Interval empty");
                return null;
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }

            return null;
        }

        /// <summary>
        /// Takes the first of three sources that works: the counter in CoreRun if it is above 0,
        /// plus one; otherwise the highest stored ID plus one; otherwise a random number plus one.
        /// Every path saves the value it returns, so after the first call the counter is set and
        /// the database is not asked again. A counter of 120045, for example, returns and saves
        /// 120046.
        /// </summary>
        static int Get_New_ID()
        {
            MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification Get_New_ID start");

            // ### GET LAST PUSH ###
            Random Get_Random = new Random();

            // Random.Next excludes its upper bound, so this yields 10000 to 999998, and the
            // fallback below returns 10001 to 999999. It is drawn on every call but used only when
            // both other sources fail.
            int Notification_ID_Last = Get_Random.Next(10000, 999999);

            int Notification_List_ID_Highest = 0;
            try 
            {
                if (MideLor.CoreRun.Get<int>("Notification_List_ID_Highest") > 0)
                {
                    Notification_List_ID_Highest = MideLor.CoreRun.Get<int>("Notification_List_ID_Highest") + 1;

                    MideLor.CoreRun.Save<int>("Notification_List_ID_Highest", Notification_List_ID_Highest);

                    return Notification_List_ID_Highest;
                }

                // If the database is not ready, or holds no rows, the code goes on to the random
                // fallback.
                if (CoreDB.CoreDB_Property.Initialize_Finish)
                {
                    List<MideLor.db.table_notification_list> Notification_List_Local_Last = CoreDB.Query<MideLor.db.table_notification_list>("select * from notification_list where 1 order by Notification_List_ID DESC limit 1");

                    if (Notification_List_Local_Last.Count > 0)
                    {
                        Notification_List_ID_Highest = Notification_List_Local_Last[0].Notification_List_ID + 1;

                        MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification Get_New_ID return " + Notification_List_ID_Highest.ToString());

                        MideLor.CoreRun.Save<int>("Notification_List_ID_Highest", Notification_List_ID_Highest);

                        return Notification_List_ID_Highest;
                    }
                }

                MideLor.debug.CoreLog.debug("PushWELSATRA CoreNotification Get_New_ID last " + Notification_ID_Last.ToString());
            }
            catch (Exception ex)
            {
                // An exception from the counter or the query also ends in the random fallback
                // instead of failing the caller.
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }

            Notification_List_ID_Highest = Notification_ID_Last + 1;

            MideLor.CoreRun.Save<int>("Notification_List_ID_Highest", Notification_List_ID_Highest);

            return Notification_List_ID_Highest;
        }
    }
}
