/*
 * Parses an install referrer string in its constructor and stores the results through
 * CoreRun.Save. The whole referrer is saved under "App_Referral", and each recognised key is saved
 * as its own tracking value. The string is split into pairs on "&" and then on "=", and only the
 * utm_ keys, campaigntype, network and campaignid are kept.
 */
using System;
using System.Net;
using Android.Content;
using MideLor.debug;
using MideLor.helper;
using Object = Java.Lang.Object;

namespace MideLor
{
    public class CoreReferrerReceiver
    {
        public CoreReferrerReceiver(string referrer)
        {
            CoreLog.debug("CoreReferrerReceiver OnReceive", false);
            try
            {
                if (CoreCoding.NeedsURLEncoding(referrer))
                {
                    // HtmlDecode turns entities such as "&amp;" back into "&" so the split below
                    // sees real separators.
                    referrer = WebUtility.HtmlDecode(referrer);
                }
                
                // The raw string is saved before any parsing, so it is kept even when no pair is
                // recognised.
                CoreRun.Save<string>("App_Referral", referrer);

                CoreLog.debug("CoreReferrerReceiver install referrer found " + referrer, false);


                if (referrer != null)
                {
                    var parts = referrer.Split("&");
                    if (parts.Length > 0)
                    {
                        foreach (var keyValue in parts)
                        {
                            var split = keyValue.Split("=");

                            // Only pieces with exactly one "=" are used. "utm_term" and "a=b=c"
                            // are skipped, while "utm_term=" is kept and saves an empty value.
                            if (split.Length == 2)
                            {
                                var key = split[0];
                                var value = split[1];

                                CoreLog.debug(key + "-" + value, false);

                                // Keys match case-sensitively, and unknown keys are ignored. A key
                                // repeated in the string is saved again with its later value. For
                                // example, "utm_source=x&utm_medium=cpc" saves "x" as
                                // Tracking_utm_source and "cpc" as Tracking_utm_medium.
                                switch (key)
                                {
                                    case "utm_source":
                                        // Only this exact source string is rewritten, to "FB",
                                        // before saving; any other source is saved unchanged.
                                        if (value.Equals("apps.facebook.com"))
                                        {
                                            value = "FB";
                                        }

                                        CoreRun.Save<string>("Tracking_utm_source", value);

                                        break;
                                    case "utm_medium":
                                        CoreRun.Save<string>("Tracking_utm_medium", value);
                                        break;
                                    case "utm_term":
                                        CoreRun.Save<string>("Tracking_utm_term", value);
                                        break;
                                    case "utm_content":
                                        CoreRun.Save<string>("Tracking_utm_content", value);
                                        break;
                                    case "utm_campaign":
                                        CoreRun.Save<string>("Tracking_utm_campaign", value);
                                        break;
                                    case "campaigntype":
                                        CoreRun.Save<string>("Tracking_campaigntype", value);
                                        break;
                                    case "network":
                                        CoreRun.Save<string>("Tracking_network", value);
                                        break;
                                    case "campaignid":
                                        CoreRun.Save<string>("Tracking_campaignid", value);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // An exception stops parsing and leaves the keys saved so far in place. It is
                // passed on to the handler rather than thrown out of the constructor.
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
