/*
 * Holds the app's shared color palette as static fields behind public static properties, and
 * serves those colors to XAML as a markup extension. A XAML use names one property in
 * Property_Name, and ProvideValue finds that property by reflection, ignoring case, and returns
 * its current value. Because the fields are static, every instance and every caller sees the same
 * palette. A setter changes what later lookups return, but not colors already handed to views.
 * Failed lookups are reported through CoreExceptionHandler and fall back to black.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;

// http://material-ui.com/#/customization/colors

namespace MideLor.render
{
    /// <summary>
    /// ContentProperty lets a XAML use give the property name as the extension's unnamed argument,
    /// which then lands in Property_Name.
    /// </summary>
    [ContentProperty(nameof(Property_Name))]
    public class CoreColor : IMarkupExtension
    {
        /// <summary>
        /// Matched against property names with OrdinalIgnoreCase, so "textcolor" and "TextColor"
        /// both find TextColor.
        /// </summary>
        public string Property_Name { get; set; }

        #region Background
        /// <summary>
        /// Each color is a private static field paired with a property; the field value is the
        /// startup default until a setter replaces it.
        /// </summary>
        private static Color appBackground = Color.FromHex("#e1e8eb");

        public static Color AppBackground { get { return appBackground; } set { SetPropertyField(ref appBackground, value); } }

        private static Color appBackgroundLight = Color.FromHex("#ebf5f9");

        public static Color AppBackgroundLight { get { return appBackgroundLight; } set { SetPropertyField(ref appBackgroundLight, value); } }

        private static Color appFrameBackground = Color.FromHex("#FFFFFF");

        public static Color AppFrameBackground { get { return appFrameBackground; } set { SetPropertyField(ref appFrameBackground, value); } }

        private static Color appFrameBorderColor = Color.FromHex("#FFFFFF");

        public static Color AppFrameBorderColor { get { return appFrameBorderColor; } set { SetPropertyField(ref appFrameBorderColor, value); } }

        #endregion

        #region Highlights
        private static Color appHighlight = Color.FromHex("#000000");

        public static Color AppHighlight { get { return appHighlight; } set { SetPropertyField(ref appHighlight, value); } }

        private static Color appHighlightTextColor = Color.FromHex("#FFFFFF");

        public static Color AppHighlightTextColor { get { return appHighlightTextColor; } set { SetPropertyField(ref appHighlightTextColor, value); } }

        private static Color appUserBackground1 = Color.FromHex("#000000");

        public static Color AppUserBackground1 { get { return appUserBackground1; } set { SetPropertyField(ref appUserBackground1, value); } }

        private static Color appUserBackground2 = Color.FromHex("#FFFFFF");

        public static Color AppUserBackground2 { get { return appUserBackground2; } set { SetPropertyField(ref appUserBackground2, value); } }

        private static Color appUserRLButtonBackground = Color.FromHex("#038C4C");

        public static Color AppUserRLButtonBackground { get { return appUserRLButtonBackground; } set { SetPropertyField(ref appUserRLButtonBackground, value); } }
        #endregion




        #region Text
        private static Color entryBackground = Color.FromHex("#D8D9D7");

        public static Color EntryBackground { get { return entryBackground; } set { SetPropertyField(ref entryBackground, value); } }

        private static Color entryTextColor = Color.FromHex("#0D0D0D");

        public static Color EntryTextColor { get { return entryTextColor; } set { SetPropertyField(ref entryTextColor, value); } }

        private static Color entryPlaceholderColor = Color.FromHex("#737373");

        public static Color EntryPlaceholderColor { get { return entryPlaceholderColor; } set { SetPropertyField(ref entryPlaceholderColor, value); } }

        private static Color textColor = Color.FromHex("#262626");

        public static Color TextColor { get { return textColor; } set { SetPropertyField(ref textColor, value); } }

        private static Color menuTextColor = Color.FromHex("#404040");

        public static Color MenuTextColor { get { return menuTextColor; } set { SetPropertyField(ref menuTextColor, value); } }
        #endregion




        #region CoreObjects
        private static Color headerBackgroundColor = Color.FromHex("#000000");

        public static Color HeaderBackgroundColor { get { return headerBackgroundColor; } set { SetPropertyField(ref headerBackgroundColor, value); } }
        #endregion



        #region Button
        private static Color buttonBackgroundColor = Color.FromHex("#777978");

        public static Color ButtonBackgroundColor { get { return buttonBackgroundColor; } set { SetPropertyField(ref buttonBackgroundColor, value); } }

        private static Color buttonBorderColor = Color.FromHex("#F2EDDA");

        public static Color ButtonBorderColor { get { return buttonBorderColor; } set { SetPropertyField(ref buttonBorderColor, value); } }

        private static Color buttonTextColor = Color.FromHex("#FFFFFF");

        public static Color ButtonTextColor { get { return buttonTextColor; } set { SetPropertyField(ref buttonTextColor, value); } }

        #endregion


        /// <summary>
        /// Assigns only when the new value differs under the type's default equality. Nothing else
        /// happens on assignment, so no view is told about the change.
        /// </summary>
        protected static void SetPropertyField<T>(ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // GetValue(this) also works for these static properties, because the instance
                // argument is ignored for static members. If no property matches, the null from ?.
                // cannot be unboxed to Color and throws. A match that is not a Color, such as
                // Property_Name itself, also throws on the cast, and both cases reach the catch
                // below.
                return (Color)GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, this.Property_Name, StringComparison.OrdinalIgnoreCase))?.GetValue(this);
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
            // Reached only after a caught exception, so a misspelled name gives black instead of
            // an exception escaping ProvideValue.
            return Color.Black;
        }
    }
}
