/*
 * Gives true when the bound string differs from the converter parameter, using ordinal comparison,
 * so "Open" against "open" gives true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class StringComparisonToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string orig = (string)value;
            // Two nulls count as equal and give false, while null against any non-null string
            // gives true.
            string comparison = (string)parameter;
            return orig != comparison;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works on OneWay bindings.");
        }
    }
}
