using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="RoundedBoxView" />. The rounding is BoxView's CornerRadius.
    /// </summary>
    public class RoundedBoxView : BoxView
    {
        public RoundedBoxView()
        {
        }
    }
}
