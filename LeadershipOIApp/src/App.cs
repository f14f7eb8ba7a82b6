/*
 * Application object for a Xamarin.Forms app. The constructor fills a shared TinyIoC container
 * with services, repositories and web requests, adds value converters to the app resources, and
 * shows an initial page. On start, once the tracking-authorization callback fires, the app checks
 * the server's minimum app version, moves profile and visit data from files into the Entity
 * Framework database, and then picks the login, profile or master page. GoToLogin sends the user
 * back to a cached login page. The lazily created container, master page and login page are shared
 * by every path that swaps MainPage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LeadershipOIApp
{
    public partial class App : Application
    {
        #region Private variables

        /// <summary>
        /// Static, so every App instance and every caller of CurrentMasterPage shares one master
        /// page, created the first time the property is read.
        /// </summary>
        private static Views.MasterPage currentMasterPage;

        /// <summary>
        /// Static backing field for Container; null until the Container property is first read,
        /// which the constructor does before anything else uses it.
        /// </summary>
        private static TinyIoC.TinyIoCContainer container;

        private readonly Core.ILogger logger;

        /// <summary>
        /// Cached login page, built on first use of the LoginPage property, so repeated trips to
        /// login reuse one instance.
        /// </summary>
        private Views.LoginPage loginPage;

        /// <summary>
        /// Set while a switch to the login page is queued on the main thread, so repeated GoToLogin
        /// calls before it runs are ignored.
        /// </summary>
        private bool isGoingToLogin;

        #endregion

        #region Public variables

        public static object ParentWindow { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Registration must come before MainPage is set, because the initial page and later pages
        /// resolve their dependencies from Container.
        /// </summary>
        public App()
        {
            // Registered as an instance, so every Resolve of ILogger returns this same logger that
            // App itself writes to.
            logger = new Core.AppCenterLogger();
            Container.Register<Core.ILogger>(logger);
            Container.Register<Core.INavigationService, Core.NavigationService>();
            Container.Register<Services.Interfaces.IUserService, Services.UserService>();
            Container.Register<IAzureAdAuthenticationService, AzureAdAuthenticationService>();
            Container.Register<Services.Interfaces.ICameraService, Services.CameraService>();
            Container.Register<Services.Interfaces.IPictureService, Services.PictureService>();
            Container.Register<ICredentialsService, Services.CredentialsService>();
            Container.Register<Repositories.Interfaces.IVisitsRepository, Repositories.VisitsRepository>();
            Container.Register<Repositories.Interfaces.ICountriesRepository, Repositories.CountriesRepository>();
            Container.Register<Repositories.Interfaces.IRegionsRepository, Repositories.RegionsRepository>();
            Container.Register<Repositories.Interfaces.ILinesOfBusinessRepository, Repositories.LinesOfBusinessRepository>();
            Container.Register<Repositories.Interfaces.ILanguagesRepository, Repositories.LanguagesRepository>();
            Container.Register<Repositories.Interfaces.ILocalizedStringsRepository, Repositories.LocalizedStringsRepository>();
            Container.Register<Repositories.Interfaces.ISiteTypesRepository, Repositories.SiteTypesRepository>();
            Container.Register<Repositories.Interfaces.IProfileRepository, Repositories.ProfileRepository>();
            Container.Register<DataServices.Interfaces.IVisitDataService, DataServices.VisitDataService>();
            Container.Register<DataServices.Interfaces.IProfileDataService, DataServices.ProfileDataService>();
            Container.Register<WebServices.Requests.Interfaces.ILoginRequest, LoginRequest>();
            Container.Register<WebServices.Requests.Interfaces.IVisitRequest, VisitRequest>();
            Container.Register<WebServices.Requests.Interfaces.ICountriesRequest, CountriesRequest>();
            Container.Register<WebServices.Requests.Interfaces.IRegionsRequest, WebServices.Requests.RegionsRequest>();
            Container.Register<WebServices.Requests.Interfaces.ISiteTypesRequest, SiteTypesRequest>();
            Container.Register<WebServices.Requests.Interfaces.ILinesOfBusinessRequest, LinesOfBusinessRequest>();
            Container.Register<WebServices.Requests.Interfaces.ILanguagesRequest, LanguagesRequest>();
            Container.Register<WebServices.Requests.Interfaces.ILocalizedStringsRequest, LocalizedStringsRequest>();
            Container.Register<WebServices.Requests.Interfaces.IPictureRequest, WebServices.Requests.PictureRequest>();
            Container.Register<WebServices.Requests.Interfaces.IProfileRequest, WebServices.Requests.ProfileRequest>();
            Container.Register<WebServices.Requests.Interfaces.ISettingsRequest, WebServices.Requests.SettingsRequest>();
            Container.Register<Localized.ILocalize, Localized.LocalizationService>();

            // Replaces any existing resource dictionary. The string keys are the lookup names, so
            // renaming one breaks every lookup that uses the old name.
            Resources = new ResourceDictionary();
            Resources.Add("ProgressBarColor", Color.FromHex("#FF6600"));
            Resources.Add("BooleanInverterConverter", new Converters.BooleanInverterConverter());
            Resources.Add("StringToBooleanConverter", new Converters.StringToBooleanConverter());
            Resources.Add("StringComparisonToBooleanConverter", new Converters.StringComparisonToBooleanConverter());
            Resources.Add("StringComparisonToOpacityConverter", new Converters.StringComparisonToOpacityConverter());
            Resources.Add("StringToOpacityConverter", new Converters.StringToOpacityConverter());
            Resources.Add("VisitToColorConverter", new Converters.VisitToColorConverter());
            Resources.Add("ProgressToBooleanConverter", new Converters.ProgressToBooleanConverter());
            Resources.Add("BooleanToMenuItemConverter", new Converters.BooleanToMenuItemConverter());
            Resources.Add("PrefillOrderToColorConverter", new Converters.PrefillOrderToColorConverter());
            Resources.Add("PrefillOrderToBooleanConverter", new Converters.PrefillOrderToBooleanConverter());
            Resources.Add("AreaOfInterestNoteToArrowSourceConverter", new Converters.AreaOfInterestNoteToArrowSourceConverter());

            // The initial page is wrapped in a NavigationPage and stays on screen until the
            // OnStart chain or GoToLogin replaces MainPage.
            MainPage = new NavigationPage(new Views.AppInitialPage(Container.Resolve<Core.INavigationService>(), Container.Resolve<Core.ILogger>()));
        }

        #endregion

        #region Public properties

        public static Views.MasterPage CurrentMasterPage
        {
            get
            {
                // Lazy creation: the first read builds the page and later reads return the same
                // instance.
                return currentMasterPage ?? (currentMasterPage = new Views.MasterPage());
            }
        }

        public static TinyIoC.TinyIoCContainer Container
        {
            get
            {
                // Lazy creation keeps one container for the whole process, and every registration
                // and resolution goes through it.
                return container ?? (container = new TinyIoC.TinyIoCContainer());
            }
        }

        private Views.LoginPage LoginPage
        {
            get
            {
                // Built once from container services and then reused; GoToLogin and SelectPage
                // both show this cached instance.
                return
                    loginPage
                    ?? (
                        loginPage
                        = new Views.LoginPage(Container.Resolve<Core.INavigationService>(), Container.Resolve<Services.Interfaces.IUserService>(), Container.Resolve<Repositories.Interfaces.ILocalizedStringsRepository>(), Container.Resolve<Core.ILogger>())
                    );
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Queues the switch to the login page on the main thread, and returns at once if a switch
        /// is already pending or login is already showing.
        /// </summary>
        public void GoToLogin()
        {
            logger.Log("App.GoToLogin started");

            // Compares the exact runtime type, so only a bare LoginPage as MainPage counts as
            // already showing login.
            if (isGoingToLogin || MainPage.GetType() == typeof(Views.LoginPage))
            {
                return;
            }

            // Set before the main-thread post and cleared only at the end of that lambda, so calls
            // made in between do nothing.
            isGoingToLogin = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                var navPage = App.Current.MainPage;

                if (navPage != null)
                {
                    // Reading CurrentMasterPage here builds the master page if none exists yet, in
                    // which case its stack can be empty and the next branch applies.
                    var navigation = CurrentMasterPage.Navigation;

                    // If MainPage is not the login page and the master page has a root, a
                    // LoginPage is placed under that root and MainPage is switched to the cached
                    // login page.
                    if (!(navPage is Views.LoginPage)
                         && navigation.NavigationStack.Count >= 1)
                    {
                        logger.Log("Tried to go to login page but already on it.");

                        // Insert LoginPage to the top of the NavigationStack  (so we have the cached one to go to)
                        if (!(navigation.NavigationStack[0] is Views.LoginPage))
                        {
                            logger.Log("Inserting LoginPage to the navigation stack before " + navigation.NavigationStack[0].GetType().Name);
                            navigation.InsertPageBefore(new Views.LoginPage(Container.Resolve<Core.INavigationService>(), Container.Resolve<Services.Interfaces.IUserService>(), Container.Resolve<Repositories.Interfaces.ILocalizedStringsRepository>(), Container.Resolve<Core.ILogger>()), navigation.NavigationStack[0]);
                        }

                        logger.Log("!isAlreadyDisplayingLoginPage && navigation.NavigationStack.Count >= 1. Navigating to LoginPage");

                        MainPage = LoginPage;
                    }
                    else if (navigation.NavigationStack.Count < 1)
                    {
                        logger.Log("navigation.NavigationStack.Count < 1. Navigating to LoginPage");

                        MainPage = LoginPage;
                    }
                    else
                    {
                        logger.Log("Tried to go to login page but already on it.");
                    }
                }
                else
                {
                    logger.Log("navPage is null. Navigating to LoginPage");

                    MainPage = LoginPage;
                }

                // Clears the guard so the next GoToLogin call can queue another switch.
                isGoingToLogin = false;
            });
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Everything after the tracking-authorization request runs in its callback, so the
        /// "OnStart() finished" log below can appear before the version check and page selection
        /// run.
        /// </summary>
        protected override void OnStart()
        {
            logger.Log("App.OnStart called");

            // Uses the container field directly; it is already non-null because the constructor
            // read Container before OnStart runs.
            container.Resolve<Services.Interfaces.ITrackingAuthorization>().RequestAuthorization(
            async (authorized) =>
            {
                logger.Log("App.OnStart: Tracking is " + (authorized ? "" : "Not ") + "Authorized ");

                // Order matters here: the version check runs first, then data moves from files
                // into the database, and only then is the page chosen, so the choice is made after
                // the migrated data is in place. An outdated app stays on its upgrade page.
                await ValidateAppVersion();
                // ValidateAppVersion sets MainPage to an AppUpgradePage when the app is too old;
                // stopping here keeps migration and page selection from replacing it.
                if (MainPage is Views.AppUpgradePage)
                {
                    return;
                }

                // An exception from applying database migrations is not caught inside this call,
                // so SelectPage is skipped and the initial page stays on screen.
                await MigrateFromFlatFilesToDatabase(container.Resolve<DataServices.Interfaces.IProfileDataService>(), container.Resolve<DataServices.Interfaces.IVisitDataService>(), logger);
                await SelectPage();

                logger.Log("App.OnStart: OnStart() finished after trackingAuthorization");
            });

            logger.Log("App.OnStart: OnStart() finished");
        }

        protected override void OnSleep()
        {
            logger.Log("App.OnSleep called");
        }

        protected override void OnResume()
        {
            logger.Log("App.OnResume called");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets MainPage to an upgrade page when the running version is below the server's minimum.
        /// Offline, or on any error such as an unparsable version string, it only logs, and startup
        /// continues as if the app were current.
        /// </summary>
        private async Task ValidateAppVersion()
        {
            try
            {
                var connectionResult = Helpers.NetworkAvailabilityHelpers.IsConnected();
                if (connectionResult == ConnectionStatusEnum.OK)
                {
                    var settingsRequest = Container.Resolve<WebServices.Requests.Interfaces.ISettingsRequest>();
                    var minAppVersion = await settingsRequest.GetAppMinVersionAsync();
                    // System.Version parses strings like "1.4.2"; a malformed string throws and is
                    // caught below.
                    var appVersion = new Version(GlobalAppVariables.AppVersion);
                    var minVersion = new Version(minAppVersion);
                    // Fields are compared in order: 1.4.2 against a minimum of 1.5 compares 4 with
                    // 5 and is outdated. A missing field counts as lower than zero, so "1.5" is
                    // below "1.5.0".
                    var isCurrent = appVersion >= minVersion;
                    if (!isCurrent)
                    {
                        // The page gets the minimum version to display and an ICloseApplication
                        // service resolved from the container.
                        var appUpgradePage = new Views.AppUpgradePage(
                            Container.Resolve<Core.INavigationService>(),
                            Container.Resolve<Core.ILogger>(),
                            Container.Resolve<Services.Interfaces.ICloseApplication>()
                        ) { MinAppVersion = minAppVersion };

                        MainPage = appUpgradePage;
                    }
                    else
                    {
                        logger.Log($"Min App Version for {GlobalAppVariables.OsType} is {minAppVersion}. App current version is {GlobalAppVariables.AppVersion}. All good");
                    }
                }
                else
                {
                    logger.Log("Check of Min App Version skipped as network is not available");
                }
            }
            catch (Exception e)
            {
                logger.Log("Failed to validate App Version", e);
            }
        }

        /// <summary>
        /// Picks the start page: login when the user is not logged in or has no profile, the
        /// profile page when the profile is incomplete, otherwise the master page. If any step
        /// throws, the error is logged and MainPage stays on the current page.
        /// </summary>
        private async Task SelectPage()
        {
            try
            {
                var userService = Container.Resolve<Services.Interfaces.IUserService>();

                if (!userService.IsLoggedIn)
                {
                    logger.Log("User is Not Logged. Navigating to LoginPage");

                    MainPage = LoginPage;

                    return;
                }

                // Tags later log entries with the user name before any profile or strings are
                // loaded.
                logger.SetUserName(userService.UserName);

                var userProfile = userService.GetProfileModel();
                // Locale is null when there is no profile, and the strings are still requested
                // with that null before the profile check.
                var locale = userProfile?.PreferredLocale;
                var localizedStringsRepository = Container.Resolve<Repositories.Interfaces.ILocalizedStringsRepository>();

                // Localized strings are loaded before any page is built, so the profile or master
                // page can read them.
                await localizedStringsRepository.GetLocalizedStringsAsync(locale);

                if (userProfile != null)
                {
                    if (!userProfile.IsFilled)
                    {
                        logger.Log("User Profile needs to be filled. Navigating to ProfilePage");

                        var profilePage = new Views.ProfilePage(Container.Resolve<Core.INavigationService>(), Container.Resolve<Core.ILogger>());
                        // The profile page gets its own NavigationPage with white bar text,
                        // separate from the master page's navigation.
                        MainPage = new NavigationPage(profilePage)
                        {
                            BarTextColor = Color.White
                        };
                    }
                    else
                    {
                        logger.Log("User is Logged in and profile is filled. Navigating to Visits list. Page Type: " + CurrentMasterPage.GetType().Name);
                        // Posted to the main thread, so MainPage changes after this method returns
                        // rather than during it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainPage = CurrentMasterPage;
                        });
                    }
                }
                else
                {
                    logger.Log("User profile not found. Navigating to LoginPage");

                    MainPage = LoginPage;
                }
            }
            catch (Exception e)
            {
                logger.Log("Error when selecting page", e);
            }
        }

        /// <summary>
        /// Moves data left in files into the database. Each section has its own try, so a failed
        /// profile migration does not stop the visit migration. Each file is cleared only after its
        /// database save succeeds, so a failure leaves the file in place for the next start.
        /// </summary>
        public static async Task MigrateFromFlatFilesToDatabase(
            DataServices.Interfaces.IProfileDataService profileDataService,
            DataServices.Interfaces.IVisitDataService visitDataService,
            Core.ILogger logger)
        {
            // Apply database migrations first
            var db = new Data.MobileDbContext();
            try
            {
                // Creates or upgrades the schema before the contexts below write to it; an
                // exception here leaves the method, because the finally only disposes the context.
                await db.Database.MigrateAsync();
            }
            finally
            {
                if (db != null) await db.DisposeAsync();
            }

            // Migrate profile
            try
            {
                // A null result means there is no profile file, and the section does nothing.
                var profile = await profileDataService.Load();
                var profileContext = new Data.MobileDbContext();
                try
                {
                    if (profile != null)
                    {
                        // Existing profile rows are removed first, so the table ends with exactly
                        // the migrated profile.
                        if (profileContext.UserProfiles.Any())
                        {
                            profileContext.UserProfiles.RemoveRange(profileContext.UserProfiles);
                        }
                        profileContext.Add(profile);
                        await profileContext.SaveChangesAsync();
                        // Runs only after SaveChangesAsync succeeded; if the save throws, the file
                        // stays for another attempt.
                        await profileDataService.SaveAsync(null); // remove migrated file
                        logger.Log("User profile successfully migrated to database.");
                    }
                }
                finally
                {
                    if (profileContext != null) await profileContext.DisposeAsync(); // Ensure the context is disposed after use
                }
            }
            catch (Exception e)
            {
                logger.Log("Failed to migrate User Profile", e);
            }

            // Migrate visits
            try
            {
                var visits = await visitDataService.Load();
                // Handles both a missing wrapper and an empty list by skipping the section.
                if (visits?.visits != null && visits.visits.Any())
                {
                    // Keeps visits that are dirty or not yet published, and the first one of each
                    // UniqueId. For example, a clean published A, dirty B twice and an unpublished
                    // C give B and C, so 2 visits.
                    var visitsToMigrate = visits.visits.Where(v => v.IsDirty || v.StatusId != WebServices.Models.VisitStatus.Published)
                                                         .GroupBy(v => v.UniqueId)
                                                         .Select(group => group.First())
                                                         .Select(v => WebServices.Models.VisitWrapper.FromVisitModel(v)).ToList();

                    var visitsContext = new Data.MobileDbContext();
                    try
                    {
                        // If every visit was filtered out, an empty range is saved and the file
                        // below is still cleared.
                        await visitsContext.AddRangeAsync(visitsToMigrate);
                        await visitsContext.SaveChangesAsync();
                        // Clears the file after the save, so the visits dropped by the filter are
                        // not kept anywhere locally.
                        await visitDataService.SaveAsync(null); // remove migrated file
                    }
                    finally
                    {
                        if (visitsContext != null) await visitsContext.DisposeAsync(); // Ensure the context is disposed after use
                    }

                    logger.Log($"{visitsToMigrate.Count()} visits successfully migrated to database.");
                }
            }
            catch (Exception e)
            {
                logger.Log("Failed to migrate Visits", e);
            }
        }

        /// <summary>
        /// Logs a background task exception that was never observed; it takes effect only once
        /// subscribed to TaskScheduler.UnobservedTaskException.
        /// </summary>
        public void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            logger.Log("UnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
        }

        /// <summary>
        /// Logs the process-wide unhandled exception. The "as" cast gives null when the thrown
        /// object is not an Exception, and the log call receives that null.
        /// </summary>
        public void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            logger.Log("UnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
        }

        #endregion
    }
}
