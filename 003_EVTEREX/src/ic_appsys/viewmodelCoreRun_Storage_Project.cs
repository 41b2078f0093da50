/*
 * Adds typed properties for the child benefit and notification entries of the app cache to the
 * core storage view model. Getters read through MideLor.CoreRun.Get, and setters write through the
 * inherited Set_Value or Set_Interval_Before_Selection. The key strings must match those in
 * App_Cache_Default in Config.
 */
using System;
using System.Globalization;

using EVTEREX.ic_helper;
using EVTEREX.ic_viewmodel;

using MideLor.config;
using MideLor.helper;
using Xamarin.Forms;
using MideLor.viewmodel;


namespace EVTEREX.ic_appsys
{
    /// <summary>
    /// viewmodelCoreRun_Storage_Project Project specific
    /// Addon to general CoreRun_Storage
    /// </summary>
    public class viewmodelCoreRun_Storage_Project : viewmodelCoreRun_Storage
    {
        #region function - getters and setters

        public string App_Cache_Data_Child_Benefit_End_Number
        {
            get { return MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", null); }
            set { Set_Value("Child_Benefit_End_Number", value); }
        }

        // Month Bonus - "yyyy-MM"
        public string App_Cache_Data_Month_Bonus_1
        {
            get { return MideLor.CoreRun.Get<string>("Month_Bonus_1", null); }
            set { Set_Value("Month_Bonus_1", value); }
        }

        // Is Cache Notification saved as enabled - "true / false"
        public bool App_Cache_Data_Notification_Child_Benefit
        {
            get { return MideLor.CoreRun.Get<bool>("Notification_Child_Benefit", null); }
            set { Set_Value("Notification_Child_Benefit", value); }
        }

        // Notification time saved as TimeSpan
        public TimeSpan App_Cache_Data_Notification_Hour_Child_Benefit
        {
            // The stored "HH:mm" text gets ":00" appended and is parsed with the de-DE culture, so
            // "10:00" becomes a TimeSpan of ten hours. Text in any other form makes TimeSpan.Parse
            // throw.
            get { return TimeSpan.Parse(MideLor.CoreRun.Get<string>("Notification_Hour_Child_Benefit", null) + ":00", new CultureInfo("de-DE")); }
            // Adding the TimeSpan to today and formatting it as HH:mm keeps only hours and minutes
            // and wraps past a day; for example, 25:30 is stored as "01:30".
            set { Set_Value("Notification_Hour_Child_Benefit", DateTime.Today.Add(value).ToString("HH:mm")); }
        }

        public bool App_Cache_Data_Notification_Child_Birthday
        {
            get { return MideLor.CoreRun.Get<bool>("Notification_Child_Birthday", null); }
            set { Set_Value("Notification_Child_Birthday", value); }
        }

        public string App_Cache_Data_Notification_Interval_Before_Child_Birthday
        {
            // A stored code that is missing from Notification_Interval_Before_List is reset to
            // "2W" and saved, so reading this property can write to storage.
            get
            {
                // Default-Wert, falls notwendig
                if (!MideLor.config.CoreConfig.Notification_Interval_Before_List.Contains(MideLor.CoreRun.Get<string>("Notification_Interval_Before_Child_Birthday", null))) { MideLor.CoreRun.Save<string>("Notification_Interval_Before_Child_Birthday", "2W"); }
                // Returns the translated text for the key "Notification_Interval_Before_" plus the
                // code, for example "Notification_Interval_Before_2W", not the code itself.
                return Translator.Instance["Notification_Interval_Before_" + MideLor.CoreRun.Get<string>("Notification_Interval_Before_Child_Birthday", null)];
            }
            set { Set_Interval_Before_Selection("Notification_Interval_Before_Child_Birthday", value); }
        }

        public TimeSpan App_Cache_Data_Notification_Hour_Child_Birthday
        {
            get { return TimeSpan.Parse(MideLor.CoreRun.Get<string>("Notification_Hour_Child_Birthday", null) + ":00", new CultureInfo("de-DE")); }
            set { Set_Value("Notification_Hour_Child_Birthday", DateTime.Today.Add(value).ToString("HH:mm")); }
        }
        
        #endregion
   }
}
