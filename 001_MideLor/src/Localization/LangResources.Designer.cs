using System.Globalization;
using System.Resources;

namespace MideLor.Localization
{
    /// <summary>
    /// The core texts of MideLor: LangResources.resx (English, neutral) and LangResources.de.resx
    /// (German), embedded as "MideLor.Localization.LangResources". Texts are read through
    /// helper.Translator, which asks the app's resources first and these second.
    /// </summary>
    public class LangResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal LangResources()
        {
        }

        /// <summary>
        /// Built on first use from this assembly's embedded resources.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MideLor.Localization.LangResources", typeof(LangResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture the core texts are read in; null means the thread's UI culture. Set by
        /// CoreRun.Language_Change.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
    }
}
