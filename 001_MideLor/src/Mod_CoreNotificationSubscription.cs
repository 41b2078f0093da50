/*
 * Subscribes to core notifications, but only once Xamarin.Forms is initialized.
 */
using Xamarin.Forms;

namespace MideLor
{
    public static class Mod_CoreNotificationSubscription
    {
        public static void Subscript()
        {
            PlattformSubscript();
        }
        static void PlattformSubscript()
        {
            // If Forms is not initialized yet, the call does nothing and is not retried later.
            if (Forms.IsInitialized)
            {
                CoreNotification_Center.Subscribe_Chose();
            }
        }
    }
}
