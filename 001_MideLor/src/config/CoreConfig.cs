using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using MideLor.debug;

namespace MideLor.config {
	/// <summary>
	/// Master configuration of the core. The app overwrites it once at start
	/// (Config.OverwriteMaster); the values here are the core defaults.
	/// </summary>
	public class CoreConfig {
		public static bool Config_Is_Overwriten = false;

		public static CoreDevice Operation_System { get; set; } = CoreDevice.Missing;

		/// <summary>
		/// "Android" or "iOS", as the server and the version filters of the push expect it.
		/// </summary>
		public static string Operation_System_String {
			get {
				return Operation_System == CoreDevice.iOS ? "iOS" : "Android";
			}
		}

		public static int APP_Version = 0;
		public static int App_ID = 0;
		public static string Project = "";
		public static string App_Icon = "";

		public static string API_URL = "";
		public static string API_URL_Hash = "";

		public static string Sentry_DSN = "";
		public static string Release_App_Hash = "";
		public static string Release_URL = "";
		public static string MideLor_Error_Version = "1";

		public static string Play_Store_Name = "";
		public static string APP_Store_Name = "";
		public static string APP_Website_Download_Url = "";
		public static string Facebook_ID = "";
		public static string Facebook_Page_Url = "";
		public static string Project_Url = "";
		public static string Project_Contact_Mail = "";
		public static string Project_Impress_Url = "";

		/// <summary>
		/// Read by the static initialiser of CoreRun, so it needs a value before any overwrite.
		/// </summary>
		public static string Language_Fallback = "en";
		public static Dictionary<string, string> Language_Possible = new Dictionary<string, string>() { { "en", "English" } };

		public static Assembly Project_Assembly;
		public static Lazy<ResourceManager> ResourceManagerProject;

		public static int Cache_Version_Now = 1;
		public static Dictionary<string, object> App_Cache_Default = new Dictionary<string, object>();

		/// <summary>
		/// Defaults of the core keys. Keys probed with CorePreferences.ContainsKey (Cache_Version,
		/// App_Version_Now, First_Start_DateTime, Start_App, Call_Install, Ads_Allowed_Show) stay
		/// out, because a value equal to its default is not written.
		/// </summary>
		public static Dictionary<string, object> Core_Cache_Default = new Dictionary<string, object>() {
			{ "Admob_Is_Active", true },
			{ "InternalAds_Is_Active", true },
			{ "Banner_Admob_Allowed", true },
			{ "Banner_InternalAds_Allowed", true },
			{ "Interstitial_Admob_Allowed", true },
			{ "Interstitial_InternalAds_Allowed", true },
			{ "Banner_Service_Prio", "InternalAds" },
			{ "Interstitial_Service_Prio", "Admob" },
		};

		/// <summary>
		/// Interval codes a reminder may be set before its date (translation keys
		/// Notification_Interval_Before_&lt;code&gt;).
		/// </summary>
		public static List<string> Notification_Interval_Before_List = new List<string>() { "Today", "1D", "2D", "3D", "1W", "2W", "1M" };

		/// <summary>
		/// Master Config Debug Device for quick Switches
		/// </summary>
		public static void CheckMaster() {
			CoreLog.Debug_Log_Active = true;
		}
	}
}
