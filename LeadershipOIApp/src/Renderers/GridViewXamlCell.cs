using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="GridViewXamlCell" />, the cell of a GridView template. GridView
    /// shows its View.
    /// </summary>
    public class GridViewXamlCell : ViewCell
    {
        public GridViewXamlCell()
        {
        }
    }
}
