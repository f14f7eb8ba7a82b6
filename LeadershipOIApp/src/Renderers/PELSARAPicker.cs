/*
 * Picker preset with dark text on white, a light font and dark-gray title colour. Setting
 * Autocapitalization raises AutocapitalizationChanged whether or not the value changed.
 * BorderColor is read-only and returns gray on every read.
 */
using System;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARAPicker" />.
    /// </summary>
    public class PELSARAPicker : Xamarin.Forms.Picker
    {
        /// <summary>
        /// Defaults to true; only the property setter changes it.
        /// </summary>
        private bool autocapitalization = true;

        public event EventHandler AutocapitalizationChanged;

        public PELSARAPicker()
            : base()
        {
            TextColor = Color.FromHex("#383838");
            BackgroundColor = Color.White;
            FontFamily = "RobotoCondensed-Light";
            TitleColor = Color.DarkGray;


        }

        public bool Autocapitalization
        {
            get { return autocapitalization; }
            set
            {
                autocapitalization = value;
                if (AutocapitalizationChanged != null)
                    AutocapitalizationChanged(this, new EventArgs());
            }
        }

        public Color BorderColor
        {
            get { return Color.Gray; }
        }

    }
}
