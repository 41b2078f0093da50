/*
 * Sets user-account options: a sync version, registration and sign-in button flags, a terms URL,
 * and the cache keys and tables allowed to sync.
 */
using System;
using System.Collections.Generic;

namespace MideLor.config {
	public class CoreUserConfig {
		public static readonly int User_Sync_Version_Now = 4;

		public static bool User_Can_Register = true;
		public static string User_Condition_Url = "";

		public static bool User_Newsletter_Show = false;

		public static bool User_Facebook_Show = false;
		public static bool User_Google_Show = false;
		public static bool User_Apple_Show = false;

        public static Dictionary<string, Type> User_App_Cache_Sync_Possible = new Dictionary<string, Type>() {
        };
        /// <summary>
        /// Pairs each system cache key with the type of its stored value; this map is internal,
        /// while the app map above is public and starts empty.
        /// </summary>
        internal static Dictionary<string, Type> User_System_App_Cache_Sync_Possible = new Dictionary<string, Type>() {
            { "Login_Cache_User_Login", typeof(String) },
            { "Login_Cache_User_Mail", typeof(String) },
            { "Login_Cache_User_Picture_Path_Local", typeof(String) },
        };

        public static List<string> Table_List_Sync_Possible = new List<string>() {
		};
	}
}
