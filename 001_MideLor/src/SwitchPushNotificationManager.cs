// Stand-in for the remote push service (Firebase Cloud Messaging behind the push plugin): push
// services are not rebuilt here. The device keeps one token and its topic list in the settings,
// and a message "arrives" when the host calls Deliver (the device's `push key=value` command).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using MideLor.debug;
using MideLor.interfaces;
using MideLor.push;

namespace MideLor
{
    /// <summary>
    /// Push manager behind CrossSwitchPushNotification.Current. The events keep their handlers in
    /// static fields, so the static entry points (Deliver, ProcessIntent, RegisterAction,
    /// RegisterDelete) reach the handlers attached through the instance.
    /// </summary>
    public class SwitchPushNotificationManager : ISwitchPushNotification
    {
        /// <summary>
        /// Extra keys a notification action intent carries.
        /// </summary>
        public const string Action_Identifier_Key = "action_identifier";

        const string Token_Cache_Key = "Push_Service_Token";
        const string Topics_Cache_Key = "Push_Service_Topics";

        static readonly object Topics_Lock = new object();
        static SwitchPushNotificationManager Instance;

        static SwitchPushNotificationTokenEventHandler onTokenRefresh;
        static SwitchPushNotificationDataEventHandler onNotificationReceived;
        static SwitchPushNotificationResponseEventHandler onNotificationAction;
        static SwitchPushNotificationResponseEventHandler onNotificationDeleted;

        /// <summary>
        /// An action that arrived by intent before any handler was attached; it is handed to the
        /// first handler of OnNotificationAction.
        /// </summary>
        static SwitchPushNotificationResponseEventArgs Delayed_Action;

        NotificationToken token;

        public SwitchPushNotificationManager()
        {
            CoreLog.debug("SwitchPushNotificationManager start with " + CrossSwitchPushNotification.Used_Provider.ToString(), false);
            Instance = this;

            try
            {
                // Without a provider (no Google services) the device gets no token.
                if (CrossSwitchPushNotification.Used_Provider != NotificationProvider.None)
                {
                    string Token_Identifier = CoreRun.Get<string>(Token_Cache_Key);
                    bool Token_New = Token_Identifier == "";
                    if (Token_New)
                    {
                        // The service issues one token per install; it stays until the app data is wiped.
                        Token_Identifier = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
                        CoreRun.Save<string>(Token_Cache_Key, Token_Identifier);
                    }
                    token = new NotificationToken(Token_Identifier, CrossSwitchPushNotification.Used_Provider);
                    if (Token_New)
                    {
                        onTokenRefresh?.Invoke(this, token);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        public NotificationToken Token
        {
            get { return token; }
        }

        public IList<string> SubscribedTopics
        {
            get
            {
                lock (Topics_Lock)
                {
                    return Read_Topics();
                }
            }
        }

        public void Subscribe(string topic)
        {
            CoreLog.debug("SwitchPushNotificationManager Subscribe " + topic, false);
            // Topics need a registered device, as with the real service.
            if (token == null || string.IsNullOrWhiteSpace(topic))
            {
                return;
            }
            lock (Topics_Lock)
            {
                List<string> Topics = Read_Topics();
                if (!Topics.Contains(topic))
                {
                    Topics.Add(topic);
                    CoreRun.Save<string>(Topics_Cache_Key, string.Join(",", Topics));
                }
            }
        }

        public void UnsubscribeAll()
        {
            CoreLog.debug("SwitchPushNotificationManager UnsubscribeAll", false);
            lock (Topics_Lock)
            {
                CoreRun.Save<string>(Topics_Cache_Key, "");
            }
        }

        private static List<string> Read_Topics()
        {
            return CoreRun.Get<string>(Topics_Cache_Key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public event SwitchPushNotificationTokenEventHandler OnTokenRefresh
        {
            add { onTokenRefresh += value; }
            remove { onTokenRefresh -= value; }
        }

        public event SwitchPushNotificationDataEventHandler OnNotificationReceived
        {
            add { onNotificationReceived += value; }
            remove { onNotificationReceived -= value; }
        }

        public event SwitchPushNotificationResponseEventHandler OnNotificationAction
        {
            add
            {
                onNotificationAction += value;
                SwitchPushNotificationResponseEventArgs Waiting = Delayed_Action;
                Delayed_Action = null;
                if (Waiting != null)
                {
                    value?.Invoke(this, Waiting);
                }
            }
            remove { onNotificationAction -= value; }
        }

        public event SwitchPushNotificationResponseEventHandler OnNotificationDeleted
        {
            add { onNotificationDeleted += value; }
            remove { onNotificationDeleted -= value; }
        }

        /// <summary>
        /// A push message arrives with its data pairs (e.g. "data" = the JSON with title, message
        /// and payload). It goes to CoreNotification_Received and then to the OnNotificationReceived
        /// handlers. It runs on the caller's thread.
        /// </summary>
        public static void Deliver(IDictionary<string, object> data)
        {
            CoreLog.debugJSON("SwitchPushNotificationManager Deliver", data, false);
            try
            {
                SwitchPushNotificationDataEventArgs Message = new SwitchPushNotificationDataEventArgs(data ?? new Dictionary<string, object>());
                CoreNotification_Received.Received(Message);
                onNotificationReceived?.Invoke(Instance, Message);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Reads an intent the activity got. An intent from a push notification action carries
        /// the action identifier and the message data as extras; it is reported as an action.
        /// Other intents are left alone. With enableDelayedResponse the action is kept until the
        /// first OnNotificationAction handler is attached.
        /// </summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse)
        {
            Bundle Extras = intent?.Extras;
            if (Extras == null || Extras.IsEmpty)
            {
                return;
            }

            var Data = new Dictionary<string, object>();
            foreach (var key in Extras.KeySet())
            {
                Data[key] = $"{Extras.Get(key)}";
            }
            if (!Data.ContainsKey(Action_Identifier_Key))
            {
                return;
            }

            CoreLog.debug("SwitchPushNotificationManager ProcessIntent action " + Data[Action_Identifier_Key], false);
            if (onNotificationAction == null && enableDelayedResponse)
            {
                Delayed_Action = new SwitchPushNotificationResponseEventArgs(Data, $"{Data[Action_Identifier_Key]}", NotificationCategoryType.Default);
                return;
            }
            RegisterAction(Data, "", NotificationCategoryType.Default);
        }

        /// <summary>
        /// A notification action was tapped. The identifier is the data's action identifier, or
        /// result when the data has none.
        /// </summary>
        public static void RegisterAction(IDictionary<string, object> data, string result, NotificationCategoryType type)
        {
            string Identifier = data != null && data.ContainsKey(Action_Identifier_Key) ? $"{data[Action_Identifier_Key]}" : (result ?? "");
            CoreLog.debug("SwitchPushNotificationManager RegisterAction " + Identifier, false);
            onNotificationAction?.Invoke(Instance, new SwitchPushNotificationResponseEventArgs(data ?? new Dictionary<string, object>(), Identifier, type));
        }

        /// <summary>
        /// A push notification was dismissed.
        /// </summary>
        public static void RegisterDelete(IDictionary<string, object> data)
        {
            CoreLog.debug("SwitchPushNotificationManager RegisterDelete", false);
            onNotificationDeleted?.Invoke(Instance, new SwitchPushNotificationResponseEventArgs(data ?? new Dictionary<string, object>(), "", NotificationCategoryType.Dismiss));
        }
    }
}
