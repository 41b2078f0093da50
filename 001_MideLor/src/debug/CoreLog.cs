/*
 * Writes debug and error messages to the console and keeps a running text of every non-sensible
 * message in Error_Step_Log, newest first; the exception handler attaches this text to its
 * reports. Most console output depends on Debug_Log_Active, which the first call of any logging
 * method turns on when a marker file exists in local application data. Each step log entry is the
 * value of CoreClock.DateTimeMillisecondsNow, a space, the message and a newline.
 */
using System;
using System.IO;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.debug
{
    public class CoreLog
    {
        private static bool Initialized = false;
        public static readonly string Debug_Log_Activate_Path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Debug_Activate.txt");
        public static bool Debug_Log_Active { get; set; } = false;

        public static String Error_Step_Log { get; set; }

        /// <summary>
        /// This only ever switches the flag on, and it runs once per process, so deleting the
        /// marker file later has no effect.
        /// </summary>
        private static void initialized()
        {
            if (File.Exists(Debug_Log_Activate_Path))
            {
                Debug_Log_Active = true;
            }
        }

        public static void debug(String message, bool isSensible = false)
        {
            if (!Initialized)
            {
                Initialized = true;
                initialized();
            }
            if (!MainThread.IsMainThread)
            {
                // Off the main thread the message gets a suffix naming the managed thread, for
                // example "Load async 7", and the suffix is kept in the step log too.
                message = message + " async " + Thread.CurrentThread.ManagedThreadId;
            }
            if (Debug_Log_Active)
            {
                Console.WriteLine("CoreLog " + message);
            }
            if (!isSensible)
            {
                // Prepending keeps the newest entry first: after logging A and then B, the text
                // starts with B's line followed by A's. The initial null log concatenates as empty
                // text.
                Error_Step_Log = CoreClock.DateTimeMillisecondsNow() + " " + message + "\n" + Error_Step_Log;
            }
        }
        /// <summary>
        /// Serializes to_json twice, once for the console and once for the step log. A failure
        /// anywhere is printed and then reported through SentryException, which itself logs through
        /// error.
        /// </summary>
        public static void debugJSON(String message, Object to_json, bool isSensible = false)
        {
            try
            {
                if (!Initialized)
                {
                    Initialized = true;
                    initialized();
                }
                if (!MainThread.IsMainThread)
                {
                    message = message + " async " + Thread.CurrentThread.ManagedThreadId;
                }
                if (Debug_Log_Active)
                {
                    Console.WriteLine("CoreLog " + message + " json " + CoreCoding.SerializeToJson(to_json));
                }
                if (!isSensible)
                {
                    Error_Step_Log = CoreClock.DateTimeMillisecondsNow() + " " + message + " json " + CoreCoding.SerializeToJson(to_json) + "\n" + Error_Step_Log;
                }
            }
            catch (Exception error)
            {
                Console.WriteLine("CoreLog Error at json " + message + " json");
                CoreExceptionHandler.SentryException(error, true);
            }
        }
        public static void error2(String message, bool isSensible = false)
        {
            if (!Initialized)
            {
                Initialized = true;
                initialized();
            }
            // Unlike the other methods, the thread suffix is added only while console output is
            // active, so otherwise the step log entry lacks it.
            if (Debug_Log_Active)
            {
                if (!MainThread.IsMainThread)
                {
                    message = message + " async " + Thread.CurrentThread.ManagedThreadId;
                }
                Console.Error.WriteLine("CoreLog Error " + message);
            }
            if (!isSensible)
            {
                Error_Step_Log = CoreClock.DateTimeMillisecondsNow() + " " + message + "\n" + Error_Step_Log;
            }
        }
        public static void error(Exception ex, bool isSensible = false)
        {
            String message = ex.Message;
            if (!MainThread.IsMainThread)
            {
                message = message + " async " + Thread.CurrentThread.ManagedThreadId;
            }
            if (!Initialized)
            {
                Initialized = true;
                initialized();
            }
            // The stack trace and serialized exception are always printed: to standard error when
            // debug output is active, otherwise to standard output. Only the message goes into the
            // step log.
            if (Debug_Log_Active)
            {
                Console.Error.WriteLine("CoreLog Error " + message);
                Console.Error.WriteLine("CoreLog Error StackTrace " + ex.StackTrace);
                Console.Error.WriteLine("CoreLog Error json " + CoreCoding.SerializeToJson(ex));
            }
            else
            {
                Console.WriteLine("CoreLog Error StackTrace " + ex.StackTrace);
                Console.WriteLine("CoreLog Error json " + CoreCoding.SerializeToJson(ex));
            }
            if (!isSensible)
            {
                Error_Step_Log = CoreClock.DateTimeMillisecondsNow() + " " + message + "\n" + Error_Step_Log;
            }
        }
    }
}
