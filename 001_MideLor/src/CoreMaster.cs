/*
 * Collects app-level helpers used around startup and from debug paths: building share text and
 * store links from configuration and the selected language, listing loaded assemblies, producing
 * random sync tokens, and running start-up work. MainPageInit sets up icons, while MainPageStarted
 * runs the ATT request check, a one-time diagnostic layer, background stats and remote config, the
 * update manager, layer navigation and stored dialogs inside one exception handler. Do_Only_Debug
 * chains several checks, including CoreLanguage.Language_Missing and Check_Design_Resources, and
 * passes any exception to CoreExceptionHandler. Debug_Tapped_Count is static state shared by every
 * call to Show_Debug_Info.
 */
using MideLor.ads;
using MideLor.config;
using MideLor.debug;
using MideLor.fonts;
using MideLor.helper;
using MideLor.layer;
using MideLor.manager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor
{
    public class CoreMaster
    {
        /// <summary>
        /// Never reset in this class, so the threshold in Show_Debug_Info counts calls since the
        /// process started.
        /// </summary>
        private static int Debug_Tapped_Count = 0;
        public static bool Debug_Open = false;

        /// <summary>
        /// App_Share_Text
        /// </summary>
        /// <returns></returns>
        public static string App_Share_Text()
        {
            string Content = "";
            // Only the exact empty string selects the store branch; a null URL differs from "" and
            // so takes this branch too.
            if (CoreConfig.APP_Website_Download_Url != "")
            {
                Content = String.Format(Translator.Instance["App_Share_With_Website"], CoreConfig.APP_Website_Download_Url);
            }
            else
            {
                // If no website try to redirect to store links
                Content = Translator.Instance["App_Share_With_Store"] + Environment.NewLine;
                // Each store line is added only when its name is set; with none set, the result is
                // just the translated text followed by a newline.
                if (!string.IsNullOrWhiteSpace(CoreConfig.Play_Store_Name)) Content += Environment.NewLine + "Google-Play-Store: " + CoreMaster.Play_Store_Url();
                if (!string.IsNullOrWhiteSpace(CoreConfig.APP_Store_Name)) Content += Environment.NewLine + "Apple-Store: " + CoreMaster.APP_Store_Url();
                if (!string.IsNullOrWhiteSpace(CoreConfig.APP_Store_Name)) Content += Environment.NewLine + "Huawei-AppGallary: " + CoreMaster.Appgallary_Store_Url();
            }
            return Content;
        }

        public static void InitCalendarCrashFix()
        {
            // Matching is done on the culture's ToString text; each match only constructs the
            // calendar and discards it, storing nothing.
            string Calendar_Lang = CoreRun.System_Culture.ToString();
            if (Calendar_Lang == "ar_SA")
            {
                new UmAlQuraCalendar();
            }
            if (Calendar_Lang == "th_TH")
            {
                new ThaiBuddhistCalendar();
            }
        }

        /// <summary>
        /// Play_Store_Url to redirect
        /// </summary>
        /// <returns></returns>
        public static string Play_Store_Url()
        {
            // The package name follows id= and the selected language follows &hl=, so the name pkg
            // with language de ends the link with id=pkg&hl=de.
            return "https://play.google.com/store/apps/details?id=" + CoreConfig.Play_Store_Name + "&hl=" + CoreRun.Get<string>("Language_Selected");
        }

        /// <summary>
        /// Appgallary_Store_Url
        /// </summary>
        /// <returns></returns>
        public static string Appgallary_Store_Url()
        {
            return "https://appgallery.huawei.com/#/app/YOUR_APPGALLERY_APP_ID" + CoreConfig.Play_Store_Name + "&hl=" + CoreRun.Get<string>("Language_Selected");
        }

        /// <summary>
        /// APP_Store_Url to redirect
        /// </summary>
        /// <returns></returns>
        public static string APP_Store_Url()
        {
            // The store name is appended right after id and the language after ?l=, so the name
            // 123 with language de ends the link with id123?l=de.
            return "https://apps.apple.com/app/id" + CoreConfig.APP_Store_Name + "?l=" + CoreRun.Get<string>("Language_Selected");
        }

        /// <summary>
        /// BugTapped
        /// </summary>
        /// <returns></returns>
        public static bool Show_Debug_Info()
        {
            // The 11th call and every later one each queue a navigation to menu_debug on the main
            // thread; the method returns true in every case.
            Debug_Tapped_Count++;
            if (Debug_Tapped_Count > 10) MainThread.BeginInvokeOnMainThread(() => CoreMenu.Navigate_To("menu_debug", false));
            return true;
        }

        /// <summary>
        /// All assemblies starting WELSATRA
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetWELSATRAAssembly()
        {
            Dictionary<string, string> assemblies = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> item in GetAllAssembly())
            {
                // The framework's own assemblies: the WELSATRA family and MideLor itself.
                if (item.Key.StartsWith("WELSATRA") || item.Key.StartsWith("MideLor")) assemblies.Add(item.Key, item.Value);
            }
            return assemblies;
        }

        /// <summary>
        /// All assemblies
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllAssembly()
        {
            Dictionary<string, string> assemblies = new Dictionary<string, string>();
            Assembly[] assemblies1 = Thread.GetDomain().GetAssemblies();
            for (int i = 0; i < assemblies1.Length; i++)
            {
                // Keys are simple assembly names; when two loaded assemblies share a name, only
                // the first in the domain's list is kept, together with its version string.
                if (!assemblies.ContainsKey(assemblies1[i].GetName().Name)) assemblies.Add(assemblies1[i].GetName().Name, assemblies1[i].GetName().Version.ToString());
            }
            return assemblies;
        }


        /// <summary>
        /// 62 characters: lowercase letters, then uppercase letters, then digits, so index 0 is a
        /// and index 61 is 9.
        /// </summary>
        private const string AllowableCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// SyncHash
        /// </summary>
        /// <returns></returns>
        public static string SyncHash()
        {
            byte[] data = new byte[10];
            using (RandomNumberGenerator crypto = RandomNumberGenerator.Create())
            {
                crypto.GetBytes(data);
                }
            // Each of the 10 random bytes is taken modulo 62 to index the alphabet, so the result
            // always has 10 characters: byte 200 gives 200 % 62 = 14, which is o, and byte 61
            // gives 9.
            return new string(data.Select(x => AllowableCharacters[x % AllowableCharacters.Length]).ToArray());
        }

        public static void Do_Only_Debug()
        {
            try
            {
                // The checks run in this fixed order, and an exception from any step skips every
                // step after it before it reaches the handler below.
                CoreLanguage.Language_Missing();
                CoreRelease.Release_Send();
                // Version will crashh on core updates
                CoreRelease.Release_Check_Version_Equals();
                CoreMaster.Check_Design_Resources();
                CrossCoreCheckLocal.Current.CheckAll();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        public static void MainPageInit()
        {
            // Image Icon AppTheme
            CorePerformance.Track("App CoreIconize");
            // The two Track calls share one label and bracket CoreIconize.Init.
            CoreIconize.Init();
            CorePerformance.Track("App CoreIconize", false);
        }

        public static void MainPageStarted()
        {
            try
            {
                // Check for ios14 att
                CoreAdsHelper.Check_ATT_Request();

                // Layer with give diagnostic data
                if (!CoreRun.Get<bool>("Send_Diagnostic_Data_Layer_Hide_Forever"))
                {
                    // The flag is saved before the draw, so the layer gets one chance while that
                    // stored flag stays true: Next(0, 10) returns 0 to 9, so it opens with a
                    // one-in-ten chance and is not offered again.
                    CoreRun.Save<bool>("Send_Diagnostic_Data_Layer_Hide_Forever", true);
                    if (new Random().Next(0, 10) == 5) CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerDiagnostic_Data());
                }

                // Stats
                Task t = Task.Run(async () =>
                {
                    // These tasks are started and never awaited, so MainPageStarted continues at
                    // once, and an exception thrown inside them is not caught by the surrounding
                    // catch. The ads check runs only when Ads_Allowed_Show is false and
                    // checkDaysDiffs passes for the stored time with 30; it stores the current UTC
                    // time before calling Check_No_Ads, so the next check measures from now.
                    if (!CoreRun.Get<bool>("Ads_Allowed_Show") && CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Ads_Allowed_Show_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, 30)) 
                    { 
                        CoreRun.Save<DateTime>("Ads_Allowed_Show_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC)); 
                        CoreBilling.Check_No_Ads(false); 
                    }
                    if (!CoreRun.Get<bool>("Tracking_Send_Lead"))
                    {
                        // The flag is saved only after AdsLead is constructed, so an exception
                        // from its construction leaves the flag unset and a later start tries
                        // again.
                        _ = new AdsLead();
                        CoreRun.Save<bool>("Tracking_Send_Lead", true);
                    }
                });
                Task tt = Task.Run(async () =>
                {
                    CoreRun.Read_Remote_Config();
                });
                
                // Check for update and install
                CoreUpdate_Manager.Init();

                // Navigation
                CoreViewmodel.CoreLayerNavigation_Instance.Move_Layer_Stack();

                // Dialog with new content after MainActivity movements
                CoreAlert.Show_Stored_Dialog();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }

        }


        /// <summary>
        /// Check_Design_Resources
        /// </summary>
        private static void Check_Design_Resources()
        {
            try
            {
                bool Found_Missing = false;
                int Found_Missing_Count = 0;
                string Found_Missing_All = "";

                // A line is added for each listed key that is present in
                // Application.Current.Resources, so the dialog lists the keys found, not those
                // absent; when none is present, no dialog appears.
                foreach (var item in new string[] {"BaseFontSize---","BaseFontSize--","BaseFontSize-","BaseFontSize","BaseFontSize+","BaseFontSize++","BaseFontSize+++","BaseFontSize++++","FontSizeMenuHeight","FontSizeMenu","FontSizeMenuIcon","MenuIconWidth","FontSizeMenuHeader","FontSizeMenuHeaderLoginIcon","MenuHeaderIconWidthHeight","AppBackground","AppBackgroundLight","AppFrameBackground","AppHighlight","AppUserBackground1","AppUserBackground2","AppUserRLButtonBackground","colorButton","colorButtonText","colorMenuText","colorTitle","EntryBackground","EntryPlaceholderColor","EntryTextColor","Form_Entry","Form_Label_Before_Entry","Form_Label_Title","Frame_Element","Frame_Label_Title","List_Element","TextColor" })
                {
                    // If Application.Current is null, the resulting exception is caught below and
                    // passed to the handler, and no dialog is shown.
                    if (Xamarin.Forms.Application.Current.Resources.ContainsKey(item))
                    {
                        Found_Missing_All += "Resources " + item + " exist" + Environment.NewLine;
                        Found_Missing_Count += 1;
                        Found_Missing = true;
                    }
                }
                if (Found_Missing) CoreAlert.Dialog("Some Resources are there " + Found_Missing_Count + Environment.NewLine + Found_Missing_All);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }


        }
}
