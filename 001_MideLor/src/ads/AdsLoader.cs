/*
 * Fetches one ad at a time for three ad kinds (interstitial, banner and text link) by posting a
 * header dictionary to an ad server, then reports each reply in two ways. A static event carries
 * the converted ad model, and callbacks go to the queued AdsListener objects. The header holds the
 * placement, culture, platform, device model and tracking state. Each kind has its own listener
 * list and busy flag, so the three methods never share queue state. They do share the stored
 * client id: a reply carrying a CID is saved through CoreRun and sent back in the headers of later
 * requests of any kind when ATT was requested. Banner and text-link results are also stored as
 * JSON.
 */
using MideLor.debug;
using Forms9Patch;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using static SQLite.SQLite3;

namespace MideLor.ads
{
    /// <summary>
    /// Loader
    /// </summary>
    class AdsLoader
    {

        static readonly object _locker_interstitial = new object();

        /// <summary>
        /// Listeners wait here for the result of the next request, then they are removed.
        /// </summary>
        private static List<AdsListener> Interstitial_AdsListener_List = new List<AdsListener>();
        /// <summary>
        /// Guards against starting a second interstitial request while one is being built, sent and
        /// handled. A call that finds it set only queues its listener, which stays queued for a
        /// later completed request.
        /// </summary>
        private static Boolean Load_Interstitial_Request_Running = false;


