/*
 * Runs the app's start, sign-in, log-out and request paths under AppSession. It checks what they
 * leave on screen, in services resolved from the session and in files in the session's data
 * folder. Environment variables set per test switch the account, the token lifetime and the
 * network, and some tests change them mid-test and start the app again. The helpers wait for the
 * profile page, fill a profile on the API and the device, run async service calls on the main
 * thread through OnMain, and clear two static fields of App before a custom start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FormsHost;
using LeadershipOIApp.Data;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace LeadershipOIApp.Tests
{
    /// <summary>
    /// Start, version check, migration of the former files, sign-in, log-out and session upkeep.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// The exact alert text the version check shows; tests match alerts against it.
        /// </summary>
        private const string UpdateMessage = "Please update to continue using Lead Adviser";

        #region Jobs

        [Fact]
        public void AnOutdatedAppAsksForTheUpdateAndClosesWhenAnswered()
        {
            using (var s = new AppSession(start: false))
            {
                // The minimum version for Linux is set before the start, so the check on start
                // reads it.
                Api.SetSettings("{\"AppMinVersion\": {\"Linux\": \"9.0.0\"}}");
                s.Start();

                // s.Screen is the failure message, so a failed wait prints what was on screen.
                Assert.True(Phone.WaitFor(() => Phone.OpenAlert?.Message == UpdateMessage, TimeSpan.FromSeconds(15)), s.Screen);
                Assert.Equal("Lead Adviser 9.0.0 Available", Phone.OpenAlert.Title);
                // the outdated app stops there: no sign-in or other page takes its place
                Assert.False(Phone.WaitFor(() => !(Phone.App.MainPage is Views.AppUpgradePage), TimeSpan.FromSeconds(3)), s.Screen);
                Phone.Ok();
                // Answering the alert quits the app, and HasQuit is polled for up to five seconds.
                Assert.True(Phone.WaitFor(() => Phone.HasQuit, TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void LegacyFilesMoveIntoTheNewDatabase()
        {
            using (var s = new AppSession(start: false))
            {
                // Written as the former app version stored them, before the database exists.
                Func<string, VisitStatus, bool, VisitModel> visit = (id, status, dirty) =>
                    new VisitModel { UniqueId = id, StatusId = status, IsDirty = dirty, UserLogin = s.Account, City = "City " + id, LocationName = "Plant" };
                // Four legacy visits: two drafts sharing one UniqueId, one dirty published visit
                // and one clean published visit.
                var file = new VisitsModel();
                file.visits.Add(visit("draft", VisitStatus.Draft, false));
                file.visits.Add(visit("draft", VisitStatus.Draft, true));
                file.visits.Add(visit("edited", VisitStatus.Published, true));
                file.visits.Add(visit("done", VisitStatus.Published, false));
                var storage = new Linux.Services.StorageService();
                // Each save to the legacy keys is waited on, so both files exist before the app
                // starts.
                storage.Save("VisitsModelV2", JsonConvert.SerializeObject(file)).Wait();
                storage.Save("ProfileModelV2", JsonConvert.SerializeObject(new ProfileModel { Login = s.Account, Email = s.Account, JobTitle = "Old title" })).Wait();
                // No database file exists yet, so the start below has to create it and move the
                // legacy data in.
                Assert.False(File.Exists(Path.Combine(s.DataDir, GlobalAppVariables.DB_NAME)));

                s.Start();
                s.See("SaveProfileButton");

                // Both legacy files are removed once moved.
                Assert.False(File.Exists(Path.Combine(s.DataDir, "VisitsModelV2")));
                Assert.False(File.Exists(Path.Combine(s.DataDir, "ProfileModelV2")));
                using (var db = new MobileDbContext())
                {
                    // Only draft and edited remain: the clean published visit is not kept, and the
                    // two drafts with one UniqueId end as one row.
                    Assert.Equal(new[] { "draft", "edited" }, db.Visits.Select(v => v.Id).OrderBy(v => v).ToArray());
                    Assert.Equal(s.Account, db.UserProfiles.Single().Login);
                }

                var local = s.Resolve<IVisitsRepository>().GetLocalVisits();
                // The repository reads back the same two visits, sorted here by city.
                Assert.Equal(new[] { "City draft", "City edited" }, local.Select(v => v.City).OrderBy(c => c).ToArray());
            }
        }

        [Fact]
        public void SignInFailsWithoutAnAccountAndASignedInUserGoesStraightThrough()
        {
            using (var s = new AppSession(start: false))
            {
                // With no account set, sign-in fails and the failure text is shown.
                Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", null);
                s.Start();
                s.See("Failed to login. Please restart app");

                // With the account set, the start signs in to the new user's profile page. Filling
                // it lets later starts skip that page.
                Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", s.Account);
                s.Start();
                SeeProfilePage(s);
                FillProfile(s);

                // No interactive sign-in is possible now: the kept account has to do.
                Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", null);
                s.Start();
                s.See("VisitsList");
                Assert.IsNotType<Views.LoginPage>(Phone.App.MainPage);
            }
        }

        [Fact]
        public void LogOutForgetsTheUserAndShowsTheLoginPage()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                FillProfile(s);
                s.Start();
                s.See("VisitsList");

                // The account variable is cleared before logging out, so the login page that
                // follows cannot sign in again.
                Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", null);
                Phone.Menu();
                Phone.Tap("LogoutButton");
                s.See("Do you want to log out?");
                // The [2] suffix picks the second element showing the text "Log out".
                Phone.Tap("Log out[2]");

                s.See("Failed to login. Please restart app");
                Assert.IsType<Views.LoginPage>(Phone.App.MainPage);
                var users = s.Resolve<IUserService>();
                Assert.False(users.IsLoggedIn);
                Assert.Null(users.UserName);
                // With the user forgotten, a refresh returns null.
                Assert.Null(OnMain(() => users.RefreshTokenIfNeeded("test")));
                // The account must no longer appear in the msal_accounts.json file.
                Assert.DoesNotContain(s.Account, File.ReadAllText(Path.Combine(s.DataDir, "msal_accounts.json")));
                using (var db = new MobileDbContext())
                {
                    Assert.Empty(db.UserProfiles);
                }
            }
        }

        [Theory]
        [InlineData(MethodsEnum.POST)]
        [InlineData(MethodsEnum.GET)]
        public void AnExpiredTokenIsRefreshedAndTheRequestRetriedAsSent(MethodsEnum method)
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                var users = s.Resolve<IUserService>();
                var visits = s.Resolve<IVisitRequest>();
                var visit = new VisitModel { UniqueId = "retried", UserLogin = s.Account, City = "Lyon" };
                // For GET, a visit is created first so the list has something to return after the
                // retry.
                if (method == MethodsEnum.GET) Assert.True(OnMain(() => visits.CreateVisit(visit)).IsValid);
                // From here on, tokens are issued with a lifetime of 2, so the next one expires
                // within the test.
                Environment.SetEnvironmentVariable("STANDIN_TOKEN_LIFETIME", "2");

                // The API counts whole seconds: just after the token's last whole second it answers
                // 409 while the app still holds the token as valid.
                DateTimeOffset expiresOn;
                // Signs in again until the expiry falls 500 ms or more into a second. For example,
                // an expiry of 12:00:05.700 becomes 12:00:05 at the API, leaving 700 ms in which
                // the app still treats the token as valid.
                do
                {
                    Assert.True(OnMain(() => users.LoginAsync("test")));
                    expiresOn = (DateTimeOffset)users.GetType().GetProperty("TokenExpiresOn").GetValue(users);
                }
                while (expiresOn.Millisecond < 500);
                var oldToken = users.Token;
                // Truncating to whole Unix seconds gives the moment the API starts refusing the
                // token.
                var apiExpiry = DateTimeOffset.FromUnixTimeSeconds(expiresOn.ToUnixTimeSeconds());
                // Sleeping until 50 ms after that moment lands inside the window where the API
                // refuses and the app does not refresh first.
                Thread.Sleep(apiExpiry - DateTimeOffset.UtcNow + TimeSpan.FromMilliseconds(50));

                // The first send is refused, so a valid answer means the token was refreshed and
                // the request sent again.
                var answer = OnMain(() => method == MethodsEnum.POST ? visits.CreateVisit(visit) : visits.GetVisits());

                Assert.NotEqual(oldToken, users.Token);
                Assert.True(answer.IsValid, JsonConvert.SerializeObject(answer.Error));
                Assert.Equal("Lyon", answer.visits[0].City);
                Assert.True(answer.visits[0].Id > 0);
                // The log line shows that the refresh path ran.
                Assert.Contains("Need to refresh token [OK]", File.ReadAllText(Path.Combine(s.DataDir, "appcenter.log")));
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// Cases: 1.10.0 meets 1.9.0, so parts are compared as numbers, not as text. 1.2 against
        /// 1.2.0 asks for an update, equal versions pass, an unreadable minimum lets the app go on,
        /// and an offline start skips the update.
        /// </summary>
        [Theory]
        [InlineData("1.9.0", "1.10.0", false, false)]
        [InlineData("1.2.0", "1.2", false, true)]
        [InlineData("1.2.0", "1.2.0", false, false)]
        [InlineData("not-a-version", "1.0.0", false, false)]
        [InlineData("9.0.0", "1.0.0", true, false)]
        public void TheMinimumVersionDecidesWhetherTheAppGoesOn(string minVersion, string appVersion, bool offline, bool update)
        {
            using (var s = new AppSession(start: false))
            {
                Api.SetSettings("{\"AppMinVersion\": {\"Linux\": \"" + minVersion + "\"}}");
                Environment.SetEnvironmentVariable("STANDIN_OFFLINE", offline ? "1" : null);
                var before = Phone.Alerts.Count;
                // Quitting and clearing App's static state lets the start below build a new app.
                ResetApp();
                // AppVersion is set after CreateApp returns, so this value replaces any version
                // set during creation.
                Phone.Start(() =>
                {
                    var app = Linux.Program.CreateApp();
                    GlobalAppVariables.AppVersion = appVersion;
                    return app;
                });
                // Waits for any of the three outcomes: the login page, the profile page or the
                // update alert.
                Assert.True(Phone.WaitFor(() => Phone.CurrentPage is Views.LoginPage || Phone.CurrentPage is Views.ProfilePage || Phone.OpenAlert?.Message == UpdateMessage, TimeSpan.FromSeconds(15)));

                // Only alerts raised after this start are counted.
                Assert.Equal(update, Phone.Alerts.Skip(before).Any(a => a.Message == UpdateMessage));
                Assert.Equal(update, Phone.App.MainPage is Views.AppUpgradePage);
                // Nobody answers the alert here, so the app must still be running.
                Assert.False(Phone.HasQuit);
            }
        }

        [Fact]
        public void AModelMarkedSuccessfulIsValid()
        {
            var model = new StatusModel();
            model.SetSuccessfulStatus();
            Assert.True(model.IsValid);
        }

        [Fact]
        public void ARefusedTokenLeadsBackToTheLoginPage()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                var users = s.Resolve<IUserService>();
                // The token is overwritten by reflection with one the API refuses.
                users.GetType().GetProperty("Token").SetValue(users, "revoked");

                // No one can sign in again, so the login page stays.
                Microsoft.Identity.Client.StandInBrowserSession.Clear();
                Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", null);
                var answer = OnMain(() => s.Resolve<IVisitRequest>().GetVisits());

                Assert.Equal("-1003", answer.Error.ErrorCode);
                // With no account to sign in again, the app falls back to the login page and its
                // failure text.
                s.See("Failed to login. Please restart app");
                Assert.IsType<Views.LoginPage>(Phone.App.MainPage);
            }
        }

        [Fact]
        public void WithoutInternetRequestsAnswerNoInternet()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                Environment.SetEnvironmentVariable("STANDIN_OFFLINE", "1");
                // The message is looked up before the calls, and its English text is checked as
                // well.
                var noInternet = "ErrorNoInternetMsg".ProvideValue();

                var visits = OnMain(() => s.Resolve<IVisitRequest>().GetVisits());
                var status = OnMain(() => s.Resolve<IProfileRequest>().StartUpdateRequestAsync(s.Resolve<IUserService>().GetProfileModel()));
                var login = OnMain(() => s.Resolve<ILoginRequest>().StartRequestAsync(s.Resolve<IUserService>().Token));

                Assert.Equal("There is no internet connection. Please try again later.", noInternet);
                // All three request kinds answer with the same no-internet message.
                Assert.Equal(new[] { noInternet, noInternet, noInternet }, new[] { visits.Error.ErrorMessage, status.Error.ErrorMessage, login.Error.ErrorMessage });
            }
        }

        #endregion

        #region Helpers

        /// <summary>Waits until the new user's profile page has loaded.</summary>
        private static void SeeProfilePage(AppSession s)
        {
            s.See(s.Account);
            // Loading counts as done when the page's view model is no longer busy, polled for up
            // to fifteen seconds.
            Assert.True(Phone.WaitFor(() => Phone.CurrentPage is Views.ProfilePage page && !((ViewModels.ProfilePageViewModel)page.BindingContext).IsBusy, TimeSpan.FromSeconds(15)));
        }

        /// <summary>Fills the signed-in user's profile on the API and on the device, as the profile page would.</summary>
        private static void FillProfile(AppSession s)
        {
            var users = s.Resolve<IUserService>();
            var profile = users.GetProfileModel();
            profile.JobTitle = "Site lead";
            profile.CountryRegistrationId = "1";
            profile.CountryVisitIds = "1";
            profile.RegionId = "EUR";
            profile.LineOfBusinessId = "1";
            profile.ManagerEmail = "manager@pelsara.com";
            // The profile goes to the API first and must come back valid. The cast on the next
            // line then saves it on the device through the concrete UserService.
            Assert.True(OnMain(() => s.Resolve<IProfileRequest>().StartUpdateRequestAsync(profile)).IsValid);
            ((Services.UserService)users).SaveProfile(profile);
        }

        /// <summary>
        /// Invokes the call on the main thread and blocks for its result. A faulted task throws its
        /// exception here.
        /// </summary>
        private static T OnMain<T>(Func<System.Threading.Tasks.Task<T>> call) => Phone.Main.Invoke(call).GetAwaiter().GetResult();

        /// <summary>As AppSession.Start, for a start that changes what the head set.</summary>
        private static void ResetApp()
        {
            // An app that has already quit is not quit again.
            if (Phone.App != null && !Phone.HasQuit) Phone.Quit();
            // GetField returns null if either name changes, and SetValue then throws.
            foreach (var name in new[] { "container", "currentMasterPage" })
            {
                typeof(App).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        #endregion
    }
}
