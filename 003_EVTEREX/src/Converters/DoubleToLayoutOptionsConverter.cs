/*
 * Picks a layout option from a numeric value: a value whose text parses as a number above zero
 * gives CenterAndExpand, while null, non-numeric text, zero or a negative number gives
 * FillAndExpand.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EVTEREX.Converters
{
    public class DoubleToLayoutOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isxDouble = Double.TryParse(value?.ToString(), out double v);

            if (isxDouble && v > 0)
            {
                return LayoutOptions.CenterAndExpand;
            }
            
            return LayoutOptions.FillAndExpand;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
