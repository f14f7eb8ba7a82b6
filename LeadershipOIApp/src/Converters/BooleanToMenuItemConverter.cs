/*
 * Maps an edit-mode flag to a menu item resource name in one direction only: false gives
 * "ItemMenuConfirm" and true gives "ItemMenuCancel".
 */
using System.Diagnostics.CodeAnalysis;

namespace LeadershipOIApp.Converters
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    [ExcludeFromCodeCoverage]
    public class BooleanToMenuItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws for null or a non-bool value, so the bound property must be a bool.
            var editMode = (bool)value;

            if (!editMode)
            {
                return "ItemMenuConfirm";
            }
            else
            {
                return "ItemMenuCancel";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
