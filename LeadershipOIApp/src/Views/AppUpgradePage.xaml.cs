/*
 * Tells the user an update is required, naming the version in MinAppVersion, and closes the
 * application once they dismiss the alert.
 */
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using LeadershipOIApp.Services;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUpgradePage : PageBase
    {
        /// <summary>
        /// Read when the page appears to build the alert title, so it must be set before then.
        /// </summary>
        public string MinAppVersion { get; set; }
        readonly ICloseApplication closeApplication;

        public AppUpgradePage(INavigationService navigationService, ILogger logger, ICloseApplication closeApplication) :
            base(navigationService, logger)
        {
            this.closeApplication = closeApplication;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.AlertAsync(
                "Please update to continue using Lead Adviser",
                $"Lead Adviser {MinAppVersion} Available").ContinueWith(x => {
                    // The continuation can run off the UI thread, so closing is sent back to the
                    // main thread.
                    Device.BeginInvokeOnMainThread(() => closeApplication.Close());
                });
        }
    }
}
