using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="ButtonRenderer" />, the button used as the thumb of SlidingBox.
    /// </summary>
    public class ButtonRenderer : Xamarin.Forms.Button
    {
        public ButtonRenderer()
        {
        }
    }
}
