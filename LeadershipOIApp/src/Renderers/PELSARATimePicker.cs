using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARATimePicker" />.
    /// </summary>
    public class PELSARATimePicker : Xamarin.Forms.TimePicker
    {
        public PELSARATimePicker()
        {
            Format = "HH:mm";
        }
    }
}
