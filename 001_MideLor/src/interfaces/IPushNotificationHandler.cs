/*
 * Callbacks for push events: an error string, the response of an opened notification, and the
 * key-value parameters of a received one.
 */
using MideLor.push;

namespace MideLor.interfaces
{
    public interface IPushNotificationHandler
    {
        void OnError(string error);

        void OnOpened(NotificationResponse response);

        void OnReceived(System.Collections.Generic.IDictionary<string, object> parameters);
    }
}
