/*
 * Configures in-app purchase of ad removal per platform: an allowed flag, the known product ids
 * and a preferred id.
 */
using System.Collections.Generic;

namespace MideLor.config {
	public class CoreBillingConfig {
		public static bool Billing_Android_Allowed = true;
		public static List<string> No_Ads_Billing_ID_Android_List = new List<string> { "noads1" };
		private static string no_Ads_Billing_ID_Android_Preferred = null;
		/// <summary>
		/// Returns the explicitly set id, otherwise the first list entry; with no preferred id and
		/// an empty list the read throws, and setting null restores the fallback.
		/// </summary>
		public static string No_Ads_Billing_ID_Android_Preferred {
			get {
				if (no_Ads_Billing_ID_Android_Preferred != null)
					return no_Ads_Billing_ID_Android_Preferred;

				return No_Ads_Billing_ID_Android_List[0];
			}
			set {
				no_Ads_Billing_ID_Android_Preferred = value;
			}
		}

		public static bool Billing_IOS_Allowed = true;
		public static List<string> No_Ads_Billing_ID_iOS_List = new List<string> { "noads1" };
		private static string no_Ads_Billing_ID_iOS_Preferred = null;
		public static string No_Ads_Billing_ID_iOS_Preferred {
			get {
				if (no_Ads_Billing_ID_iOS_Preferred != null)
					return no_Ads_Billing_ID_iOS_Preferred;

				return No_Ads_Billing_ID_iOS_List[0];
			}
			set {
				no_Ads_Billing_ID_iOS_Preferred = value;
			}
		}
	}
}
