/*
 * Turns an integer prefill order into a bool that is true only when the order is exactly zero, for
 * one-way bindings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class PrefillOrderToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; a null, long or string value throws here.
            int prefill = (int)value;

            return prefill == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works on OneWay bindings.");
        }
    }
}
