/*
 * Picks an arrow image name for an area-of-interest note in one-way bindings: a null, blank or
 * whitespace note, or one starting with the localized "NAText" string, gives "AOIArrowEmpty", and
 * any other note gives "AOIArrowFilled".
 */
using LeadershipOIApp.Localized;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    [ExcludeFromCodeCoverage]
    public class AreaOfInterestNoteToArrowSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes this cast throw, while a null note passes the cast and
            // counts as empty.
            var note = (string)value;
            if (string.IsNullOrWhiteSpace(note) ||
               note.StartsWith(LocalizedExtension.ProvideValue("NAText")))
                return "AOIArrowEmpty";
            else
                return "AOIArrowFilled";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter can only be used in OneWay bindings.");
        }
    }
}
