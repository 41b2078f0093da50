/*
 * Turns a number written in XAML into a size scaled for the device type, and exposes the same
 * scaling as Idiom for other classes such as CoreFont.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;

// https://docs.microsoft.com/de-de/xamarin/android/platform/screen-support
// https://developer.android.com/training/multiscreen/screendensities.html
// https://developer.android.com/guide/practices/ui_guidelines/icon_design_action_bar.html

namespace MideLor.render
{
    [ContentProperty(nameof(Number))]
    public class CoreDoubleIdiom : IMarkupExtension
    {
        public string Number { get; set; }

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
                // Parsed with the invariant culture, so a decimal point is expected whatever the
                // device language; a missing or unparsable Number is reported and yields null.
                return Idiom(double.Parse(Number, CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
            return null;
        }

        /// <summary>
        /// Idiom the specified Device and In_Size.
        /// </summary>
        /// <returns>The idiom.</returns>
        /// <param name="In_Size">In size.</param>
        public static double Idiom(double In_Size)
        {
            // Any idiom other than phone (tablet, desktop and so on) gets 1.8 times the size,
            // rounded to a whole number. For example, 17 becomes 30.6 and then 31; on a phone 17
            // stays 17.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                return Math.Round(In_Size * 1.8);
            }
            return In_Size;
        }
    }
}