        /// <summary>
        /// Raised with a null sender because the loader is static. It fires only for a reply whose
        /// Status is "1", and before the listeners' OnAdLoaded calls, so subscribers see the ad
        /// model first.
        /// </summary>
        public static event EventHandler<VM_Interstitial> On_Interstitial_Finish;
        private static void MOn_Interstitial_Finish(VM_Interstitial VM_Interstitial_In)
        {
            // The null-conditional invoke drops the result quietly when nothing is subscribed.
            On_Interstitial_Finish?.Invoke(null, VM_Interstitial_In);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread: the post returns the parsed reply before any
        /// event or callback fires. With an empty or whitespace placement the listener is queued,
        /// but nothing is sent and no callback runs. A positive Ads_ID adds a debug header and a
        /// non-blank SubCode adds a SubCode header; the default 0 and blank values leave them out.
        /// </summary>
        internal static void Load_Interstitial_Ads(String Placement_ID, String SubCode, AdsListener adsListener, Int32 Ads_ID = 0)
        {

            // Queued before the try so that the catch block can also report a failure to this
            // listener. A null listener is simply not queued.
            if (adsListener != null) { Interstitial_AdsListener_List.Add(adsListener); }

            try
            {
                if (!string.IsNullOrWhiteSpace(Placement_ID))
                {

                    // When a request is already under way, this call sends nothing and its
                    // listener waits in the queue.
                    if (!Load_Interstitial_Request_Running)
                    {
                        Load_Interstitial_Request_Running = true;


                        // Any platform other than iOS is reported as Android.
                        String OS = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            OS = "iOS";
                        }

                        // These base headers go with every request. The lang value is the current
                        // culture name, for example "de-DE", and FPM is the device model string.
                        Dictionary<String, String> Header = new Dictionary<String, String>()
                        {
                            { "IAV","1.0" },
                            { "ID",  Placement_ID},
                            { "lang",System.Globalization.CultureInfo.CurrentCulture.TextInfo.CultureName},
                            { "OS",  OS},
                            { "FPM", DeviceInfo.Model }
                        };

                        // Tracking state decides the id headers. With ATT requested and a stored
                        // IADSClient_ID of 42, TRA is "1" and CID is "42", with no MDCID. With
                        // IADSClient_ID 0 and Mobile_Device_ID 7, MDCID is the project name plus
                        // "_7". Without ATT only TRA "0" is sent, whatever ids are stored.
                        if (CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "1";

                            if (CoreRun.Get<Int32>("IADSClient_ID") > 0)
                            {
                                Header["CID"] = CoreRun.Get<Int32>("IADSClient_ID").ToString();
                            }

                            else if (CoreRun.Get<Int32>("Mobile_Device_ID") > 0)
                            {
                                Header["MDCID"] = MideLor.config.CoreConfig.Project + "_" + CoreRun.Get<Int32>("Mobile_Device_ID").ToString();
                            }
                        }
                        else if (!CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "0";
                        }

                        if (Ads_ID > 0)
                        {
                            Header["Debug_Ads_ID_6"] = Ads_ID.ToString();
                        }

                        if (!String.IsNullOrWhiteSpace(SubCode))
                        {
                            Header["SubCode"] = SubCode;
                        }


                        // The EVTEREX_ADS_URL environment variable, when set, replaces the
                        // built-in base address. The reply comes back as a key-value dictionary.
                        Dictionary<String, Object> ResultValues = CoreAPP_API.PostJSONObjectToURL_Pure(Environment.GetEnvironmentVariable("EVTEREX_ADS_URL") ?? "https://ads.adserver.example/", Header);


                        // A returned CID is stored for the CID header of later requests of all
                        // three kinds. A value that is not an integer makes Parse throw, which
                        // lands in the catch block and reports a failure even if the reply held an
                        // ad.
                        if (ResultValues.ContainsKey("CID"))
                        {
                            CoreRun.Save<Int32>("IADSClient_ID", Int32.Parse(ResultValues["CID"].ToString()));
                        }


                        // There are three outcomes: Status "1" with an Ad gives a loaded ad; any
                        // other Status gives code 405; a reply lacking Status or Ad gives code
                        // 404. Status is compared through ToString, so an integer 1 and a string
                        // "1" both count.
                        if (ResultValues.ContainsKey("Status") && ResultValues.ContainsKey("Ad"))
                        {
                            if (ResultValues["Status"].ToString() == "1")
                            {
                                // The Ad value is converted into the interstitial model passed to
                                // event subscribers. Listeners only get OnAdLoaded, without the
                                // model.
                                VM_Interstitial VM_Interstitial = CoreCoding.Convert<VM_Interstitial>(ResultValues["Ad"]);

                                CoreLog.debugJSON("CoreInternalAds AdsLoader Load_Interstitial_Ads", VM_Interstitial, false);
                                MOn_Interstitial_Finish(VM_Interstitial);

                                if (Interstitial_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Interstitial_AdsListener_List)
                                    {
                                        _adsListener.OnAdLoaded();
                                    }
                                }

                            }
                            else
                            {
                                if (Interstitial_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Interstitial_AdsListener_List)
                                    {
                                        _adsListener.OnAdFailedToLoad(405, "No Ads");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Interstitial_AdsListener_List.Count > 0)
                            {
                                foreach (AdsListener _adsListener in Interstitial_AdsListener_List)
                                {
                                    _adsListener.OnAdFailedToLoad(404, "No Answer or no Ads");
                                }
                            }
                        }
                        // Each listener hears one result, so the list is emptied once all were told.
                        Interstitial_AdsListener_List.Clear();
                    }

                    // Clears the busy flag so the next call sends a new request.
                    Load_Interstitial_Request_Running = false;
                }
            }
            catch (Exception e)
            {
                // The listeners are told of the failure, as of a reply without an ad.
                Load_Interstitial_Request_Running = false;
                // The exception is reported first. Then every queued listener gets a null code,
                // which sets a thrown failure apart from the 404 and 405 replies.
                CoreExceptionHandler.SentryMideLorException(e);
                foreach (AdsListener _adsListener in Interstitial_AdsListener_List)
                {
                    _adsListener.OnAdFailedToLoad(null, e.Message);
                }
                Interstitial_AdsListener_List.Clear();
            }
        }

        /* BANNER */

        private static List<AdsListener> Banner_AdsListener_List = new List<AdsListener>();
        /// <summary>
        /// This banner busy flag is separate from the interstitial one, so a running interstitial
        /// request does not hold up a banner request.
        /// </summary>
        private static Boolean Load_Banner_Request_Running = false;

        public static event EventHandler<VM_Banner> On_Banner_Finish;
        private static void MOn_Banner_Finish(VM_Banner VM_Banner_In)
        {
            On_Banner_Finish?.Invoke(null, VM_Banner_In);
        }

