/*
 * Gives true only for a progress value strictly between 0 and 1, so 0 and 1 both give false while
 * 0.5 gives true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class ProgressToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; a boxed int or float throws.
            var val = (double)value;

            return val > 0 && val < 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converer only works on one way bindings");
        }
    }
}
