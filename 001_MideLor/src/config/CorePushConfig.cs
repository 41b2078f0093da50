/*
 * Defines push notification settings: version numbers, per-platform notification ids built from
 * the project name, fixed display names, icon and color defaults, and lists of notification types
 * that start empty.
 */
using System.Collections.Generic;

using static MideLor.config.CoreConfig;

namespace MideLor.config {
	public static class CorePushConfig {
        public static readonly int Channel_Version_Now = 2;
        public static readonly int Core_Notification_List_Version_Now = 6;
		/// <summary>
		/// Unlike the two versions above, this one is assignable.
		/// </summary>
		public static int App_Notification_List_Version_Now = 1;

		/// <summary>
		/// Computed on each read from Project and Operation_System, so Project Demo gives
		/// Demo_GLOBAL_IOS on iOS and Demo_GLOBAL_DROID on any other system; the two ids below
		/// follow the same rule.
		/// </summary>
		public static string Notification_ID_Global {
			get {
				if (Operation_System == CoreDevice.iOS)
					return Project + "_GLOBAL_IOS";
				return Project + "_GLOBAL_DROID";
			}
		}

		public static readonly string Notification_Name_Global = "Global";

		public static string Notification_ID_Advertise {
			get {
				if (Operation_System == CoreDevice.iOS)
					return Project + "_ADVERTISE_IOS";
				return Project + "_ADVERTISE_DROID";
			}
		}

		public static readonly string Notification_Name_Advertise = "Ads";

		public static string Notification_ID_DEBUG {
			get {
				if (Operation_System == CoreDevice.iOS)
					return Project + "_DEBUG_IOS";
				return Project + "_DEBUG_DROID";
			}
		}

		public static readonly string Notification_Name_Debug = "Debug";

		public static string Notification_Icon = "notification_icon";
		public static int Notification_Color = 0;
		public static int Notification_LED_Color = 0;

		public static List<string> Notification_Type_Possible_List = new List<string>();
		public static List<string> Notification_Type_Prefilled_List = new List<string>();
		public static List<string> Notification_Type_With_Interval_List = new List<string>();
    }
}
