/*
 * Copies every intent extra into a dictionary as a string and passes it to
 * SwitchPushNotificationManager.RegisterDelete. Missing or empty extras give an empty dictionary.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using MideLor;

namespace MideLor
{

    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class PushNotificationDeletedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var extraData = new Dictionary<string, object>();
            Bundle contentForIntent = intent.Extras;
            if (contentForIntent != null && !contentForIntent.IsEmpty)
            {
                foreach (var key in contentForIntent.KeySet())
                {
                    extraData.Add(key, $"{contentForIntent.Get(key)}");
                }
            }
            SwitchPushNotificationManager.RegisterDelete(extraData);
        }
    }
}
