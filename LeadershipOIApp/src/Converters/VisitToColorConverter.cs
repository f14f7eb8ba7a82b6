/*
 * Gives each distinct VisitModel a color from GlobalAppVariables.VisitsColors in first-seen order,
 * cycling when the palette runs out. The choice is kept in static state shared by every converter
 * instance, so a visit keeps its color across bindings until ResetMapping clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using LeadershipOIApp.WebServices.Models;

using Xamarin.Forms;

namespace LeadershipOIApp.Converters
{
    public class VisitToColorConverter : IValueConverter
    {
        /// <summary>
        /// Keys are compared with VisitModel's Equals and GetHashCode. All converter instances
        /// share this dictionary.
        /// </summary>
        private static Dictionary<VisitModel, Color> mapping = new Dictionary<VisitModel, Color>();
        private static int currentIndex = 0;

        /// <summary>
        /// Clearing the map and rewinding the index together makes the next visit seen start again
        /// at the first palette color.
        /// </summary>
        public static void ResetMapping()
        {
            mapping.Clear();
            currentIndex = 0;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var visit = (VisitModel)value;

                if (!mapping.ContainsKey(visit))
                {
                    mapping.Add(visit, GlobalAppVariables.VisitsColors[currentIndex]);
                    // The pre-increment and modulo wrap the index: with 3 colors, index 2 becomes
                    // 3 % 3 = 0.
                    currentIndex = ++currentIndex % GlobalAppVariables.VisitsColors.Length;
                }

                return mapping[visit];
            }

            // A null visit gets Transparent and uses no palette slot.
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("This converter only works in OneWay bindings");
        }
    }
}
