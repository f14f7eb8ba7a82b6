using Xamarin.Forms;

namespace LeadershipOIApp.Helpers
{
    /// <summary>
    /// Defines the <see cref="PELSARANavigationPage" />, the navigation page of the menu's detail.
    /// </summary>
    public class PELSARANavigationPage : NavigationPage
    {
        public PELSARANavigationPage(Page root)
            : base(root)
        {
            BarTextColor = Color.White;
        }
    }
}
