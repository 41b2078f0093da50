// Stand-in for the Plugin.LocalNotification package (v10 API shape): the event data of a tapped
// notification.
namespace Plugin.LocalNotification.EventArgs
{
    public class NotificationEventArgs : System.EventArgs
    {
        public NotificationRequest Request { get; set; }
    }

    public class NotificationActionEventArgs : NotificationEventArgs
    {
    }
}
