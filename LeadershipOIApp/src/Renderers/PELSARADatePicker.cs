/*
 * Subclass of the Xamarin.Forms DatePicker with no added members or behavior.
 */
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    public class PELSARADatePicker : Xamarin.Forms.DatePicker
    {
        public PELSARADatePicker()
        {
        }
    }
}
