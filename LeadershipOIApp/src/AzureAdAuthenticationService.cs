/*
 * Signs the user in and out against Azure AD through MSAL, keeping the access token and its expiry
 * for other code to read. SignIn builds a public client application, tries a silent token request
 * for the first cached account, and falls back to an interactive prompt on App.ParentWindow only
 * when MSAL says user interaction is required. A SignIn call made while another is still running
 * returns false, and a finally block clears that guard on every exit. SignOut removes each cached
 * account, then clears browser cookies.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;

namespace LeadershipOIApp
{
    public class AzureAdAuthenticationService : IAzureAdAuthenticationService
    {
        private readonly IBrowserCookiesService browserCookiesService;

        private ILogger logger;
        /// <summary>
        /// Set for the duration of SignIn so an overlapping call returns false instead of starting
        /// a second token request.
        /// </summary>
        private bool inProgress;

        /// <summary>
        /// Client settings are read from the shared PELSARAWebServices instance when this service
        /// is constructed.
        /// </summary>
        private string ClientId = PELSARAWebServices.Instance.AzureAdClientId;
        private string Authority = PELSARAWebServices.Instance.AzureAdAuthority;
        private string[] scopes = PELSARAWebServices.Instance.AzureAdScopes;

        public AzureAdAuthenticationService(IBrowserCookiesService browserCookiesService, ILogger logger)
        {
            this.browserCookiesService = browserCookiesService;
            this.logger = logger;
        }

        /// <summary>
        /// Token and ExpiresOn change only after a successful SignIn; a failed attempt returns
        /// false before reaching them and leaves their previous values.
        /// </summary>
        public string Token { get; internal set; }
        public DateTimeOffset ExpiresOn { get; private set; }

        public async Task<bool> SignIn()
        {
            if (inProgress)
            {
                logger.Log("AAD.SignIn called while another SignIn is in progress");
                return false;
            }

            inProgress = true;

            logger.Log("AAD.SignIn called");
            try
            {
                logger.Log("Creating PublicClientApplication using Client Id '" + ClientId + "' and Authority '" + Authority + "'...");
                var app = PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, Authority, true)
                .WithLogging(Log, LogLevel.Info, true)
                .Build();

                logger.Log("Calling IPublicClientApplication.TokenCache.ReadItems()...");
                // With no cached account, firstAccount is null and the silent call is expected to
                // fail with MsalUiRequiredException, which leads to the interactive path.
                var accounts = await app.GetAccountsAsync();
                AuthenticationResult result = null;

                try
                {
                    var firstAccount = accounts.FirstOrDefault();
                    logger.Log($"Calling IPublicClientApplication.AcquireTokenSilent(scopes='{this.scopes}', firstAccount?.UserName='{firstAccount?.Username}')...");
                    result = await app.AcquireTokenSilent(this.scopes, firstAccount).ExecuteAsync();
                }
                catch (MsalUiRequiredException ex)
                {
                    logger.Log("MsalUiRequired: " + ex.Message);

                    try
                    {
                        logger.Log($"Getting Token by calling IPublicClientApplication.AcquireTokenInteractive(scopes='{this.scopes}')");
                        result = await app.AcquireTokenInteractive(this.scopes).WithParentActivityOrWindow(App.ParentWindow).ExecuteAsync();
                    }
                    catch (Exception ex2)
                    {
                        logger.Log("IPublicClientApplication.AcquireTokenInteractive failed", ex2);
                        return false;
                    }
                }
                catch (Exception ex3)
                {
                    logger.Log("SignIn Error ", ex3);
                    return false;
                }

                this.Token = result.AccessToken;
                this.ExpiresOn = result.ExpiresOn;

                logger.Log($"Signed In Using AD: ExpiresOn='{this.ExpiresOn}' ");
                return true;
            }
            finally
            {
                inProgress = false;
                logger.Log("AAD.SignIn finished.");
            }
        }

        /// <summary>
        /// Callback passed to WithLogging: Error-level messages are wrapped in an Exception for the
        /// app logger, other levels are logged as plain text, and containsPii is not used.
        /// </summary>
        void Log(Microsoft.Identity.Client.LogLevel level, string message, bool containsPii = false)
        {
            if (level == Microsoft.Identity.Client.LogLevel.Error)
            {
                logger.Log("MSAL Error", new Exception(message));
            }
            else
            {
                logger.Log(message);
            }
        }

        public async Task SignOut()
        {
            logger.Log("AAD.SignOut called");

            var app = PublicClientApplicationBuilder.Create(ClientId)
                .WithLogging(Log, LogLevel.Info, true)
                .Build();

            logger.Log("Calling IPublicClientApplication.TokenCache.ReadItems()...");
            var accounts = await app.GetAccountsAsync();

            // Removing every cached account means a later SignIn finds no account for the silent
            // request.
            foreach (var account in accounts)
            {
                await app.RemoveAsync(account);
            }

            await this.browserCookiesService.ClearCookiesAsync();
        }
    }
}
