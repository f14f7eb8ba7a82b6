/*
 * One-way Xamarin.Forms binding converter that dims an element to half opacity when the bound
 * string equals the converter parameter, and keeps it fully opaque otherwise.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    public class StringComparisonToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var orig = (string)value;
            var comparison = (string)parameter;
            // Equality is ordinal string equality. Value "A" with parameter "A" gives 0.5, while
            // "A" with "B", or null with "A", gives 1. The int 1 is widened to double, so both
            // branches box as double.
            return orig != comparison ? 1 : 0.5D;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works on OneWay bindings.");
        }
    }
}
