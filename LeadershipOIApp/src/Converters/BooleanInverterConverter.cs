/*
 * Inverts a boolean for bindings, treating any value that is not a bool as false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class BooleanInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value counts as false, so it shows as true.
            return !(value is bool && (bool)value);
        }

        /// <summary>
        /// Applies the same inversion in reverse, so a two-way binding writes back the opposite of
        /// what the control shows.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
