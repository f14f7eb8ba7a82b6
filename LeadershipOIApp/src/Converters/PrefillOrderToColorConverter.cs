/*
 * Picks a background color from the sign of an integer prefill order in one-way bindings: negative
 * and positive orders each get their own fixed hex color, and zero gives white.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class PrefillOrderToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the sign matters, so -3 and -1 get the same color; the value must be a boxed
            // int or the unboxing throws.
            int prefill = (int)value;

            if (prefill < 0)
            {
                return Color.FromHex("#FFCFA4");
            }
            else if (prefill > 0)
            {
                return Color.FromHex("#BEDCC2");
            }
            else
            {
                return Color.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter works only in OneWay bindings");
        }
    }
}
