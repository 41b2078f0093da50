/*
 * Checks at run time that the configured app version matches the platform's version and build
 * strings. On Android it also posts a release record to the release API with the app, cache and
 * database versions and every loaded assembly. The two methods are independent: the check shows a
 * dialog on a mismatch, and the send runs on a background task whose response is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MideLor.config;
using Xamarin.Essentials;

namespace MideLor.debug
{
    class CoreRelease
    {
        internal static void Release_Check_Version_Equals()
        {
            CoreLog.debug("CoreRelease Release_Check_Version_Equals send");
            // Dots are removed from all three values before comparing, so a text such as "1.2.3"
            // is compared as "123".
            string must_be = MideLor.config.CoreConfig.APP_Version.ToString().Replace(".","");
            bool Version_Error = false;
            String version = AppInfo.VersionString.Replace(".","");
            if(must_be != version)
            {
                Version_Error = true;
            }
            String build = AppInfo.BuildString.Replace(".", "");
            // A build longer than four digits is cut to at most four characters starting at index 2;
            // for example "10123456" becomes "1234".
            if(build.Length>4)
            {
                build = build.Substring(2, Math.Min(4, build.Length - 2));
            }
            // A build of four characters or fewer is compared whole. Either mismatch raises one
            // dialog, shown on the main thread with the dot-free values.
            if(must_be != build)
            {
                Version_Error = true;
            }
            if (Version_Error)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CoreAlert.Dialog("App Version not equal. It must be: " + must_be + Environment.NewLine + "VersionString: " + version + Environment.NewLine + "BuildString: " + build);
                });
            }
        }
        internal static void Release_Send()
        {
            CoreLog.debug("CoreRelease Release_Send send");
            // Runs only on Android; other platforms send nothing.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                Task.Run(async () =>
                {
                    Dictionary<string, string> Assembly_List = new Dictionary<string, string>();
                    Assembly[] Assemblys = System.Threading.Thread.GetDomain().GetAssemblies();
                    for (int i = 0; i < Assemblys.Length; i++)
                    {
                        // When several loaded assemblies share a name, only the version of the
                        // first one is kept.
                        if (!Assembly_List.ContainsKey(Assemblys[i].GetName().Name))
                        {
                            Assembly_List.Add(Assemblys[i].GetName().Name, Assemblys[i].GetName().Version.ToString());
                        }
                    }
                    CoreLog.debug("CoreRelease Release_Send send 1");
                    // Sorting by name gives the serialized list a stable order.
                    var Assembly_List_sorted = Assembly_List.OrderBy(key => key.Key).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value);
                    Dictionary<string, string> WELSATRA_List = CoreMaster.GetWELSATRAAssembly();
                    CoreLog.debug("CoreRelease Release_Send send 2");
                    Dictionary<string, string> postData = new Dictionary<string, string>()
                    {
                        { "App_Hash", MideLor.config.CoreConfig.Release_App_Hash },
                        { "App_Version", MideLor.config.CoreConfig.APP_Version.ToString() },
                        { "Cache_Version", MideLor.config.CoreConfig.Cache_Version_Now.ToString() },
                        { "DB_Version", CoreDB.DB_Version_Now.ToString() },
                        { "Core_DB_Version", CoreDB.Core_DB_Version_Now.ToString() },
                    };
                    // The two MideLor fields are sent only when that entry exists.
                    if (WELSATRA_List.ContainsKey("MideLor"))
                    {
                        postData.Add("MideLor_Version", WELSATRA_List["MideLor"]);
                        postData.Add("MideLor_Error_Version", MideLor.config.CoreConfig.MideLor_Error_Version);
                    }
                    postData.Add("Assembly_List", CoreCoding.SerializeToJson(Assembly_List_sorted));
                    // The response is only written to the log; nothing else depends on it.
                    Dictionary<string, object> Return = CoreAPP_API.PostJSONObjectToURL_Short(MideLor.config.CoreConfig.Release_URL + "app_release_history/", postData);
                    CoreLog.debugJSON("CoreRelease Release_Send ready", Return);
                }).ConfigureAwait(false);
            }
        }
    }
}
