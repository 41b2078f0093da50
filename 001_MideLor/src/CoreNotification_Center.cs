/*
 * Keeps local and push notifications in step with stored settings on a device. Check rebuilds the
 * local notification list when either stored list version is behind the configured one. Init and
 * Notification_Token_CoU store the push token and provider, and call
 * CoreAPP_API.Sync_Mobile_Device on a background task when the token changes or the last sync is
 * too old. Subscribe_Chose rebuilds topic subscriptions from the user's preferences and records
 * the sync time that Init later compares. Notification_Show and Notification_Channel_Read turn
 * channel names into channel ids and subscribed topics into a string.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;
using MideLor.manager;
using MideLor.push;
using MideLor.viewmodel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MideLor
{
    public class CoreNotification_Center
    {
        /// <summary>
        /// Age in hours of the stored last-sync time at which Init registers the device with the
        /// service again.
        /// </summary>
        public static int Reregister_To_Service_After_Hours = 24;

        /// <summary>
        /// Returns at once; the work runs on a thread-pool task, and any exception there goes to
        /// the exception handler instead of reaching the caller.
        /// </summary>
        public static void Check()
        {
            CoreLog.debug("CoreNotification_Center Check start");
            Task.Run(async () =>
            {
                try
                {
                    // Set when either stored version is below its configured value, so one
                    // outdated list is enough to clear everything.
                    bool Cancel_Notifications = false;

                    if (CoreRun.Get<int>("Core_Notification_List_Version") < CorePushConfig.Core_Notification_List_Version_Now)
                    {
                        Cancel_Notifications = true;
                    }

                    if (CoreRun.Get<int>("App_Notification_List_Version") < CorePushConfig.App_Notification_List_Version_Now)
                    {
                        Cancel_Notifications = true;
                    }

                    // Both versions are saved after the cancel, so the clear runs once per version
                    // increase and not on every Check.
                    if (Cancel_Notifications)
                    {
                        CoreNotification_Manager.Cancel_All_Notification();
                        CoreRun.Save<int>("Core_Notification_List_Version", CorePushConfig.Core_Notification_List_Version_Now);
                        CoreRun.Save<int>("App_Notification_List_Version", CorePushConfig.App_Notification_List_Version_Now);
                    }

                    // Runs on every Check, whether or not the list was just cleared.
                    CoreNotification_Manager.Check_All_Notification();
                }
                catch (Exception exp)
                {
                    CoreExceptionHandler.SentryMideLorException(exp);
                }
            });
        }

        /// <summary>
        /// Token sync and the time-based re-registration both need a token; the two action handlers
        /// are attached either way.
        /// </summary>
        public static void Init()
        {
            CoreLog.debug("CoreNotification_Center Init start");

            if (CrossSwitchPushNotification.Current.Token != null)
            {
                CoreLog.debug("CoreNotification_Center Firebase token me " + CrossSwitchPushNotification.Current.Token.Identifier + " token cache " + CoreRun.Get<string>("Notification_UID_Hash"));
                // A change in either identifier or provider counts as a new token; both are saved
                // before the background sync so the stored values match what is sent.
                if ((CrossSwitchPushNotification.Current.Token.Identifier != CoreRun.Get<string>("Notification_UID_Hash")) || (CrossSwitchPushNotification.Current.Token.Provider.ToString() != CoreRun.Get<string>("Notification_UID_Provider")))
                {
                    CoreLog.debug("CoreNotification_Center Firebase token changed");
                    CoreRun.Save<string>("Notification_UID_Hash", CrossSwitchPushNotification.Current.Token.Identifier);
                    CoreRun.Save<string>("Notification_UID_Provider", CrossSwitchPushNotification.Current.Token.Provider.ToString());
                    Task.Run(async () =>
                    {
                        CoreAPP_API.Sync_Mobile_Device();
                    });
                }
            }

            // These handlers only write to the log.
            CrossSwitchPushNotification.Current.OnNotificationAction += (s, p) =>
            {
                CoreLog.debug("CoreNotification_Center Action");
                if (!String.IsNullOrEmpty(p.Identifier))
                {
                    CoreLog.debug("ActionId: " + p.Identifier);
                    foreach (var pair in p.Data)
                    {
                        CoreLog.debug($"{pair.Key} : {pair.Value}");
                    }
                }
            };

            CrossSwitchPushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                CoreLog.debug("CoreNotification_Center Dismissed");
            };

            if (CrossSwitchPushNotification.Current.Token != null)
            {
                // With no stored sync time, the current UTC time is saved and no sync is started,
                // so the first re-registration check waits a full period.
                if (CorePreferences.ContainsKey("Notification_Last_Sync_DateTime"))
                {
                    CoreLog.debug("CoreNotification_Center getCreationTime " + CoreRun.Get<DateTime>("Notification_Last_Sync_DateTime").ToString());
                    // For example, a reported difference of 30 hours is at least 24 and leads to
                    // re-registration, while 5 does not; the stored time is not updated here.
                    if (CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("Notification_Last_Sync_DateTime"), CoreClockFormat.Clock_Format_UTC) >= Reregister_To_Service_After_Hours)
                    {
                        CoreLog.debug("CoreNotification_Center restart subscribe");
                        // A stored hash of "0" is treated as having no token, and the sync is
                        // skipped.
                        if (CoreRun.Get<string>("Notification_UID_Hash") != "0")
                        {
                            Task.Run(async () =>
                            {
                                CoreAPP_API.Sync_Mobile_Device();
                            });
                        }
                        else
                        {
                            CoreLog.debug("CoreNotification_Center no firebase instance");
                        }
                    }
                }
                else
                {
                    CoreRun.Save<DateTime>("Notification_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                }
            }

        }

        /// <summary>
        /// Called with a new push token; it stores identifier and provider and starts a device sync
        /// without comparing to the stored values.
        /// </summary>
        public static void Notification_Token_CoU(NotificationToken p)
        {
            try
            {
                // Makes sure CoreRun is constructed before its Save calls are used.
                if (!CoreRun.Started) { new CoreRun(); }
                CoreLog.debug("PushWELSATRA CoreNotification_Center Firebase new TOKEN REC: " + p.Identifier);
                CoreRun.Save<string>("Notification_UID_Hash", p.Identifier);
                CoreRun.Save<string>("Notification_UID_Provider", p.Provider.ToString());
                Task.Run(async () =>
                {
                    CoreAPP_API.Sync_Mobile_Device();
                });
            }
            catch (Exception exp)
            {
                // Exceptions are reported and not rethrown.
                CoreExceptionHandler.SentryException(exp);
            }
        }

        public static void Notification_Show(
            string Notification_Channel_ID,
            string Notification_Title,
            string Notification_Content,
            string Notification_Type,
            DateTime Notification_Show_DateTime,
            bool Notification_Vibrate,
            string Notification_Url)
        {
            // Any channel name other than "Advertise" or "Debug" falls back to the global channel;
            // for example, "Promo" is shown on the global channel.
            string Notification_Channel = MideLor.config.CorePushConfig.Notification_ID_Global;

            if (Notification_Channel_ID == "Advertise")
            {
                Notification_Channel = MideLor.config.CorePushConfig.Notification_ID_Advertise;
            }

            if (Notification_Channel_ID == "Debug")
            {
                Notification_Channel = MideLor.config.CorePushConfig.Notification_ID_DEBUG;
            }

            // The show time is passed as a local time.
            CoreNotification.Send(new NotificationWELSATRA
            {
                Channel_ID = Notification_Channel,
                Title = Notification_Title,
                Message = Notification_Content,
                Vibrate = Notification_Vibrate,
                Notify_DateTime_Local = Notification_Show_DateTime,
                Notification_Type = Notification_Type,
                Notification_Url = Notification_Url
            });

        }

        /// <summary>
        /// Clears every current topic subscription and subscribes again from preferences, so topics
        /// the user turned off are dropped.
        /// </summary>
        public static void Subscribe_Chose()
        {
            try
            {
                // Work only happens when the token's string form is not empty; an exception in
                // this block goes to the exception handler.
                if (CrossSwitchPushNotification.Current.Token.ToString() != "")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose");
                    var subscriptions = CrossSwitchPushNotification.Current.SubscribedTopics;
                    if (subscriptions.Count > 0)
                    {
                        for (int i = 0; i < subscriptions.Count; i++)
                        {
                            CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose subcription is " + subscriptions[i]);
                        }
                        // Removes all topics at once after logging them, so the subscriptions
                        // below start from none.
                        CrossSwitchPushNotification.Current.UnsubscribeAll();
                    }

                    // The else branches below only log, because UnsubscribeAll has already removed
                    // the topic.
                    if (CoreRun.Get<bool>("Notification_Show_General"))
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose subscript " + CorePushConfig.Notification_ID_Global);
                        CrossSwitchPushNotification.Current.Subscribe(CorePushConfig.Notification_ID_Global);
                    }
                    else
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose unsubscript " + CorePushConfig.Notification_ID_Global);
                    }

                    if (CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial"))
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose subscript " + CorePushConfig.Notification_ID_Advertise);
                        CrossSwitchPushNotification.Current.Subscribe(CorePushConfig.Notification_ID_Advertise);
                    }
                    else
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose unsubscript " + CorePushConfig.Notification_ID_Advertise);
                    }
                    // The debug topic depends only on the device's debug flag, not on a stored
                    // preference.
                    if (CoreRun.Debug_Device == true)
                    {
                        CoreLog.debug("PushWELSATRA CoreNotification_Center reSubscribeChose resubscript " + CorePushConfig.Notification_ID_DEBUG);
                        CrossSwitchPushNotification.Current.Subscribe(CorePushConfig.Notification_ID_DEBUG);
                    }

                    CoreLog.debug("PushWELSATRA CoreNotification_Center subscribeChose subcriptions count is now " + subscriptions.Count.ToString());

                    // Init reads this time to decide when to register the device again.
                    CoreRun.Save<DateTime>("Notification_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                }
            }
            catch (Exception exp)
            {
                CoreExceptionHandler.SentryMideLorException(exp);
            }
        }

        /// <summary>
        /// Joins the subscribed topics with a comma after each one; topics "A" and "B" give "A,B,",
        /// and no topics give an empty string.
        /// </summary>
        public static string Notification_Channel_Read()
        {
            string SubScribe = "";
            var subscriptions = CrossSwitchPushNotification.Current.SubscribedTopics;
            if (subscriptions.Count > 0)
            {
                for (int i = 0; i < subscriptions.Count; i++)
                {
                    SubScribe += subscriptions[i] + ",";
                }
            }
            return SubScribe;
        }

    }
}
