/*
 * Moves settings kept in the legacy Xamarin.Forms property store into the CoreRun store, once per
 * install. Initialize first checks a CoreRun flag. If the legacy property file exists, it passes
 * Application.Current.Properties to Work_Cache, which sorts the entries into the static
 * dictionaries of this class. Initialize then renames and converts legacy keys inside
 * App_Cache_Data and saves each value whose type agrees with the configured defaults. Finally it
 * empties the old properties and deletes the file. Work_Cache must run before the renaming steps,
 * because those steps only read what it collected.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using Forms9Patch;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using Xamarin.Forms;

namespace MideLor
{
    public class CoreRunMigration
    {
        /// <summary>
        /// File name checked in the application's isolated store; if it is absent there is nothing
        /// to migrate and only the done flag is written.
        /// </summary>
        private const string PropertyStoreFile = "PropertyStore.forms";
        /// <summary>
        /// Flat legacy entries collected by Work_Cache; every non-null entry left here after the
        /// renames is a candidate for CoreRun.SaveType. It is static and never cleared, so repeated
        /// Work_Cache calls add to the same contents.
        /// </summary>
        public static Dictionary<string, object> App_Cache_Data { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Replaced as a whole by the deserialized value when a legacy key contains "Sync_Temp";
        /// otherwise it stays empty.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> Sync_Temp { get; set; } = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<string, object> Login_Cache { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Holds the deserialized push entries only while Work_Cache runs; Work_Cache resets it to
        /// empty after copying two keys out.
        /// </summary>
        private static Dictionary<string, object> App_Push_Data { get; set; } = new Dictionary<string, object>();

        private static Dictionary<string, object> Login_Setting { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by int, so the JSON object keys of the legacy notification list must parse as
        /// integers or deserialization fails.
        /// </summary>
        public static Dictionary<int, Dictionary<string, object>> Notification_List { get; set; } = new Dictionary<int, Dictionary<string, object>>();
        private static List<Dictionary<string, object>> App_Ads_List { get; set; } = new List<Dictionary<string, object>>();
        public static void Initialize()
        {
            CorePerformance.Track("MideLor.CoreRunMigration Initialize");
            // Once the flag is true, later calls only record performance markers. The flag is
            // written at the end of the try block, so an exception on any step leaves it unset and
            // the whole migration runs again on the next call.
            if (!CoreRun.Get<bool>("CoreRunMigrationChecked"))
            {
                try
                {
                    if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(PropertyStoreFile))
                    {
                        // Today's date in the local clock, in the US form that the stat_sync rows
                        // store in Stat_Sync_Date_US.
                        var Today_DB_Migration = CoreClock.getDateUS(CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_Local), CoreClockFormat.Clock_Format_Local);
                        // Removes today's New_App_Install stat row, but only when the database
                        // reports itself as usable.
                        if (CoreDB.CoreDB_Property.DB_Is_Perfect)
                        {
                            CoreDB.Execute("delete from stat_sync where Stat_Sync_Date_US=? and Stat_Sync_Field='New_App_Install'", Today_DB_Migration);
                        }
                        if (CoreRun.Stat_Sync_Temp.Count > 0)
                        {
                            CoreRun.Stat_Sync_Temp.Clear();
                        }

                        CorePerformance.Track("MideLor.CoreRunMigration Get_Cache");
                        // This is a reference to the live property dictionary, not a copy, so it
                        // must be read by Work_Cache before the Clear call further down.
                        IDictionary<string, object> My_Properties = Application.Current.Properties;
                        CorePerformance.Track("MideLor.CoreRunMigration Get_Cache", false);

                        if (Application.Current.Properties.Count > 0)
                        {
                            Work_Cache(My_Properties);

                            if (App_Cache_Data.ContainsKey("App_Version_Now"))
                            {
                                CorePerformance.Track("MideLor.CoreRunMigration App_Version_Now");
                                // The stored version is unboxed as int, so any other boxed type
                                // throws and the migration is retried. It only ever raises the
                                // value: stored 5 with APP_Version 7 becomes 7; a stored 9 stays
                                // 9.
                                if ((int)App_Cache_Data["App_Version_Now"] < CoreConfig.APP_Version)
                                {
                                    CoreLog.debug("CoreRunMigration.new version install old " + App_Cache_Data["App_Version_Now"] + " new " + CoreConfig.APP_Version);
                                    App_Cache_Data["App_Version_Now"] = CoreConfig.APP_Version;
                                }
                                CorePerformance.Track("MideLor.CoreRunMigration App_Version_Now", false);
                            }

                            CorePerformance.Track("MideLor.CoreRunMigration old bugs");

                            if (App_Push_Data.ContainsKey("Firebase_UID"))
                            {
                                App_Push_Data["Notification_UID_Hash"] = App_Push_Data["Firebase_UID"];
                                App_Push_Data.Remove("Firebase_UID");

                            }

                            // The three First_Start blocks run in sequence and feed one another:
                            // Microtimestamp becomes Timestamp, and Timestamp becomes DateTime.
                            // Values equal to "REMOVE_IT_NOW" skip the conversion. Example:
                            // 1600000000000 / 1000 gives 1600000000.
                            if (App_Cache_Data.ContainsKey("First_Start_Microtimestamp") && App_Cache_Data["First_Start_Microtimestamp"].ToString() != "REMOVE_IT_NOW")
                            {
                                App_Cache_Data["First_Start_Timestamp"] = (long)App_Cache_Data["First_Start_Microtimestamp"] / 1000;
                                App_Cache_Data.Remove("First_Start_Microtimestamp");
                            }

                            if (App_Cache_Data.ContainsKey("First_Start_Timestamp") && App_Cache_Data["First_Start_Timestamp"].ToString() != "REMOVE_IT_NOW")
                            {
                                int Length_First_Start_Timestamp = App_Cache_Data["First_Start_Timestamp"].ToString().Length;
                                // More than ten digits is treated as milliseconds: "1600000000123"
                                // has 13 characters, and dropping the last 3 gives 1600000000
                                // seconds before the UTC conversion.
                                if (Length_First_Start_Timestamp > 10)
                                {
                                    App_Cache_Data["First_Start_Timestamp"] = (long.Parse(App_Cache_Data["First_Start_Timestamp"].ToString().Remove(Length_First_Start_Timestamp - 3)));
                                }
                                App_Cache_Data["First_Start_DateTime"] = CoreClock.ToDateTimeCorrect((long)App_Cache_Data["First_Start_Timestamp"], CoreClockFormat.Clock_Format_UTC);
                                App_Cache_Data.Remove("First_Start_Timestamp");
                            }

                            // Covers a First_Start_DateTime that was stored as a number instead of
                            // a DateTime, applying the same ten-digit trimming and UTC conversion;
                            // a value already converted just above is a DateTime and skips this
                            // block.
                            if (App_Cache_Data.ContainsKey("First_Start_DateTime") && CoreValue.IsNum(App_Cache_Data["First_Start_DateTime"]))
                            {
                                int Length_First_Start_Timestamp = App_Cache_Data["First_Start_DateTime"].ToString().Length;
                                if (Length_First_Start_Timestamp > 10)
                                {
                                    App_Cache_Data["First_Start_DateTime"] = (long.Parse(App_Cache_Data["First_Start_DateTime"].ToString().Remove(Length_First_Start_Timestamp - 3)));
                                }
                                App_Cache_Data["First_Start_DateTime"] = CoreClock.ToDateTimeCorrect((long)App_Cache_Data["First_Start_DateTime"], CoreClockFormat.Clock_Format_UTC);
                            }

                            // The old notification keys are renamed by copying the value under the
                            // new name and removing the old name, so the old names are never
                            // saved.
                            if (App_Cache_Data.ContainsKey("Notification_Show_Vibrate"))
                            {
                                App_Cache_Data["Notification_Vibrate"] = App_Cache_Data["Notification_Show_Vibrate"];
                                App_Cache_Data.Remove("Notification_Show_Vibrate");
                            }

                            if (App_Cache_Data.ContainsKey("Notification_Show_LED"))
                            {
                                App_Cache_Data["Notification_LED"] = App_Cache_Data["Notification_Show_LED"];
                                App_Cache_Data.Remove("Notification_Show_LED");
                            }

                            if (App_Cache_Data.ContainsKey("User_ID"))
                            {
                                // A blank User_ID becomes 0. Any other text is parsed as int, so a
                                // non-numeric value throws and leaves the migration unfinished.
                                if (string.IsNullOrWhiteSpace(App_Cache_Data["User_ID"].ToString()))
                                {
                                    App_Cache_Data["User_ID"] = 0;
                                }
                                App_Cache_Data["User_ID"] = int.Parse(App_Cache_Data["User_ID"].ToString());

                            }

                            if (App_Cache_Data.ContainsKey("Notification_UID"))
                            {
                                // The value is copied, not moved: both Notification_UID and
                                // Notification_UID_Hash remain and both can be saved.
                                App_Cache_Data["Notification_UID_Hash"] = App_Cache_Data["Notification_UID"];

                            }

                            CorePerformance.Track("MideLor.CoreRunMigration old bugs", false);

                            // save new Cache
                            foreach (KeyValuePair<string, object> Cache_Done in App_Cache_Data)
                            {
                                var Do_Save = true;
                                var My_Key = Cache_Done.Key;
                                var My_Value = Cache_Done.Value;
                                if (My_Value == null)
                                {
                                    continue;
                                }
                                CoreLog.debug("MideLor.CoreRunMigration migrated " + My_Key);
                                // A key known to either default table is saved only if its runtime
                                // type equals the default's type. For example, a default int with
                                // a migrated long is skipped. Keys in neither table are saved with
                                // their own type.
                                if (CoreConfig.App_Cache_Default.ContainsKey(My_Key))
                                {
                                    if (CoreConfig.App_Cache_Default[My_Key].GetType() != My_Value.GetType())
                                    {
                                        Do_Save = false;
                                    }
                                }
                                if (CoreConfig.Core_Cache_Default.ContainsKey(My_Key))
                                {
                                    if (CoreConfig.Core_Cache_Default[My_Key].GetType() != My_Value.GetType())
                                    {
                                        Do_Save = false;
                                    }
                                }

                                // Blank strings are never written, so they cannot overwrite a
                                // CoreRun default with an empty value.
                                if (My_Value.GetType() == typeof(string) && string.IsNullOrWhiteSpace((string)My_Value))
                                {
                                    Do_Save = false;
                                }

                                if (Do_Save)
                                {
                                    CoreRun.SaveType(My_Key, My_Value, My_Value.GetType(), true);
                                }
                            }


                            // The legacy store is emptied even if some values were skipped above;
                            // skipped values are not kept anywhere.
                            Application.Current.Properties.Clear();
                            Application.Current.SavePropertiesAsync();
                        }

                        // The file is deleted whether or not Properties held any entries, so the
                        // existence check above fails on later calls.
                        IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(PropertyStoreFile);
                    }
                    // we are done!
                    CoreRun.Save<bool>("CoreRunMigrationChecked", true);
                }
                catch (Exception except)
                {
                    CoreExceptionHandler.SentryMideLorException(except);
                }
            }

            CorePerformance.Track("MideLor.CoreRunMigration Initialize", false);
        }

        /// <summary>
        /// Sorts old property entries into the typed dictionaries by substring match on the key.
        /// The branch order matters: a key holding several names goes to the first branch that
        /// matches. Error log keys, "App_Cache_Data" keys and null values are dropped. Every other
        /// key is copied unchanged into App_Cache_Data.
        /// </summary>
        public static void Work_Cache(IDictionary<string, object> Dictionary_To_Work)
        {
            CorePerformance.Track("MideLor.CoreRunMigration Work_Cache");
            // With an empty input nothing is touched, including the push and login post-processing
            // below.
            if (Dictionary_To_Work.Count > 0)
            {
                foreach (var Cache_Part in Dictionary_To_Work)
                {
                    if (Cache_Part.Value == null)
                    {
                        continue;
                    }
                    var My_Key = Cache_Part.Key;
                    CorePerformance.Track("MideLor.CoreRunMigration Work_Cache " + My_Key);
                    // Matching uses Contains, not equality, so a key such as "Old_Login_Cache_2"
                    // is still routed to Login_Cache. The value's text must be JSON for the target
                    // type or the call throws to the caller.
                    if (My_Key.Contains("App_Push_Data"))
                    {
                        App_Push_Data = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("Sync_Temp"))
                    {
                        Sync_Temp = CoreCoding.DeserializeFromJson<Dictionary<string, Dictionary<string, int>>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("Login_Setting"))
                    {
                        Login_Setting = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("Login_Cache"))
                    {
                        Login_Cache = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("App_Ads_List"))
                    {
                        App_Ads_List = CoreCoding.DeserializeFromJson<List<Dictionary<string, object>>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("Notification_List"))
                    {
                        Notification_List = CoreCoding.DeserializeFromJson<Dictionary<int, Dictionary<string, object>>>(Cache_Part.Value.ToString());
                    }
                    else if (My_Key.Contains("Error_Log_List") || My_Key.Contains("Errorlog_List") || My_Key.Contains("App_Cache_Data"))
                    {
                    }
                    else
                    {
                        // Unmatched entries keep their original key and boxed value; type checks
                        // happen later in Initialize.
                        App_Cache_Data[Cache_Part.Key] = Cache_Part.Value;
                    }
                    CorePerformance.Track("MideLor.CoreRunMigration Work_Cache " + My_Key, false);
                    CoreLog.debug("CoreRunMigration.App_Cache_Data to work " + Cache_Part.Key);
                }

                // Only the last-sync time and the notification UID survive from the push data;
                // every other push entry is dropped when the dictionary is reset.
                if (App_Push_Data.Count > 0)
                {
                    if (App_Push_Data.ContainsKey("Notification_Last_Sync_DateTime"))
                    {
                        App_Cache_Data["Notification_Last_Sync_DateTime"] = App_Push_Data["Notification_Last_Sync_DateTime"];
                    }
                    if (App_Push_Data.ContainsKey("Notification_UID"))
                    {
                        App_Cache_Data["Notification_UID"] = App_Push_Data["Notification_UID"];
                    }
                    App_Push_Data = new Dictionary<string, object>();
                }

                // Login fields are copied into the flat cache under the same names, except
                // User_Last_List_Sync, which is saved as User_Last_List_Sync_DateTime; the rest of
                // the login settings are discarded.
                if (Login_Setting.Count > 0)
                {
                    if (Login_Setting.ContainsKey("User_ID"))
                    {
                        App_Cache_Data["User_ID"] = Login_Setting["User_ID"];
                    }
                    if (Login_Setting.ContainsKey("User_Login"))
                    {
                        App_Cache_Data["User_Login"] = Login_Setting["User_Login"];
                    }
                    if (Login_Setting.ContainsKey("User_Login_Hash"))
                    {
                        App_Cache_Data["User_Login_Hash"] = Login_Setting["User_Login_Hash"];
                    }
                    if (Login_Setting.ContainsKey("User_Last_List_Sync"))
                    {
                        App_Cache_Data["User_Last_List_Sync_DateTime"] = Login_Setting["User_Last_List_Sync"];
                    }
                    Login_Setting = new Dictionary<string, object>();
                }
            }
            CorePerformance.Track("MideLor.CoreRunMigration Work_Cache", false);
        }
    }
}
