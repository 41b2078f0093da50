using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.viewmodel
{
    /// <summary>
    /// Settings as bindable properties. Each App_Cache_Data_{Key} reads CoreRun key {Key}; a
    /// change is saved through CoreRun and raised twice: here as "App_Cache_Data_{Key}" for the
    /// settings pages, and on CoreViewmodel.CoreRun_Property_Instance as "{Key}" for the parts
    /// that react to a setting (notifications, sync). The project adds its own settings in a
    /// subclass with Set_Value.
    /// </summary>
    public class viewmodelCoreRun_Storage : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bound views are updated on the UI thread, also when a sync changed the value.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("viewmodelCoreRun_Storage OnPropertyChanged " + e.PropertyName);

            if (MainThread.IsMainThread)
            {
                PropertyChanged?.Invoke(this, e);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, e));
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves a setting changed in the UI, with the type of the value. A changed value of a
        /// synced key also starts the user sync (CoreRun.SaveType).
        /// </summary>
        protected void Set_Value(string Cache_Key, object Cache_Value)
        {
            CoreLog.debug("viewmodelCoreRun_Storage Set_Value " + Cache_Key + " " + Cache_Value);

            try
            {
                if (Cache_Value == null)
                {
                    return;
                }

                Type Cache_Type = Cache_Value.GetType();

                if (!Is_Changed(Cache_Key, Cache_Value, Cache_Type))
                {
                    return;
                }

                CoreRun.SaveType(Cache_Key, Cache_Value, Cache_Type);

                Raise_Changed(Cache_Key);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Saves a value that came from the server (user sync or remote config) without starting
        /// another sync. The value is converted to the type the app keeps for that key (the type of
        /// its default), else to the given type.
        /// </summary>
        public void Set_Value_From_Sync(string Cache_Key, object Cache_Value, Type Cache_Type)
        {
            CoreLog.debug("viewmodelCoreRun_Storage Set_Value_From_Sync " + Cache_Key + " " + Cache_Value + " " + Cache_Type);

            try
            {
                if (Cache_Value is JValue Json_Value)
                {
                    Cache_Value = Json_Value.Value;
                }

                object Cache_Default = CoreRun.GetDefault<object>(Cache_Key);
                if (Cache_Default != null && Save_Types.Contains(Cache_Default.GetType()))
                {
                    Cache_Type = Cache_Default.GetType();
                }

                if (Cache_Type == null || !Save_Types.Contains(Cache_Type))
                {
                    CoreLog.debug("viewmodelCoreRun_Storage Set_Value_From_Sync type not storable " + Cache_Key);
                    return;
                }

                if (Cache_Value == null)
                {
                    if (Cache_Type != typeof(string))
                    {
                        return;
                    }
                    Cache_Value = "";
                }

                object Cache_Value_Typed = Convert_To_Type(Cache_Value, Cache_Type);

                if (!Is_Changed(Cache_Key, Cache_Value_Typed, Cache_Type))
                {
                    return;
                }

                CoreRun.SaveType(Cache_Key, Cache_Value_Typed, Cache_Type, false);

                Raise_Changed(Cache_Key);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Saves the interval code (e.g. "2W") whose translated text was picked; the code itself
        /// is accepted too.
        /// </summary>
        protected void Set_Interval_Before_Selection(string Cache_Key, string Selection_Text)
        {
            CoreLog.debug("viewmodelCoreRun_Storage Set_Interval_Before_Selection " + Cache_Key + " " + Selection_Text);

            try
            {
                foreach (string Interval_Code in CoreConfig.Notification_Interval_Before_List)
                {
                    if (Interval_Code == Selection_Text || Translator.Instance["Notification_Interval_Before_" + Interval_Code] == Selection_Text)
                    {
                        Set_Value(Cache_Key, Interval_Code);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// The types CoreRun can store.
        /// </summary>
        private static readonly List<Type> Save_Types = new List<Type>()
        {
            typeof(bool), typeof(double), typeof(int), typeof(float), typeof(long), typeof(string), typeof(DateTime)
        };

        private static bool Is_Changed(string Cache_Key, object Cache_Value, Type Cache_Type)
        {
            MethodInfo Get_Method = typeof(CoreRun).GetMethod("GetReflection").MakeGenericMethod(new Type[] { Cache_Type });
            object Cache_Value_Now = Get_Method.Invoke(null, new object[] { Cache_Key });

            return !Equals(Cache_Value_Now, Cache_Value);
        }

        /// <summary>
        /// Server values come as JSON: numbers as long or double, flags as bool, "1"/"0" or
        /// "true"/"false", dates as text.
        /// </summary>
        private static object Convert_To_Type(object Cache_Value, Type Cache_Type)
        {
            if (Cache_Value.GetType() == Cache_Type)
            {
                return Cache_Value;
            }

            if (Cache_Type == typeof(bool))
            {
                if (Cache_Value is string Bool_Text)
                {
                    return Bool_Text.Trim() == "1" || Bool_Text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                return Convert.ToDouble(Cache_Value, CultureInfo.InvariantCulture) != 0;
            }

            if (Cache_Type == typeof(DateTime))
            {
                return DateTime.Parse(Convert.ToString(Cache_Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }

            if (Cache_Type == typeof(string))
            {
                if (Cache_Value is DateTime Date_Value)
                {
                    return Date_Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                return Convert.ToString(Cache_Value, CultureInfo.InvariantCulture);
            }

            if (Cache_Value is bool Bool_Value)
            {
                Cache_Value = Bool_Value ? 1 : 0;
            }

            return Convert.ChangeType(Cache_Value, Cache_Type, CultureInfo.InvariantCulture);
        }

        private void Raise_Changed(string Cache_Key)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("App_Cache_Data_" + Cache_Key));
            CoreViewmodel.CoreRun_Property_Instance.OnPropertyChanged(Cache_Key);
        }

        #endregion

        #region Language

        /// <summary>
        /// Language code of the app, e.g. "de", one of the keys of CoreConfig.Language_Possible;
        /// the app then switches to it and rebuilds its pages.
        /// </summary>
        public string App_Cache_Data_Language_Selected
        {
            get { return CoreRun.Get<string>("Language_Selected"); }
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && CoreConfig.Language_Possible.ContainsKey(value))
                {
                    Language_Change(value);
                }
            }
        }

        /// <summary>
        /// Name of the selected language for display, e.g. "Deutsch".
        /// </summary>
        public string App_Cache_Data_Language_Selected_Selected
        {
            get
            {
                string Language_Code = CoreRun.Get<string>("Language_Selected");
                if (CoreConfig.Language_Possible.ContainsKey(Language_Code))
                {
                    return CoreConfig.Language_Possible[Language_Code];
                }
                return Language_Code;
            }
        }

        private async void Language_Change(string Language_Code)
        {
            CoreLog.debug("viewmodelCoreRun_Storage Language_Change " + Language_Code);

            try
            {
                if (Language_Code == CoreRun.Get<string>("Language_Selected"))
                {
                    return;
                }

                // The project drops its page models, they hold texts of the old language
                DependencyService.Get<IPage_Manager>()?.Lang_Changed_Before();

                await CoreRun.Language_Change(Language_Code);

                // All texts of this viewmodel depend on the language
                OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
                CoreViewmodel.CoreRun_Property_Instance.OnPropertyChanged("Language_Selected");

                // Rebuild main page and menu with the new page models and texts
                DependencyService.Get<IPage_Manager>()?.Check_Flyout_Default_Page(true);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        #endregion

        #region Interval

        /// <summary>
        /// Translated texts of the reminder intervals (CoreConfig.Notification_Interval_Before_List)
        /// for the interval pickers.
        /// </summary>
        public List<string> Notification_Interval_Before_List
        {
            get
            {
                List<string> Interval_Text_List = new List<string>();
                foreach (string Interval_Code in CoreConfig.Notification_Interval_Before_List)
                {
                    Interval_Text_List.Add(Translator.Instance["Notification_Interval_Before_" + Interval_Code]);
                }
                return Interval_Text_List;
            }
        }

        #endregion

        #region Device and Privacy

        /// <summary>
        /// Consent to advertising messages; the device record and the push topics follow it.
        /// </summary>
        public bool App_Cache_Data_Mobile_Device_Allowed_Commercial
        {
            get { return CoreRun.Get<bool>("Mobile_Device_Allowed_Commercial"); }
            set
            {
                if (value == App_Cache_Data_Mobile_Device_Allowed_Commercial)
                {
                    return;
                }
                Set_Value("Mobile_Device_Allowed_Commercial", value);

                Task.Run(async () =>
                {
                    await CoreAPP_API.Sync_Mobile_Device();
                });
            }
        }

        /// <summary>
        /// Consent to personalised ads, handed to the ad services.
        /// </summary>
        public bool App_Cache_Data_Ads_Personalized
        {
            get { return CoreRun.Get<bool>("Ads_Personalized"); }
            set
            {
                Set_Value("Ads_Personalized", value);

                try
                {
                    CrossCoreAds.Ads_Personalized = value;
                    if (CrossCoreAds.IsAdmobSupported)
                    {
                        CrossCoreAds.Admob.Ads_Personalized = value;
                    }
                }
                catch (Exception ex)
                {
                    CoreExceptionHandler.SentryMideLorException(ex);
                }
            }
        }

        /// <summary>
        /// Consent to send diagnostic (performance) data to the developers.
        /// </summary>
        public bool App_Cache_Data_Diagnostic_Data_Send
        {
            get { return CoreRun.Get<bool>("Diagnostic_Data_Send"); }
            set
            {
                Set_Value("Diagnostic_Data_Send", value);

                CorePerformance.Performance_File(value);
            }
        }

        #endregion

        #region Notification

        public bool App_Cache_Data_Notification_Silence
        {
            get { return CoreRun.Get<bool>("Notification_Silence"); }
            set { Set_Value("Notification_Silence", value); }
        }

        public bool App_Cache_Data_Notification_Vibrate
        {
            get { return CoreRun.Get<bool>("Notification_Vibrate"); }
            set { Set_Value("Notification_Vibrate", value); }
        }

        public bool App_Cache_Data_Notification_LED
        {
            get { return CoreRun.Get<bool>("Notification_LED"); }
            set { Set_Value("Notification_LED", value); }
        }

        #endregion
    }
}
