/*
 * Runs the app's startup sequence and acts as the shared settings store that the rest of the app
 * reads and writes. The constructor marks the start and decides whether this is a fresh install, a
 * cache that needs defaults refilled, or an app update. It also applies the device and saved
 * language, records the first start time, fires start/install/update counters and stores
 * Mobile_Device_ID as an int. Get and SaveType sit over CorePreferences, with the static
 * Core_Cache_Data dictionary as an in-memory layer that Get fills and SaveType always updates.
 * Defaults come from CoreConfig through GetDefault. Stat counters go into the stat_sync table per
 * local day, or wait in Stat_Sync_Temp until CoreDB raises DB_Is_Perfect. Read_Remote_Config posts
 * to the server and feeds returned values into the settings storage.
 */
using MideLor.config;
using MideLor.ads; 
using MideLor.debug;
using MideLor.db;
using MideLor.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor
{
    /// <summary>
    /// All state is static, so Get, Save and the stat calls work without an instance; creating an
    /// instance only runs the startup steps in the constructor, and running it again repeats them
    /// against the already stored values.
    /// </summary>
    public class CoreRun
    {
        /// <summary>
        /// Success Status for First_Start_Ever
        /// </summary>
        public static Boolean Is_First_Started { get; private set; } = false;

        /// <summary>
        /// Success Status for Update
        /// </summary>
        public static Boolean Is_Update { get; private set; } = false;

        /// <summary>
        /// Flag to detect the App is Started
        /// </summary>
        public static Boolean Started { get; private set; }

        /// <summary>
        /// Dictionary to Store preferences
        /// to avoid deserialisation
        /// </summary>
        static Dictionary<string, Object> Core_Cache_Data { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Force the App to be in Debug Mode
        /// </summary>
        public static bool Debug_Device = false;

        /// <summary>
        /// Force the App to be in Screenshot Mode
        /// </summary>
        public static bool Screenshot_Modus = false;

        /// <summary>
        /// Sets the current Language from Device.
        /// en, de, ru, es, de-DE, pt-BR, es-BR, CS, NL
        /// </summary>
        public static string Language { get; set; }

        /// <summary>
        /// Holds stat events while the database is not ready; each entry is a one-pair dictionary
        /// of local US-format date to stat field, so repeated events become separate entries and
        /// are each counted on flush.
        /// </summary>
        public static List<Dictionary<string, string>> Stat_Sync_Temp { get; set; } = new List<Dictionary<string, string>>();

        static List<Dictionary<string, int>> Stat_Sync { get; set; }

        /// <summary>
        /// Starts as false; only code in this assembly can set it.
        /// </summary>
        public static Boolean Internet_Is_Useable { get; internal set; } = false;

        public static List<viewmodel.viewmodelApp_Recommendation_List> App_Recommendation_List { get; set; }

        /// <summary>
        /// Turned on by the constructor when a debugger is attached.
        /// </summary>
        public static Boolean Performance_Modus = false;


        // ensure only CoreRun_Date to Know Current Date
        public static System.Globalization.CultureInfo System_Culture = new CultureInfo(CoreConfig.Language_Fallback);

        /// <summary>
        /// Init CoreRun class
        /// Checks the cache, the language and the app version
        /// </summary>
        public CoreRun()
        {
            // Starts a timing that the call with the same name and false closes at the end of the
            // constructor; if a step inside the try throws, that step's own closing Track call is
            // skipped while this outer one still runs.
            CorePerformance.Track("MideLor.CoreRun Initialize");
            CoreMaster.InitCalendarCrashFix();

            // Core Started
            Started = true;

            // Setting the Debug Modus by dragging
            // Debug from VisualStudio
            if (Debugger.IsAttached)
            {
                // Attaching a debugger switches on debug logging and Performance_Modus for this
                // run only; nothing here stores these flags.
                CoreLog.Debug_Log_Active = true;
                Performance_Modus = true;
            }

            /// Master Config Debug Device for quick Switches
            if (Debug_Device)
            {
                // Debug_Device is a public static field, so it has to be set before the
                // constructor runs for this branch to take effect.
                CoreConfig.CheckMaster();
            }

            // sets fallback language
            Language = "EN";

            // Every startup step shares this one try, so an exception stops all later steps, is
            // reported, and the constructor still finishes normally.
            try
            {
                // Marks this launch so the Start_App check further down finds the key, counts
                // New_App_Start and removes it again; SaveType writes preferences only when the
                // value differs from what Get returns, so a default of true for this key would
                // leave preferences without it.
                Save<bool>("Start_App", true);

                // Check Core_Cache_Version and App_Version_Now
                // to check if settings are valid or outdated.
                // if so wipe all Values to defined default Values
                CorePerformance.Track("MideLor.CoreRun Cache_Version check");
                // A missing Cache_Version is taken as a fresh install; otherwise Validate_Cache
                // decides whether missing defaults are refilled.
                if (!CorePreferences.ContainsKey("Cache_Version"))
                {
                    // Mark App new installed
                    CoreLog.debug("CoreRun.is first_start");

                    // On a fresh install the stored version equals CoreConfig.APP_Version, so the
                    // update check below does not fire in the same run.
                    Save<Int32>("App_Version_Now", CoreConfig.APP_Version);
                    Save<Int32>("Cache_Version", CoreConfig.Cache_Version_Now);
                    // Call_Install is a one-shot marker read and removed a few steps later in this
                    // constructor, which turns it into the New_App_Install stat.
                    Save<bool>("Call_Install", true);

                    // Is_First_Started and Is_Update are only ever set to true here, so each
                    // reflects only this launch.
                    Is_First_Started = true;
                }
                else if (!Validate_Cache())
                {
                    // Wipe Wrong Cache
                    // There is Something Wrong (Update)
                    Wipe_Cache_Factory_Setting();
                }
                CorePerformance.Track("MideLor.CoreRun Cache_Version check", false);

                // Setting the Culture Language Settings 
                CorePerformance.Track("MideLor.CoreRun Check_Language");
                // Runs before Language_Change so that an unsupported Language_Selected is already
                // replaced by the fallback when it is read on the next line.
                CoreRun.Check_Language(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
                CorePerformance.Track("MideLor.CoreRun Check_Language", false);

                // Set Language from Settings
                // but set fallback initial
                CorePerformance.Track("MideLor.CoreRun Language_Change");
                // The returned Task is not awaited, so the culture switch finishes on the main
                // thread at some later point, and an exception inside it does not reach this try.
                CoreRun.Language_Change(CoreRun.Get<string>("Language_Selected"));
                CorePerformance.Track("MideLor.CoreRun Language_Change", false);

                // This is the Update Mechanism
                //if version changed
                CorePerformance.Track("MideLor.CoreRun App_Version_Now");
                // Update detection compares the stored version with the build's version; e.g.
                // stored 41 and APP_Version 42 saves 42, counts New_App_Update, starts a
                // background device sync and sets Is_Update, and the next launch sees 42 and skips
                // this.
                if (CoreRun.Get<int>("App_Version_Now") < CoreConfig.APP_Version)
                {
                    CoreLog.debug("MideLor.CoreRun new version install old " + CoreRun.Get<int>("App_Version_Now") + " new " + CoreConfig.APP_Version);
                    CoreRun.Save<Int32>("App_Version_Now", CoreConfig.APP_Version);
                    CoreRun.Call_Stats("New_App_Update");

                    // Fire-and-forget: the constructor does not wait for the device sync or see
                    // its errors.
                    Task.Run(async () =>
                    {   
                        CoreAPP_API.Sync_Mobile_Device();
                    });

                    Is_Update = true;
                }
                CorePerformance.Track("MideLor.CoreRun App_Version_Now", false);

                // setting first_start_datetime
                if (!CorePreferences.ContainsKey("First_Start_DateTime"))
                {
                    // Written once, in UTC, the first time the key is absent; later launches keep
                    // the original value.
                    Save<DateTime>("First_Start_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                }
                
                // Call Stat for App Install
                if (CorePreferences.ContainsKey("Call_Install"))
                {
                    // Call_Install exists only after the fresh-install branch above, and removing
                    // it before the stat call means each install is counted once.
                    CorePerformance.Performace_First_Start_Ever = true;
                    Remove("Call_Install");
                    CoreRun.Call_Stats("New_App_Install");
                }
                
                // Call Stat for App Start
                if (CorePreferences.ContainsKey("Start_App"))
                {
                    // The key is removed before counting so the stat is tied to the Save of
                    // Start_App made at the top of this constructor.
                    Remove("Start_App");
                    CoreRun.Call_Stats("New_App_Start");
                }

                // Init Device_ID
                try
                {
                    CoreLog.debug("MideLor.CoreRun Mobile_Device_ID test int");
                    // Probes whether the stored value reads as an int; Throw_Exception makes a
                    // failed preference read throw into the catch below instead of quietly
                    // returning the default.
                    CoreRun.Get<int>("Mobile_Device_ID", null, true);
                    CoreLog.debug("MideLor.CoreRun Mobile_Device_ID match int");
                }
                catch
                {
                    // Converts a value stored as text into an int, e.g. "123" becomes 123 and an
                    // empty string becomes 0; text that int.Parse rejects throws into the outer
                    // catch and stops the remaining steps.
                    CoreLog.debug("MideLor.CoreRun Mobile_Device_ID is not int");
                    string device_id = CoreRun.Get<string>("Mobile_Device_ID");
                    if (device_id != "")
                    {
                        CoreRun.Save<int>("Mobile_Device_ID", int.Parse(device_id));
                    }
                    else
                    {
                        CoreRun.Save<int>("Mobile_Device_ID", 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the startup steps is reported through the exception handler and
                // not rethrown.
                CoreExceptionHandler.SentryMideLorException(e);
            }

            CorePerformance.Track("MideLor.CoreRun Initialize", false);
        }

        /// <summary>
        /// Setting the new LanguageCulture
        /// important for Calendar DateTimeValues etc
        /// </summary>
        /// <param name="To_Language"></param>
        public async static Task<bool> Language_Change(string To_Language)
        {
            CoreLog.debug("CoreRun.Language_Change " + To_Language);

            // Carries the outcome of the main-thread block back out, because
            // InvokeOnMainThreadAsync only signals completion and the culture code reports success
            // or failure through this source.
            var tcs = new TaskCompletionSource<bool>();
            // Culture and resource settings are applied on the main thread so the UI-facing state
            // changes there.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    // An unknown culture name makes the CultureInfo constructor throw, which lands
                    // in the catch and is stored on tcs; the culture settings below stay as they
                    // were.
                    System_Culture = new CultureInfo(To_Language);
                    Thread.CurrentThread.CurrentCulture = System_Culture;
                    Thread.CurrentThread.CurrentUICulture = System_Culture;
                    // Setting DefaultThreadCurrentCulture makes threads started afterwards use the
                    // same culture, not only the main thread.
                    CultureInfo.DefaultThreadCurrentCulture = System_Culture;
                    CultureInfo.CurrentCulture = System_Culture;
                    LangResources.Culture = System_Culture;
                    helper.Translator.Change_Language(To_Language);
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            // Save the Settings to avoid resetting it after each App restart
            if (Get<string>("Language_Selected") != To_Language)
            {
                // Runs even if the culture could not be created, because the failure is held in
                // tcs and does not stop this method before the save.
                Save<string>("Language_Selected", To_Language);
            }

            // After a failed switch this logs the previous culture, since System_Culture is only
            // replaced on success.
            CoreLog.debug("CoreRun.Language_Change done with " + System_Culture.TextInfo.CultureName);

            // The awaited block has already finished, so the task is complete and Result does not
            // block; if the block failed, Result throws the stored exception wrapped in an
            // AggregateException.
            return tcs.Task.Result;
        }

        /// <summary>
        /// Language Detection and Changer
        /// because of sometimes not correct api response for the prefered user language
        /// </summary>
        /// <param name="Language_Detected"></param>
        public static void Check_Language(string Language_Detected)
        {
            // A null Language_Detected throws on ToUpper and is reported here, leaving Language
            // unchanged.
            try
            {
                CoreLog.debug("CoreRun.Check_Language " + Language_Detected);

                // The two-letter name is uppercased, e.g. "de" becomes "DE", and
                // Mobile_Device_Language is written only when it differs.
                Language = Language_Detected.ToUpper();
                if (Get<string>("Mobile_Device_Language") != Language)
                {
                    Save<string>("Mobile_Device_Language", Language);
                }

                // Any selected language that is not a key of Language_Possible is replaced by
                // Language_Fallback, so Language_Change gets a supported name.
                if (!CoreConfig.Language_Possible.ContainsKey(Get<string>("Language_Selected")))
                {
                    Save<string>("Language_Selected", CoreConfig.Language_Fallback);
                }
                 
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }
         
        /// <summary>
        /// Forwards only the key, so Get's default lookup and non-throwing behaviour apply.
        /// </summary>
        public static T GetReflection<T>(string Cache_Key)
        {
            return Get<T>(Cache_Key);
        }

        /// <summary>
        /// central Getter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Cache_Key"></param>
        /// <returns></returns>
        public static T Get<T>(string Cache_Key, object Cache_Default = null, bool Throw_Exception = false)
        {
            // Stays null for types other than the seven handled below.
            Object returnValue = null;

            // we try to get the value from Core_Cache_Data
            if (Core_Cache_Data.ContainsKey(Cache_Key))
            {
                try
                {
                    // A cached value is converted to T, e.g. an Int64 of 5 read as Int32 gives 5;
                    // if conversion fails, the entry is dropped and reported, and the value is
                    // read again from preferences.
                    return (T)Convert.ChangeType(Core_Cache_Data[Cache_Key], typeof(T));
                }
                catch
                {
                    string messageString = "CoreRun Get " + Cache_Key + " wrong type cache " + Core_Cache_Data[Cache_Key].GetType() + " but want " + typeof(T);
                    CoreLog.debug(messageString);
                    Core_Cache_Data.Remove(Cache_Key);
                    CoreExceptionHandler.SentryException(new Exception(messageString),true);
                }
            }

            // fast read from the cache
            // then load from CorePreference
            try
            {
                // A caller-supplied default takes precedence; otherwise the configured or zero
                // default from GetDefault is used.
                if (Cache_Default == null)
                {
                    Cache_Default = GetDefault<T>(Cache_Key);
                }

                // Each cast unboxes the default, which needs its exact type, e.g. an Int32 default
                // for a Double key throws InvalidCastException and goes to the catch. For any
                // other T returnValue stays null, and the log call below throws for keys other
                // than banner.png.
                if (typeof(T) == typeof(Boolean))
                    returnValue = CorePreferences.Get(Cache_Key, (Boolean)Cache_Default);
                if (typeof(T) == typeof(Double))
                    returnValue = CorePreferences.Get(Cache_Key, (Double)Cache_Default);
                if (typeof(T) == typeof(Int32))
                    returnValue = CorePreferences.Get(Cache_Key, (Int32)Cache_Default);
                if (typeof(T) == typeof(Single))
                    returnValue = CorePreferences.Get(Cache_Key, (Single)Cache_Default);
                if (typeof(T) == typeof(Int64))
                    returnValue = CorePreferences.Get(Cache_Key, (Int64)Cache_Default);
                if (typeof(T) == typeof(String))
                    returnValue = CorePreferences.Get(Cache_Key, (String)Cache_Default);
                if (typeof(T) == typeof(DateTime))
                    returnValue = CorePreferences.Get(Cache_Key, (DateTime)Cache_Default);

                // banner.png is left out of the log because its value is large.
                if(Cache_Key != "banner.png")
                    CoreLog.debug("CoreRun Get " + Cache_Key + " get new " + returnValue.ToString());

                // Caches the preference value so later reads of this key skip CorePreferences
                // until it is removed or the cache is cleared.
                Core_Cache_Data[Cache_Key] = returnValue;
            }
            catch (Exception e)
            {
                CoreLog.debug("CoreRun Get " + Cache_Key + " wrong type new " + e.Message);

                // Throw_Exception lets a caller detect a type mismatch, as the Mobile_Device_ID
                // probe in the constructor does.
                if (Throw_Exception)
                {
                    throw e;
                }
                else
                {
                    // A failed read still returns a usable value: the configured default, or a
                    // zero value when none is set.
                    return GetDefault<T>(Cache_Key);
                }
            }

            // Converts the boxed preference value back to T, matching the cached-path result.
            return (T)Convert.ChangeType(returnValue, typeof(T));
        }

        /// <summary>
        /// Returns the Default for this defined cache key. To avoid loading from CorePreferences
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Cache_Key"></param>
        /// <param name="Cache_Default"></param>
        /// <returns></returns>
        public static T GetDefault<T>(string Cache_Key, object Cache_Default = null)
        {
            // An explicit Cache_Default skips the lookups and is only converted to T.
            if (Cache_Default == null)
            {
                if (CoreConfig.Core_Cache_Default.ContainsKey(Cache_Key))
                {
                    Cache_Default = CoreConfig.Core_Cache_Default[Cache_Key];
                }

                // App_Cache_Default is checked after Core_Cache_Default, so for a key present in
                // both the app value wins.
                if (CoreConfig.App_Cache_Default.ContainsKey(Cache_Key))
                {
                    Cache_Default = CoreConfig.App_Cache_Default[Cache_Key];
                }

                if (Cache_Default != null)
                {
                    // Configured defaults are converted with Convert.ChangeType, so a default
                    // stored as Int64 can be read as Int32.
                    return (T)Convert.ChangeType(Cache_Default, typeof(T));
                }
                else
                {
                    // Without a configured default the supported types get false, 0, an empty
                    // string or DateTime.MinValue. Any other T leaves null, which converts to null
                    // for reference types and throws for value types.
                    if (typeof(T) == typeof(Boolean))
                    {
                        if (Cache_Default == null)
                            Cache_Default = false;
                    }
                    else
                    if (typeof(T) == typeof(Double))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (Double)0;
                    }
                    else
                    if (typeof(T) == typeof(Int32))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (Int32)0;
                    }
                    else
                    if (typeof(T) == typeof(Single))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (Single)0;
                    }
                    else
                    if (typeof(T) == typeof(Int64))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (Int64)0;
                    }
                    else
                    if (typeof(T) == typeof(String))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (String)"";
                    }
                    else
                    if (typeof(T) == typeof(DateTime))
                    {
                        if (Cache_Default == null)
                            Cache_Default = (DateTime)DateTime.MinValue;
                    }
                }
            }

            return (T)Convert.ChangeType(Cache_Default, typeof(T));
        }

        /// <summary>
        /// Get all Settings as a Dictionray
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetAll()
        {
            // Reads straight from CorePreferences, so values kept only in Core_Cache_Data are not
            // included.
            return CorePreferences.GetAll();
        }


        /// <summary>
        /// Save Cache and if exists save it als DateTime Value
        /// for Better Sync mechanism
        /// </summary>
        /// <param name="Cache_Key"></param>
        /// <param name="Cache_Object"></param>
        public static void Save<T>(string Cache_Key, object Cache_Object)
        {
            // T only chooses the comparison and storage branch in SaveType; Cache_Object has to be
            // boxed as exactly that type because the casts there unbox it.
            SaveType(Cache_Key, Cache_Object, typeof(T));
        }

        public static void SaveType(string Cache_Key, object Cache_Object, Type T, bool User_Sync_Change = true)
        {
            // Becomes true only when the new value differs from the current one and is written to
            // preferences; it controls the sync timestamp and the user sync below.
            Boolean is_changed = false;

            // only not so large values for performance logs
            if (Cache_Key != "banner.png")
            {
                // A null Cache_Object throws on the ToString call below, and the exception is not
                // caught in this method.
                CoreLog.debug("CoreRun SaveType " + Cache_Key + " " + Cache_Object + " T " + T);
            }

            // REMOVE_IT_NOW is a Magic Word for remove a cachekey
            if (Cache_Object.ToString() == "REMOVE_IT_NOW")
            {
                // The REMOVE_IT_NOW value removes the key, its preference and its _Last_ED_DT
                // stamp only when the key is present in Core_Cache_Data; otherwise nothing is
                // removed.
                if (Core_Cache_Data.ContainsKey(Cache_Key))
                {
                    Core_Cache_Data.Remove(Cache_Key);
                    // now check and refresh cache and store
                    CorePreferences.Remove(Cache_Key);
                    CorePreferences.Remove(Cache_Key + "_Last_ED_DT");
                }
                // Returning here keeps REMOVE_IT_NOW from being stored as a value.
                return;
            }


            // Check for value to be changed
            // push to server
            if (T == typeof(Boolean))
            {
                // The current value comes from Get, which also caches it. Preferences are written
                // only on a difference, e.g. a stored Int32 of 3 saved as 3 changes nothing while
                // 4 is written. A missing key whose new value equals its default is therefore not
                // written to preferences.
                if (Get<Boolean>(Cache_Key) != (Boolean)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (Boolean)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(Double))
            {
                if (Get<Double>(Cache_Key) != (Double)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (Double)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(Int32))
            {
                if (Get<Int32>(Cache_Key) != (Int32)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (Int32)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(Single))
            {
                if (Get<Single>(Cache_Key) != (Single)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (Single)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(Int64))
            {
                if (Get<Int64>(Cache_Key) != (Int64)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (Int64)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(String))
            {
                if (Get<String>(Cache_Key) != (String)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (String)Cache_Object);
                    is_changed = true;
                }
            }
            else
            if (T == typeof(DateTime))
            {
                if (Get<DateTime>(Cache_Key) != (DateTime)Cache_Object)
                {
                    CorePreferences.Set(Cache_Key, (DateTime)Cache_Object);
                    is_changed = true;
                }
            }

            // save anyway for performance
            // this save into it is not really save to see any changes  
            // because the concatenated values is only in cache stored
            Core_Cache_Data[Cache_Key] = Cache_Object;


            // Check if changed
            if (is_changed)
            {
                // Stamps the key with the user's last sync time so the sync logic can tell when it
                // was edited.
                Save_Sync_DateTime(Cache_Key);

                // change sync mechanism only if user is logged in yet
                // do not change on settings screen
                if (Get<int>("User_ID") > 0 & User_Sync_Change)
                {
                    // Both conditions are evaluated because of the non-short-circuit &; only a
                    // logged-in user (User_ID above 0), a call that allows sync, and a key listed
                    // in User_App_Cache_Sync_Possible start a background Sync_User_Data.
                    if (CoreUserConfig.User_App_Cache_Sync_Possible.ContainsKey(Cache_Key))
                    {
                        // Fire-and-forget, so SaveType returns before the user data sync runs, and
                        // its errors are not seen here.
                        Task.Run(async () =>
                        {
                            // sweet push only changed value to API to update 
                            DependencyService.Get<interfaces.IUser_Manager>().Sync_User_Data(true);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Remove this Key out of Preferences
        /// </summary>
        /// <param name="Cache_Key"></param>
        public static void Remove(string Cache_Key)
        {
            // Clears all three places a key can live: the memory cache, its preference and its
            // _Last_ED_DT stamp.
            Core_Cache_Data.Remove(Cache_Key);
            CorePreferences.Remove(Cache_Key);
            CorePreferences.Remove(Cache_Key + "_Last_ED_DT");
        }

        /// <summary>
        /// Clean Cache Items
        /// </summary>
        internal static void Clear_All_Cache()
        {
            // Only the memory layer is cleared; the next Get of each key reloads it from
            // CorePreferences.
            Core_Cache_Data.Clear();
        }

        /// <summary>
        /// Uses the value of User_Last_Sync_DateTime, not the current time, e.g. saving key X
        /// writes X_Last_ED_DT equal to the last sync time in both the cache and preferences.
        /// </summary>
        private static void Save_Sync_DateTime(string Cache_Key)
        {
            Core_Cache_Data[Cache_Key + "_Last_ED_DT"] = Get<DateTime>("User_Last_Sync_DateTime");
            CorePreferences.Set(Cache_Key + "_Last_ED_DT", Get<DateTime>("User_Last_Sync_DateTime"));
        }


        /// <summary>
        /// This Method Call_Stats / Stat_DB
        /// with the selected Value
        /// </summary>
        public static void Call_Stats(String Stat_Field)
        {
            // run fire/forget without result we do not need to wait for the result
            Task.Run(async () =>
            {
                // Called from Task.Run so the caller never waits for the database work, and any
                // error is reported inside Call_Stats_Async.
                Call_Stats_Async(Stat_Field);

            });
        }

        /// <summary>
        /// Keeps one stat_sync row per field and local day and increments its counter for each
        /// call.
        /// </summary>
        private static void Call_Stats_Async(String Stat_Field)
        {
            try
            {
                CoreLog.debug("MideLor.CoreRun Call_Stats " + Stat_Field);

                // An empty field name is ignored.
                if (Stat_Field != "")
                {
                    // Get Date for all Timestamps
                    String Collect_Date = CoreClock.getDateUS(CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_Local), CoreClockFormat.Clock_Format_Local);

                    // push into the stats temp list
                    if (CoreDB.CoreDB_Property.DB_Is_Perfect)
                    {
                        //if we have no date for now create a new stat_sync row
                        if (CoreDB.Query<table_stat_sync>("select * from stat_sync where Stat_Sync_Field=? and Stat_Sync_Date_US=? limit 1", Stat_Field, Collect_Date).Count == 0)
                        {
                            // A new row starts at 0 and the update below raises it, so the first
                            // event of a day ends with a count of 1 and a second event the same
                            // day with 2.
                            CoreDB.Insert(new table_stat_sync { Stat_Sync_Field = Stat_Field, Stat_Sync_Date_US = Collect_Date, Stat_Sync_Count = 0 });
                        }

                        // after creating we add the new value to the count
                        CoreDB.Execute("update stat_sync set Stat_Sync_Count=Stat_Sync_Count+1 where Stat_Sync_Date_US=? and Stat_Sync_Field=?", Collect_Date, Stat_Field);
                    }
                    else
                    {
                        // The local date is captured now, so a buffered event is still counted on
                        // the day it happened when it is flushed later.
                        Stat_Sync_Temp.Add(new Dictionary<string, string>() { { Collect_Date, Stat_Field } });
                        // Flushes at once if the database has become ready, or subscribes to its
                        // readiness change.
                        CoreDB_Check();
                    }
                }
            }
            catch(Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }

        /// <summary>
        /// Flushes buffered stats once CoreDB reports DB_Is_Perfect, or waits for that by
        /// subscribing to its PropertyChanged event.
        /// </summary>
        private static void CoreDB_Check()
        {
            try
            {
                CoreLog.debug("MideLor.CoreRun CoreDB_Check");

                // check if database is ready to write data
                if (CoreDB.CoreDB_Property.DB_Is_Perfect)
                {
                    // detache to avoid loops
                    CoreDB.CoreDB_Property.PropertyChanged -= CoreDB_PropertyChanged;
                    // The handler is detached before flushing so later property changes do not
                    // flush again; the flag lets a later not-ready call attach it once more.
                    CoreDB_Check_Is_Attached = false;

                    CoreLog.debug("MideLor.CoreRun CoreDB_Check DB_Is_Perfect is true");

                    // push all the Stats into database
                    Task.Run(async () =>
                    {
                        // we store this values and perform the db query in a fire/forget task

                        if (Stat_Sync_Temp.Count > 0)
                        {
                            // Works on a copy and clears the shared list, so events added after
                            // this point stay for the next flush and are not lost with the cleared
                            // ones.
                            List<Dictionary<string, string>> stat_sync_temp = new List<Dictionary<string, string>>(Stat_Sync_Temp);
                            Stat_Sync_Temp.Clear();

                            // Each buffered pair runs the same insert-if-missing and increment as
                            // Call_Stats_Async, so buffered and direct events add up in the same
                            // rows.
                            foreach (Dictionary<string, string> item in stat_sync_temp)
                            {
                                foreach (KeyValuePair<string, string> kvp in item)
                                {
                                    string date = kvp.Key;
                                    string stat = kvp.Value;

                                    //if we have no date for now create a new stat_sync row
                                    if (CoreDB.Query<table_stat_sync>("select * from stat_sync where Stat_Sync_Field=? and Stat_Sync_Date_US=? limit 1", stat, date).Count == 0)
                                    {
                                        CoreDB.Insert(new table_stat_sync { Stat_Sync_Field = stat, Stat_Sync_Date_US = date, Stat_Sync_Count = 0 });
                                    }

                                    CoreDB.Execute("update stat_sync set Stat_Sync_Count=Stat_Sync_Count+1 where Stat_Sync_Date_US=? and Stat_Sync_Field=?", date, stat);
                                }
                            }
                        }
                    });
                }
                else
                {
                    // The flag keeps the handler from being added twice when several events are
                    // buffered before the database is ready.
                    CoreLog.debug("MideLor.CoreRun CoreDB_Check DB_Is_Perfect is false");

                    if (!CoreDB_Check_Is_Attached)
                    {
                        CoreDB_Check_Is_Attached = true;
                        CoreDB.CoreDB_Property.PropertyChanged += CoreDB_PropertyChanged;
                    }
                }
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }
        /// <summary>
        /// Records whether CoreDB_PropertyChanged is currently subscribed.
        /// </summary>
        static Boolean CoreDB_Check_Is_Attached = false;
        /// <summary>
        /// Only a change of DB_Is_Perfect leads to a new check; other property names are logged and
        /// ignored.
        /// </summary>
        private static void CoreDB_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                CoreLog.debug("MideLor.CoreRun PropertyChanged " + e.PropertyName);

                if (e.PropertyName == "DB_Is_Perfect")
                {
                    CoreDB_Check();
                }
            }
            catch (Exception exs)
            {
                CoreExceptionHandler.SentryMideLorException(exs);
            }
        }


        /// <summary>
        /// Read Remote Configs
        /// </summary>
        public static void Read_Remote_Config()
        {
            // Any failure, including a null value in OW, is reported and stops the remaining work,
            // without saving the sync time.
            try
            {
                // Reload Updates every Day
                if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("Remote_Config_Last_Sync_DateTime"), CoreClockFormat.Clock_Format_UTC, 1))
                {
                    // Reports Android for every platform other than iOS.
                    string OS = "Android";
                    if(Device.RuntimePlatform=="iOS")
                    {
                        OS = "iOS";
                    }
                    // Read Server for update
                    Dictionary<String, String> data = new Dictionary<String, String>();
                    // Sends the current culture name, platform and App_ID as the request fields.
                    data["lang"] = CultureInfo.CurrentCulture.TextInfo.CultureName;
                    data["OS"] = OS;
                    data["App_ID"] = MideLor.config.CoreConfig.App_ID.ToString();

                    // Posts to the rc/ path under CoreConfig.API_URL and receives the parsed
                    // response as a dictionary.
                    Dictionary<String, Object> rs = CoreAPP_API.PostJSONObjectToURL_Pure(CoreConfig.API_URL + "rc/", data);

                    CoreLog.debug("CoreRun Read_Remote_Config got responce");

                    // Only a response with Status "1" is applied; a missing or other status leaves
                    // the last sync time unchanged, so the next call asks again.
                    if (rs.ContainsKey("Status"))
                    {
                        // Fetch Status Response
                        string status = rs["Status"].ToString();

                        CoreLog.debug("CoreRun Read_Remote_Config found status " + status);

                        // Server sent a valid remote config
                        if (status == "1")
                        {
                            // 1 server sends new config values
                            if (rs.ContainsKey("OW"))
                            {
                                // Each OW entry is handed to the settings storage along with the
                                // runtime type of its value, which decides how the value is
                                // stored.
                                Dictionary<string, object> ow = CoreCoding.Convert<Dictionary<string, object>>(rs["OW"]);

                                foreach (KeyValuePair<string, object> kvp in ow)
                                {
                                    CoreViewmodel.CoreRun_Storage_Instance.Set_Value_From_Sync(kvp.Key, kvp.Value, kvp.Value.GetType());
                                }
                            }

                            // Storing the time limits fetching to the interval checked by
                            // checkDaysDiffs above.
                            CoreRun.Save<DateTime>("Remote_Config_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));

                            # region MideLor.ads
                            // Lets the ads code act on the new remote values after they are
                            // stored.
                            AdsSwitch.Work_RC();
                            #endregion

                        }
                    }
                }
            }
            catch(Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }

        public static bool Validate_Cache()
        {
            CorePerformance.Track("MideLor.CoreRun Validate_Cache");

            // The cache is invalid if the stored Cache_Version is below Cache_Version_Now or if
            // App_Version_Now is missing, e.g. a stored 2 against a current 3 fails.
            Boolean is_Valid = true;

            try
            {
                /// Cache Version
                if (CoreRun.Get<Int32>("Cache_Version") < CoreConfig.Cache_Version_Now)
                {
                    CoreLog.debug("CoreRun Validate_Cache fail because of Cache_Version to low");
                    is_Valid = false;
                }

                /// App Version
                if (!CorePreferences.ContainsKey("App_Version_Now"))
                {
                    CoreLog.debug("CoreRun Validate_Cache fail because of App_Version_Now");
                    is_Valid = false;
                }

                CoreLog.debug("CoreRun Validate_Cache " + is_Valid.ToString());
            }
            catch (Exception e)
            {
                // On an exception the result keeps whatever was set before it, which is true when
                // the first check throws.
                CoreExceptionHandler.SentryMideLorException(e);
            }

            CorePerformance.Track("MideLor.CoreRun Validate_Cache", false);
            return is_Valid;
        }


        /// <summary>
        /// Wipes all Preferences
        /// and fill it again by Factory Settings
        /// </summary>
        private static void Wipe_Cache_Factory_Setting()
        {
            // Refills only keys missing from preferences and keeps existing ones, then marks the
            // cache valid by saving the current Cache_Version.
            CorePerformance.Track("MideLor.CoreRun Wipe_Cache_Factory_Setting");
            try
            {
                // The cache is valid again from now on.
                CoreRun.Save<Int32>("Cache_Version", CoreConfig.Cache_Version_Now);

                // Fill Data which are exists in App_Cache_Default
                if (!CorePreferences.ContainsKey("App_Version_Now"))
                {
                    // Writing the current version here keeps the update check in the constructor
                    // from counting this run as an update.
                    CoreRun.Save<Int32>("App_Version_Now", CoreConfig.APP_Version);
                }

                // Fill Data which are exists in App_Cache_Default
                foreach (KeyValuePair<string, object> item in CoreConfig.App_Cache_Default)
                {
                    string Cache_Key = item.Key;
                    var Cache_Value = item.Value;
                    // The default's runtime type picks the SaveType branch; a null default would
                    // throw here and stop the refill.
                    var Cache_Type = Cache_Value.GetType();

                    // Because Get falls back to the same default, SaveType usually finds no change
                    // and only fills the memory entry; a Core default for a key that
                    // App_Cache_Default also holds with another value is written to preferences.
                    if (!CorePreferences.ContainsKey(Cache_Key))
                    {
                        CoreRun.SaveType(Cache_Key, Cache_Value, Cache_Type);
                    }
                }

                // Fill Data which are exists in Core_Cache_Default
                foreach (KeyValuePair<string, object> item in CoreConfig.Core_Cache_Default)
                {
                    string Cache_Key = item.Key;
                    var Cache_Value = item.Value;
                    var Cache_Type = Cache_Value.GetType();

                    if (!CorePreferences.ContainsKey(Cache_Key))
                    {
                        CoreRun.SaveType(Cache_Key, Cache_Value, Cache_Type);
                    }
                }
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
            CorePerformance.Track("MideLor.CoreRun Wipe_Cache_Factory_Setting", false);
        }

        /// <summary>
        /// Wipe Cache to factory default
        /// without Ads ATT and Personalized Settings
        /// </summary>
        internal static void Wipe_Cache_To_Factory_Setting()
        {
            // Overwrites every default key except Ads_Allowed_Show, then restores the two ad
            // consent values read first; keys with no configured default are kept.
            CorePerformance.Track("MideLor.CoreRun Wipe_Cache_To_Factory_Setting");
            try
            {
                // Keep the Ads_ATT_Requested and Ads_Personalized Settings
                Boolean Ads_ATT_Requested = CoreRun.Get<Boolean>("Ads_ATT_Requested");
                // Both values are read before the defaults are written, since those defaults may
                // include these keys.
                Boolean Ads_Personalized = CoreRun.Get<Boolean>("Ads_Personalized");

                // Fill Data which are exists in App_Cache_Default
                CoreRun.Save<Int32>("Cache_Version", CoreConfig.Cache_Version_Now);

                // Fill Data which are exists in App_Cache_Default
                foreach (KeyValuePair<string, object> item in CoreConfig.App_Cache_Default)
                {
                    // Ads_Allowed_Show is skipped, so its current value survives the reset.
                    if (item.Key != "Ads_Allowed_Show")
                    {
                        string Cache_Key = item.Key;
                        object Cache_Value = item.Value;
                        var Cache_Type = Cache_Value.GetType();
                        // SaveType still compares with the current value, so only keys that differ
                        // from their default are written and stamped.
                        CoreRun.SaveType(Cache_Key, Cache_Value, Cache_Type);
                    }
                }

                // Fill Data which are exists in Core_Cache_Default
                foreach (KeyValuePair<string, object> item in CoreConfig.Core_Cache_Default)
                {
                    // Core defaults are written after the App defaults, so for a key present in
                    // both the Core value is the one left at the end.
                    string Cache_Key = item.Key;
                    var Cache_Value = item.Value;
                    var Cache_Type = Cache_Value.GetType();
                    CoreRun.SaveType(Cache_Key, Cache_Value, Cache_Type);
                }

                // Keep the Ads_ATT_Requested and Ads_Personalized Settings
                CoreRun.Save<Boolean>("Ads_ATT_Requested", Ads_ATT_Requested);
                // Restoring the two saved values last undoes any change the default loops made to
                // them.
                CoreRun.Save<Boolean>("Ads_Personalized", Ads_Personalized);
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
            CorePerformance.Track("MideLor.CoreRun Wipe_Cache_To_Factory_Setting", false);
        }
    }
}
