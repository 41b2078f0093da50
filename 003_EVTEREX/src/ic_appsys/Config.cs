/*
 * Copies this app's settings into the MideLor core's static configuration classes. OverwriteMaster
 * sets CoreConfig.Config_Is_Overwriten before writing anything and skips every write while that
 * flag is true, so repeated calls keep the first call's values. The platform comes from the
 * argument, or from Device.RuntimePlatform when the default Device_Web is passed. Several names
 * must stay in step: each key of User_App_Cache_Sync_Possible exists in App_Cache_Default with a
 * value of the listed type, the prefilled and sync table names are keys of App_Databases, and
 * viewmodelCoreRun_Storage_Project reads the same cache keys, so change them together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using MideLor.config;

using MideLor.debug;
using MideLor.helper;
using MideLor;
using MideLor.viewmodel;

using Xamarin.Forms;
using EVTEREX.ic_db;

namespace EVTEREX.ic_appsys
{
    /// <summary>
    /// Default App Config (App Specific)
    /// </summary>
    public  class Config
    {
        /// <summary>
        /// Config Settings Overwrite
        /// </summary>
        /// <description>[DE] Konfiguration überschreiben</description>
        /// <param name="Operation_System"></param>
        public static void OverwriteMaster(CoreDevice Operation_System = CoreDevice.Device_Web)
        {
            // Prüfung Device Overwrite
            CoreLog.debug(@"Config Overwrite Master Config_Is_Overwriten " + CoreConfig.Config_Is_Overwriten.ToString());
            // Werte nur einmalig überschreiben
            if (!CoreConfig.Config_Is_Overwriten)
            {
                // Statuswert setzen
                CoreConfig.Config_Is_Overwriten = true;

                // App Device / Operation-System
                if (Operation_System == CoreDevice.Device_Web)
                {
                    // Device from Device.RuntimePlatform
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // Only Android and iOS are mapped. On any other RuntimePlatform neither
                        // branch runs, and CoreConfig.Operation_System keeps the value it had
                        // before this call even though Device_Web was passed.
                        CoreConfig.Operation_System = CoreDevice.Device_Android;
                    }
                    // This is a separate if rather than an else-if, but at most one branch runs
                    // because RuntimePlatform holds a single platform name.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CoreConfig.Operation_System = CoreDevice.Device_iOS;
                    }
                }
                else
                {
                    // Device from Vesselparameter Operation_System
                    CoreConfig.Operation_System = Operation_System;
                }
                // The platform is logged once it is resolved, so the log shows the value used from
                // here on rather than the argument. Below, the Sentry DSN and the API URL come
                // from the EVTEREX_SENTRY_DSN and EVTEREX_API_URL environment variables when they
                // are set. The ?? operator replaces only null, so a variable set to an empty
                // string is used as it is. Language_Selected in App_Cache_Default is read from the
                // current culture at the time of this call, so it can be a code that is not a key
                // of Language_Possible, whose fallback is "en".
                CoreLog.debug(@"Operation_System " + CoreConfig.Operation_System.ToString());

                // App Version
                CoreConfig.APP_Version = 1348;

                // Sentry DSN
                CoreConfig.Sentry_DSN = Environment.GetEnvironmentVariable("EVTEREX_SENTRY_DSN") ?? @"YOUR_SENTRY_DSN";

                // Google Play Store Name
                CoreConfig.Play_Store_Name = @"YOUR_PLAY_STORE_PACKAGE";

                // App Store ID
                CoreConfig.APP_Store_Name = @"YOUR_APP_STORE_ID";

                // App Icon Name
                CoreConfig.App_Icon = @"kg_launcher_icon.png";

                // Social Media Facebook / ID
                CoreConfig.Facebook_ID = @"YOUR_FACEBOOK_APP_ID";

                // Social Media Facebook / Page URL
                CoreConfig.Facebook_Page_Url = @"https://facebook.com/ExampleProjectPage";

                // Project URL
                CoreConfig.Project_Url = @"https://www.app-project.example/";

                // Project Contact / Mail
                CoreConfig.Project_Contact_Mail = @"app@app-project.example";

                // Project Impress / URL
                CoreConfig.Project_Impress_Url = @"https://www.app-project.example/contact.html";


                // API-URL
                CoreConfig.API_URL = Environment.GetEnvironmentVariable("EVTEREX_API_URL") ?? @"https://api.app-project.example/1.0/";

                // API-HASH
                CoreConfig.API_URL_Hash = @"YOUR_API_HASH";


                // Language Fallback-Value if language cannot be switched
                CoreConfig.Language_Fallback = "en";

                // Language Possible-Value for possible switchable Programm Languages
                CoreConfig.Language_Possible = new Dictionary<string, string>()
                {
                    { "ar", CoreLanguage.Lang_Name_ar },
                    { "bg", CoreLanguage.Lang_Name_bg },
                    { "cs", CoreLanguage.Lang_Name_cs },
                    { "da", CoreLanguage.Lang_Name_da },
                    { "de", CoreLanguage.Lang_Name_de },
                    { "el", CoreLanguage.Lang_Name_el },
                    { "en", CoreLanguage.Lang_Name_en },
                    { "es", CoreLanguage.Lang_Name_es },
                    { "et", CoreLanguage.Lang_Name_et },
                    { "fi", CoreLanguage.Lang_Name_fi },
                    { "fr", CoreLanguage.Lang_Name_fr },
                    { "ga", CoreLanguage.Lang_Name_ga },
                    { "hr", CoreLanguage.Lang_Name_hr },
                    { "hu", CoreLanguage.Lang_Name_hu },
                    { "it", CoreLanguage.Lang_Name_it },
                    { "lt", CoreLanguage.Lang_Name_lt },
                    { "lv", CoreLanguage.Lang_Name_lv },
                    { "mt", CoreLanguage.Lang_Name_mt },
                    { "nl", CoreLanguage.Lang_Name_nl },
                    { "pl", CoreLanguage.Lang_Name_pl },
                    { "pt", CoreLanguage.Lang_Name_pt },
                    { "ro", CoreLanguage.Lang_Name_ro },
                    { "ru", CoreLanguage.Lang_Name_ru },
                    { "sk", CoreLanguage.Lang_Name_sk },
                    { "sl", CoreLanguage.Lang_Name_sl },
                    { "sv", CoreLanguage.Lang_Name_sv },
                    { "tr", CoreLanguage.Lang_Name_tr },
                    { "uk", CoreLanguage.Lang_Name_uk }
                };



                // Local DB Cache Version
                CoreConfig.Cache_Version_Now = 28;


                // App Cache Default!
                CoreConfig.App_Cache_Default = new Dictionary<string, object>()
                {
                    { "Ads_Allowed_Show", true },
                    { "Notification_Show_General", true },
                    { "Child_Benefit_End_Number", "" },

                    // Child Payout options
                    { "Child_Payout_Cache_Version", 0 },

                    // Device Settings from (MOBILE_DEVICE)
                    { "Mobile_Device_ID", 0 },
                    { "Mobile_Device_Language", "EN" },
                    { "Mobile_Device_Allowed_Commercial", true },

                    // Notification Options
                    { "Notification_Silence", false },
                    { "Notification_Vibrate", true },
                    { "Notification_LED", true },

                    // Language App
                    { "Language_Selected", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName },

                    // Push Child Benefit
                    { "Notification_Child_Benefit", true },
                    { "Notification_Hour_Child_Benefit", "10:00" },

                    // Push Child Birthday
                    { "Notification_Child_Birthday", true },
                    { "Notification_Interval_Before_Child_Birthday", "2W" },
                    { "Notification_Hour_Child_Birthday", "10:00" },

                    // Month Bonus
                    { "Month_Bonus_Last_Check_DateTime", DateTime.MinValue },

                    { "Month_Bonus_1", "2022-07" },
                    { "Month_Bonus_1_Amount", 100 },
                    
                    { "Month_Bonus_2", "2020-09" },
                    { "Month_Bonus_2_Amount", 200 },
                    
                    { "Month_Bonus_3", "2020-10" },
                    { "Month_Bonus_3_Amount", 100 },

                    { "Amount_Version", ConfigProject.Amount_Version },

                    { "Child_Benefit_2022_1", 219 },
                    { "Child_Benefit_2022_3", 225 },
                    { "Child_Benefit_2022_4", 250 },

                    { "Child_Benefit_2023_1", 250 },
                    { "Child_Benefit_2023_3", 250 },
                    { "Child_Benefit_2023_4", 250 },

                    { "Child_Benefit_2024_1", 250 },
                    { "Child_Benefit_2024_3", 250 },
                    { "Child_Benefit_2024_4", 250 },

                    { "Child_Benefit_2025_1", 255 },
                    { "Child_Benefit_2025_3", 255 },
                    { "Child_Benefit_2025_4", 255 },
                };

                // Assembly Aktuelle App
                CoreConfig.Project_Assembly = Assembly.GetExecutingAssembly();

                // Resourcen Pfad
                CoreConfig.ResourceManagerProject = new Lazy<ResourceManager>(() => { return new ResourceManager("EVTEREX.Resources.AppResources", CoreConfig.Project_Assembly); });


                // Database Sqlite3 / Flag for Verbindung im Tasks ausführen.
                CoreDB.DB_Connection_Run_In_Task = false;

                // Database Sqlite3 / User database (db3)
                CoreDB.DB_Name = @"kindergeld.db3";

                // Local DB Version
                CoreDB.DB_Version_Now = 76;

                // Tables
                CoreDB.App_Databases = new Dictionary<string, Type>(){
                    { "child_list", typeof(table_child_list) },
                    { "news_list", typeof(table_news_list) },
                    { "pay_date_list", typeof(table_pay_date_list) }
                };

                // Tables with Data Prefilled (Bool Setting)
                CoreDB.App_Databases_Prefilled = new List<string>()
                {
                    { "pay_date_list" }
                };

                // Policies (DataPrivacy) Url
                CoreUserConfig.User_Condition_Url = @"https://www.app-project.example/conditions.html";

                // User Newsletter Show
                CoreUserConfig.User_Newsletter_Show = true;

                // include App-Cache into sync process
                CoreUserConfig.User_App_Cache_Sync_Possible = new Dictionary<string, Type>
                {
                    { "Ads_Allowed_Show", typeof(bool) },
                    { "Notification_Show_General", typeof(bool) },
                    { "Child_Benefit_End_Number", typeof(string) },

                    { "Mobile_Device_Allowed_Commercial", typeof(bool) },

                    { "Notification_Silence", typeof(bool) },
                    { "Notification_Vibrate", typeof(bool) },
                    { "Notification_LED", typeof(bool) },

                    { "Notification_Child_Benefit", typeof(bool) },
                    { "Notification_Hour_Child_Benefit", typeof(string) },

                    { "Notification_Child_Birthday", typeof(bool) },
                    { "Notification_Interval_Before_Child_Birthday", typeof(string) },
                    { "Notification_Hour_Child_Birthday", typeof(string) }
                };

                // Use SyncPossible for Tables in Syncprocess!
                CoreUserConfig.Table_List_Sync_Possible = new List<string>()
                {
                    { "child_list" }
                };


                // AdMob / Banner
                CoreAdsConfig.Admob_Banner_AdUnitId_Android = @"YOUR_ADMOB_BANNER_ID_ANDROID";
                // Banner and interstitial ad unit IDs are set for both Android and iOS whatever
                // Operation_System was resolved above; this method does not choose between them.
                CoreAdsConfig.Admob_Interstitial_AdUnitId_Android = @"YOUR_ADMOB_INTERSTITIAL_ID_ANDROID";

                CoreAdsConfig.Admob_Banner_AdUnitId_iOS = @"YOUR_ADMOB_BANNER_ID_IOS";
                CoreAdsConfig.Admob_Interstitial_AdUnitId_iOS = @"YOUR_ADMOB_INTERSTITIAL_ID_IOS";

                // Internal Ads
                CoreAdsConfig.InternalAds_Banner_Placement_ID_Android = @"YOUR_BANNER_PLACEMENT_ID_ANDROID";
                // The internal ads use placement IDs separate from the AdMob ad unit IDs, with one
                // ID for each ad type (banner, interstitial and text link) on each platform.
                CoreAdsConfig.InternalAds_Interstitial_Placement_ID_Android = @"YOUR_INTERSTITIAL_PLACEMENT_ID_ANDROID";

                CoreAdsConfig.InternalAds_Banner_Placement_ID_iOS = @"YOUR_BANNER_PLACEMENT_ID_IOS";
                CoreAdsConfig.InternalAds_Interstitial_Placement_ID_iOS = @"YOUR_INTERSTITIAL_PLACEMENT_ID_IOS";

                CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android = @"YOUR_TEXTLINK_PLACEMENT_ID_ANDROID";
                // After the text link IDs come the push settings. Their colours use the full
                // System.Drawing.Color name because Xamarin.Forms also has a Color type and both
                // namespaces are imported here. ToArgb stores each colour as a packed ARGB
                // integer, so Green becomes 0xFF008000. Notification_Type_Prefilled_List holds
                // Child_Benefit, which is one of the entries of Notification_Type_Possible_List,
                // and the interval list is left empty.
                CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS = @"YOUR_TEXTLINK_PLACEMENT_ID_IOS";

                // Notification / Push App List Version
                CorePushConfig.App_Notification_List_Version_Now = 2;
                // Notification / Push Icon (Android mostly)
                CorePushConfig.Notification_Icon = @"notification_icon";
                // Notification / Push Color (Android mostly)
                CorePushConfig.Notification_Color = System.Drawing.Color.Green.ToArgb();
                // Notification / Color for Led (Android only)
                CorePushConfig.Notification_LED_Color = System.Drawing.Color.Green.ToArgb();

                // Notification / Possible choices
                CorePushConfig.Notification_Type_Possible_List = new List<string>()
                {
                    { "Child_Benefit" },
                    { "Child_Birthday" },
                    { "KGZAlarm" }
                };
                // Notification / Prefilled choices
                CorePushConfig.Notification_Type_Prefilled_List = new List<string>()
                {
                    { "Child_Benefit" }
                };
                // Notification / Choices with Intervalls
                CorePushConfig.Notification_Type_With_Interval_List = new List<string>()
                {
                };
                

                // App / Project / Short Name = "ID" Column App-Manager Office
                CoreConfig.Project = @"KG";

                // App / ID / Unique ID = "UID" Column App-Manager Office
                CoreConfig.App_ID = 6;

                // Release App Hash
                CoreConfig.Release_App_Hash = @"YOUR_RELEASE_APP_HASH";

                // Billing Config (Cheap Store Ad Deaktivation)
                CoreBillingConfig.Billing_Android_Allowed = true;
                // Android has two no-ads product IDs in its list and iOS has one. On each platform
                // the preferred ID is "noadskg1", which is an entry of that platform's list.
                CoreBillingConfig.No_Ads_Billing_ID_Android_List = new List<string>() {
                    { "noadskg1" }, { "noads1" }
                };
                CoreBillingConfig.No_Ads_Billing_ID_Android_Preferred = "noadskg1";
                
                // iOS billing is switched on independently of Android; both flags are set here
                // whatever platform was resolved.
                CoreBillingConfig.Billing_IOS_Allowed = true;
                CoreBillingConfig.No_Ads_Billing_ID_iOS_List = new List<string>() { 
                    { "noadskg1" }
                };
                CoreBillingConfig.No_Ads_Billing_ID_iOS_Preferred = "noadskg1";
            }
        }
    }
}
