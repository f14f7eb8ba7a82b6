using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="CustomProgressBar" />.
    /// </summary>
    public class CustomProgressBar : Xamarin.Forms.ProgressBar
    {
        public CustomProgressBar()
        {
            // The colour comes from the App resource "ProgressBarColor".
            SetDynamicResource(ProgressColorProperty, "ProgressBarColor");
        }
    }
}