        /// <summary>
        /// Follows the same header, post and reply flow as Load_Interstitial_Ads, with its own
        /// queue and busy flag. On success it also persists the banner before raising
        /// On_Banner_Finish.
        /// </summary>
        internal static void Load_Banner_Ads(String Placement_ID, String SubCode, AdsListener adsListener, Int32 Ads_ID = 0)
        {

            if (adsListener != null) { Banner_AdsListener_List.Add(adsListener); }

            try
            {
                if (!string.IsNullOrWhiteSpace(Placement_ID))
                {

                    if (!Load_Banner_Request_Running)
                    {
                        Load_Banner_Request_Running = true;


                        String OS = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            OS = "iOS";
                        }

                        Dictionary<String, String> Header = new Dictionary<String, String>()
                        {
                            { "IAV","1.0" },
                            { "ID",  Placement_ID},
                            { "lang",System.Globalization.CultureInfo.CurrentCulture.TextInfo.CultureName},
                            { "OS",  OS},
                            { "FPM", DeviceInfo.Model }
                        };

                        if (CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "1";

                            if (CoreRun.Get<Int32>("IADSClient_ID") > 0)
                            {
                                Header["CID"] = CoreRun.Get<Int32>("IADSClient_ID").ToString();
                            }

                            else if (CoreRun.Get<Int32>("Mobile_Device_ID") > 0)
                            {
                                Header["MDCID"] = MideLor.config.CoreConfig.Project + "_" + CoreRun.Get<Int32>("Mobile_Device_ID").ToString();
                            }
                        }
                        else if (!CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "0";
                        }

                        if (Ads_ID > 0)
                        {
                            Header["Debug_Ads_ID_6"] = Ads_ID.ToString();
                        }

                        if (!String.IsNullOrWhiteSpace(SubCode))
                        {
                            Header["SubCode"] = SubCode;
                        }


                        // The request carries no ad-kind field, so only the caller's placement id
                        // and sub code set a banner request apart from the other kinds.
                        Dictionary<String, Object> ResultValues = CoreAPP_API.PostJSONObjectToURL_Pure(Environment.GetEnvironmentVariable("EVTEREX_ADS_URL") ?? "https://ads.adserver.example/", Header);


                        if (ResultValues.ContainsKey("CID"))
                        {
                            CoreRun.Save<Int32>("IADSClient_ID", Int32.Parse(ResultValues["CID"].ToString()));
                        }


                        if (ResultValues.ContainsKey("Status") && ResultValues.ContainsKey("Ad"))
                        {
                            if (ResultValues["Status"].ToString() == "1")
                            {
                                VM_Banner VM_Banner = CoreCoding.Convert<VM_Banner>(ResultValues["Ad"]);

                                CoreLog.debugJSON("CoreInternalAds AdsLoader Load_Banner_Ads", VM_Banner, false);

                                // The banner is stored as JSON under IADSBanner, and the
                                // "banner.png" entry is overwritten with an empty string. Both
                                // happen before On_Banner_Finish fires, so subscribers reading
                                // CoreRun see the new values.
                                CoreRun.Save<String>("IADSBanner", CoreCoding.SerializeToJson(VM_Banner));
                                CoreRun.Save<String>("banner.png", "");

                                MOn_Banner_Finish(VM_Banner);

                                if (Banner_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Banner_AdsListener_List)
                                    {
                                        _adsListener.OnAdLoaded();
                                    }
                                }

                            }
                            else
                            {
                                if (Banner_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Banner_AdsListener_List)
                                    {
                                        _adsListener.OnAdFailedToLoad(405, "No Ads");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Banner_AdsListener_List.Count > 0)
                            {
                                foreach (AdsListener _adsListener in Banner_AdsListener_List)
                                {
                                    _adsListener.OnAdFailedToLoad(404, "No Answer or no Ads");
                                }
                            }
                        }
                        // Each listener hears one result, so the list is emptied once all were told.
                        Banner_AdsListener_List.Clear();
                    }

                    // Reached only for a non-empty placement.
                    Load_Banner_Request_Running = false;
                }
            }
            catch (Exception e)
            {
                // The listeners are told of the failure, as of a reply without an ad.
                Load_Banner_Request_Running = false;
                // As with interstitials, the exception is logged and each queued banner listener
                // gets a null code with the exception message.
                CoreExceptionHandler.SentryMideLorException(e);
                foreach (AdsListener _adsListener in Banner_AdsListener_List)
                {
                    _adsListener.OnAdFailedToLoad(null, e.Message);
                }
                Banner_AdsListener_List.Clear();
            }
        }


        /* TEXTLINK */

        private static List<AdsListener> Textlink_AdsListener_List = new List<AdsListener>();
        /// <summary>
        /// This text-link busy flag is independent of the banner and interstitial flags.
        /// </summary>
        private static Boolean Load_Textlink_Request_Running = false;

        public static event EventHandler<VM_Textlink> On_Textlink_Finish;
        private static void MOn_Textlink_Finish(VM_Textlink VM_Textlink_In)
        {
            On_Textlink_Finish?.Invoke(null, VM_Textlink_In);
        }

