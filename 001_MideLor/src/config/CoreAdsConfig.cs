/*
 * Holds shared ad settings: a CSS string for ad web views, plus per-platform ad unit and placement
 * ids for banner, interstitial, text link and redirect formats. The ids start empty and are public
 * mutable statics that the app can assign.
 */
namespace MideLor.config {
	public static class CoreAdsConfig {
		/// <summary>
		/// The Ads_Div_Main classes center content: an absolutely positioned full-size table, a
		/// middle-aligned centered cell, and an inline-block that keeps its own text left-aligned.
		/// </summary>
		public static readonly string WebView_CSS = "a{color:#8ec013}li{color:#8ec013}img{border:0px;max-width:100%;display:block;height:auto;}iframe{width:100%!important;}li{color:black;padding:5px}.Ads_Div_Main6{position:absolute;display:table;width:100%;height:100%;}.Ads_Div_Main_Outer6{display:table-cell;vertical-align:middle;text-align:center;}.Ads_Div_Main_Inner6{display:inline-block;text-align:left;}";

		public static string Admob_Banner_AdUnitId_Android = "";
		public static string Admob_Interstitial_AdUnitId_Android = "";

		public static string Admob_Banner_AdUnitId_iOS = "";
		public static string Admob_Interstitial_AdUnitId_iOS = "";

		public static string InternalAds_Banner_Placement_ID_Android = "";
		public static string InternalAds_Interstitial_Placement_ID_Android = "";
		public static string InternalAds_Textlink_Placement_ID_Android = "";
		public static string InternalAds_Redirect_Placement_ID_Android = "";

		public static string InternalAds_Banner_Placement_ID_iOS = "";
		public static string InternalAds_Interstitial_Placement_ID_iOS = "";
		public static string InternalAds_Textlink_Placement_ID_iOS = "";
		public static string InternalAds_Redirect_Placement_ID_iOS = "";
	}
}
