/*
 * Colours a tab's underline: when the bound value's text parses as true and the TabViewControl is
 * passed as the converter parameter, the result is that control's HeaderSelectionUnderlineColor,
 * and anything else gives Transparent.
 */
using EVTEREX.ic_helper;
using System;
using System.Globalization;
using Xamarin.Forms;
using TabView = EVTEREX.ic_helper.TabViewControl;

namespace EVTEREX.Converters
{
    // Selected Tab Headered Control
    class SelectedTabHeaderToTabBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The TryParse return value is ignored because TryParse leaves result false for null
            // or non-boolean text.
            bool.TryParse(value?.ToString(), out var result);

            if (parameter is ic_helper.TabViewControl tabView && result)
                {
                return tabView.HeaderSelectionUnderlineColor;
            };

            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
