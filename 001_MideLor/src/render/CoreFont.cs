/*
 * Keeps the app's base font and menu sizes as static phone-size values and serves them to XAML as
 * a markup extension, in the same way as the color one. Each getter passes its stored value
 * through CoreDoubleIdiom.Idiom, so the scaling for the device type happens on every read, not
 * when the value is stored. ProvideValue looks up the named property by reflection, ignoring case,
 * and returns its scaled value boxed as a double. Failures are reported through
 * CoreExceptionHandler and yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;

// https://docs.microsoft.com/de-de/xamarin/android/platform/screen-support
// https://developer.android.com/training/multiscreen/screendensities.html
// https://developer.android.com/guide/practices/ui_guidelines/icon_design_action_bar.html

namespace MideLor.render
{
    [ContentProperty(nameof(Property_Name))]
    public class CoreFont : IMarkupExtension
    {
        /// <summary>
        /// Names one of the size properties below; case does not matter.
        /// </summary>
        public string Property_Name { get; set; }

        #region Fontsizes
        /// <summary>
        /// Stored values are phone sizes. On a tablet BaseFontSize15 reads as 27 (15 × 1.8), while
        /// on a phone it reads as 15.
        /// </summary>
        private static double baseFontSize15 = 15;

        /// <summary>
        /// Setters store the value unscaled, so they expect a phone size. Assigning a value read
        /// from a getter on a tablet scales it twice: 27 is stored and then read back as 49.
        /// </summary>
        public static double BaseFontSize15 { get { return CoreDoubleIdiom.Idiom(baseFontSize15); } set { SetPropertyField(ref baseFontSize15, value); } }

        private static double baseFontSize16 = 16;

        public static double BaseFontSize16 { get { return CoreDoubleIdiom.Idiom(baseFontSize16); } set { SetPropertyField(ref baseFontSize16, value); } }

        private static double baseFontSize17 = 17;

        public static double BaseFontSize17 { get { return CoreDoubleIdiom.Idiom(baseFontSize17); } set { SetPropertyField(ref baseFontSize17, value); } }

        private static double baseFontSize18 = 18;

        public static double BaseFontSize18 { get { return CoreDoubleIdiom.Idiom(baseFontSize18); } set { SetPropertyField(ref baseFontSize18, value); } }

        private static double baseFontSize19 = 19;

        public static double BaseFontSize19 { get { return CoreDoubleIdiom.Idiom(baseFontSize19); } set { SetPropertyField(ref baseFontSize19, value); } }

        private static double baseFontSize20 = 20;

        public static double BaseFontSize20 { get { return CoreDoubleIdiom.Idiom(baseFontSize20); } set { SetPropertyField(ref baseFontSize20, value); } }

        private static double baseFontSize21 = 21;

        public static double BaseFontSize21 { get { return CoreDoubleIdiom.Idiom(baseFontSize21); } set { SetPropertyField(ref baseFontSize21, value); } }

        private static double baseFontSize22 = 22;

        public static double BaseFontSize22 { get { return CoreDoubleIdiom.Idiom(baseFontSize22); } set { SetPropertyField(ref baseFontSize22, value); } }

        private static double fontSizeMenuHeight = 25;
        // ALL MENUS
        public static double FontSizeMenuHeight { get { return CoreDoubleIdiom.Idiom(fontSizeMenuHeight); } set { SetPropertyField(ref fontSizeMenuHeight, value); } }

        private static double fontSizeMenu = 18;
        // BOTTOM MENU ONLY
        public static double FontSizeMenu { get { return CoreDoubleIdiom.Idiom(fontSizeMenu); } set { SetPropertyField(ref fontSizeMenu, value); } }

        private static double fontSizeMenuIcon = 21;

        public static double FontSizeMenuIcon { get { return CoreDoubleIdiom.Idiom(fontSizeMenuIcon); } set { SetPropertyField(ref fontSizeMenuIcon, value); } }

        /// <summary>
        /// Used as a width rather than a font size, but scaled the same way, so 30 becomes 54 on a
        /// tablet.
        /// </summary>
        private static double menuIconWidth = 30;

        public static double MenuIconWidth { get { return CoreDoubleIdiom.Idiom(menuIconWidth); } set { SetPropertyField(ref menuIconWidth, value); } }

        private static double fontSizeMenuHeader = 19;
        public static double FontSizeMenuHeader { get { return CoreDoubleIdiom.Idiom(fontSizeMenuHeader); } set { SetPropertyField(ref fontSizeMenuHeader, value); } }

        private static double fontSizeMenuHeaderLoginIcon = 30;
        public static double FontSizeMenuHeaderLoginIcon { get { return CoreDoubleIdiom.Idiom(fontSizeMenuHeaderLoginIcon); } set { SetPropertyField(ref fontSizeMenuHeaderLoginIcon, value); } }


        /// <summary>
        /// One value serves as both width and height; 40 reads as 72 off a phone.
        /// </summary>
        private static double menuHeaderIconWidthHeight = 40;

        public static double MenuHeaderIconWidthHeight { get { return CoreDoubleIdiom.Idiom(menuHeaderIconWidthHeight); } set { SetPropertyField(ref menuHeaderIconWidthHeight, value); } }

        #endregion

        /// <summary>
        /// Plain assignment when the value changes. No notification follows, so views that are
        /// already built keep the size they were given.
        /// </summary>
        protected static void SetPropertyField(ref double field, double newValue)
        {
            if (!EqualityComparer<double>.Default.Equals(field, newValue))
            {
                field = newValue;
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // Unlike CoreColor, no cast follows. An unknown name therefore returns null
                // through ?. without an exception, and a match on Property_Name returns that
                // string.
                return GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, this.Property_Name, StringComparison.OrdinalIgnoreCase))?.GetValue(this);
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);

            }
            return null;

        }  
    }
}
