/*
 * One-way converter that halves opacity when the bound string is non-empty and leaves it fully
 * opaque for null or empty.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    public class StringToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var opacity = 1d;

            // Only null and "" keep 1.0. Whitespace such as " " counts as content and gives 0.5,
            // unlike StringToBooleanConverter, which treats it as empty.
            if (!string.IsNullOrEmpty((string)value))
                opacity = 0.5;

            return opacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works on OneWay bindings.");
        }
    }
}
