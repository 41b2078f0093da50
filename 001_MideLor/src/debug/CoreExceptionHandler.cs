/*
 * Reports exceptions to Sentry and sends a user-requested error log to the app's API. The two
 * Sentry paths differ in DSN, release and one tag. Both run on a background task, initialize the
 * SDK for that one report, tag it with device and language data, and attach CoreLog.Error_Step_Log
 * as a file in a lazily created log folder. The static event handlers at the end route unobserved
 * task exceptions and unhandled domain exceptions into SentryException. Send_Error_Log_List is the
 * manual path that posts the same step log with user details.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Sentry;
using Xamarin.Essentials;

namespace MideLor.debug
{
    public class CoreExceptionHandler
    {
        private static PCLStorage.IFolder log_Storage_Folder = null;
        /// <summary>
        /// The folder is opened or created on the first read, and that first read blocks until it
        /// exists. Later reads return the cached folder.
        /// </summary>
        public static PCLStorage.IFolder Log_Storage_Folder
        {
            get
            {
                if (log_Storage_Folder == null)
                {
                    log_Storage_Folder = Get_Writeable_Path();
                }
                return log_Storage_Folder;
            }
        }
        /// <summary>
        /// Instance entry point with a thread-and-exception signature. The thread is ignored, and
        /// the exception is reported together with an error log entry.
        /// </summary>
        public void UncaughtException(System.Threading.Thread thread, System.Exception exception)
        {
            CoreExceptionHandler.SentryException(exception, true);
        }
        /// <summary>
        /// Declared async void, so callers cannot await it: control returns to the caller at the
        /// await and the report is sent later. When With_Error_Log is true, the exception is first
        /// written through CoreLog.error, which prepends it to Error_Step_Log and so also puts it
        /// into the attached log.
        /// </summary>
        public static async void SentryException(System.Exception exception, bool With_Error_Log = true)
        {
            if(With_Error_Log)
            {
                CoreLog.error(exception, false);
            }
            // An empty configured DSN turns Sentry reporting off entirely, but the error log entry
            // above is still written.
            if (MideLor.config.CoreConfig.Sentry_DSN != "")
            {
                await Task.Run(async () =>
                {
                    string Environment = "production";
                    if (CoreRun.Debug_Device)
                    {
                        Environment = "debug";
                    }
                    // Disposing the handle returned by Init closes the SDK at the end of the
                    // block, so every report initializes Sentry anew with the current environment
                    // and release.
                    using (Sentry.SentrySdk.Init(o =>
                    {
                        o.Dsn = MideLor.config.CoreConfig.Sentry_DSN;
                        // When configuring for the first time, to see what the SDK is doing:
                        o.Debug = true;
                        o.Release = MideLor.config.CoreConfig.APP_Version.ToString();
                        o.Environment = Environment;
                    }))
                    {
                        String errorReportString = "";
                        // A failure while reading device data leaves the summary empty. The Device
                        // extra is then skipped below, so no partial text is sent.
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append("Device: " + DeviceInfo.Model);
                            stringBuilder.Append("\n************ FIRMWARE ************\n");
                            stringBuilder.Append("System: " + DeviceInfo.Platform);
                            stringBuilder.Append(LINE_SEPARATOR);
                            stringBuilder.Append("Release: " + DeviceInfo.VersionString);
                            stringBuilder.Append(LINE_SEPARATOR);
                            stringBuilder.Append("\n************ APP ************\n");
                            stringBuilder.Append("Version: " + AppInfo.VersionString);
                            errorReportString = stringBuilder.ToString();
                        }
                        catch (Exception) { }
                        SentrySdk.CaptureException(exception, (scope) =>
                        {
                            // Tags and the attachment are guarded separately, so a failure while
                            // reading a setting or device value does not stop the log file from
                            // being attached.
                            try
                            {
                                scope.SetTag("Brand", DeviceInfo.Manufacturer);
                                scope.SetTag("Device", DeviceInfo.Model);
                                scope.SetTag("Operation_System", MideLor.config.CoreConfig.Operation_System_String);
                                scope.SetTag("Language_Device", CoreRun.System_Culture.ToString());
                                scope.SetTag("Language_App", CoreRun.Get<string>("Language_Selected", null, false));
                                scope.SetExtra("Error_Step_Log", CoreLog.Error_Step_Log);
                                if (errorReportString != "")
                                {
                                    scope.SetExtra("Device", errorReportString);
                                }
                                scope.User = new SentryUser()
                                {
                                    Id = CoreRun.Get<int>("Mobile_Device_ID", null, false).ToString()
                                };
                            }
                            catch (Exception) { }
                            try
                            {
                                // ReplaceExisting overwrites the single log.txt, so the attachment
                                // holds only the step log as it stands at this report. ASCII
                                // encoding turns every non-ASCII character into a question mark.
                                PCLStorage.IFile logFile = Log_Storage_Folder.CreateFileAsync("log.txt", PCLStorage.CreationCollisionOption.ReplaceExisting).Result;
                                using (var stream = logFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result)
                                {
                                    byte[] arrbyte = Encoding.ASCII.GetBytes(CoreLog.Error_Step_Log);
                                    stream.Write(arrbyte, 0, arrbyte.Length);
                                }
                                scope.AddAttachment(logFile.Path);
                            }
                            catch (Exception) { }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same flow as SentryException, with three differences. It always writes the
        /// error log entry. It takes the release from the "MideLor" entry of
        /// CoreMaster.GetWELSATRAAssembly, which must exist or the indexer throws inside the
        /// options callback. It also adds an Error_Version tag. No empty-DSN check is made here.
        /// </summary>
        internal static async void SentryMideLorException(System.Exception exception)
        {
            Dictionary<string, string> Assembly_List = CoreMaster.GetWELSATRAAssembly();
            CoreLog.error(exception, false);
            // The DSN comes from an environment variable and falls back to a fixed string when the
            // variable is not set, so it is never null.
            string CoreDsn = System.Environment.GetEnvironmentVariable("EVTEREX_SENTRY_DSN") ?? "https://YOUR_SENTRY_KEY@sentry.example/10";
            await Task.Run(async () =>
            {
                string Environment = "production";
                if (CoreRun.Debug_Device)
                {
                    Environment = "debug";
                }
                using (Sentry.SentrySdk.Init(o =>
                {
                    o.Dsn = CoreDsn;
                    // When configuring for the first time, to see what the SDK is doing:
                    o.Debug = true;
                    o.Release = Assembly_List["MideLor"];
                    o.Environment = Environment;
                }))
                {
                    String errorReportString = "";
                    try
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append("Device: " + DeviceInfo.Model);
                        stringBuilder.Append("\n************ FIRMWARE ************\n");
                        stringBuilder.Append("System: " + DeviceInfo.Platform);
                        stringBuilder.Append(LINE_SEPARATOR);
                        stringBuilder.Append("Release: " + DeviceInfo.VersionString);
                        stringBuilder.Append(LINE_SEPARATOR);
                        stringBuilder.Append("\n************ APP ************\n");
                        stringBuilder.Append("Version: " + AppInfo.VersionString);
                        errorReportString = stringBuilder.ToString();
                    }
                    catch (Exception) { }
                    SentrySdk.CaptureException(exception, (scope) =>
                    {
                        try
                        {
                            scope.SetTag("Brand", DeviceInfo.Manufacturer);
                            scope.SetTag("Device", DeviceInfo.Model);
                            scope.SetTag("Operation_System", MideLor.config.CoreConfig.Operation_System_String);
                            scope.SetTag("Language_Device", CoreRun.System_Culture.ToString());
                            scope.SetTag("Language_App", CoreRun.Get<string>("Language_Selected", null, false));
                            // This tag is not set by SentryException. It carries the configured
                            // error version.
                            scope.SetTag("Error_Version", MideLor.config.CoreConfig.MideLor_Error_Version);
                            scope.SetExtra("Error_Step_Log", CoreLog.Error_Step_Log);
                            if (errorReportString != "")
                            {
                                scope.SetExtra("Device", errorReportString);
                            }
                            scope.User = new SentryUser()
                            {
                                Id = CoreRun.Get<int>("Mobile_Device_ID", null, false).ToString()
                            };
                        }
                        catch (Exception) { }
                        try
                        {
                            PCLStorage.IFile logFile = Log_Storage_Folder.CreateFileAsync("log.txt", PCLStorage.CreationCollisionOption.ReplaceExisting).Result;
                            using (var stream = logFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result)
                            {
                                byte[] arrbyte = Encoding.ASCII.GetBytes(CoreLog.Error_Step_Log);
                                stream.Write(arrbyte, 0, arrbyte.Length);
                            }
                            scope.AddAttachment(logFile.Path);
                        }
                        catch (Exception) { }
                    });
                }
            });
        }

        /// <summary>
        /// OpenIfExists makes repeated calls reuse the existing "log" folder in local storage. The
        /// call blocks on the async result.
        /// </summary>
        private static PCLStorage.IFolder Get_Writeable_Path()
        {
            return PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("log", PCLStorage.CreationCollisionOption.OpenIfExists).Result;
        }

        /// <summary>
        /// Posts to API_URL + "app_error_list/" the user's name and mail, all preferences
        /// serialized as JSON, the project, version and OS, and a text holding the full step log.
        /// Returns true only when the response has Status equal to "1", after showing a translated
        /// confirmation. Any other response returns false without a dialog. An exception is
        /// reported through SentryMideLorException and also returns false.
        /// </summary>
        public static bool Send_Error_Log_List(string User_Name, string User_Mail)
        {
            bool ret = false;
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>()
                {
                    { "User_Name", User_Name },
                    { "User_Mail", User_Mail },
                    { "App_Cache_Data", CoreCoding.SerializeToJson(CorePreferences.GetAll()) },
                    { "App_Error_Project", MideLor.config.CoreConfig.Project },
                    { "App_Error_Version", MideLor.config.CoreConfig.APP_Version.ToString() },
                    { "App_Error_System", MideLor.config.CoreConfig.Operation_System_String }
                };
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("************ DEVICE INFORMATION ***********\n");
                stringBuilder.Append("IS SHORT ERROR");
                stringBuilder.Append("\n************ APP ************\n");
                stringBuilder.Append("Version: " + MideLor.config.CoreConfig.APP_Version);
                stringBuilder.Append(LINE_SEPARATOR);
                stringBuilder.Append(LINE_SEPARATOR);
                stringBuilder.Append("Error Step Log:");
                stringBuilder.Append("\n\n");
                stringBuilder.Append(CoreLog.Error_Step_Log);
                stringBuilder.Append(LINE_SEPARATOR);
                postData.Add("App_Error_Text", stringBuilder.ToString());
                Dictionary<string, object> Return = CoreAPP_API.PostJSONObjectToURL(MideLor.config.CoreConfig.API_URL + "app_error_list/", postData, true);
                if (Return.ContainsKey("Status"))
                {
                    // Status is compared as text, so both a numeric 1 and a string "1" match.
                    if (Return["Status"].ToString() == "1")
                    {
                        CoreAlert.Dialog(MideLor.helper.Translator.Instance["Setting_Send_Error_Protocol_Sended"]);
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Used by the report texts. As a static readonly field it is set before any static method
        /// of the class runs, so the methods above can rely on it.
        /// </summary>
        private static readonly string LINE_SEPARATOR = "\n";

        /// <summary>
        /// Handler for unobserved task exceptions. Only the handler name goes into the step log,
        /// because passing false skips the CoreLog.error entry for the exception itself.
        /// </summary>
        public static void TaskSchedulerOnUnobservedTaskException(object sender,
       UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            CoreLog.debug("CoreExceptionHandler TaskSchedulerOnUnobservedTaskException");
            CoreExceptionHandler.SentryException(unobservedTaskExceptionEventArgs.Exception,false);
        }

        public static void CurrentDomainOnUnhandledException(object sender,
            System.UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            CoreLog.debug("CoreExceptionHandler CurrentDomainOnUnhandledException");
            // The as cast gives null when the thrown object is not an Exception, and that null is
            // passed on unchanged. As with the task handler, no CoreLog.error entry is written.
            CoreExceptionHandler.SentryException((unhandledExceptionEventArgs.ExceptionObject as Exception),false);
        }
    }
}
