using LeadershipOIApp.Core;
using LeadershipOIApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureDetailsPage : PageBase<PictureDetailsPageViewModel>
    {
        public PictureDetailsPage(INavigationService navigationService, ILogger logger) : base(navigationService,logger)
        {
            InitializeComponent();
        }
        
    }
}
