/*
 * Measures the time between a start and an end call for a named group and prints it to the
 * console, but only on a debug device. Start times live in a shared static dictionary keyed by
 * group, so each start must be matched by an end with the same name, which may come from any
 * thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace MideLor.debug
{
    public class CoreDebugPerformance
    {
        public static Dictionary<string, DateTime> Performance_Group_Start_DateTime_List { get; set; } = new Dictionary<string, DateTime>();

        public static void Track(string Group, bool isStart = false)
        {
            if (CoreRun.Debug_Device)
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
                    CoreLog.debug(Track_Output, false);
                    if (isStart)
                    {
                        // A repeated start for a group that is still open keeps the first time, so
                        // the measured span covers the earliest start.
                        if (Performance_Group_Start_DateTime_List.ContainsKey(Group) == false)
                        {
                            Performance_Group_Start_DateTime_List.Add(Group, DateTime.Now);
                        }
                    }
                    else
                    {
                        if (Performance_Group_Start_DateTime_List.ContainsKey(Group))
                        {
                            // An end without a matching start reports 0. Otherwise the span is
                            // truncated: a start at 12.000 s and an end at 13.2507 s gives 1250.7
                            // ms, printed as 1250.
                            Track_Millisecunds = (int)(DateTime.Now - Performance_Group_Start_DateTime_List[Group]).TotalMilliseconds;
                            Performance_Group_Start_DateTime_List.Remove(Group);
                        }
                        if (!MainThread.IsMainThread)
                        {
                            Group = Group + " async";
                        }
                        if (CoreLog.Debug_Log_Active)
                        {
                            Console.WriteLine("MideLor.CorePerformance.Debug " + Group + " " + Track_Millisecunds.ToString());
                        }
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
