/*
 * Builds the app's side menu. The constructor wires tap recognizers onto labels defined in the
 * page's XAML: three labels open external web pages through the system launcher, and six labels
 * share one recognizer that passes the tapped label's LabelId to OnMenuItemTap. Every tap also
 * records an analytics entry through LogAnalytics. OnMenuItemTap switches on that identifier to
 * swap the flyout's detail page, replace the whole main page, log out after confirmation, send
 * logs or open a mail client. Navigation goes through the static App.CurrentMasterPage cast to
 * FlyoutPage, and services are resolved from App.Container.
 */
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Models;
using LeadershipOIApp.Renderers;
using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        private readonly IUserService userService;
        private readonly IStorageService storageService;
        private readonly ILogger logger;

        public MenuPage(IUserService userService, IStorageService storageService, ILogger logger)
        {
            // InitializeComponent must run first because it creates the named elements used below,
            // such as appVersion, the link labels and the menu labels.
            InitializeComponent();

            this.userService = userService;
            this.storageService = storageService;
            this.logger = logger;

            // Makes this page the source for any bindings declared in its XAML.
            BindingContext = this;

            // The version text comes from GlobalAppVariables, and the environment label is always
            // left blank here.
            this.appVersion.Text = GlobalAppVariables.AppVersion;
            this.appEnvironment.Text = string.Empty;

            // Each external link gets its own recognizer. The launch is started without being
            // awaited, and the analytics call runs right after it.
            TapGestureRecognizer aboutGestureRecognizer = new TapGestureRecognizer();
            aboutGestureRecognizer.Tapped += (s, e) =>
            {
                Launcher.OpenAsync(new System.Uri("http://www.company.example/en/about"));
                this.LogAnalytics("Main Menu", "Tapped", s as PELSARALabel);
            };
            this.lbAboutLink.GestureRecognizers.Add(aboutGestureRecognizer);

            TapGestureRecognizer privacyGestureRecognizer = new TapGestureRecognizer();
            privacyGestureRecognizer.Tapped += (s, e) =>
            {
                Launcher.OpenAsync(new System.Uri("http://www.company.example/en/privacy-policy"));
                this.LogAnalytics("Main Menu", "Tapped", s as PELSARALabel);
            };
            this.lbPrivacyLink.GestureRecognizers.Add(privacyGestureRecognizer);

            TapGestureRecognizer termsGestureRecognizer = new TapGestureRecognizer();
            termsGestureRecognizer.Tapped += (s, e) =>
            {
                Launcher.OpenAsync(new System.Uri("http://www.company.example/en/terms-and-conditions"));
                this.LogAnalytics("Main Menu", "Tapped", s as PELSARALabel);
            };
            this.lbTermsLink.GestureRecognizers.Add(termsGestureRecognizer);

            // One recognizer is shared by all six menu labels, so the handler tells them apart
            // only by the sender's LabelId. The OnMenuItemTap task is not awaited but is handed to
            // LogExceptions with this page's logger, so the handler returns before navigation
            // finishes.
            TapGestureRecognizer navigationGestureRecognizer = new TapGestureRecognizer();
            navigationGestureRecognizer.Tapped += (s, e) =>
            {
                this.OnMenuItemTap((s as PELSARALabel).LabelId).LogExceptions("Main Menu item failed", this.logger);
                this.LogAnalytics("Main Menu", "Tapped", s as PELSARALabel);
            };

            this.PROFILE.GestureRecognizers.Add(navigationGestureRecognizer);
            this.VISITS.GestureRecognizers.Add(navigationGestureRecognizer);
            this.TIPS.GestureRecognizers.Add(navigationGestureRecognizer);
            this.CONTACTUS.GestureRecognizers.Add(navigationGestureRecognizer);
            this.SEND_LOGS.GestureRecognizers.Add(navigationGestureRecognizer);
            this.LOGOUT.GestureRecognizers.Add(navigationGestureRecognizer);

        }

        /// <summary>
        /// Logs the label's LabelId when it is non-empty and its visible Text otherwise. For
        /// example, a label with LabelId "TIPS" logs "TIPS", while a link label with no LabelId
        /// logs its caption. The logger is resolved from App.Container on each call rather than
        /// taken from the field.
        /// </summary>
        private void LogAnalytics(string category, string subCategory, PELSARALabel label)
        {
            string value;
            if (!string.IsNullOrEmpty(label.LabelId))
            {
                value = label.LabelId;
            }
            else
            {
                value = label.Text;
            }

            App.Container.Resolve<ILogger>().Log(category, subCategory, value);
        }

        public async Task OnMenuItemTap(string item)
        {
            // A null item does nothing, and any string that matches no case below also falls
            // through the switch without effect.
            if (item != null)
            {
                INavigationService navigationService = App.Container.Resolve<INavigationService>();

                switch (item)
                {
                    case "PROFILE":
                        
                        // The profile page opens only when the connectivity check reports OK;
                        // otherwise the tap is ignored and the menu stays open. ProfilePage
                        // replaces Application.Current.MainPage outright instead of becoming the
                        // flyout's detail.
                        if (NetworkAvailabilityHelpers.IsConnected() == ConnectionStatusEnum.OK)
                        {
                            ((FlyoutPage)App.CurrentMasterPage).IsPresented = false;

                            ProfilePage profilePage = new ProfilePage(App.Container.Resolve<INavigationService>(), App.Container.Resolve<ILogger>());
                            Application.Current.MainPage = profilePage;
                        }

                        break;

                    case "VISITS":

                        ((FlyoutPage)App.CurrentMasterPage).IsPresented = false;

                        // If VisitsListPage is already in the navigation stack, navigation returns
                        // home instead of building a new detail page.
                        if (navigationService.ContainsPage(typeof(VisitsListPage)))
                        {
                            await navigationService.GoHomeAsync();
                        }
                        else
                        {
                            VisitsListPage visitsListPage = App.Container.Resolve<VisitsListPage>();
                            ((FlyoutPage)App.CurrentMasterPage).Detail = new PELSARANavigationPage(visitsListPage);
                        }

                        break;

                    case "TIPS":
                        TipsPage tipsPage = new TipsPage();
                        ((FlyoutPage)App.CurrentMasterPage).Detail = new PELSARANavigationPage(tipsPage);
                        // Only this branch updates the master page title.
                        App.CurrentMasterPage.Title = LocalizedExtension.ProvideValue("TipsPageTitle");

                        ((FlyoutPage)App.CurrentMasterPage).IsPresented = false;
                        break;

                    case "LOGOUT":
                        // Logout proceeds only when the popup returns true. The session is ended
                        // by LogoutAsync before GoToLogin switches to the login screen.
                        bool confirmed = await this.DisplayPopup(
                                new PELSARAConfirmPopup(
                                    LocalizedExtension.ProvideValue("LogoutTitle"),
                                    LocalizedExtension.ProvideValue("LogoutQuestion"),
                                    LocalizedExtension.ProvideValue("LogoutButton"),
                                    LocalizedExtension.ProvideValue("CancelButton"),
                                    false,
                                    false));

                        if (confirmed)
                        {
                            await this.userService.LogoutAsync();

                            ((App)Application.Current).GoToLogin();
                        }

                        break;

                    case "SEND_LOGS":
                        await LoggingHelpers.SendLogs(this.logger, this.userService, this.storageService);
                        break;

                    case "CONTACTUS":
                        // TryOpenAsync reports failure through its result, which is ignored here,
                        // so a device without a mail handler simply does nothing.
                        await Launcher.TryOpenAsync(new System.Uri("mailto:contact@company.example"));
                        break;
                }
            }
        }
    }
}
