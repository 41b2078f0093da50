/*
 * Holds native display names for language codes, groups them into an EU set and a full set, and
 * offers debug checks that look for languages lacking translated resources. The Lang_Name_ string
 * fields feed both dictionaries and are also found again by reflection. Three of the methods
 * enumerate every string field, strip the ten-character Lang_Name_ prefix to get a culture code,
 * and probe a resource manager for that culture. Language_Missing instead walks the configured
 * language list and probes both the project and the core resource managers. Missing results are
 * written to the debug log and, in two of the methods, gathered into one alert dialog.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MideLor
{
    public static class CoreLanguage
    {
        /// <summary>
        /// Language possible in App and available for Material-Design,
        /// CoreCheckLocal replaced this because it checks all Project language string
        /// </summary>
        public static string Lang_Name_af = "Afrikaans";
        /// <summary>
        /// Every string field in this class must keep the Lang_Name_ prefix followed by a code,
        /// because the reflection methods below take Substring(10) of each string field's name as
        /// the culture code; a shorter name would throw and a differently shaped one would yield a
        /// wrong code.
        /// </summary>
        public static string Lang_Name_am = "አማርኛ";
        public static string Lang_Name_ar = "العربية";
        public static string Lang_Name_as = "অসমীয়া";
        public static string Lang_Name_az = "azərbaycan dili";
        public static string Lang_Name_be = "беларуская мова";
        public static string Lang_Name_bg = "български език";
        public static string Lang_Name_bn = "বাংলা";
        public static string Lang_Name_bs = "bosanski jezik";
        public static string Lang_Name_ca = "català";
        public static string Lang_Name_cs = "čeština";
        public static string Lang_Name_da = "dansk";
        public static string Lang_Name_de = "Deutsch";
        public static string Lang_Name_el = "ελληνικά";
        public static string Lang_Name_en = "English";
        public static string Lang_Name_es = "Español";
        public static string Lang_Name_et = "eesti";
        public static string Lang_Name_eu = "euskara";
        public static string Lang_Name_fi = "suomi";
        public static string Lang_Name_fr = "français";
        public static string Lang_Name_ga = "Gaeilge";
        public static string Lang_Name_gd = "Gàidhlig";
        public static string Lang_Name_gl = "Galego";
        public static string Lang_Name_gu = "ગુજરાતી";
        public static string Lang_Name_ha = "هَوُسَ";
        public static string Lang_Name_he = "עברית";
        public static string Lang_Name_hi = "हिन्दी, हिंदी";
        public static string Lang_Name_hr = "hrvatski jezik";
        public static string Lang_Name_hu = "magyar";
        public static string Lang_Name_hy = "Հայերեն";
        public static string Lang_Name_id = "Bahasa Indonesia";
        public static string Lang_Name_is = "Íslenska";
        public static string Lang_Name_it = "Italiano";
        public static string Lang_Name_ja = "日本語";
        public static string Lang_Name_ka = "ქართული";
        public static string Lang_Name_kk = "қазақ тілі";
        public static string Lang_Name_km = "ខ្មែរ, ខេមរភាសា";
        public static string Lang_Name_kn = "ಕನ್ನಡ";
        public static string Lang_Name_ko = "한국어";
        public static string Lang_Name_ky = "Кыргызча";
        public static string Lang_Name_lo = "ພາສາລາວ";
        public static string Lang_Name_lt = "lietuvių kalba";
        public static string Lang_Name_lv = "latviešu valoda";
        public static string Lang_Name_mk = "македонски јазик";
        public static string Lang_Name_ml = "മലയാളം";
        public static string Lang_Name_mn = "Монгол хэл";
        public static string Lang_Name_mr = "मराठी";
        public static string Lang_Name_ms = "Bahasa Melayu";
        public static string Lang_Name_mt = "Malti";
        public static string Lang_Name_my = "ဗမာစာ";
        public static string Lang_Name_ne = "नेपाली";
        public static string Lang_Name_nl = "Nederlands";
        public static string Lang_Name_no = "Norsk";
        public static string Lang_Name_or = "ଓଡ଼ିଆ";
        public static string Lang_Name_pa = "ਪੰਜਾਬੀ";
        public static string Lang_Name_pl = "język polski";
        public static string Lang_Name_pt = "Português";
        public static string Lang_Name_ro = "Română";
        public static string Lang_Name_ru = "русский";
        public static string Lang_Name_si = "සිංහල";
        public static string Lang_Name_sk = "slovenčina";
        public static string Lang_Name_sl = "slovenski jezik";
        public static string Lang_Name_sq = "Shqip";
        public static string Lang_Name_sr = "српски језик";
        public static string Lang_Name_sv = "Svenska";
        public static string Lang_Name_sw = "Kiswahili";
        public static string Lang_Name_ta = "தமிழ்";
        public static string Lang_Name_te = "తెలుగు";
        public static string Lang_Name_th = "ไทย";
        public static string Lang_Name_tr = "Türkçe";
        public static string Lang_Name_uk = "Українська";
        public static string Lang_Name_ur = "اردو";
        public static string Lang_Name_uz = "Oʻzbek";
        public static string Lang_Name_vi = "Tiếng Việt";
        public static string Lang_Name_zh = "中文";
        public static string Lang_Name_zu = "isiZulu";

        /// <summary>
        /// Static initializers run in textual order, so both dictionaries must stay below the
        /// Lang_Name_ fields; placed above them, they would capture null values. Each value is the
        /// string the field held at initialization, so assigning a field later does not change the
        /// dictionary entry. Keys use the default comparer, which is case-sensitive, so a lookup of
        /// "EN" would not match "en".
        /// </summary>
        public static Dictionary<string, string> Language_Possible_EU = new Dictionary<string, string>() { { "bg", Lang_Name_bg }, { "es", Lang_Name_es }, { "cs", Lang_Name_cs }, { "da", Lang_Name_da }, { "de", Lang_Name_de }, { "et", Lang_Name_et }, { "el", Lang_Name_el }, { "en", Lang_Name_en }, { "fr", Lang_Name_fr }, { "ga", Lang_Name_ga }, { "hr", Lang_Name_hr }, { "it", Lang_Name_it }, { "lv", Lang_Name_lv }, { "lt", Lang_Name_lt }, { "hu", Lang_Name_hu }, { "mt", Lang_Name_mt }, { "nl", Lang_Name_nl }, { "pl", Lang_Name_pl }, { "pt", Lang_Name_pt }, { "ro", Lang_Name_ro }, { "sk", Lang_Name_sk }, { "sl", Lang_Name_sl }, { "fi", Lang_Name_fi }, { "sv", Lang_Name_sv } };

        /// <summary>
        /// One entry per Lang_Name_ field, 76 in all; adding a language needs both a new field and
        /// an entry here, since nothing builds this dictionary from the fields.
        /// </summary>
        public static Dictionary<string, string> Language_Possible_All = new Dictionary<string, string>() { { "af", Lang_Name_af }, { "am", Lang_Name_am }, { "as", Lang_Name_as }, { "ar", Lang_Name_ar }, { "az", Lang_Name_az }, { "be", Lang_Name_be }, { "bg", Lang_Name_bg }, { "bn", Lang_Name_bn }, { "bs", Lang_Name_bs }, { "ca", Lang_Name_ca }, { "cs", Lang_Name_cs }, { "da", Lang_Name_da }, { "de", Lang_Name_de }, { "el", Lang_Name_el }, { "en", Lang_Name_en }, { "es", Lang_Name_es }, { "et", Lang_Name_et }, { "eu", Lang_Name_eu }, { "fi", Lang_Name_fi }, { "fr", Lang_Name_fr }, { "ga", Lang_Name_ga }, { "gd", Lang_Name_gd }, { "gl", Lang_Name_gl }, { "gu", Lang_Name_gu }, { "ha", Lang_Name_ha }, { "he", Lang_Name_he }, { "hi", Lang_Name_hi }, { "hr", Lang_Name_hr }, { "hu", Lang_Name_hu }, { "hy", Lang_Name_hy}, { "id", Lang_Name_id }, { "is", Lang_Name_is }, { "it", Lang_Name_it }, { "ja", Lang_Name_ja }, { "ka", Lang_Name_ka }, { "kk", Lang_Name_kk }, { "km", Lang_Name_km }, { "kn", Lang_Name_kn }, { "ko", Lang_Name_ko }, { "ky", Lang_Name_ky }, { "lo", Lang_Name_lo }, { "lt", Lang_Name_lt }, { "lv", Lang_Name_lv }, { "mk", Lang_Name_mk }, { "ml", Lang_Name_ml }, { "mn", Lang_Name_mn }, { "mr", Lang_Name_mr }, { "ms", Lang_Name_ms }, { "mt", Lang_Name_mt }, { "my", Lang_Name_my }, { "ne", Lang_Name_ne }, { "nl", Lang_Name_nl }, { "no", Lang_Name_no }, { "or", Lang_Name_or }, { "pa", Lang_Name_pa }, { "pl", Lang_Name_pl }, { "pt", Lang_Name_pt }, { "ro", Lang_Name_ro }, { "ru", Lang_Name_ru }, { "si", Lang_Name_si }, { "sk", Lang_Name_sk }, { "sl", Lang_Name_sl }, { "sq", Lang_Name_sq }, { "sr", Lang_Name_sr }, { "sv", Lang_Name_sv }, { "sw", Lang_Name_sw }, { "ta", Lang_Name_ta }, { "te", Lang_Name_te }, { "th", Lang_Name_th }, { "tr", Lang_Name_tr }, { "uk", Lang_Name_uk }, { "ur", Lang_Name_ur }, { "uz", Lang_Name_uz }, { "vi", Lang_Name_vi }, { "zh", Lang_Name_zh }, { "zu", Lang_Name_zu } };

        /// <summary>
        /// Every Language available should have a String to find out the rest if a string is missing
        /// </summary>
        internal static void Language_Missing()
        {
            // These three locals accumulate across both resource checks below, so a language
            // lacking both sets adds two lines and raises the count by two.
            bool Found_Missing = false;
            int Found_Missing_Count = 0;
            string Found_Missing_All = "";

            // Check for language possible in main-project
            foreach (var item in CoreConfig.Language_Possible)
            {
                // The GetCultures check that follows only logs an unknown code, so the CultureInfo
                // constructors below still run for it and can throw; that exception ends the loop
                // and the method, and Do_Only_Debug catches it.
                string Language_To_Find = item.Key;

                // Language Should be available for MaterialDesign framework
                if (CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(x => x.TwoLetterISOLanguageName == Language_To_Find) == null) CoreLog.debug("Language " + Language_To_Find + " cannot be found in all cultures");

                // Language String for project should also be available except english and german
                if (CoreConfig.ResourceManagerProject.Value.GetResourceSet(new CultureInfo(Language_To_Find), true, false) == null && Language_To_Find != "de" && Language_To_Find != "en")
                {
                    // GetResourceSet is called with createIfNotExists true and tryParents false,
                    // so only a resource set for exactly this culture counts, and a culture served
                    // only through fallback is reported. The count is appended straight after the
                    // code with no separator: with fr missing in both, the text gets "Project fr0"
                    // and then "Core fr1".
                    Found_Missing_All += "Project " + Language_To_Find + Found_Missing_Count + Environment.NewLine;
                    CoreLog.debug("Language " + Language_To_Find + " can be added to main project");
                    Found_Missing_Count += 1;
                    Found_Missing = true;
                }

                // Language String for core should also be available except english and german
                if (Translator.RESMRGlobal.Value.GetResourceSet(new CultureInfo(Language_To_Find), true, false) == null && Language_To_Find != "de" && Language_To_Find != "en")
                {
                    // Shares the counter with the project check above, so the numbering continues
                    // from it instead of restarting.
                    Found_Missing_All += "Core " + Language_To_Find + Found_Missing_Count + Environment.NewLine;
                    CoreLog.debug("Language " + Language_To_Find + " can be added to core project");
                    Found_Missing_Count += 1;
                    Found_Missing = true;
                }

            }
            // The dialog appears only when at least one set was missing; otherwise only the debug
            // log lines are written.
            if (Found_Missing) CoreAlert.Dialog("Some Language are missing " + Found_Missing_Count + Environment.NewLine + Found_Missing_All);
        }

        /// <summary>
        /// Get all language, if a language in the String is missing
        /// </summary>
        private static void Get_All_Language_All_Missing()
        {
            // Unlike Language_Missing, this walks the Lang_Name_ fields rather than the configured
            // list, and checks only the project resource manager, again skipping de and en.
            bool Found_Missing = false;
            int Found_Missing_Count = 0;
            string Found_Missing_All = "";

            // Search for all language registered in the core/main project with the string
            foreach (var item in typeof(CoreLanguage).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                // The two dictionary fields fail this type check, so only the Lang_Name_ strings
                // reach Substring.
                if (item.FieldType == typeof(string))
                {
                    // Lang_Name_ has ten characters, so the field Lang_Name_af gives af.
                    string Found_String = item.Name.Substring(10);

                    // Language String for project should also be available except english and german
                    if (CoreConfig.ResourceManagerProject.Value.GetResourceSet(new CultureInfo(Found_String), true, false) == null && Found_String != "de" && Found_String != "en")
                    {
                        // Lines here carry no Project or Core label; fr as the first missing code
                        // gives fr0.
                        Found_Missing_All += Found_String + Found_Missing_Count + Environment.NewLine;
                        CoreLog.debug("Language " + Found_String + " can be added to main project");
                        Found_Missing_Count += 1;
                        Found_Missing = true;
                    }

                }
            }
            if (Found_Missing) CoreAlert.Dialog("Some Language are missing " + Found_Missing_Count + Environment.NewLine + Found_Missing_All);
        }

        /// <summary>
        /// Get all language, if a language in the String is missing
        /// </summary>
        private static void Get_All_CoreLanguage_All_Missing()
        {
            // Search for all language registered in the core/main project with the string
            foreach (var item in typeof(CoreLanguage).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                if (item.FieldType == typeof(string))
                {
                    string Found_String = item.Name.Substring(10);

                    // Language String for core should also be available
                    if (Translator.RESMRGlobal.Value.GetResourceSet(new CultureInfo(Found_String), true, false) == null)
                    {
                        // No de or en exemption applies here, and nothing is counted or shown in a
                        // dialog; each missing core set produces only this log line.
                        CoreLog.debug("CoreLanguage " + Found_String + " can be added to main project");
                    }

                }
            }
        }

        /// <summary>
        /// Get_All_String
        /// </summary>
        public static void Get_All_CoreLanguage_String()
        {
            // Search for all language registered in the core/main project with the string
            string debug = "";
            // Builds one text entry per Lang_Name_ field, in the order reflection returns the
            // fields, such as {'af', CoreLanguage.Lang_Name_af}, and logs all of them as a single
            // line joined only by the trailing commas.
            foreach (var item in typeof(CoreLanguage).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                if (item.FieldType == typeof(string))
                {
                    string Found_String = item.Name.Substring(10);

                    Translator.RESMRGlobal.Value.GetResourceSet(new CultureInfo(Found_String), true, false);
                    debug += "{'" + Found_String + "', CoreLanguage.Lang_Name_" + Found_String + "}," ;

                }
            }
            CoreLog.debug("CoreLanguage Get_All_CoreLanguage_String " + debug);
        }
    }
}
