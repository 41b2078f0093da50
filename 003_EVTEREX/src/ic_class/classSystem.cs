/*
 * Keeps app settings and the local pay data in step with the server. DoAfterInit moves old
 * preference keys to new names and repairs Child_Benefit_End_Number. SelectPayMonth uses the
 * pay_date_list table to pick the month of the next payout. Check_Config_Online asks the API for
 * the calendar and amount versions once CoreClock.checkDaysDiffs reports seven days since the last
 * check, or while a version is still 0. When the server is newer, Child_Benefit_Refresh_Async
 * stores the new rates and Calendar_List_Create_New replaces the pay dates from a CSV download.
 * Each of them saves its version number last.
 */
using MideLor.debug;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using MideLor;
using MideLor.config;
using EVTEREX.ic_appsys;
using EVTEREX.ic_db;

using Xamarin.Essentials;
using static MideLor.debug.CoreExceptionHandler;


namespace EVTEREX.ic_class
{
    class classSystem
    {

        public static int New_App_Version = 0;
        /// <summary>
        /// Each renaming copies the old value to the new key and then removes the old key, so a
        /// second run finds nothing left to move.
        /// </summary>
        public static void DoAfterInit()
        {

            if (CorePreferences.ContainsKey("Mobile_Device_Allowed_Commercial2"))
            {
                CoreRun.Save<bool>("Mobile_Device_Allowed_Commercial", CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial2"));
                CoreRun.Remove("Mobile_Device_Allowed_Commercial2");
            }

            {

                try
                {


                    if (CorePreferences.ContainsKey("Notification_Show"))
                    {
                        CoreRun.Save<bool>("Notification_Child_Benefit", CoreRun.Get<bool>("Notification_Show"));
                        CoreRun.Remove("Notification_Show");
                    }

                    if (CorePreferences.ContainsKey("Termin_Version"))
                    {
                        CoreRun.Save<int>("Calendar_Version", CoreRun.Get<int>("Termin_Version"));
                        CoreRun.Remove("Termin_Version");
                    }
                }
                catch (Exception ee)
                {
                    MideLor.debug.CoreExceptionHandler.SentryException(ee);
                }

            }

            // If reading the value as a string fails, the stored value is treated as not a string.
            // It is then read as an int and saved again as its text. If that also fails, it is
            // replaced by an empty string.
            bool Child_Benefit_End_Number_Has_Error = false;
            try
            {
                MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number test string");
                CoreRun.Get<string>("Child_Benefit_End_Number", null, true);
                MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number match string");
            }
            catch
            {
                Child_Benefit_End_Number_Has_Error = true;
            }

            if (Child_Benefit_End_Number_Has_Error)
            {
                try
                {
                    MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number test int");
                    int old_value = CoreRun.Get<int>("Child_Benefit_End_Number", null, true);
                    MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number match int");
                    CoreRun.Save<string>("Child_Benefit_End_Number", old_value.ToString());
                    MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number saved as string");
                }
                catch
                {
                    MideLor.debug.CoreLog.debug("classSystem Child_Benefit_End_Number nothing match, override");
                    CoreRun.Save<string>("Child_Benefit_End_Number", "");
                }
            }


            // After the repair, a value longer than one character is cleared unless it is "50".
            // Only empty, single-character or "50" values remain.
            if (CoreRun.Get<string>("Child_Benefit_End_Number").Length > 1 && CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
            {
                MideLor.debug.CoreLog.debug("CoreRun delete Child_Benefit_End_Number");
                CoreRun.Save<string>("Child_Benefit_End_Number", "");
            }
        }

        /// <summary>
        /// Returns the month of the next payout as a zero-based index, so January gives 0. On an
        /// error it returns the month of dtNow2 as far as it got, which is the current month if the
        /// query itself failed.
        /// </summary>
        public static int SelectPayMonth()
        {
            MideLor.debug.CoreLog.debug("classSystem SelectPayMonth start");

            DateTime dtNow = DateTime.Now;
            DateTime dtNow2 = DateTime.Now;

            try
            {


                String Child_Pay_Month_Query = "";
                List<object> Query_Args = new List<object>();
                // With an end number set other than "50", this takes the earliest pay day this
                // month for that Child_Pay_Number. Otherwise it takes the latest pay day of the
                // month over all numbers. Only one row is read either way.
                if (CoreRun.Get<string>("Child_Benefit_End_Number") != "" &&
                    CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                {
                    Child_Pay_Month_Query = " and Child_Pay_Number=? order by Pay_Date_Day ASC";
                    Query_Args.Add(CoreRun.Get<string>("Child_Benefit_End_Number"));
                }
                else
                {
                    // all other 
                    Child_Pay_Month_Query = " order by Pay_Date_Day DESC";
                }

                // Pay_Date is text, so this prefix matches every date in the current month. If no
                // row matches, dtNow2 stays at the current time.
                string YearSearchString = dtNow2.ToString("yyyy-MM-");

                List<table_pay_date_list> Pay_Date_List = CoreDB.Query<table_pay_date_list>("select * from pay_date_list where Pay_Date like '" + YearSearchString + "%'" + Child_Pay_Month_Query + " limit 1", Query_Args.ToArray());

                foreach (table_pay_date_list list_row in Pay_Date_List)
                {
                    MideLor.debug.CoreLog.debug("pageMain read out " + list_row.Pay_Date);
                    // Stored dates must be exactly "yyyy-MM-dd". A different format throws and
                    // lands in the catch.
                    dtNow2 = DateTime.ParseExact(list_row.Pay_Date, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);
                }

                MideLor.debug.CoreLog.debug("classSystem SelectPayMonth " + dtNow2.ToString("yyyy-MM-dd") + " " + dtNow.ToString("yyyy-MM-dd"));

                // The pay date plus five days is moved to Monday if it falls on a weekend. For
                // example, a Tuesday pay date gives Sunday, which becomes Monday. If no row was
                // found, the start is now, so near a month's end the result can already be the
                // next month.
                dtNow2 = dtNow2.AddDays(5);

                // wenn 5 Tag geht auf ein wochende, dan schiebe das auf den Montag
                if (dtNow2.DayOfWeek == DayOfWeek.Saturday)
                {
                    dtNow2 = dtNow2.AddDays(2);
                }

                if (dtNow2.DayOfWeek == DayOfWeek.Sunday)
                {
                    dtNow2 = dtNow2.AddDays(1);
                }

                // und wenn am ende noch kleiner als aktuell ist, dann addiere noch einen  Monat 
                if (dtNow2 < dtNow)
                {

                    MideLor.debug.CoreLog.debug("classSystem SelectPayMonth add month " + dtNow2.ToString("yyyy-MM-dd") + " " + dtNow.ToString("yyyy-MM-dd"));
                    dtNow2 = dtNow2.AddMonths(1);
                }

                MideLor.debug.CoreLog.debug("classSystem SelectPayMonth " + dtNow2.ToString("yyyy-MM-dd") + " " + dtNow.ToString("yyyy-MM-dd"));
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }

            return dtNow2.Month - 1;
        }

        /// <summary>
        /// Always returns true, even after errors. Both updates are started without being awaited,
        /// so this returns before they finish and each one reports its own errors.
        /// </summary>
        public static async Task<bool> Check_Config_Online()
        {
            MideLor.debug.CoreLog.debug("classSystem Check_Config_Online start");
            try
            {
                DateTime LastUpdatedTimestampKG = CoreRun.Get<DateTime>("KG_Config_Last_Update_DateTime");
                MideLor.debug.CoreLog.debug("classSystem KG_Config_Last_Update_DateTime is " + LastUpdatedTimestampKG.ToString());

                // mindestens alle sieben Tage nach einem neuen Termin schauen
                if (CoreClock.checkDaysDiffs(LastUpdatedTimestampKG, CoreClockFormat.DayLastUpdate, 7)
                    || CoreRun.Get<int>("Calendar_Version") == 0 || CoreRun.Get<int>("Amount_Version") == 0)
                {

                    // The check time is saved before the request, so a failed request still waits
                    // for the next seven-day period.
                    CoreRun.Save<DateTime>("KG_Config_Last_Update_DateTime", CoreClock.DateTimeNow());

                    Dictionary<string, string> fields = new Dictionary<string, string>
                    {
                        { "page", "kg_config_version" }
                    };

                    Dictionary<string, object> result = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, fields);

                    // Check if there was any error!

                    if (result.ContainsKey("Status"))
                    {
                        string status = result["Status"].ToString();
                        if (status == "1")
                        {
                            // hole nun die Calendars Version, um mit unserer online datenbank zu vergleichen
                            int Calendar_Version_Online = int.Parse(result["Calendar_Version"].ToString());

                            if (Calendar_Version_Online > CoreRun.Get<int>("Calendar_Version"))
                            {
                                // This is not awaited, so the view change below is queued while
                                // the download still runs.
                                _ = Calendar_List_Create_New(Calendar_Version_Online);

                                // The main screen shows the sync view until the calendar is
                                // stored, so it picks its view again.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    EVTEREX.evnetixmodel.Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_None);
                                });
                            }
                            // A missing or non-numeric Calendar_Version in the reply throws before
                            // this point, which also skips the amount check.
                            int Amount_Version_Online = int.Parse(result["Amount_Version"].ToString());

                            if (Amount_Version_Online > CoreRun.Get<int>("Amount_Version"))
                            {

                                _ = Child_Benefit_Refresh_Async(Amount_Version_Online);

                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
            return true;
        }

        /// <summary>
        /// Saves each entry of the server's Child_Benefit map as an int setting under the same key.
        /// It returns true on every path.
        /// </summary>
        private static async Task<bool> Child_Benefit_Refresh_Async(int Amount_Version_Online)
        {
            MideLor.debug.CoreLog.debug("classSystem Child_Benefit_Refresh_Async start");
            try
            {
                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "page", "kg_amount" }
                };
                Dictionary<string, object> result = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, fields, false);

                // Check if there was any error!
                if (result.ContainsKey("Status"))
                {
                    string status = result["Status"].ToString();
                    if (status == "1")
                    {

                        var Child_Benefit_Data = CoreCoding.Convert<Dictionary<string, string>>(result["Child_Benefit"]);

                        foreach (KeyValuePair<string, string> entry in Child_Benefit_Data)
                        {
                            string key = entry.Key;
                            string value = entry.Value;

                            // A value that is not a whole number throws here midway. The earlier
                            // entries stay saved, but Amount_Version is not raised.
                            CoreRun.Save<int>(key, int.Parse(value));

                        }
                        // The cache reset runs on the UI thread because this method can run off
                        // it; the child list is reloaded after it, so the month tabs sum up again
                        // with the new rates (as after a bonus update).
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            App.Reset_Child_Payout_Cache();
                            App.Refresh_Child_List();
                        });


                        // The version is saved only after all rates are stored, so an update that
                        // fails partway is tried again by the next check.
                        CoreRun.Save<int>("Amount_Version", Amount_Version_Online);
                    }
                }
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
            return true;
        }

        /// <summary>
        /// Reloads the pay dates whatever version is stored, using the higher of
        /// ConfigProject.Calendar_Version and the server's version. If the version query fails,
        /// onlineValue stays 0 and the built-in value is used. It returns true on every path.
        /// </summary>
        public static async Task<bool> Calendar_List_Force_Fill_Async()
        {
            MideLor.debug.CoreLog.debug("classSystem Calendar_List_Force_Fill start");
            try
            {
                Dictionary<string, string> fields = new Dictionary<string, string>
                    {
                        { "page", "kg_config_version" }
                    };

                Dictionary<string, object> result = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, fields, false);
                int onlineValue = 0;
                // Check if there was any error!
                if (result.ContainsKey("Status"))
                {
                    string status = result["Status"].ToString();
                    if (status == "1")
                    {
                        // hole nun die Calendars Version, um mit unserer online datenbank zu vergleichen
                        onlineValue = int.Parse(result["Calendar_Version"].ToString());
                    }
                }

                int calendar_Version = EVTEREX.ic_appsys.ConfigProject.Calendar_Version;
                if (calendar_Version < onlineValue)
                {
                    calendar_Version = onlineValue;
                }

                bool worked = await Calendar_List_Create_New(calendar_Version);
                return worked;
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
            return true;
        }

        /// <summary>
        /// Downloads the pay dates as '|'-separated CSV with a header row and replaces the whole
        /// pay_date_list table with them. CsvHelper maps the columns onto table_pay_date_list by
        /// header name. Any failure is reported, and true is still returned.
        /// </summary>
        private static async Task<bool> Calendar_List_Create_New(int Calendar_Version_Online)
        {
            MideLor.debug.CoreLog.debug("classSystem Calendar_List_Create_New start");
            try
            {
                var csvConfig = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                {
                    Delimiter = "|"
                };


                Dictionary<string, string> fields = new Dictionary<string, string>
                    {
                        { "APP_HASH", CoreConfig.API_URL_Hash },
                        { "page", "kg_termine" },
                        { "Get_Version", "1.2" }
                    };



                // The reply is read as CSV text, so the POST is built here. Its form-encoded body
                // comes from the same fields helper that the JSON calls use.
                System.Net.WebRequest request = System.Net.WebRequest.Create(CoreConfig.API_URL);

                request.Method = "POST";
                string postData = CoreAPP_API.GetPostDataString(fields);

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                request.ContentType = "application/x-www-form-urlencoded";

                request.ContentLength = byteArray.Length;
                System.IO.Stream newStream = request.GetRequestStream();
                //Send the data.
                newStream.Write(byteArray, 0, byteArray.Length);
                newStream.Close();

                using (WebResponse response = request.GetResponse())
                {
                    using (var fileReader = new System.IO.StreamReader(response.GetResponseStream()))
                    using (var reader = new CsvHelper.CsvReader(fileReader, csvConfig))
                    {
                        // Read followed by ReadHeader takes the first row as the header before
                        // GetRecords reads the remaining rows.
                        reader.Read();
                        reader.ReadHeader();
                        var Write_Out_DB = reader.GetRecords<table_pay_date_list>().ToList();

                        MideLor.debug.CoreLog.debugJSON("classSystem Calendar_List_Create_New got some data", Write_Out_DB);

                        // tabelle löschen, da sie die Daten der csv datei enthalten wird
                        // Only now that the new dates are read, so a failed download keeps the old ones.
                        CoreDB.Execute("DELETE FROM pay_date_list where 1");
                        CoreDB.InsertAll(Write_Out_DB, true);

                        // The next pay month may have been looked up before these dates were
                        // stored, so 0 makes Change_List look it up again.
                        EVTEREX.evnetixmodel.Pagemodel_Holder.Pagemodel_Global_Instance.Next_Pay_Month = 0;

                        MideLor.debug.CoreLog.debug("classSystem Calendar_List_Create_New insert done");
                    }


                }



                // Payout sums cached from the old dates are dropped on the UI thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    App.Reset_Child_Payout_Cache();
                });



                // The version is saved and Must_Fill_Empty_DB is cleared only after the table is
                // filled. An exception earlier leaves both unchanged, so the next check repeats
                // the download.
                CoreRun.Save<int>("Calendar_Version", Calendar_Version_Online);

                if (CorePreferences.ContainsKey("Must_Fill_Empty_DB"))
                {
                    CoreRun.Remove("Must_Fill_Empty_DB");
                }




            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
            return true;
        }
    }
}
