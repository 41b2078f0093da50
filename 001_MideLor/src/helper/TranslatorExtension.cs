using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.helper
{
    /// <summary>
    /// XAML markup extension {wsmhelper:Translator Key}: a one-way binding to
    /// Translator.Instance[Key], so the text follows a language change.
    /// </summary>
    [ContentProperty(nameof(Text_Key))]
    public class TranslatorExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// The text key, e.g. "Nav_News".
        /// </summary>
        public string Text_Key { get; set; }

        /// <summary>
        /// XAML resolves the name "i18n:Translator" to this class before Translator (the
        /// "Extension" suffix is tried first), so {x:Static i18n:Translator.Instance} reads this
        /// member; it is the translator itself.
        /// </summary>
        public static Translator Instance
        {
            get { return Translator.Instance; }
        }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "[" + Text_Key + "]",
                Source = Translator.Instance
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
