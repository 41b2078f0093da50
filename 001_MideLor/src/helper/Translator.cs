using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using MideLor.config;
using MideLor.debug;
using MideLor.Localization;

namespace MideLor.helper
{
    /// <summary>
    /// Gives the text of a key in the selected language: Translator.Instance["Key"] in code and
    /// {Binding [Key], Source={x:Static i18n:Translator.Instance}} in XAML. The app's resources
    /// (CoreConfig.ResourceManagerProject) are asked first, the core texts (LangResources) second;
    /// a key found in neither comes back as the key itself. The XAML form {wsmhelper:Translator Key}
    /// is TranslatorExtension.
    /// </summary>
    public class Translator : INotifyPropertyChanged
    {
        private static readonly Translator instance = new Translator();

        /// <summary>
        /// The one instance all bindings listen to.
        /// </summary>
        public static Translator Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The core texts (MideLor.Localization.LangResources).
        /// </summary>
        public static Lazy<ResourceManager> RESMRGlobal = new Lazy<ResourceManager>(() => { return LangResources.ResourceManager; });

        /// <summary>
        /// Set by Change_Language; until then the texts follow LangResources.Culture or the
        /// thread's UI culture.
        /// </summary>
        private static CultureInfo Translator_Culture;

        public event PropertyChangedEventHandler PropertyChanged;

        private Translator()
        {
        }

        public string this[string Key]
        {
            get
            {
                if (string.IsNullOrEmpty(Key))
                {
                    return "";
                }

                CultureInfo Culture = Translator_Culture ?? LangResources.Culture ?? CultureInfo.CurrentUICulture;

                // App texts win, so an app can word a core text its own way.
                string Text = Find_Text(CoreConfig.ResourceManagerProject, Key, Culture);
                if (Text == null)
                {
                    Text = Find_Text(RESMRGlobal, Key, Culture);
                }
                if (Text == null)
                {
                    CoreLog.debug("Translator missing key " + Key + " for " + Culture.Name);
                    return Key;
                }
                return Text;
            }
        }

        /// <summary>
        /// Switches all texts to the given culture (e.g. "de") and tells every indexer binding to
        /// read again. Called by CoreRun.Language_Change on the main thread. Xamarin.Forms matches
        /// a change of indexer bindings by the indexer name "Item" ("Item[]" would be ignored).
        /// </summary>
        public static void Change_Language(string Culture_Name)
        {
            CoreLog.debug("Translator Change_Language " + Culture_Name);
            try
            {
                Translator_Culture = new CultureInfo(Culture_Name);
                instance.PropertyChanged?.Invoke(instance, new PropertyChangedEventArgs("Item"));
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Null when the manager is not set yet, has no resources at all, or lacks the key.
        /// </summary>
        private static string Find_Text(Lazy<ResourceManager> Manager, string Key, CultureInfo Culture)
        {
            if (Manager == null)
            {
                return null;
            }
            try
            {
                return Manager.Value?.GetString(Key, Culture);
            }
            catch (MissingManifestResourceException)
            {
                // The resources of that part are not embedded; the other part may still have the
                // text.
                return null;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, false);
                return null;
            }
        }
    }
}
