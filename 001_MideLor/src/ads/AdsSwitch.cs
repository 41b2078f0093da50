/*
 * Decides which ad service, Admob or the internal ad server, serves a banner or interstitial load.
 * Work_RC rebuilds one allowed list per ad type from CoreRun flags. Load_With_Prio_Select reads
 * the type's priority setting and resolves it against that list, running Work_RC first if it has
 * not run yet. The allowed lists are static and kept across calls, so their order follows the
 * order in which services were added, and that order decides the fallback choice.
 */
using MideLor.config;
using MideLor.debug;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideLor.ads
{
    public class AdsSwitch
    {

        /// <summary>
        /// Set once Work_RC has run. After that Load_With_Prio_Select stops refreshing the lists,
        /// so later flag changes apply only after a direct Work_RC call.
        /// </summary>
        internal static Boolean Work_RC_Done = false;

        /* SERVICES */

        public static readonly String Service_Admob = "Admob";
        public static readonly String Service_InternalAds = "InternalAds";

        /* Type */

        public static readonly String Type_Banner = "Banner";
        public static readonly String Type_Interstitial = "Interstitial";

        internal static readonly List<String> Banner_Service_Possible = new List<string>() { Service_Admob, Service_InternalAds };

        internal static List<String> Banner_Service_Allowed = new List<string>() { };

        internal static readonly List<String> Interstitial_Service_Possible = new List<string>() { Service_Admob, Service_InternalAds };

        internal static List<String> Interstitial_Service_Allowed = new List<string>() { };

        /// <summary>
        /// A service is in a type's allowed list only when both the type-specific flag and the
        /// service's active flag are true. Services are added or removed without creating
        /// duplicates. Example: starting empty with all flags true gives [Admob, InternalAds]; if
        /// Admob is later removed and re-added, the list becomes [InternalAds, Admob].
        /// </summary>
        public static void Work_RC()
        {
            if (!CoreRun.Get<Boolean>("Banner_Admob_Allowed") || !CoreRun.Get<Boolean>("Admob_Is_Active"))
            {
                if (Banner_Service_Allowed.Contains(Service_Admob))
                {
                    Banner_Service_Allowed.Remove(Service_Admob);
                }
            }
            else
            {
                if (!Banner_Service_Allowed.Contains(Service_Admob))
                {
                    Banner_Service_Allowed.Add(Service_Admob);
                }
            }


            if (!CoreRun.Get<Boolean>("Banner_InternalAds_Allowed") || !CoreRun.Get<Boolean>("InternalAds_Is_Active"))
            {
                if (Banner_Service_Allowed.Contains(Service_InternalAds))
                {
                    Banner_Service_Allowed.Remove(Service_InternalAds);
                }
            }
            else
            {
                if (!Banner_Service_Allowed.Contains(Service_InternalAds))
                {
                    Banner_Service_Allowed.Add(Service_InternalAds);
                }
            }


            if (!CoreRun.Get<Boolean>("Interstitial_Admob_Allowed") || !CoreRun.Get<Boolean>("Admob_Is_Active"))
            {
                if (Interstitial_Service_Allowed.Contains(Service_Admob))
                {
                    Interstitial_Service_Allowed.Remove(Service_Admob);
                }
            }
            else
            {
                if (!Interstitial_Service_Allowed.Contains(Service_Admob))
                {
                    Interstitial_Service_Allowed.Add(Service_Admob);
                }
            }


            if (!CoreRun.Get<Boolean>("Interstitial_InternalAds_Allowed") || !CoreRun.Get<Boolean>("InternalAds_Is_Active"))
            {
                if (Interstitial_Service_Allowed.Contains(Service_InternalAds))
                {
                    Interstitial_Service_Allowed.Remove(Service_InternalAds);
                }
            }
            else
            {
                if (!Interstitial_Service_Allowed.Contains(Service_InternalAds))
                {
                    Interstitial_Service_Allowed.Add(Service_InternalAds);
                }
            }

            Work_RC_Done = true;
        }

        /// <summary>
        /// Returns the priority setting when it names an allowed service, a random allowed service
        /// for "Rand", and otherwise the first allowed one. For example, the setting "Admob" with
        /// allowed [InternalAds] gives "InternalAds". With an empty list the setting is returned
        /// unchanged, even "Rand". An Ads_Type other than the two types gives an empty string.
        /// </summary>
        public static String Load_With_Prio_Select(String Ads_Type)
        {
            if (!Work_RC_Done)
            {
                Work_RC();
            }

            String Next_Ads_Type = "";
            if (Ads_Type == Type_Interstitial)
            {
                Next_Ads_Type = CoreRun.Get<String>("Interstitial_Service_Prio");
                if (Next_Ads_Type == "Rand" && Interstitial_Service_Allowed.Count > 0)
                {
                    var rng = new Random();
                    // Ordering by a fresh random key per element shuffles the list, and the first
                    // element is the pick; a single allowed service is always chosen.
                    Next_Ads_Type = Interstitial_Service_Allowed.OrderBy(a => rng.Next()).ToList()[0];
                }
                if (!Interstitial_Service_Allowed.Contains(Next_Ads_Type))
                {
                    if (Interstitial_Service_Allowed.Count > 0)
                    {
                        Next_Ads_Type = Interstitial_Service_Allowed[0];
                    }
                }
            }
            else if (Ads_Type == Type_Banner)
            {
                Next_Ads_Type = CoreRun.Get<String>("Banner_Service_Prio");
                if (Next_Ads_Type == "Rand" && Banner_Service_Allowed.Count > 0)
                {
                    var rng = new Random();
                    // The banner pick works the same way, with its own Random instance per call.
                    Next_Ads_Type = Banner_Service_Allowed.OrderBy(a => rng.Next()).ToList()[0];
                }
                if (!Banner_Service_Allowed.Contains(Next_Ads_Type))
                {
                    if (Banner_Service_Allowed.Count > 0)
                    {
                        Next_Ads_Type = Banner_Service_Allowed[0];
                    }
                }
            }
            return Next_Ads_Type;
        }
    }
}
