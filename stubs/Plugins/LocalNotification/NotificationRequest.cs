// Stand-in for the Plugin.LocalNotification package (v10 API shape): the notification request and
// its schedule.
using Plugin.LocalNotification.AndroidOption;
using System;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
        public AndroidOptions Android { get; set; } = new AndroidOptions();
    }

    public class NotificationRequestSchedule
    {
        /// <summary>When the notification is due; null means now.</summary>
        public DateTime? NotifyTime { get; set; }
    }
}
