using System;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Helpers
{
    /// <summary>
    /// Special ValueConverter used to handle the Color property. Supports hex values,
    /// the Accent color and an empty value for the default color
    /// </summary>
    public class ColorConverter : IValueConverter
    {
        /// <summary>
        /// Convert the value to the type used in the Forms property
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and empty both map to Color.Default.
            switch (value?.ToString() ?? string.Empty)
            {
                case "":
                    return Color.Default;
                // This match is case-sensitive, so "accent" falls through to hex parsing.
                case "Accent":
                    return Color.Accent;
                default:
                    // Any other text is read as hex, so "#FF0000" gives opaque red.
                    return Color.FromHex(value.ToString());
            }
        }

        /// <summary>
        /// Normally used when two way binding, invalid in the case of this class
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
