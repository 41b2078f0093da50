/*
 * Collects timings of named groups and posts them in batches to the diagnostic API, but only while
 * tracking is allowed. The opt-in is kept as the existence of a marker file: Initialize allows
 * tracking when that file exists and the device has a WiFi profile, and Force_Stop turns it off.
 * Track records start times and adds finished spans to Performance_Group_List. Once
 * Performance_Complete has marked the start phase done, it sends, and Track then sends at random.
 * Performance_Send swaps out the pending list and posts it on a background task, storing the
 * session ID returned for later batches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MideLor.debug
{
    public class CorePerformance
    {
        public static bool Performace_Start_Is_Finish { get; set; } = false;
        public static bool Performace_First_Start_Ever { get; set; } = false;
        /// <summary>
        /// Set true only by Initialize and false only by Force_Stop. Every collection and send
        /// checks it.
        /// </summary>
        private static bool Performace_Tracking_Allowed { get; set; } = false;
        public static int Performance_Session_ID { get; set; } = 0;

        private static readonly string Diagnostic_Data_Send_Path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Diagnostic_Data_Send.txt");

        public static void Initialize()
        {
            // Debug devices write the marker file first, so they are always opted in and then only
            // need WiFi.
            if (CoreRun.Debug_Device)
            {
                Performance_File(true);
            }
            if (File.Exists(Diagnostic_Data_Send_Path))
            {
                CoreLog.debug("CorePerformance Initialize File Exist");
                // WiFi is checked only here, so tracking stays allowed if the connection changes
                // later.
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    CoreLog.debug("CorePerformance Initialize WiWi is on");
                    Performace_Tracking_Allowed = true;

                }
            }
            else
            {
                CoreLog.debug("CorePerformance Initialize File not Exist");
            }
        }

        public static void Force_Stop()
        {
            CoreLog.debug("CorePerformance Force_Stop");
            Performace_Tracking_Allowed = false;
        }

        public static Dictionary<string, DateTime> Performance_Group_Start_DateTime_List { get; set; } = new Dictionary<string, DateTime>();

        /// <summary>
        /// Each finished span is a one-entry dictionary, so the same group name can appear many
        /// times in one batch, for example [{"Load":120},{"Load":95}].
        /// </summary>
        public static List<Dictionary<string, int>> Performance_Group_List { get; set; } = new List<Dictionary<string, int>>();

        public static void Track(string Group, bool isStart = false)
        {
            try
            {
                int Track_Millisecunds = 0;
                string Track_Output = Group;
                if (isStart)
                {
                    Track_Output = Track_Output + " start";
                }
                else
                {
                    Track_Output = Track_Output + " end";
                }
                // The start or end line goes to the step log even when tracking is not allowed.
                CoreLog.debug(Track_Output);
                if (Performace_Tracking_Allowed)
                {
                    if (isStart)
                    {
                        // A second start for a group that is still open keeps the earlier time.
                        if (Performance_Group_Start_DateTime_List.ContainsKey(Group) == false)
                        {
                            Performance_Group_Start_DateTime_List.Add(Group, DateTime.Now);
                        }
                    }
                    else
                    {
                        if (Performance_Group_Start_DateTime_List.ContainsKey(Group))
                        {
                            // An end without a recorded start is still added, with 0 ms. Otherwise
                            // the span is truncated to whole milliseconds.
                            Track_Millisecunds = (int)(DateTime.Now - Performance_Group_Start_DateTime_List[Group]).TotalMilliseconds;
                            Performance_Group_Start_DateTime_List.Remove(Group);
                        }
                        if (!MainThread.IsMainThread)
                        {
                            Group = Group + " async";
                        }
                        Performance_Group_List.Add(new Dictionary<string, int>() { { Group, Track_Millisecunds } });
                        if (CoreLog.Debug_Log_Active)
                        {
                            Console.WriteLine("MideLor.CorePerformance.Track " + Group + " " + Track_Millisecunds.ToString());
                        }
                    }
                    if (Performace_Start_Is_Finish)
                    {
                        // Next(0, 5) yields 0 to 4, so after the start phase each tracked call,
                        // start or end, triggers a send with a chance of 1 in 5.
                        if (new Random().Next(0, 5) == 0)
                        {
                            Performance_Send();
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marks the start phase finished, which enables the random sends in Track, and sends what
        /// has been collected so far. Groups still open stay in the start dictionary and are only
        /// listed on the console when debug output is active. The loop runs over a copy, so it
        /// iterates a stable set.
        /// </summary>
        public static void Performance_Complete()
        {
            Performace_Start_Is_Finish = true;
            if (Performace_Tracking_Allowed)
            {
                if (CoreLog.Debug_Log_Active && Performance_Group_Start_DateTime_List.Count > 0)
                {
                    foreach (KeyValuePair<string, DateTime> item in new Dictionary<string, DateTime>(Performance_Group_Start_DateTime_List))
                    {
                        Console.WriteLine("MideLor.Performance Missing Close " + item.Key);
                    }
                }
                Performance_Send();
            }
        }
        /// <summary>
        /// Stores the user's choice as the marker file, creating it for true and deleting it for
        /// false. It does not change the tracking flag, since only Initialize reads the file. The
        /// checks afterwards only log the resulting state.
        /// </summary>
        public static void Performance_File(bool Diagnostic_Data_Send)
        {
            try
            {
                CoreLog.debug("CorePerformance Performance_File set " + Diagnostic_Data_Send);
                if (Diagnostic_Data_Send)
                {
                    if (!File.Exists(Diagnostic_Data_Send_Path))
                    {
                        File.Create(Diagnostic_Data_Send_Path);
                    }
                }
                else
                {
                    if (File.Exists(Diagnostic_Data_Send_Path))
                    {
                        File.Delete(Diagnostic_Data_Send_Path);
                    }
                }
                if (File.Exists(Diagnostic_Data_Send_Path))
                {
                    CoreLog.debug("CorePerformance Performance_File File Exist");
                    if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        CoreLog.debug("CorePerformance Performance_File WiWi is on");
                    }
                }
                else
                {
                    CoreLog.debug("CorePerformance Performance_File File not Exist");
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
        /// <summary>
        /// Does nothing when tracking is off or nothing is pending. The pending list is copied and
        /// replaced before the background post, so spans added meanwhile go into the next batch.
        /// </summary>
        public static void Performance_Send()
        {
            if (Performace_Tracking_Allowed)
            {
                if (Performance_Group_List.Count > 0)
                {
                    CoreLog.debug("CorePerformance Performance_Send send " + Performance_Session_ID.ToString());
                    List<Dictionary<string, int>> json_stat_temp = new List<Dictionary<string, int>>(Performance_Group_List);
                    Performance_Group_List = new List<Dictionary<string, int>>();
                    Task.Run(async () =>
                    {
                        // Both flags are sent as "0" or "1".
                        int Debug_Device = 0;
                        if (CoreRun.Debug_Device)
                        {
                            Debug_Device = 1;
                        }
                        int First_Ever = 0;
                        if (CorePerformance.Performace_First_Start_Ever)
                        {
                            First_Ever = 1;
                        }
                        Dictionary<string, string> postData = new Dictionary<string, string>()
                        {
                            { "Platform", DeviceInfo.Platform.ToString() },
                            { "Platform_Version", DeviceInfo.VersionString },
                            { "Manufacturer", DeviceInfo.Manufacturer },
                            { "Model", DeviceInfo.Model },
                            { "App_Version", MideLor.config.CoreConfig.APP_Version.ToString() },
                            { "Is_Debug", Debug_Device.ToString() },
                            { "Is_First_Start", First_Ever.ToString() },
                        };
                        // The first batch goes without a session ID. When a response carries one,
                        // later batches send it back.
                        if (Performance_Session_ID > 0)
                        {
                            postData["Performance_Session_ID"] = Performance_Session_ID.ToString();
                        }
                        postData.Add("Performance_Log_V1", CoreCoding.SerializeToJson(json_stat_temp));
                        Dictionary<string, object> Return = CoreAPP_API.PostJSONObjectToURL_Short(MideLor.config.CoreConfig.API_URL + "diagnostic_data/", postData);
                        CoreLog.debugJSON("CorePerformance Performance_Send ready", Return);
                        if (Return.ContainsKey("Status"))
                        {
                            if (Return.ContainsKey("Performance_Session_ID"))
                            {
                                // The ID is read only when the response also has Status. A value
                                // that is not an integer makes int.Parse throw inside the task.
                                Performance_Session_ID = int.Parse(Return["Performance_Session_ID"].ToString());
                                CoreLog.debug("CorePerformance Performance_Send ready " + Return["Performance_Session_ID"]?.ToString());
                            }
                        }
                    }).ConfigureAwait(false);
                }
            }
        }
    }
}
