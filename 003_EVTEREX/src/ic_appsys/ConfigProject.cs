/*
 * Holds this app's fixed project data as static readonly fields: version numbers, the child case
 * list and the bonus payout dates. Readonly fixes only the references, so the list and the
 * dictionaries can still be changed in place by any code. Child_Case_List runs from ID 0, the
 * "Please_Select" entry, up to ID 9, and each case pairs a German Name_Old with a Name_Lang key.
 */
namespace EVTEREX.ic_appsys
{


    using System;
    using System.Collections.Generic;

    using MideLor.helper;
    using MideLor;
    using EVTEREX.ic_viewmodel;

    /// <summary>
    /// Default App ConfigProject (App Specific)
    /// </summary>
    public class ConfigProject
    {
        /// <summary>
        /// Local DB Cache Version for payData Cache (Count Object in memory)
        /// </summary>
        public static readonly int Child_Payout_Cache_Version = 5;

        public static readonly int Calendar_Version = 1025;

        /// <summary>
        /// Config.OverwriteMaster copies this value into App_Cache_Default under "Amount_Version".
        /// The static initialiser has run by then, because reading the field triggers it.
        /// </summary>
        public static readonly int Amount_Version = 1004;

        // Child - Laws
        public static readonly List<Case> Child_Case_List = new List<Case>()
        {
            new Case() { ID = 0, Name_Old = "", Name_Lang = "Please_Select" },
            new Case() { ID = 1, Name_Old = "Schulausbildung", Name_Lang = "Case_Name_1" },
            new Case() { ID = 2, Name_Old = "In erster Berufsausbildung / Studium", Name_Lang = "Case_Name_2" },
            new Case() { ID = 3, Name_Old = "Im Freiwilligendienst", Name_Lang = "Case_Name_3" },
            new Case() { ID = 4, Name_Old = "Ausbildungssuchend", Name_Lang = "Case_Name_4" },
            new Case() { ID = 5, Name_Old = "In weiterer Ausbildung & nicht erwerbstätig", Name_Lang = "Case_Name_5" },
            new Case() { ID = 6, Name_Old = "In weiterer Ausbildung", Name_Lang = "Case_Name_6" },
            new Case() { ID = 7, Name_Old = "Arbeitssuchend & bei Jobagentur gemeldet", Name_Lang = "Case_Name_7" },
            new Case() { ID = 8, Name_Old = "Keine Kindergeldberechtigung", Name_Lang = "Case_Name_8" },
            new Case() { ID = 9, Name_Old = "Dauerhafte & altersunabhängige Kindergeldberechtigung", Name_Lang = "Case_Name_9" }
        };

        /// <summary>
        /// Keyed by bonus month as "yyyy-MM". Only 2020-09 and 2020-10 have entries, and the
        /// indexer throws KeyNotFoundException for any other month. Each inner dictionary maps the
        /// integers 0 to 9 to a "yyyy-MM-dd" date; for example, "2020-09" with 4 gives
        /// "2020-09-11".
        /// </summary>
        public static readonly Dictionary<string, Dictionary<int, string>> Child_Bonus_Payout_List= new Dictionary<string, Dictionary<int, string>>()
        {
            { "2020-09", new Dictionary<int, string>()
                {
                    { 0, "2020-09-07" },
                    { 1, "2020-09-08" },
                    { 2, "2020-09-09" },
                    { 3, "2020-09-10" },
                    { 4, "2020-09-11" },
                    { 5, "2020-09-14" },
                    { 6, "2020-09-16" },
                    { 7, "2020-09-18" },
                    { 8, "2020-09-21" },
                    { 9, "2020-09-22" },               
                }
            },
            { "2020-10", new Dictionary<int, string>()
                {
                    { 0, "2020-10-07" },
                    { 1, "2020-10-08" },
                    { 2, "2020-10-09" },
                    { 3, "2020-10-12" },
                    { 4, "2020-10-14" },
                    { 5, "2020-10-15" },
                    { 6, "2020-10-16" },
                    { 7, "2020-10-19" },
                    { 8, "2020-10-21" },
                    { 9, "2020-10-22" },
                }
            }
        };
    }
}