        /// <summary>
        /// Same flow as the banner loader, storing the text link as JSON under IADSTextlink. Unlike
        /// the banner path, no image entry is reset.
        /// </summary>
        internal static void Load_Textlink_Ads(String Placement_ID, String SubCode, AdsListener adsListener, Int32 Ads_ID = 0)
        {

            // The listener stays registered until the next text-link result.
            if (adsListener != null) { Textlink_AdsListener_List.Add(adsListener); }

            try
            {
                if (!string.IsNullOrWhiteSpace(Placement_ID))
                {

                    if (!Load_Textlink_Request_Running)
                    {
                        Load_Textlink_Request_Running = true;


                        String OS = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            OS = "iOS";
                        }

                        Dictionary<String, String> Header = new Dictionary<String, String>()
                        {
                            { "IAV","1.0" },
                            { "ID",  Placement_ID},
                            { "lang",System.Globalization.CultureInfo.CurrentCulture.TextInfo.CultureName},
                            { "OS",  OS},
                            { "FPM", DeviceInfo.Model }
                        };

                        if (CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "1";

                            if (CoreRun.Get<Int32>("IADSClient_ID") > 0)
                            {
                                Header["CID"] = CoreRun.Get<Int32>("IADSClient_ID").ToString();
                            }

                            else if (CoreRun.Get<Int32>("Mobile_Device_ID") > 0)
                            {
                                Header["MDCID"] = MideLor.config.CoreConfig.Project + "_" + CoreRun.Get<Int32>("Mobile_Device_ID").ToString();
                            }
                        }
                        else if (!CrossCoreAds.Ads_ATT_Requested)
                        {
                            Header["TRA"] = "0";
                        }

                        if (Ads_ID > 0)
                        {
                            Header["Debug_Ads_ID_6"] = Ads_ID.ToString();
                        }

                        if (!String.IsNullOrWhiteSpace(SubCode))
                        {
                            Header["SubCode"] = SubCode;
                        }


                        Dictionary<String, Object> ResultValues = CoreAPP_API.PostJSONObjectToURL_Pure(Environment.GetEnvironmentVariable("EVTEREX_ADS_URL") ?? "https://ads.adserver.example/", Header);


                        if (ResultValues.ContainsKey("CID"))
                        {
                            CoreRun.Save<Int32>("IADSClient_ID", Int32.Parse(ResultValues["CID"].ToString()));
                        }


                        if (ResultValues.ContainsKey("Status") && ResultValues.ContainsKey("Ad"))
                        {
                            if (ResultValues["Status"].ToString() == "1")
                            {
                                VM_Textlink VM_Textlink = CoreCoding.Convert<VM_Textlink>(ResultValues["Ad"]);

                                CoreLog.debugJSON("CoreInternalAds AdsLoader Load_Textlink_Ads", VM_Textlink, false);

                                // Saved before the event, so a subscriber reading IADSTextlink
                                // already finds this ad.
                                CoreRun.Save<String>("IADSTextlink", CoreCoding.SerializeToJson(VM_Textlink));

                                MOn_Textlink_Finish(VM_Textlink);

                                if (Textlink_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Textlink_AdsListener_List)
                                    {
                                        _adsListener.OnAdLoaded();
                                    }
                                }
                            }
                            else
                            {
                                if (Textlink_AdsListener_List.Count > 0)
                                {
                                    foreach (AdsListener _adsListener in Textlink_AdsListener_List)
                                    {
                                        _adsListener.OnAdFailedToLoad(405, "No Ads");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Textlink_AdsListener_List.Count > 0)
                            {
                                foreach (AdsListener _adsListener in Textlink_AdsListener_List)
                                {
                                    _adsListener.OnAdFailedToLoad(404, "No Answer or no Ads");
                                }
                            }
                        }
                        // Each listener hears one result, so the list is emptied once all were told.
                        Textlink_AdsListener_List.Clear();
                    }
                    Load_Textlink_Request_Running = false;
                }
            }
            catch (Exception e)
            {
                Load_Textlink_Request_Running = false;
                // Failures here, including a non-integer CID, reach the listeners as a null code
                // plus the exception message.
                CoreExceptionHandler.SentryMideLorException(e);
                foreach (AdsListener _adsListener in Textlink_AdsListener_List)
                {
                    _adsListener.OnAdFailedToLoad(null, e.Message);
                }
                Textlink_AdsListener_List.Clear();
            }
        }
    }
}
