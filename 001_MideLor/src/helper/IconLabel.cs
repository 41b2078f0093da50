using MideLor.fonts;
using Xamarin.Forms;

namespace MideLor.helper
{
    /// <summary>
    /// A label whose Text is an icon key (e.g. "fas-edit", or bound to a menu item's Icon). Text
    /// keeps the key, so bindings stay intact; the platform label shows the glyph that
    /// CoreIconize.FindIconForKey gives, in the font of the icon's module. A text that is no known
    /// key is shown as it is.
    /// </summary>
    public class IconLabel : Label
    {
        /// <summary>
        /// The platform renderers ask this for the text to show.
        /// </summary>
        public override string UpdateFormsText(string source, TextTransform textTransform)
        {
            CoreIcon Icon = CoreIconize.FindIconForKey(source);
            if (Icon == null)
            {
                return base.UpdateFormsText(source, textTransform);
            }
            return Icon.IconChar.ToString();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextProperty.PropertyName)
            {
                CoreIcon Icon = CoreIconize.FindIconForKey(Text);
                if (Icon != null)
                {
                    FontFamily = Font_Family_Name(Icon.IconModule);
                }
            }
        }

        /// <summary>
        /// Android loads the font file from the assets ("file.ttf#Family"), iOS by its PostScript
        /// name.
        /// </summary>
        private static string Font_Family_Name(CoreIconModule Module)
        {
            string Platform;
            try
            {
                Platform = Device.RuntimePlatform;
            }
            catch (System.InvalidOperationException)
            {
                // Forms is not initialised (e.g. a view built in a unit test).
                return Module.FontFamily;
            }
            if (Platform == Device.Android)
            {
                return Module.FontPath + "#" + Module.FontFamily;
            }
            if (Platform == Device.iOS)
            {
                return Module.FontName;
            }
            return Module.FontFamily;
        }
    }
}
