/*
 * Handles a tap on a local notification by reading a link from its JSON returning data, then
 * opening a web link outside the app or an in-app route through CoreMenu.
 */
using MideLor.debug;
using Plugin.LocalNotification.EventArgs;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace MideLor
{
    public class CoreNotification_Open
    {
        /// <summary>
        /// Returns true only when the notification carries no returning data, and false after any
        /// attempt to read it.
        /// </summary>
        public static bool Delegate(NotificationEventArgs e)
        {
            CoreLog.debugJSON("PushWELSATRA CoreNotification_Open Delegate start", e);

            Dictionary<string, string> Notification_Intent_Data = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(e.Request.ReturningData))
            {
                return true;
            }

            // Data that is not a valid JSON object leaves the dictionary empty, so no link is
            // followed.
            if (CoreCoding.IsValidJson<Dictionary<string, object>>(e.Request.ReturningData))
            {
                Notification_Intent_Data = CoreCoding.DeserializeFromJson<Dictionary<string, string>>(e.Request.ReturningData);
            }

            if (Notification_Intent_Data.ContainsKey("Link"))
            {
                // The "http" prefix also matches "https"; any other value is treated as an in-app
                // route.
                if (Notification_Intent_Data["Link"].StartsWith("http"))
                {
                    Launcher.OpenAsync(Notification_Intent_Data["Link"]);
                }
                else
                {
                    CoreMenu.Navigate_To(Notification_Intent_Data["Link"], true);
                }

            }

            return false;
        }
    }
}
