/*
 * Holds the bindable state of the login screen: a busy flag, a loading message, a logged-in flag
 * and error text, each raising change notifications through SetProperty. Arriving on the screen
 * clears the visits repository's cache and resets the busy and logged-in flags; leaving it does
 * nothing.
 */
namespace LeadershipOIApp.ViewModels
{
    using LeadershipOIApp.Core;
    using LeadershipOIApp.Repositories.Interfaces;
    using LeadershipOIApp.Services.Interfaces;
    using System.Windows.Input;

    public class LoginPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IUserService userService;
        private readonly IVisitsRepository visitsRepository;
        private bool isBusy;
        private string loadingMessage;
        private bool isLoggedIn;
        private string error;
        public LoginPageViewModel(
            IUserService userService,
            IVisitsRepository visitsRepository)
        {
            this.userService = userService;
            this.visitsRepository = visitsRepository;
        }

        public ICommand LoginCommand { get; private set; }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.SetProperty(ref this.isBusy, value);
            }
        }

        public string LoadingMessage
        {
            get
            {
                return this.loadingMessage;
            }
            set
            {
                this.SetProperty(ref this.loadingMessage, value);
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                return isLoggedIn;
            }
            set
            {
                this.SetProperty(ref this.isLoggedIn, value);
            }
        }

        public string Error
        {
            get
            {
                return this.error;
            }
            set
            {
                this.SetProperty(ref this.error, value);
            }
        }

        public void OnNavigatedTo(object argument)
        {
            // The cache is cleared on every arrival, so visits are loaded again rather than served
            // from the cache after returning here.
            this.visitsRepository.ClearCache();

            // Both flags are reset regardless of their previous values, so the screen starts idle
            // and logged out.
            this.IsBusy = false;
            this.IsLoggedIn = false;
        }

        public void OnNavigatedFrom()
        {

        }
    }
}
