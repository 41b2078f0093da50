/*
 * Debug page that shows the stored device ID, notification topics, language and several "last
 * shown" or "last synced" timestamps. It also lets the user reset those timestamps and browse
 * every stored key/value entry. The constructor fills the labels once, builds the entry list
 * through Cache_Search and then sets the binding context. Button_Clicked either reruns that search
 * or overwrites one timestamp with DateTime.MinValue. Exceptions in either path are passed to
 * CoreExceptionHandler.SentryMideLorException rather than thrown out of the page.
 */
using Forms9Patch;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDebug_Cache : ContentPage
    {
        public pageDebug_Cache()
        {
            InitializeComponent();
            try
            {
                // Read as int and shown as text; the entry is read directly, with no ContainsKey
                // check like the timestamps below.
                MDID.Text = CoreRun.Get<int>("Mobile_Device_ID").ToString();

                String topics = "";
                topics = CoreNotification_Center.Notification_Channel_Read();
                Topic.Text = topics;

                // Shows only the two-letter ISO code of the culture held by CoreRun, for example
                // "de".
                Lang.Text = CoreRun.System_Culture.TwoLetterISOLanguageName;

                //App Start
                if (CorePreferences.ContainsKey("First_Start_DateTime"))
                {
                    // The timestamps below each follow the same pattern: a missing key shows
                    // "Never" and leaves the matching _Ago label unchanged.
                    First_Start.Text = CoreRun.Get<DateTime>("First_Start_DateTime").ToString();
                }
                else
                {
                    First_Start.Text = "Never";
                }

                //App Rating
                if (CorePreferences.ContainsKey("App_Rating_Layer_Last_DateTime"))
                {
                    App_Rating.Text = CoreRun.Get<DateTime>("App_Rating_Layer_Last_DateTime").ToString()+ "d";
                    // The age in whole days comes from CoreClock.getDaysDiffs with the UTC clock
                    // format. The four "Layer" keys use days, while Interstitial and Remote_Config
                    // use hours.
                    App_Rating_Ago.Text = CoreClock.getDaysDiffs(CoreRun.Get<DateTime>("App_Rating_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    App_Rating.Text = "Never";
                }

                //User Reg
                if (CorePreferences.ContainsKey("User_Reg_Layer_Last_DateTime"))
                {
                    User_Reg.Text = CoreRun.Get<DateTime>("User_Reg_Layer_Last_DateTime").ToString()+ "d";
                    User_Reg_Ago.Text = CoreClock.getDaysDiffs(CoreRun.Get<DateTime>("User_Reg_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    User_Reg.Text = "Never";
                }

                //Facebook
                if (CorePreferences.ContainsKey("Facebook_Layer_Last_DateTime"))
                {
                    Facebook.Text = CoreRun.Get<DateTime>("Facebook_Layer_Last_DateTime").ToString()+ "d";
                    Facebook_Ago.Text = CoreClock.getDaysDiffs(CoreRun.Get<DateTime>("Facebook_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    Facebook.Text = "Never";
                }

                //App Recommendations
                if (CorePreferences.ContainsKey("App_Recommendations_Layer_Last_DateTime"))
                {
                    App_Recommendations.Text = CoreRun.Get<DateTime>("App_Recommendations_Layer_Last_DateTime").ToString()+ "d";
                    App_Recommendations_Ago.Text = CoreClock.getDaysDiffs(CoreRun.Get<DateTime>("App_Recommendations_Layer_Last_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    App_Recommendations.Text = "Never";
                }

                //Interstitial
                if (CorePreferences.ContainsKey("Interstitial_Last_DateTime"))
                {
                    Interstitial.Text = CoreRun.Get<DateTime>("Interstitial_Last_DateTime").ToString()+ "h";
                    // Hour difference rather than days, so that short intervals between
                    // interstitials stay visible.
                    Interstitial_Ago.Text = CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("Interstitial_Last_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    Interstitial.Text = "Never";
                }

                //Remote_Config
                if (CorePreferences.ContainsKey("Remote_Config_Last_Sync_DateTime"))
                {
                    Remote_Config.Text = CoreRun.Get<DateTime>("Remote_Config_Last_Sync_DateTime").ToString() + "h";
                    Remote_Config_Ago.Text = CoreClock.getHoursDiffs(CoreRun.Get<DateTime>("Remote_Config_Last_Sync_DateTime"), CoreClockFormat.Clock_Format_UTC).ToString();
                }
                else
                {
                    Remote_Config.Text = "Never";
                }

                // Cache_Search has no try of its own. A failure there lands in the catch below,
                // and BindingContext is then never set.
                Cache_Search();

                // Set last, after all labels are filled from storage.
                BindingContext = MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        //Clicked
        void Button_Clicked(object sender, EventArgs e)
        {
            // Each branch compares sender by reference, so one handler serves the search button
            // and all six reset buttons. Only the matching branch acts.
            try
            {
                //Search
                if (sender == Search_Button)
                {
                    Cache_Search();
                }

                //App Rating
                if (sender == App_Rating_Reset)
                {
                    // The reset overwrites the value with DateTime.MinValue instead of removing
                    // the key, so the key still exists afterwards. The labels are not refreshed
                    // here; the constructor is the only code that fills them.
                    CoreRun.Save<DateTime>("App_Rating_Layer_Last_DateTime", DateTime.MinValue);
                }

                //User Reg
                if (sender == User_Reg_Reset)
                {
                    CoreRun.Save<DateTime>("User_Reg_Layer_Last_DateTime", DateTime.MinValue);
                }

                //Facebook
                if (sender == Facebook_Reset)
                {
                    CoreRun.Save<DateTime>("Facebook_Layer_Last_DateTime", DateTime.MinValue);
                }

                //App Recommendations
                if (sender == App_Recommendations_Reset)
                {
                    CoreRun.Save<DateTime>("App_Recommendations_Layer_Last_DateTime", DateTime.MinValue);
                }

                //Interstitial
                if (sender == Interstitial_Reset)
                {
                    CoreRun.Save<DateTime>("Interstitial_Last_DateTime", DateTime.MinValue);
                }

                //Remote_Config
                if (sender == Remote_Config_Reset)
                {
                    CoreRun.Save<DateTime>("Remote_Config_Last_Sync_DateTime", DateTime.MinValue);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        //Cache_Search
        private void Cache_Search()
        {
            // Rebuilt from storage on every call, so entries saved since the last search, such as
            // a reset, also appear.
            List<viewmodel.viewmodelCache> fulllist = new List<viewmodel.viewmodelCache> { };

            //Load all
            foreach (var item in CoreRun.GetAll().OrderBy(key => key.Key))
            {
                // The value is shown through ToString, so a null stored value would throw here.
                // Cache_Type is the runtime type name, such as "DateTime" or "Int32".
                fulllist.Add(new viewmodel.viewmodelCache { Cache_Key = item.Key, Cache_Value = item.Value.ToString(), Cache_Type = item.Value.GetType().Name });
            }

            //Key_For_Search
            if (!string.IsNullOrWhiteSpace(Key_For_Search.Text))
            {
                // The match is case-insensitive because both sides are lower-cased. For example,
                // the search text "FACE" matches the key "Facebook_Layer_Last_DateTime". Empty or
                // whitespace-only text skips the filter.
                fulllist = fulllist.Where(x => x.Cache_Key.ToLower().Contains(Key_For_Search.Text.ToLower())).ToList();
            }

            //Value_For_Search
            if (!string.IsNullOrWhiteSpace(Value_For_Search.Text))
            {
                // Runs after the key filter, so both conditions must hold. With key "layer" and
                // value "0001", only Layer timestamps still at DateTime.MinValue remain, depending
                // on culture formatting.
                fulllist = fulllist.Where(x => x.Cache_Value.ToLower().Contains(Value_For_Search.Text.ToLower())).ToList();
            }

            // Replaces the items source of the bindable layout with the new list instead of
            // changing the old one.
            cache_list.SetValue(BindableLayout.ItemsSourceProperty, fulllist);
        }
    }
}
