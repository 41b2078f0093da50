/*
 * Sends URL-encoded form posts to HTTP endpoints, decodes gzip or deflate responses and turns a
 * JSON object body into a dictionary, and registers or pings this device with the app's API.
 * GetPostDataString builds the request body, while GetPostDataToEchoString builds a filtered copy
 * that is only logged. PostJSONObjectToURL_Short adds language, app and login fields to calls
 * aimed at CoreConfig.API_URL, and PostJSONObjectToURL_Pure posts the form unchanged.
 * Sync_Mobile_Device and Answer_Alive_Mobile_Device read stored settings through CoreRun, wait a
 * random delay on a worker task and post through PostJSONObjectToURL. Sync_Mobile_Device guards
 * itself with the static in-progress flag and saves the returned device ID, which
 * Answer_Alive_Mobile_Device needs before it sends anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using MideLor.config;
using MideLor.debug;
using static MideLor.CoreViewmodel;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Text;
using System.Net.Security;
using PCLStorage;
using System.Linq;

namespace MideLor
{
    public partial class CoreAPP_API
    {
        /// <summary>
        /// Set while a device sync is in flight, so a second Sync_Mobile_Device call returns
        /// without work. It is cleared at the end of the worker task, also after an exception.
        /// </summary>
        private static bool Mobile_Device_Sync_Right_Now = false;

        #region HTTP general functions

        /// <summary>
        /// Posts an empty form through the three-argument PostJSONObjectToURL with its flag set to
        /// true, so despite the name no query string is built here.
        /// </summary>
        public static Dictionary<string, object> GetJSONObjectFromURL(string urlstring)
        {
            var postObject = new Dictionary<string, string>();
            return PostJSONObjectToURL(urlstring, postObject, true);
        }

        /// <summary>
        /// Joins URL-encoded key=value pairs with '&amp;' in the dictionary's enumeration order. A
        /// null value gives an empty value, so {a:"x y", b:null} yields "a=x+y&amp;b=", and an
        /// empty dictionary gives an empty string.
        /// </summary>
        public static string GetPostDataString(Dictionary<string, string> params2)
        {
            StringBuilder postData = new StringBuilder();
            // Stays true until the first pair is written, so '&' goes only between pairs and never
            // before the first.
            bool hasParam = true;
            foreach (var param in params2)
            {
                if (hasParam)
                {
                    hasParam = false;
                }
                else
                {
                    postData.Append("&");
                }
                postData.Append(WebUtility.UrlEncode(param.Key));
                postData.Append("=");
                if (param.Value != null)
                {
                    postData.Append(WebUtility.UrlEncode(param.Value));
                }
                else
                {
                    postData.Append("");
                }
            }
            return postData.ToString();
        }

        /// <summary>
        /// Builds the same form string for the debug log only. A pair is dropped when its value is
        /// null, its key is User_Login_Hash or APP_HASH, or its value is longer than 1000
        /// characters, so those two hashes never reach the log.
        /// </summary>
        public static string GetPostDataToEchoString(Dictionary<string, string> params2)
        {
            StringBuilder postData = new StringBuilder();
            bool hasParam = true;
            if (params2.Count > 0)
            {
                foreach (var param in params2)
                {
                    if (param.Value != null && param.Key != "User_Login_Hash" && param.Key != "APP_HASH")
                    {
                        if (param.Value.Length <= 1000)
                        {
                            if (hasParam)
                            {
                                hasParam = false;
                            }
                            else
                            {
                                postData.Append("&");
                            }
                            postData.Append(WebUtility.UrlEncode(param.Key));
                            postData.Append("=");
                            if (param.Value != null)
                            {
                                postData.Append(WebUtility.UrlEncode(param.Value));
                            }
                            else
                            {
                                postData.Append("");
                            }
                        }
                    }
                }
            }

            return postData.ToString();
        }

        /// <summary>
        /// Posts the form to urlString and returns the parsed JSON object. It returns an empty
        /// dictionary when the status is not OK, the body is blank or not a JSON object, or the
        /// request fails. The caller's dictionary is changed in place: L is always added, and API
        /// URLs get the extra fields below.
        /// </summary>
        public static Dictionary<string, object> PostJSONObjectToURL_Short(string urlString, Dictionary<string, string> postObject)
        {
            var returnJsonItem = new Dictionary<string, object>();
            // Add throws if the caller already put L (or APP_HASH below) in the dictionary. This
            // runs before the try block, so that exception reaches the caller.
            postObject.Add("L", CoreRun.Language);
            // This is a substring match, so any URL containing CoreConfig.API_URL, such as one
            // with a path or query after it, gets the language-selection, app-hash and login
            // fields.
            if (urlString.Contains(CoreConfig.API_URL))
            {
                if (CoreRun.Get<string>("Language_Selected") != "")
                {
                    postObject["L_S"] = CoreRun.Get<string>("Language_Selected").ToUpper();
                }
                postObject.Add("APP_HASH", CoreConfig.API_URL_Hash);
                // Login fields are sent only for a positive stored User_ID; a value of 0 sends
                // neither field.
                if (CoreRun.Get<int>("User_ID") > 0)
                {
                    postObject["User_Login_ID"] = CoreRun.Get<int>("User_ID").ToString();
                    postObject["User_Login_Hash"] = CoreRun.Get<string>("User_Login_Hash");
                }
            }
            try
            {
                WebRequest webRequest = WebRequest.Create(urlString);
                webRequest.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
                webRequest.Method = "POST";

                string strPostData = GetPostDataString(postObject);
                // Built from the same dictionary after all fields are added, but it is only
                // logged; the request body uses strPostData.
                string strPostDataToEcho = GetPostDataToEchoString(postObject);
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short content " + urlString + "?" + strPostDataToEcho, false);
                byte[] postArray = Encoding.UTF8.GetBytes(strPostData);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is set from the byte array before the request stream is opened,
                // because HttpWebRequest does not accept it once writing has begun.
                webRequest.ContentLength = postArray.Length;
                System.IO.Stream stream = webRequest.GetRequestStream();
                stream.Write(postArray, 0, postArray.Length);
                stream.Close();
                using (var webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    // HttpWebRequest throws WebException for error status codes, so those land in
                    // the catch below; any other non-OK status falls through to the final return.
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var responseStream = webResponse.GetResponseStream();
                        // The header is checked case-insensitively by substring, and gzip wins if
                        // both names appear. An uncompressed body has an empty ContentEncoding, so
                        // the raw stream is read as is.
                        if (webResponse.ContentEncoding.ToLower().Contains("gzip"))
                        {
                            responseStream = new System.IO.Compression.GZipStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
                        }
                        else if (webResponse.ContentEncoding.ToLower().Contains("deflate"))
                        {
                            responseStream = new System.IO.Compression.DeflateStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
                        }

                        var streamReader = new System.IO.StreamReader(responseStream, Encoding.Default);
                        string strReturn = streamReader.ReadToEnd();
                        if (!string.IsNullOrWhiteSpace(strReturn))
                        {
                            // Bodies containing the marker Picture_Bas64 are not written to the
                            // log.
                            if (!strReturn.ToString().Contains("Picture_Bas64"))
                            {
                                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short return content " + strReturn, false);
                            }

                            // Only a JSON object passes this check. An array or plain text leaves
                            // the empty dictionary in place, which is still returned, and
                            // Internet_Is_Useable is set only when a body is actually parsed.
                            if (CoreCoding.IsValidJson<Dictionary<string, object>>(strReturn))
                            {
                                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short content is json", false);
                                returnJsonItem = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(strReturn);
                                CoreRun.Internet_Is_Useable = true;
                            }
                            CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short finish", false);
                            return returnJsonItem;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short error web Return " + e.ToString(), false);
                return returnJsonItem;
            }
            catch (Exception e)
            {
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Short error normal Return " + e.ToString(), false);
            }

            return returnJsonItem;
        }

        /// <summary>
        /// Uses the same request, decoding and parsing as PostJSONObjectToURL_Short, but sends the
        /// dictionary as given and logs the full form string. Return values differ from that
        /// method. An OK, non-blank body gives a parsed or empty dictionary, and a WebException
        /// gives an empty one. Any other exception, a non-OK status or a blank body gives null, so
        /// callers must test for both null and empty.
        /// </summary>
        public static Dictionary<string, object> PostJSONObjectToURL_Pure(string urlString, Dictionary<string, string> postObject)
        {
            var returnJsonItem = new Dictionary<string, object>();
            try
            {
                WebRequest webRequest = WebRequest.Create(urlString);
                webRequest.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
                webRequest.Method = "POST";

                string strPostData = GetPostDataString(postObject);
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure content " + urlString + "?" + strPostData, false);
                byte[] postArray = Encoding.UTF8.GetBytes(strPostData);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = postArray.Length;
                System.IO.Stream stream = webRequest.GetRequestStream();
                stream.Write(postArray, 0, postArray.Length);
                stream.Close();
                using (var webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var responseStream = webResponse.GetResponseStream();
                        if (webResponse.ContentEncoding.ToLower().Contains("gzip"))
                        {
                            responseStream = new System.IO.Compression.GZipStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
                        }
                        else if (webResponse.ContentEncoding.ToLower().Contains("deflate"))
                        {
                            responseStream = new System.IO.Compression.DeflateStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
                        }

                        var streamReader = new System.IO.StreamReader(responseStream, Encoding.Default);
                        string strReturn = streamReader.ReadToEnd();
                        if (!string.IsNullOrWhiteSpace(strReturn))
                        {
                            if (!strReturn.ToString().Contains("Picture_Bas64"))
                            {
                                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure return content " + strReturn, false);
                            }

                            if (CoreCoding.IsValidJson<Dictionary<string, object>>(strReturn))
                            {
                                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure content is json", false);
                                returnJsonItem = CoreCoding.DeserializeFromJson<Dictionary<string, object>>(strReturn);
                                CoreRun.Internet_Is_Useable = true;
                            }
                            CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure finish", false);
                            return returnJsonItem;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure error web Return " + e.ToString(), false);
                return returnJsonItem;
            }
            catch (Exception e)
            {
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL_Pure error normal Return " + e.ToString(), false);
            }
            // Reached for a blank body, a non-OK status or a non-web exception; the WebException
            // path has already returned an empty dictionary.
            return null;
        }

        #endregion

        #region Mobile Device

        /// <summary>
        /// Registers this device with the API when Tracking_Send_Lead is set and no sync is
        /// running. The awaited worker task waits 1 to 5 seconds, calls
        /// Mod_CoreNotificationSubscription.Subscript, posts the device details and stores the MDID
        /// from a status-1 reply. The method always returns true, also when nothing was sent.
        /// </summary>
        public static async Task<bool> Sync_Mobile_Device()
        {
            if (CoreRun.Get<bool>("Tracking_Send_Lead") && !Mobile_Device_Sync_Right_Now)
            {
                Mobile_Device_Sync_Right_Now = true;
                CoreLog.debug("CoreAPP_API Sync_Mobile_Device start", false);
                // Saved before the work starts, so it records the attempt even when the
                // notification fields are empty and nothing is posted.
                CoreRun.Save<DateTime>("Notification_Last_Sync_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                await Task.Run(async () =>
                {
                    try
                    {
                        // Both notification values must be non-empty; otherwise the task only
                        // clears the in-progress flag.
                        if (CoreRun.Get<string>("Notification_UID_Hash") != "" && CoreRun.Get<string>("Notification_UID_Provider") != "")
                        {
                            // Random.Next excludes its upper bound, so the wait is 1000 to 4999
                            // ms. The log shows whole seconds, so 3750 ms logs 3.
                            int time_delay = new Random().Next(1000, 5000);
                            CoreLog.debug("CoreAPP_API Sync_Mobile_Device do in " + (time_delay / 1000).ToString() + " seconds", false);
                            await Task.Delay(time_delay);
                            Mod_CoreNotificationSubscription.Subscript();
                            CoreLog.debug("CoreAPP_API Sync_Mobile_Device doit", false);
                            Dictionary<string, string> postObject = new Dictionary<string, string>()
                            {
                                { "page", "mobile_device" },
                                { "MDAC", CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial").ToString() },
                                { "MDV", CoreConfig.APP_Version.ToString() },
                                { "OS", CoreConfig.Operation_System_String },
                                { "MDFID", CoreRun.Get<string>("Notification_UID_Hash") },
                                { "MDFP", CoreRun.Get<string>("Notification_UID_Provider") },
                                { "MDID", CoreRun.Get<int>("Mobile_Device_ID").ToString() }
                            };
                            // These optional fields are added only when a non-blank value is
                            // stored.
                            if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("Child_Benefit_End_Number")))
                            {
                                postObject.Add("CBEN", CoreRun.Get<string>("Child_Benefit_End_Number"));
                            }
                            if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("User_State")))
                            {
                                postObject.Add("USTATE", CoreRun.Get<string>("User_State"));
                            }
                            var jsonReturn = PostJSONObjectToURL(CoreConfig.API_URL, postObject, false);
                            CoreLog.debug("CoreAPP_API Sync_Mobile_Device got responce", false);
                            if (jsonReturn.ContainsKey("Status"))
                            {
                                string strStatus = jsonReturn["Status"].ToString();
                                CoreLog.debug("CoreAPP_API Sync_Mobile_Device found status " + strStatus, false);
                                // Status is compared as its ToString text, so a numeric 1 and the
                                // string "1" both match.
                                if (strStatus == "1")
                                {
                                    CoreLog.debug("CoreAPP_API Sync_Mobile_Device found MDID", false);
                                    // int.Parse throws if MDID is missing or not an integer; the
                                    // catch below reports this and the stored ID stays unchanged.
                                    int strMDID = int.Parse(jsonReturn["MDID"].ToString());
                                    CoreRun.Save<int>("Mobile_Device_ID", strMDID);
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are reported here instead of escaping the task, so the flag
                        // below is still cleared.
                        CoreExceptionHandler.SentryException(e, true);
                    }

                    Mobile_Device_Sync_Right_Now = false;
                });
            }

            return true;
        }

        /// <summary>
        /// Sends a keep-alive only for a device with a positive stored Mobile_Device_ID, which
        /// Sync_Mobile_Device saves; otherwise nothing happens. As an async void method it cannot
        /// be awaited, and the reply is not read.
        /// </summary>
        public static async void Answer_Alive_Mobile_Device()
        {
            CoreLog.debug("CoreAPP_API Answer_Alive_Mobile_Device start", false);
            if (CoreRun.Get<int>("Mobile_Device_ID") > 0)
            {
                await Task.Run(async () =>
                {
                    // Spreads the ping over 1 to just under 120 seconds; for example, 45000 ms
                    // logs 45.
                    int time_delay = new Random().Next(1000, 120000);
                    CoreLog.debug("CoreAPP_API Answer_Alive_Mobile_Device do in " + (time_delay / 1000).ToString() + " seconds", false);
                    await Task.Delay(time_delay);
                    CoreLog.debug("CoreAPP_API Answer_Alive_Mobile_Device doit", false);
                    Dictionary<string, string> postObject = new Dictionary<string, string>()
                    {
                        { "page", "mobile_device_alive" },
                        { "MDID", CoreRun.Get<int>("Mobile_Device_ID").ToString() },
                        { "MDFID", CoreRun.Get<string>("Notification_UID_Hash") },
                        { "MDFP", CoreRun.Get<string>("Notification_UID_Provider") },
                        { "MDNS", CoreRun.Get<bool>("Notification_Show_General").ToString() },
                        { "MDAC", CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial").ToString() },
                        { "MDV", CoreConfig.APP_Version.ToString() },
                        { "OS", CoreConfig.Operation_System_String }
                    };
                    // This is tested only against the empty string, unlike the IsNullOrWhiteSpace
                    // check in Sync_Mobile_Device, so a whitespace value is still sent.
                    if (CoreRun.Get<string>("Child_Benefit_End_Number") != "")
                    {
                        postObject["CBEN"] = CoreRun.Get<string>("Child_Benefit_End_Number");
                    }
                    if (CoreRun.Get<string>("User_State") != "")
                    {
                        postObject["USTATE"] = CoreRun.Get<string>("User_State");
                    }
                    var jsonReturn = PostJSONObjectToURL(CoreConfig.API_URL, postObject, false);
                });
            }
        }

        #endregion

        #region HTML

        /// <summary>
        /// A thin wrapper over WebUtility.UrlEncode, so a space becomes '+' and '&amp;' becomes
        /// %26.
        /// </summary>
        public static string Urlencode(string string22)
        {
            return WebUtility.UrlEncode(string22);
        }

        #endregion
    }
}
