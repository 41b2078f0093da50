/*
 * Handles a press on a push notification action. Every intent extra is copied into a dictionary as
 * a string and passed to SwitchPushNotificationManager.RegisterAction with an empty identifier and
 * the Default category. The notification named by the extras' id and tag is then cancelled.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using MideLor.push;

namespace MideLor
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class PushNotificationActionReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var extraData = new Dictionary<string, object>();
            Android.OS.Bundle contentForIntent = intent.Extras;
            if (contentForIntent != null && !contentForIntent.IsEmpty)
            {
                foreach (var key in contentForIntent.KeySet())
                {
                    // Each value is stringified through interpolation, so the manager only ever
                    // receives strings.
                    extraData.Add(key, $"{contentForIntent.Get(key)}");
                }
            }
            SwitchPushNotificationManager.RegisterAction(extraData, "", NotificationCategoryType.Default);


            // Clear notification after press event
            var notificationManager = context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            // Without an id extra the default -1 is returned and nothing is cancelled.
            var notificationId = contentForIntent.GetInt("action_notification_id", -1);
            if (notificationId == -1)
                return;
            // A missing tag defaults to an empty string, so the tag-and-id overload of Cancel is
            // used.
            var notificationTag = contentForIntent.GetString("action_notification_tag", string.Empty);
            if (notificationTag == null)
                notificationManager.Cancel(notificationId);
            else
                notificationManager.Cancel(notificationTag, notificationId);


        }
    }
}
