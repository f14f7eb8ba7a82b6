/*
 * Code-behind for a XAML page that hands its navigation and logging services to PageBase.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AppInitialPage : LeadershipOIApp.Core.PageBase {
        public AppInitialPage (LeadershipOIApp.Core.INavigationService navigationService, LeadershipOIApp.Core.ILogger logger) : base (navigationService, logger) {
            // Controls declared in the XAML exist only after this call.
            InitializeComponent ();
        }
    }
}
