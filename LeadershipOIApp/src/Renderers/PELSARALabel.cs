/*
 * Label preset to a light font at size 14. Its SingleLine flag raises SingleLineChanged on every
 * set, even when the value is unchanged. LabelId is a free-form string that this class itself
 * never reads.
 */
using System;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARALabel" />.
    /// </summary>
    public class PELSARALabel : Xamarin.Forms.Label
    {
        private bool singleLine;
        public event EventHandler SingleLineChanged;
        public string LabelId { get; set; }

        public PELSARALabel()
        {
            FontFamily = "RobotoCondensed-Light";
            FontSize = 14;
            // Set in the constructor, so no handler can be attached yet and no event fires for
            // this initial value.
            SingleLine = true;
        }

        public bool SingleLine
        {
            get { return singleLine; }
            set
            {
                singleLine = value;
                if (SingleLineChanged != null)
                    SingleLineChanged(this, new EventArgs());
            }
        }
    }
}
