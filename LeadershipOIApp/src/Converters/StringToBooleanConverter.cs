/*
 * Binding converter that turns a string into a flag: true when the string holds any non-whitespace
 * character, inverted whenever a converter parameter is supplied.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // IsNullOrWhiteSpace already covers null and empty, so null, "" and "  " all give
            // false and "a" gives true.
            var result = !string.IsNullOrEmpty((string)value) && !string.IsNullOrWhiteSpace((string)value);

            // Any non-null parameter flips the result, even the string "false".
            if (parameter != null)
                result = !result;

			return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works on OneWay bindings.");
        }
    }
}
