// Stand-in for the Plugin.LocalNotification package (v10 API shape): the notification center of
// the host "phone". Shown requests wait in the pending list (id -> request) until the host taps one
// (Host_Tap, the device's "notify N"), which raises NotificationActionTapped on the main thread and
// moves it to the delivered list; Cancel removes them. As on a phone, the pending list outlives a
// restart of the app: it is kept in Notifications_Pending.json in the app data folder.
using Plugin.LocalNotification.EventArgs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.LocalNotification
{
    public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

    public static class LocalNotificationCenter
    {
        /// <summary>The intent extra that carries the id of a tapped notification.</summary>
        public const string Host_Intent_Extra_Notification_Id = "Plugin.LocalNotification.NotificationId";

        public static NotificationService Current { get; } = new NotificationService();

        /// <summary>
        /// Host hook: the user taps the shown notification with this id. Returns false when no
        /// notification with that id is pending or delivered.
        /// </summary>
        public static bool Host_Tap(int notificationId)
        {
            return Current.Tap(notificationId);
        }

        /// <summary>
        /// Called from the activity's OnNewIntent: when the intent comes from a notification tap
        /// (its int extra Host_Intent_Extra_Notification_Id names a shown notification), raises the
        /// tap. Returns whether it did.
        /// </summary>
        public static bool NotifyNotificationTapped(object intent)
        {
            if (intent == null)
            {
                return false;
            }
            int id;
            try
            {
                dynamic android_intent = intent;
                if (!(bool)android_intent.HasExtra(Host_Intent_Extra_Notification_Id))
                {
                    return false;
                }
                id = (int)android_intent.GetIntExtra(Host_Intent_Extra_Notification_Id, -1);
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                // Not an intent that can carry extras.
                return false;
            }
            return Current.Tap(id);
        }
    }

    public class NotificationService
    {
        private readonly object gate = new object();
        private Dictionary<int, NotificationRequest> pending_list;
        private string pending_path;
        private readonly Dictionary<int, NotificationRequest> delivered = new Dictionary<int, NotificationRequest>();

        /// <summary>One kept notification in Notifications_Pending.json.</summary>
        private class Kept_Request
        {
            public int NotificationId { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string ReturningData { get; set; }
            public DateTime? NotifyTime { get; set; }
        }

        /// <summary>The pending list of the current data folder, read from its file on first use (call under gate).</summary>
        private Dictionary<int, NotificationRequest> pending
        {
            get
            {
                string path = Path.Combine(FileSystem.AppDataDirectory, "Notifications_Pending.json");
                if (pending_list == null || pending_path != path)
                {
                    pending_list = new Dictionary<int, NotificationRequest>();
                    pending_path = path;
                    if (File.Exists(path))
                    {
                        foreach (Kept_Request kept in JsonSerializer.Deserialize<List<Kept_Request>>(File.ReadAllText(path)) ?? new List<Kept_Request>())
                        {
                            pending_list[kept.NotificationId] = new NotificationRequest
                            {
                                NotificationId = kept.NotificationId,
                                Title = kept.Title,
                                Description = kept.Description,
                                ReturningData = kept.ReturningData,
                                Schedule = new NotificationRequestSchedule { NotifyTime = kept.NotifyTime }
                            };
                        }
                    }
                }
                return pending_list;
            }
        }

        /// <summary>Writes the pending list to its file (call under gate).</summary>
        private void Save_Pending()
        {
            List<Kept_Request> kept = pending.Values.Select(r => new Kept_Request { NotificationId = r.NotificationId, Title = r.Title, Description = r.Description, ReturningData = r.ReturningData, NotifyTime = r.Schedule?.NotifyTime }).ToList();
            File.WriteAllText(pending_path, JsonSerializer.Serialize(kept));
        }

        public event NotificationActionTappedEventHandler NotificationActionTapped;

        /// <summary>The host shows notifications; the user has not turned them off.</summary>
        public Task<bool> AreNotificationsEnabled()
        {
            return Task.FromResult(true);
        }

        public Task<bool> RequestNotificationPermission()
        {
            return Task.FromResult(true);
        }

        /// <summary>Adds the request to the pending list, replacing one with the same id.</summary>
        public Task<bool> Show(NotificationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            lock (gate)
            {
                delivered.Remove(request.NotificationId);
                pending[request.NotificationId] = request;
                Save_Pending();
            }
            return Task.FromResult(true);
        }

        /// <summary>Removes these ids from the pending and delivered lists.</summary>
        public bool Cancel(params int[] notificationIdList)
        {
            if (notificationIdList == null)
            {
                return false;
            }
            lock (gate)
            {
                foreach (int id in notificationIdList)
                {
                    pending.Remove(id);
                    delivered.Remove(id);
                }
                Save_Pending();
            }
            return true;
        }

        public bool CancelAll()
        {
            lock (gate)
            {
                pending.Clear();
                delivered.Clear();
                Save_Pending();
            }
            return true;
        }

        /// <summary>Pending requests ordered by due time.</summary>
        public Task<IList<NotificationRequest>> GetPendingNotificationList()
        {
            lock (gate)
            {
                IList<NotificationRequest> list = pending.Values.OrderBy(r => r.Schedule?.NotifyTime ?? DateTime.MinValue).ThenBy(r => r.NotificationId).ToList();
                return Task.FromResult(list);
            }
        }

        public Task<IList<NotificationRequest>> GetDeliveredNotificationList()
        {
            lock (gate)
            {
                IList<NotificationRequest> list = delivered.Values.OrderBy(r => r.NotificationId).ToList();
                return Task.FromResult(list);
            }
        }

        internal bool Tap(int notificationId)
        {
            NotificationRequest request;
            lock (gate)
            {
                if (pending.TryGetValue(notificationId, out request))
                {
                    pending.Remove(notificationId);
                    delivered[notificationId] = request;
                    Save_Pending();
                }
                else if (!delivered.TryGetValue(notificationId, out request))
                {
                    return false;
                }
            }
            NotificationActionEventArgs args = new NotificationActionEventArgs { Request = request };
            MainThread.BeginInvokeOnMainThread(() => NotificationActionTapped?.Invoke(args));
            return true;
        }
    }
}
