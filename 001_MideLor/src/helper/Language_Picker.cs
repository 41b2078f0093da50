using System;
using System.Collections.Generic;
using System.Linq;
using MideLor.config;
using MideLor.debug;
using Xamarin.Forms;

namespace MideLor.helper
{
    /// <summary>
    /// A picker of the app's languages (CoreConfig.Language_Possible, shown by name) that starts on
    /// the stored "Language_Selected" and switches the app to the picked language through
    /// CoreRun.Language_Change, which also stores the choice.
    /// </summary>
    public class Language_Picker : Picker
    {
        private readonly List<string> Language_Codes;

        public Language_Picker()
        {
            CoreLog.debug("Language_Picker start");

            Language_Codes = CoreConfig.Language_Possible.Keys.ToList();
            ItemsSource = CoreConfig.Language_Possible.Values.ToList();
            SetBinding(TitleProperty, new Binding("[Please_Select_Your_Language]", source: Translator.Instance));

            try
            {
                SelectedIndex = Language_Codes.IndexOf(CoreRun.Get<string>("Language_Selected"));
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }

            // Wired after the start value, so showing the stored language changes nothing.
            SelectedIndexChanged += Language_Picker_SelectedIndexChanged;
        }

        private async void Language_Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            CoreLog.debug("Language_Picker SelectedIndexChanged " + SelectedIndex);
            try
            {
                if (SelectedIndex < 0 || SelectedIndex >= Language_Codes.Count)
                {
                    return;
                }
                string Language_Code = Language_Codes[SelectedIndex];
                if (Language_Code != CoreRun.Get<string>("Language_Selected"))
                {
                    await CoreRun.Language_Change(Language_Code);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }
    }
}
