/*
 * Registers the app's notification channels at startup. Start_Android creates a global channel and
 * an advertising channel, plus a debug channel on debug devices, and brackets the work with a
 * performance tracking start and stop. Create_Channel builds each channel with high importance,
 * lights, vibration, a badge and public lock screen visibility, then hands it to the system
 * NotificationManager.
 */
using System;
using Android.App;
using Android.OS;
using MideLor.config;
using Xamarin.Forms;
using Application = Android.App.Application;
using MideLor.debug;

namespace MideLor
{
    public class CorePushStart
    {
        /// <summary>
        /// Create Notification_Channel_ID  for Android 8 before you use PushNotification
        /// /!\ You could not change the notification once the Channel_ID is created <\!>
        /// The global notification is mandatory to work.
        /// </summary>
        public static void Start_Android()
        {
            try
            {

                CorePerformance.Track("PushWELSATRA CorePushStart Start_Android Channel", true);

                // Only Android 26 has Notification
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    Create_Channel(CorePushConfig.Notification_ID_Global, CorePushConfig.Notification_Name_Global);
                    Create_Channel(CorePushConfig.Notification_ID_Advertise, CorePushConfig.Notification_Name_Advertise);
                    if (CoreRun.Debug_Device)
                    { Create_Channel(CorePushConfig.Notification_ID_DEBUG, CorePushConfig.Notification_Name_Debug); }
                }

                CorePerformance.Track("PushWELSATRA CorePushStart Start_Android Channel", false);
            }

            catch (Exception e)
            {
                // Any failure is reported instead of thrown, so app start continues; in that case
                // the closing Track call is not reached.
                CoreExceptionHandler.SentryException(e, true);
            }
        }

        public static void Create_Channel(string Channel_ID, string Channel_Name)
        {
            var notificationChannel = new NotificationChannel(Channel_ID, Channel_Name, Android.App.NotificationImportance.High);
            notificationChannel.EnableLights(true);
            notificationChannel.EnableVibration(true);
            notificationChannel.SetShowBadge(true);
            notificationChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;
            var notifManager = Application.Context.GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager;
            notifManager.CreateNotificationChannel(notificationChannel);
        }
    }
}
