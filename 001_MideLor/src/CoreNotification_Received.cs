/*
 * Turns an incoming push message into a local notification or a device action. Received pulls
 * title, message and payload out of the message's "data" JSON and passes them to Delegate.
 * Delegate runs an ordered chain of filters that each can clear Dopass: a missing action, a
 * blocked app version, the "MDA" and "SUC" service actions, user preferences, language and version
 * checks. A message that passes all of them with an allowed action is shown through
 * CoreNotification.Send.
 */
using MideLor.debug;
using MideLor.interfaces;
using MideLor.push;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace MideLor
{
    public class CoreNotification_Received
    {
        /// <summary>
        /// Returns false when there is no "data" entry or when parsing throws, for example on a
        /// missing "title", "message" or "payload" key.
        /// </summary>
        public static bool Received(SwitchPushNotificationDataEventArgs p)
        {
            bool return_status = false;

            CoreLog.debugJSON("PushWELSATRA CoreNotification_Received", p);
            
            if (p.Data.ContainsKey("data"))
            {
                try
                {
                    // Makes sure CoreRun exists before the settings it holds are read in Delegate.
                    if (!CoreRun.Started) { new CoreRun(); }
                    CoreLog.debugJSON("PushWELSATRA CoreNotification_Received Data", p.Data);
                    // The "data" value is expected to be a JSON string holding "title", "message"
                    // and "payload" keys.
                    Dictionary<string, object> Notification_Intent_Data = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(p.Data["data"].ToString());
                    var payload = CoreCoding.Convert<Dictionary<string, object>>(Notification_Intent_Data["payload"]);

                    return_status = Delegate(new Dictionary<string, object>() {
                        {"Notification_Title", Notification_Intent_Data["title"].ToString() },
                        { "Notification_Content", Notification_Intent_Data["message"].ToString() },
                        {"Notification_Payload", payload }
                    });

                }
                catch (Exception exp)
                {
                    CoreExceptionHandler.SentryException(exp);
                }
            }
            return return_status;
        }

        /// <summary>
        /// Returns false once a message is shown or handled; true is returned only for a non-empty
        /// action that passes every filter but is not in Notification_Allowed.
        /// </summary>
        public static bool Delegate(
            Dictionary<string, object> Notification_Intent_Data)
        {
            CoreLog.debug("PushWELSATRA CoreNotification_Received start");

            // Only these action values reach the display step at the end; "MDA" and "SUC" are
            // handled earlier and never get there.
            List<string> Notification_Allowed = new List<string>() { "", "MDA", "Advertise", "Notification_Lang", "Notification_Version", "Notify_Just_Show", "SUC" };
            bool Dopass = true;
            string Notification_Title = "";
            string Notification_Content = "";
            string Notification_Lang = "";
            string Notification_Link = "";
            string Notification_Version = "";
            string My_App_Version = "";
            // Lowercased system name followed by app version, for example "android" and 12 giving
            // "android12"; the "ANA" list and "Notification_Version" action are compared against
            // this exact string.
            My_App_Version = MideLor.config.CoreConfig.Operation_System_String.ToLower() + MideLor.config.CoreConfig.APP_Version.ToString();

            Dictionary<string, object> Notification_Payload = new Dictionary<string, object>();
            string Notification_Action = "";

            if (Notification_Intent_Data.ContainsKey("Notification_Title"))
            {
                Notification_Title = Notification_Intent_Data["Notification_Title"].ToString();
            }
            if (Notification_Intent_Data.ContainsKey("Notification_Content"))
            {
                Notification_Content = Notification_Intent_Data["Notification_Content"].ToString();
            }
            if (Notification_Intent_Data.ContainsKey("Notification_Payload"))
            {
                // The payload must already be a Dictionary<string, object>, which Received
                // provides through CoreCoding.Convert.
                Notification_Payload = (Dictionary<string, object>)Notification_Intent_Data["Notification_Payload"];

                if (Notification_Payload.ContainsKey("Action"))
                {
                    Notification_Action = Notification_Payload["Action"].ToString();
                }

                if (Notification_Payload.ContainsKey("Lang"))
                {
                    // Uppercased so that "en" in the payload matches a selected language of "EN".
                    Notification_Lang = Notification_Payload["Lang"].ToString().ToUpper();
                }

                if (Notification_Payload.ContainsKey("Link"))
                {
                    Notification_Link = Notification_Payload["Link"].ToString();
                }

                if (Notification_Payload.ContainsKey("Version"))
                {
                    Notification_Version = Notification_Payload["Version"].ToString();
                }
            }

            // An empty action stops all later steps, so nothing is shown.
            if (string.IsNullOrWhiteSpace(Notification_Action))
            {
                CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase Notification_Action empty");
                Dopass = false;
            }

            if (Dopass)
            {
                // "ANA" is read as a JSON array of app version strings; a match with this app
                // blocks the message.
                if (Notification_Payload.ContainsKey("ANA"))
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase AppVersion " + My_App_Version);
                    JArray myJArray = ((JArray)Notification_Payload["ANA"]);
                    CoreLog.debugJSON("PushWELSATRA CoreNotification_Received Firebase APP_Not_Allowed serial", CoreCoding.SerializeToJson(myJArray));
                    foreach (JToken token in myJArray)
                    {
                        string item = (string)token;
                        CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase APP_Not_Allowed item " + item.ToString());
                        if (item.ToString() == My_App_Version)
                        {
                            CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase APP_Not_Allowed found it");
                            Dopass = false;
                        }
                    }
                }
            }

            if (Dopass)
            {
                // A service message: the device answers instead of showing anything.
                if (Notification_Action == "MDA")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase MDA");
                    Dopass = false;
                    CoreAPP_API.Answer_Alive_Mobile_Device();
                }
            }

            if (Dopass)
            {
                // A service message that starts a user data sync and shows nothing.
                if (Notification_Action == "SUC")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase SUC");
                    Dopass = false;
                    DependencyService.Get<IUser_Manager>().Sync_User_Data(true);
                }
            }

            if (Dopass)
            {
                // When the preference is missing, messages are allowed by default.
                if (CorePreferences.ContainsKey("Notification_Show_General"))
                {
                    if (CoreRun.Get<bool>("Notification_Show_General") == false)
                    {
                        Dopass = false;
                    }
                }
            }

            if (Dopass)
            {
                // Both the commercial permission and the language check apply only when the
                // commercial preference key exists.
                if (Notification_Action == "Advertise")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase Advertise");
                    if (CorePreferences.ContainsKey("Mobile_Device_Allowed_Commercial"))
                    {
                        if (CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial") == false)
                        {
                            Dopass = false;
                        }
                        // An advertisement in another language than the selected one is not shown.
                        if (CoreRun.Get<string>("Language_Selected").ToUpper() != Notification_Lang)
                        {
                            Dopass = false;
                        }
                    }
                }
            }

            if (Dopass)
            {
                if (Notification_Action == "Notification_Lang")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase Notification_Lang");
                    if (CoreRun.Get<string>("Language_Selected").ToUpper() != Notification_Lang)
                    {
                        Dopass = false;
                    }
                }
            }

            if (Dopass)
            {
                // Shown only to the app version named in the payload.
                if (Notification_Action == "Notification_Version")
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase Notification_Version");
                    if (My_App_Version != Notification_Version)
                    {
                        Dopass = false;
                    }
                }
            }

            if (Dopass)
            {
                if (Notification_Allowed.Contains(Notification_Action))
                {
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase title: " + Notification_Title);
                    CoreLog.debug("PushWELSATRA CoreNotification_Received Firebase message: " + Notification_Content);

                    // Every allowed action other than "Advertise" is shown on the global channel.
                    string Notification_Channel = MideLor.config.CorePushConfig.Notification_ID_Global;
                    string Notification_Channel_Name = MideLor.config.CorePushConfig.Notification_Name_Global;

                    if (Notification_Action == "Advertise")
                    {
                        Notification_Channel = MideLor.config.CorePushConfig.Notification_ID_Advertise;
                        Notification_Channel_Name = MideLor.config.CorePushConfig.Notification_Name_Advertise;
                    }

                    CoreLog.debug("PushWELSATRA CoreNotification_Received Show_Notification");
                    // Records a stats entry before the notification is sent.
                    CoreRun.Call_Stats("New_App_Notification");
                    CoreNotification.Send(new viewmodel.NotificationWELSATRA()
                    {
                        Channel_ID = Notification_Channel,
                        Color = config.CorePushConfig.Notification_Color,
                        Icon = config.CorePushConfig.Notification_Icon,
                        Title = Notification_Title,
                        Message = Notification_Content,
                        Vibrate = CoreRun.Get<bool>("Notification_Vibrate"),
                        Notification_Type = Notification_Action,
                        Notification_Url = Notification_Link
                    });
                    // Cleared after showing, so a displayed message returns false.
                    Dopass = false;
                }
            }
            return Dopass;
        }
    }
}
