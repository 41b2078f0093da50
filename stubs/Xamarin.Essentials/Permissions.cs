// Stand-in for the Xamarin.Essentials package: Permissions. The host "phone" grants every
// permission, so checks and requests answer Granted and no rationale is needed.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks the library's Disabled and Restricted values, so code that names either of them will
    /// not compile against this stub.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every permission reports Granted at once here, unlike the library, which asks the
            /// platform and can answer Denied or Unknown.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            public virtual bool ShouldShowRationale()
            {
                return false;
            }
        }

        public class Battery : BasePermission { }
        public class CalendarRead : BasePermission { }
        public class CalendarWrite : BasePermission { }
        public class Camera : BasePermission { }
        public class ContactsRead : BasePermission { }
        public class ContactsWrite : BasePermission { }
        public class Flashlight : BasePermission { }
        public class LaunchApp : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class Maps : BasePermission { }
        public class Media : BasePermission { }
        public class Microphone : BasePermission { }
        public class NetworkState : BasePermission { }
        public class Phone : BasePermission { }
        public class Photos : BasePermission { }
        public class Reminders : BasePermission { }
        public class Sensors : BasePermission { }
        public class Sms : BasePermission { }
        public class Speech : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class Vibrate : BasePermission { }
    }
}
