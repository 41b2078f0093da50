/*
 * Enums for push notification provider, priority, action and category kinds, and for the ways
 * switching push on or off can fail. The interfaces namespace part declares the delegate
 * signatures for switch responses, errors, data and tokens.
 */
using MideLor.helper;
using MideLor.push;
using System;
using Xamarin.Forms;

namespace MideLor.push
{
    public enum SwitchPushNotificationErrorType
    {
        Unknown,
        PermissionDenied,
        RegistrationFailed,
        UnregistrationFailed
    }

    public enum NotificationProvider
    {
        None,
        Firebase
    }

    public enum NotificationPriority
    {
        /// <summary>
        /// Max is 0 and Min is 4, so a smaller number means a higher priority.
        /// </summary>
        Max,
        High,
        Default,
        Low,
        Min
    }

    public enum NotificationActionType
    {
        Default,
        AuthenticationRequired,
        Foreground,
        Destructive
    }

    public enum NotificationCategoryType
    {
        Default,
        Custom,
        Dismiss
    }
}

namespace MideLor.interfaces
{
    public delegate void SwitchPushNotificationResponseEventHandler(Object source, SwitchPushNotificationResponseEventArgs e);

    public delegate void SwitchPushNotificationErrorEventHandler(Object source, SwitchPushNotificationErrorEventArgs e);

    public delegate void SwitchPushNotificationDataEventHandler(Object source, SwitchPushNotificationDataEventArgs e);

    /// <summary>
    /// Unlike the other three delegates, this one passes the NotificationToken itself as its
    /// argument.
    /// </summary>
    public delegate void SwitchPushNotificationTokenEventHandler(object source, NotificationToken e);
}
