/*
 * Posts a lead record to a tracking endpoint as soon as an instance is constructed, sending
 * culture, platform, device model and app id. On a success status it saves any returned
 * Counter_Sub and starts a device sync without waiting for it; exceptions from this work are
 * reported, not rethrown.
 */
using System;

using System.Collections.Generic;


using System.Threading.Tasks;
using static MideLor.config.CoreConfig;
using Xamarin.Forms;
using MideLor.debug;
using System.Globalization;
using Xamarin.Essentials;

namespace MideLor.ads {
    class AdsLead {
        public AdsLead() {
            try {
                string _OS = "Android";
                // Every platform other than iOS is reported as Android.
                if (Device.RuntimePlatform == Device.iOS)
                    _OS = "iOS";

                Dictionary<string, string> Parameter = new Dictionary<string, string>() {
                    { "IAV", "1.0" },
                    { "lang", CultureInfo.CurrentCulture.TextInfo.CultureName },
                    { "OS", _OS },
                    { "FPM", DeviceInfo.Model},
                    { "App_ID", App_ID.ToString() },
                };
                Dictionary<string, Object>
                    ResponseAsJSONObject = CoreAPP_API.PostJSONObjectToURL_Pure(Environment.GetEnvironmentVariable("EVTEREX_LEAD_URL") ?? "https://ads.example/track.lead.php", Parameter);

                // Status is compared by its text, so a value whose ToString is 1 counts as
                // success, and a missing key counts as failure.
                if (ResponseAsJSONObject.ContainsKey("Status") && ResponseAsJSONObject["Status"].ToString() == "1") {
                    CoreLog.debug("AdsLead done", false);

                    if (ResponseAsJSONObject.ContainsKey("Counter_Sub")) {
                        string Counter_Sub = ResponseAsJSONObject["Counter_Sub"].ToString();
                        CoreLog.debug("AdsLead done and have sub " + Counter_Sub, false);
                        CoreRun.Save<string>("Counter_Sub", Counter_Sub);
                    }

                    Task.Run(async () => {
                        CoreAPP_API.Sync_Mobile_Device();
                    });
                }
            } catch (Exception ex) {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
