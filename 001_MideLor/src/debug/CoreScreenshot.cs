/*
 * Drives an automated screenshot run. Screenshot_Prepare records the device kind and the resume
 * choice, hides ads, and announces the run to a remote endpoint. Screenshot_Foreach_List then
 * gives the languages to shoot in order, and each capture is uploaded through Screenshot_Send_Now.
 * Captures and uploads go through the Do retry helper, which repeats a failing call after a pause
 * and collects its exceptions. The state lives in static fields, so Screenshot_Prepare must run
 * first, because it sets Device_System and the resume flag that the other methods read.
 * Screenshot_Finish puts the selected language back to the device's UI language.
 */
using MideLor.helper;
using Sentry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MideLor.debug
{
    public class CoreScreenshot
    {
        public static bool Screenshot_Is_Running = false;
        /// <summary>
        /// Base URL for the init and upload endpoints, read once from the environment when the
        /// class is first used; the endpoint file names are appended directly, so the value needs a
        /// trailing slash.
        /// </summary>
        private static string Screenshot_URL = System.Environment.GetEnvironmentVariable("EVTEREX_SCREENSHOT_URL") ?? "https://screenshots.example/";
        public static readonly string Android_5 = "Android_5";
        public static readonly string iPhone_6_5 = "iPhone_6_5";
        public static readonly string iPhone_5_5 = "iPhone_5_5";
        public static readonly string iPad_12_9 = "iPad_12_9";
        /// <summary>
        /// Set by Screenshot_Prepare; while it is empty or whitespace, both the init call and every
        /// upload are skipped.
        /// </summary>
        public static string Device_System = "";
        /// <summary>
        /// Builds the shoot order: "de" first, then the fallback language, then the rest in
        /// dictionary enumeration order. Example: possible {de, en, fr, it}, fallback en, resuming
        /// at fr gives de, en, fr, it; resuming at it gives de, en, it.
        /// </summary>
        public static Dictionary<string, string> Screenshot_Foreach_List()
        {
            bool Lang_Found = false;

            // Works on a copy, so removing the keys placed up front leaves the shared
            // configuration untouched.
            Dictionary<string, string> Start_Language_Selection_Possible = new Dictionary<string, string>(MideLor.config.CoreConfig.Language_Possible);
            Dictionary<string, string> Start_Language_Selection_Possible_Order = new Dictionary<string, string>();

            // When the fallback is "de" this step is skipped, so "de" is added only once, at the
            // next step; Language_Possible must contain "de" and the fallback, or the indexer
            // throws KeyNotFoundException.
            if (MideLor.config.CoreConfig.Language_Fallback != "de")
            {
                Start_Language_Selection_Possible_Order.Add("de", Start_Language_Selection_Possible["de"]);
                Start_Language_Selection_Possible.Remove("de");
            }
            Start_Language_Selection_Possible_Order.Add(MideLor.config.CoreConfig.Language_Fallback, Start_Language_Selection_Possible[MideLor.config.CoreConfig.Language_Fallback]);
            Start_Language_Selection_Possible.Remove(MideLor.config.CoreConfig.Language_Fallback);
            foreach (KeyValuePair<string, string> Lang_Loop in Start_Language_Selection_Possible)
            {
                // Read from the static flag set by Screenshot_Prepare, so call Prepare first or
                // the previous run's value is used.
                if (Screenshot_Resume_Progress)
                {
                    // Languages before the one last selected are skipped; that language and every
                    // later one are kept.
                    if (Lang_Loop.Key == CoreRun.Get<string>("Language_Selected"))
                    {
                        Lang_Found = true;
                    }

                    if (Lang_Found)
                    {
                        Start_Language_Selection_Possible_Order.Add(Lang_Loop.Key, Lang_Loop.Value);
                    }
                }
                else
                {
                    Start_Language_Selection_Possible_Order.Add(Lang_Loop.Key, Lang_Loop.Value);
                }
            }
            return Start_Language_Selection_Possible_Order;
        }

        /// <summary>
        /// True only when Screenshot_Prepare was asked to resume and the selected language is
        /// neither "de" nor the fallback.
        /// </summary>
        private static bool Screenshot_Resume_Progress = false;
        public static void Screenshot_Prepare(string Device_System_In, bool Resume_Progress_In)
        {
            Device_System = Device_System_In;

            // "de" and the fallback are always listed first and removed from the loop, so resuming
            // from either would never set Lang_Found and would leave a list of just those two;
            // here resuming is switched off instead.
            if (CoreRun.Get<string>("Language_Selected") != MideLor.config.CoreConfig.Language_Fallback && CoreRun.Get<string>("Language_Selected") != "de")
            {
                Screenshot_Resume_Progress = Resume_Progress_In;
            }
            else
            {
                Screenshot_Resume_Progress = false;
            }
            Screenshot_Is_Running = true;
            // Only writes each language code with its decimal separator to the debug log.
            Screenshot_Return_All_Lang();


            // Ads are switched off and hidden before any capture, so they do not appear in the
            // images.
            CoreRun.Save<bool>("Ads_Allowed_Show", false);
            CrossCoreAds.MOn_NoAds_Change();
            //Hide Ads for Screenshots
            DependencyService.Get<MideLor.interfaces.IPage_Manager>().Hide_All_Ads(true);
            CorePerformance.Force_Stop();

            Dictionary<string, object> Screenshot_Init = new Dictionary<string, object>();
            // A resumed run skips the init call and continues with the run already announced.
            if (Screenshot_Resume_Progress == false)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(Device_System))
                    {
                        string https_url_screenshot_Folder = Screenshot_URL;
                        // The request carries everything in the query string: app hash, device
                        // kind and the number of configured languages; the posted form is empty.
                        https_url_screenshot_Folder = https_url_screenshot_Folder + "app_screenshot_init.php" +
                            "?App_Hash=" + MideLor.config.CoreConfig.Release_App_Hash +
                            "&Device_System=" + Device_System +
                            "&Lang_Count=" + MideLor.config.CoreConfig.Language_Possible.Count.ToString();

                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("https://screenshots.example/");

                        MultipartFormDataContent form = new MultipartFormDataContent();
                        // .Result blocks the calling thread until the response arrives; because
                        // the URL is absolute, the BaseAddress above is not used for it.
                        HttpResponseMessage response = client.PostAsync(https_url_screenshot_Folder, form).Result;

                        string result = response.Content.ReadAsStringAsync().Result;
                        CoreLog.debugJSON("CoreScreenshot Screenshot_Prepare result " + result, response.Content);
                        // The decoded reply is kept only when the body is non-empty, valid JSON;
                        // otherwise Screenshot_Init stays empty.
                        if (string.IsNullOrEmpty(result) == false && CoreCoding.IsValidJson<Dictionary<string, object>>(result))
                        {
                            Screenshot_Init = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(result);
                            CoreLog.debugJSON("CoreScreenshot Screenshot_Prepare result decoded", Screenshot_Init);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoreLog.debug("CoreScreenshot Screenshot_Send_Run catch Exception " + ex.Message);
                    CoreLog.debug("CoreScreenshot Screenshot_Send_Run catch Exception and retry screenshot");
                    // The exception is logged and passed on to the caller.
                    throw ex;
                }
            }
        }
        public static void Screenshot_Finish()
        {
            // Resets the stored language to the device's installed UI culture, e.g. "en" for
            // English, ending any resume point.
            CoreRun.Save<string>("Language_Selected", CultureInfo.InstalledUICulture.TwoLetterISOLanguageName);
            CoreAlert.Dialog("Screenshot gemacht");
        }
        /// <summary>
        /// Wraps an Action as a Func returning null so it shares the generic retry loop; its
        /// default is 3 attempts, not 5.
        /// </summary>
        public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount = 3)
        {
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, maxAttemptCount);
        }

        /// <summary>
        /// Calls action until it succeeds. The first try runs at once, and each retry waits
        /// retryInterval first. With 5 attempts at 300 ms there are at most 4 waits, 1.2 s in all.
        /// If every attempt fails, all the exceptions are thrown together; a count of zero or less
        /// throws an empty AggregateException.
        /// </summary>
        public static T Do<T>(Func<T> action, TimeSpan retryInterval, int maxAttemptCount = 5)
        {
            var exceptions = new List<Exception>();

            for (int attempted = 0; attempted < maxAttemptCount; attempted++)
            {
                CoreLog.debug("CoreScreenshot Do start " + attempted.ToString());
                try
                {
                    // Thread.Sleep blocks the calling thread for the whole pause.
                    if (attempted > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }
                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            throw new AggregateException(exceptions);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, including the retry pauses. It returns true
        /// once an upload succeeds, and throws AggregateException after five failures.
        /// </summary>
        public static async Task<bool> Screenshot_Send_Now(string App_Image_Hash)
        {
            return Do(() =>
            {
                return Screenshot_Send_Run(App_Image_Hash);
            }, TimeSpan.FromMilliseconds(300), 5);
        }

        /// <summary>
        /// Every attempt takes a new capture, so a retry uploads a fresh image rather than
        /// resending the old one. It returns true when Device_System is empty, without capturing.
        /// </summary>
        private static bool Screenshot_Send_Run(string App_Image_Hash)
        {
            CoreLog.debug("CoreScreenshot Screenshot_Send_Run start " + App_Image_Hash + " " + Device_System);
            Dictionary<string, object> Screenshot_Result = new Dictionary<string, object>();
            try
            {
                if (string.IsNullOrWhiteSpace(Device_System) == false)
                {
                    CoreLog.debug("CoreScreenshot Screenshot_Send_Run start screenshot");

                    // Raw image bytes of the current screen; the upload labels them as a .png
                    // file.
                    byte[] Screenshot_From_Device_Callback = CrossScreenshot.Current.CaptureAsync();

                    CoreLog.debug("CoreScreenshot Screenshot_Send_Run has screenshot");

                    MemoryStream App_Image_Screenshot_FS = new MemoryStream(Screenshot_From_Device_Callback);

                    CoreLog.debug("CoreScreenshot Screenshot_Send_Run work screenshot");

                    string Url_Foto = Screenshot_URL;
                    // The server files the image by device kind, current language, app version and
                    // image hash, all sent in the query string.
                    Url_Foto = Url_Foto + "app_screenshot_upload.php" +
                        "?Device_System=" + Device_System +
                        "&App_Image_Screenshot_Source=" + CoreRun.Get<string>("Language_Selected") +
                        "&Version=" + MideLor.config.CoreConfig.APP_Version.ToString() +
                        "&App_Image_Hash=" + App_Image_Hash;

                    HttpClient Screenshot_Result_Client = new HttpClient();
                    Screenshot_Result_Client.BaseAddress = new Uri("https://screenshots.example/");
                    MultipartFormDataContent form = new MultipartFormDataContent();
                    // The stream is posted as the form field App_Image_Screenshot_File with the
                    // file name Screenshot.png.
                    StreamContent Screenshot_Content = new StreamContent(App_Image_Screenshot_FS);
                    string Header_ext = ".png";
                    string Header_name = "Screenshot" + Header_ext.ToLower();
                    Screenshot_Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "App_Image_Screenshot_File",
                        FileName = Header_name
                    };
                    form.Add(Screenshot_Content);
                    CoreLog.debugJSON("CoreScreenshot Screenshot_Send_Run send", Screenshot_Content);

                    HttpResponseMessage response = Screenshot_Result_Client.PostAsync(Url_Foto, form).Result;

                    string result = response.Content.ReadAsStringAsync().Result;
                    CoreLog.debugJSON("CoreScreenshot Screenshot_Send_Run result " + result, response.Content);
                    if (string.IsNullOrEmpty(result) == false && CoreCoding.IsValidJson<Dictionary<string, object>>(result))
                    {
                        Screenshot_Result = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(result);
                        CoreLog.debugJSON("CoreScreenshot Screenshot_Send_Run result decoded", Screenshot_Result);
                    }

                    // A reply that is missing, not JSON, or has no Status key counts as success.
                    if (Screenshot_Result.ContainsKey("Status"))
                    {
                        // Any Status other than "1" throws, so Do captures and uploads again after
                        // its pause.
                        if (Screenshot_Result["Status"].ToString() != "1")
                        {
                            string Reason = Screenshot_Result["Reason"].ToString();
                            CoreLog.debug("CoreScreenshot Screenshot_Send_Run throw Exception to retry");
                            throw new Exception("Redo Screen");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreLog.debug("CoreScreenshot Screenshot_Send_Run catch Exception " + ex.Message);
                CoreLog.debug("CoreScreenshot Screenshot_Send_Run catch Exception and retry screenshot");
                throw ex;
            }
            return true;
        }
        /// <summary>
        /// Joins each configured language as upper-case code, space, decimal separator, each
        /// followed by ";", e.g. ";DE ,;EN .;" for de and en, and only logs the result.
        /// </summary>
        public static async void Screenshot_Return_All_Lang()
        {
            string Lang_All = ";";
            foreach (var Lang_Loop in MideLor.config.CoreConfig.Language_Possible)
            {
                Lang_All = Lang_All + Lang_Loop.Key.ToUpper() + " " + new CultureInfo(Lang_Loop.Key).NumberFormat.NumberDecimalSeparator + ";";
            }
            CoreLog.debug("CoreScreenshot Screenshot_Return_All_Lang result " + Lang_All);
        }
        /// <summary>
        /// Captures the given region of a ScreenshotView with the same 5 tries at 300 ms; File_Name
        /// is used only in log lines.
        /// </summary>
        public static async Task<byte[]> Screenshot_Take_ScreenView(string File_Name, ScreenshotView Content_To_Take, Rectangle Content_To_Take_Rectangle)
        {
            return Do(() =>
            {
                return Screenshot_Take_ScreenView_Run(File_Name, Content_To_Take, Content_To_Take_Rectangle);
            }, TimeSpan.FromMilliseconds(300), 5);
        }
        /// <summary>
        /// Returns the captured bytes directly. On failure it logs the message and stack trace,
        /// then rethrows so Do can try again.
        /// </summary>
        private static byte[] Screenshot_Take_ScreenView_Run(string File_Name, ScreenshotView Content_To_Take, Rectangle Content_To_Take_Rectangle)
        {
            CoreLog.debug("CoreScreenshot Screenshot_Take_ScreenView_Run start " + File_Name);
            Dictionary<string, object> Screenshot_Result = new Dictionary<string, object>();
            try
            {
                CoreLog.debug("CoreScreenshot Screenshot_ScreenView_View_Run start screenshot");
                return CrossScreenshot.Current.CaptureFromScreenshotViewAsync(Content_To_Take, Content_To_Take_Rectangle);
            }
            catch (Exception ex)
            {
                CoreLog.debug("CoreScreenshot Screenshot_Take_ScreenView_Run catch Exception " + ex.Message);
                CoreLog.debugJSON("CoreScreenshot Screenshot_ScreenView_View_Run Exception steps", ex.StackTrace);
                CoreLog.debug("CoreScreenshot Screenshot_Take_View_Run catch Exception and retry screenshot");
                throw ex;
            }
        }
    }
}
