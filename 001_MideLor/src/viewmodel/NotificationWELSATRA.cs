using System;

namespace MideLor.viewmodel
{
    /// <summary>
    /// One local notification to schedule through CoreNotification.Send.
    /// </summary>
    public class NotificationWELSATRA
    {
        public string Channel_ID { get; set; }

        /// <summary>
        /// ARGB colour for accent and LED (Android).
        /// </summary>
        public int Color { get; set; }

        /// <summary>
        /// Android drawable name of the small icon.
        /// </summary>
        public string Icon { get; set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public bool Vibrate { get; set; }

        /// <summary>
        /// Local time to show the notification. A notification created without a time is shown
        /// at once.
        /// </summary>
        public DateTime Notify_DateTime_Local { get; set; } = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_Local);

        /// <summary>
        /// Same value as Notify_DateTime_Local: CoreNotification reads this name, the callers set
        /// the other one.
        /// </summary>
        public DateTime SendTime
        {
            get { return Notify_DateTime_Local; }
            set { Notify_DateTime_Local = value; }
        }

        /// <summary>
        /// Type of the notification, e.g. "Child_Birthday"; rows of one type are cancelled and
        /// resynced together.
        /// </summary>
        public string Notification_Type { get; set; }

        /// <summary>
        /// Link opened on tap: http(s) in the browser, anything else as a menu key.
        /// </summary>
        public string Notification_Url { get; set; }

        /// <summary>
        /// Key of the object the notification belongs to, e.g. a child ID.
        /// </summary>
        public string Notification_Key { get; set; }

        /// <summary>
        /// Interval code of a repeated reminder, e.g. "2W".
        /// </summary>
        public string Notification_Interval { get; set; }
    }
}
