/*
 * Signs the user in when the login page appears, then swaps the app's main page based on the
 * result. OnAppearing shows progress through the view model's busy flag and loading message and
 * asks the user service to log in. It loads localized strings for the profile's locale, then
 * routes to a profile page or the master page. Failures stay on this page with a message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LeadershipOIApp.Core;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : PageBase<LoginPageViewModel>
    {
        private const string CATEGORY = "Login";
        private readonly IUserService userService;
        private readonly ILocalizedStringsRepository localizedStringsRepository;
        private readonly ILogger logger;

        // make sure login is only attempted once
        private bool loginIsInProgress;

        public LoginPage(INavigationService navigationService, IUserService userService, ILocalizedStringsRepository localizedStringsRepository,
            ILogger logger) : base(navigationService, logger)
        {
            InitializeComponent();

            this.userService = userService;
            this.localizedStringsRepository = localizedStringsRepository;
            this.logger = logger;

            logger.Log(CATEGORY);
        }

        protected override async void OnAppearing()
        {
            logger.Log("LoginPage.OnAppearing() started");
            base.OnAppearing();

            // OnAppearing is async void, so it can run again while an earlier login is still
            // awaited; this flag makes such calls return without starting a second login.
            if (loginIsInProgress)
            {
                logger.Log("LoginPage.OnAppearing called while another Login is in progress");
                return;
            }

            loginIsInProgress = true;
            try
            {
                this.ViewModel.IsBusy = true;
                this.ViewModel.LoadingMessage = "Authenticating using AD...";

                // A false result skips navigation and leaves a restart message on this page.
                if (await this.userService.LoginAsync("LoginPage.OnAppearing"))
                {
                    this.ViewModel.LoadingMessage = "Authenticated. Loading cached profile...";

                    ProfileModel profile = userService.GetProfileModel();

                    if (profile != null)
                    {
                        // Awaited before any navigation, so strings for the preferred locale are
                        // requested before the next page is shown.
                        await localizedStringsRepository.GetLocalizedStringsAsync(profile.PreferredLocale);
                    }

                    // A null profile falls through to the else branch and goes straight to the
                    // master page.
                    if (profile != null && !profile.IsFilled)
                    {
                        this.ViewModel.LoadingMessage = "Profile needs to be filled...";
                        ProfilePage profilePage = new ProfilePage(App.Container.Resolve<INavigationService>(), App.Container.Resolve<ILogger>());
                        Application.Current.MainPage = new NavigationPage(profilePage) { BarTextColor = Color.White };
                    }
                    else
                    {
                        this.ViewModel.LoadingMessage = "Redirecting to visits...";
                        Application.Current.MainPage = App.CurrentMasterPage;
                    }
                }
                else
                {
                    this.ViewModel.LoadingMessage = "Failed to login. Please restart app";
                }
            }
            catch (Exception e)
            {
                logger.Log("LoginPage: OnAppearing error", e);

                // The exception text is shown to the user.
                this.ViewModel.LoadingMessage = "Authentication Error: " + e.Message;
            }
            finally
            {
                // Cleared in finally, so a later appearance can retry after a failure or
                // exception.
                loginIsInProgress = false;
                this.ViewModel.IsBusy = false;
            }
        } //OnAppearing
    }
}
