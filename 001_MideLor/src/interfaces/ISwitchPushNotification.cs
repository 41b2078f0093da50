using System.Collections.Generic;
using MideLor.push;

namespace MideLor.interfaces
{
    /// <summary>
    /// Remote push service as the core uses it: the device token, the topic subscriptions and
    /// the events for arriving messages, taps on notification actions and dismissed
    /// notifications.
    /// </summary>
    public interface ISwitchPushNotification
    {
        /// <summary>
        /// Null while the device has no token, for example without Google services.
        /// </summary>
        NotificationToken Token { get; }

        /// <summary>
        /// A copy of the topics at the time of reading; later subscribe calls do not change it.
        /// </summary>
        IList<string> SubscribedTopics { get; }

        void Subscribe(string topic);

        void UnsubscribeAll();

        event SwitchPushNotificationTokenEventHandler OnTokenRefresh;

        event SwitchPushNotificationDataEventHandler OnNotificationReceived;

        event SwitchPushNotificationResponseEventHandler OnNotificationAction;

        event SwitchPushNotificationResponseEventHandler OnNotificationDeleted;
    }
}
