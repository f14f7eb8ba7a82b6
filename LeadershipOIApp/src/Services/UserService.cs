/*
 * Manages sign-in state. An Azure AD sign-in supplies a token, and the login request exchanges
 * that token for the user's profile. The user name is persisted through the credentials service,
 * and the profile is kept as a single row in the local database. The token and its expiry are held
 * only in memory, so RefreshTokenIfNeeded triggers a new sign-in when no token is held or the
 * service's expiry has passed. Overlapping refreshes share one LoginAsync task.
 */
namespace LeadershipOIApp.Services
{
    using System.Linq;

    using LeadershipOIApp.Core;
    using LeadershipOIApp.Data;
    using LeadershipOIApp.Services.Interfaces;
    using LeadershipOIApp.WebServices.Requests.Interfaces;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// User Service.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IAzureAdAuthenticationService azureAdAuthenticationService;
        private readonly ICredentialsService credentialsService;
        private readonly ILoginRequest loginRequest;
        private readonly ILogger logger;
        /// <summary>
        /// Sign-in currently in progress for LoginRefreshAsync. It is non-null only while the first
        /// caller awaits it.
        /// </summary>
        private Task<bool> refreshTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserService" /> class.
        /// </summary>
        /// <param name="azureAdAuthenticationService">azure ad authentication service</param>
        /// <param name="credentialsService">The credentials service.</param>
        /// <param name="loginRequest">The login request.</param>
        public UserService(IAzureAdAuthenticationService azureAdAuthenticationService, ICredentialsService credentialsService, ILoginRequest loginRequest, ILogger logger)
        {
            this.azureAdAuthenticationService = azureAdAuthenticationService;
            this.credentialsService = credentialsService;
            this.loginRequest = loginRequest;
            this.logger = logger;
            // Restores the stored user name at construction. The token stays null until a sign-in
            // happens.
            if (this.credentialsService.IsLoggedIn)
            {
                this.UserName = this.credentialsService.UserName;
            }
        }

        public string UserName { get; private set; }

        public string Token { get; private set; }

        public DateTimeOffset TokenExpiresOn { get; private set; }

        public ProfileModel GetProfileModel() {
            using (var db = new MobileDbContext())
            {
                // SingleOrDefault returns null when no profile is stored and throws if more than
                // one row exists.
                return db.UserProfiles.AsQueryable().SingleOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is logged in or not.
        /// </summary>
        public bool IsLoggedIn => this.credentialsService.IsLoggedIn;

        public async Task<bool> LoginAsync(string caller = "unknown")
        {
            logger.Log("LoginAsync called by " + caller);
            try
            {
                if (await azureAdAuthenticationService.SignIn())
                {
                    // The profile request is authenticated with the token obtained from the
                    // sign-in just completed.
                    ProfileModel profileData = await loginRequest.StartRequestAsync(azureAdAuthenticationService.Token);

                    this.UserName = profileData.Login;
                    logger.SetUserName(this.UserName);

                    this.Token = azureAdAuthenticationService.Token;
                    this.TokenExpiresOn = azureAdAuthenticationService.ExpiresOn;

                    this.credentialsService.SaveCredentials(this.UserName);
                    // The user name and profile are persisted only after the profile request
                    // succeeds. If any step throws, the exception is logged and the method returns
                    // false.
                    SaveProfile(profileData);

                    return true;
                }
            }catch(Exception e)
            {
                logger.Log("Error when signing in using AD", e);
            }

            logger.Log("Failed to sign in using AD");
            return false;
        }

        public void SaveProfile(ProfileModel profile) {
            using (var db = new MobileDbContext())
            {
                var existing = db.UserProfiles.AsQueryable().SingleOrDefault();
                if (existing == null)
                {
                    db.Add(profile);
                }
                else
                {
                    // Copies the new values onto the tracked row, so at most one profile row is
                    // kept.
                    db.Entry(existing).CurrentValues.SetValues(profile);
                }
                db.SaveChanges();
            }
        }

        public async Task<bool> LoginRefreshAsync(string caller)
        {
            if (this.refreshTask == null)
            {
                // Concurrent callers await this same task instead of signing in again. Clearing it
                // afterwards lets a later expiry start a new sign-in.
                this.refreshTask = LoginAsync($"{caller} -> UserService.LoginRefreshAsync");
                var result = await this.refreshTask;
                this.refreshTask = null;

                return result;
            }
            else
            {
                return await this.refreshTask;
            }
        }
        public async Task<bool> LogoutAsync()
        {
            // Nothing is done, and false is returned, when no user name is stored.
            if (IsLoggedIn)
            {
                await azureAdAuthenticationService.SignOut();
                this.credentialsService.DeleteCredentials();
                this.Token = null;
                this.UserName = null;
                using (var db = new MobileDbContext())
                {
                    var existingProfile = db.UserProfiles.AsQueryable().SingleOrDefault();
                    if (existingProfile != null)
                    {
                        db.UserProfiles.Remove(existingProfile);
                    }
                    // Saves even when no profile row existed.
                    db.SaveChanges();
                    logger.SetUserName("<logged-out>");
                    return true;
                }
            }
            return false;
        }

        public async Task<string> RefreshTokenIfNeeded(string caller)
        {
            if (Token == null || TokenExpired())
            {
                // Returns the token afterwards either way. If the sign-in fails, this is still the
                // old value, which may be null.
                await LoginRefreshAsync($"{caller} -> UserService.RefreshTokenIfNeeded");
            }

            return Token;
        }

        private bool TokenExpired()
        {
            // Reads the sign-in service's expiry, not the TokenExpiresOn property. The token
            // counts as expired once the current UTC time reaches it: for an expiry of 10:00 UTC,
            // the token is still valid at 09:59 and expired at 10:00.
            var expiresOnUtc = azureAdAuthenticationService.ExpiresOn.ToUniversalTime();
            if (DateTimeOffset.Compare(DateTimeOffset.UtcNow, expiresOnUtc) < 0)
            {
                return false;
            }

            return true;
        }
    }
}
