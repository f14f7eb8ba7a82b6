/*
 * Entry with preset text, placeholder and background colors and a light condensed font, plus two
 * flags. IsRequired is only stored, while each assignment to Autocapitalization raises
 * AutocapitalizationChanged.
 */
using System;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    public class PELSARAEntry : Entry
    {
        bool autocapitalization;
        bool isRequired;

        public PELSARAEntry()
        {
            TextColor = Color.FromHex("#383838");
            PlaceholderColor = Color.DarkGray;
            BackgroundColor = Color.White;
            FontFamily = "RobotoCondensed-Light";
            IsRequired = false;
        }

        public event EventHandler AutocapitalizationChanged;

        public bool IsRequired
        {
            get
            {
                return this.isRequired;
            }

            set
            {
                this.isRequired = value;
            }
        }

        public bool Autocapitalization
        {
            get
            {
                return this.autocapitalization;
            }
            set
            {
                this.autocapitalization = value;
                // Raised on every assignment, even when the value is unchanged, with this entry as
                // the sender.
                this.AutocapitalizationChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
