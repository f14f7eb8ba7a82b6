// Stand-in for the Microsoft.Identity.Client (MSAL.NET) package: only what the app's
// AzureAdAuthenticationService calls. No identity provider is reached and nothing is signed:
// the interactive sign-in signs in the account named by STANDIN_ACCOUNT (cancelled when unset),
// tokens are unsigned JWTs living STANDIN_TOKEN_LIFETIME seconds (default 3600), and the signed-in
// account is kept in <app data folder>/msal_accounts.json for silent sign-in until RemoveAsync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public enum LogLevel
    {
        Always = -1,
        Error = 0,
        Warning = 1,
        Info = 2,
        Verbose = 3
    }

    public enum AzureCloudInstance
    {
        None,
        AzurePublic,
        AzureChina,
        AzureGermany,
        AzureUsGovernment
    }

    public delegate void LogCallback(LogLevel level, string message, bool containsPii);

    public interface IAccount
    {
        string Username { get; }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);

        Task RemoveAsync(IAccount account);
    }

    public class PublicClientApplicationBuilder
    {
        private readonly string clientId;
        private LogCallback logCallback;
        private LogLevel logLevel = LogLevel.Info;

        private PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder(clientId);

        /// <summary>
        /// Both arguments are ignored in this stub and the builder comes back unchanged, so no
        /// authority is set. In MSAL this call sets the cloud instance and tenant that tokens are
        /// requested from.
        /// </summary>
        public PublicClientApplicationBuilder WithAuthority(AzureCloudInstance azureCloudInstance, string tenant, bool validateAuthority = true) => this;

        /// <summary>
        /// In this stub enablePiiLogging is ignored, and Log passes every message with containsPii
        /// false. In MSAL the flag decides whether messages that carry personal data reach the
        /// callback.
        /// </summary>
        public PublicClientApplicationBuilder WithLogging(LogCallback loggingCallback, LogLevel logLevel = LogLevel.Info, bool enablePiiLogging = false)
        {
            this.logCallback = loggingCallback;
            this.logLevel = logLevel;
            return this;
        }

        public IPublicClientApplication Build() => new StandInClientApplication(this.clientId, this.logCallback, this.logLevel);
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, DateTimeOffset expiresOn, IAccount account)
        {
            this.AccessToken = accessToken;
            this.ExpiresOn = expiresOn;
            this.Account = account;
        }

        public string AccessToken { get; }

        public DateTimeOffset ExpiresOn { get; }

        public IAccount Account { get; }
    }

    public class AcquireTokenSilentParameterBuilder
    {
        private readonly Func<Task<AuthenticationResult>> execute;

        internal AcquireTokenSilentParameterBuilder(Func<Task<AuthenticationResult>> execute)
        {
            this.execute = execute;
        }

        public Task<AuthenticationResult> ExecuteAsync() => this.execute();
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        private readonly Func<Task<AuthenticationResult>> execute;

        internal AcquireTokenInteractiveParameterBuilder(Func<Task<AuthenticationResult>> execute)
        {
            this.execute = execute;
        }

        // There is no window to parent here: the value is accepted and not used.
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;

        public Task<AuthenticationResult> ExecuteAsync() => this.execute();
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage)
        {
            this.ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    // Clears the stand-in's "browser session": the kept account is forgotten, so the next
    // sign-in has to be interactive. The platform head's IBrowserCookiesService calls it.
    public static class StandInBrowserSession
    {
        public static void Clear() => AccountStore.Save(new List<string>());
    }

    internal class StandInAccount : IAccount
    {
        public StandInAccount(string username)
        {
            this.Username = username;
        }

        public string Username { get; }
    }

    // The kept accounts: a JSON array of user names in the app's data folder.
    internal static class AccountStore
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "msal_accounts.json");

        public static List<string> Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)) ?? new List<string>() : new List<string>();
        }

        public static void Save(List<string> usernames)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(usernames));
        }
    }

    internal class StandInClientApplication : IPublicClientApplication
    {
        private readonly string clientId;
        private readonly LogCallback logCallback;
        private readonly LogLevel logLevel;

        public StandInClientApplication(string clientId, LogCallback logCallback, LogLevel logLevel)
        {
            this.clientId = clientId;
            this.logCallback = logCallback;
            this.logLevel = logLevel;
        }

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            IEnumerable<IAccount> accounts = AccountStore.Load().Select(u => new StandInAccount(u)).ToList();
            return Task.FromResult(accounts);
        }

        /// <summary>
        /// In this stub the scopes are ignored and the token carries no scope claim, while MSAL
        /// requests the token for the given scopes. The silent call succeeds here for any account
        /// whose user name is in the kept list, compared without regard to case. No cached token or
        /// refresh is involved.
        /// </summary>
        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            return new AcquireTokenSilentParameterBuilder(() =>
            {
                if (account == null || !AccountStore.Load().Contains(account.Username, StringComparer.OrdinalIgnoreCase))
                {
                    this.Log(LogLevel.Info, "Silent token: no kept account");
                    throw new MsalUiRequiredException("user_null", "No account or login hint was passed to the AcquireTokenSilent call.");
                }

                this.Log(LogLevel.Info, "Silent token for a kept account");
                return Task.FromResult(Issue(account.Username));
            });
        }

        /// <summary>
        /// In this stub the scopes are ignored here too, while MSAL requests the token for them.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
        {
            return new AcquireTokenInteractiveParameterBuilder(() =>
            {
                var username = Environment.GetEnvironmentVariable("STANDIN_ACCOUNT");
                if (string.IsNullOrWhiteSpace(username))
                {
                    this.Log(LogLevel.Info, "Interactive sign-in cancelled (STANDIN_ACCOUNT is not set)");
                    throw new MsalClientException("authentication_canceled", "User canceled authentication.");
                }

                username = username.Trim();
                var accounts = AccountStore.Load();
                accounts.RemoveAll(u => string.Equals(u, username, StringComparison.OrdinalIgnoreCase));
                accounts.Insert(0, username);
                AccountStore.Save(accounts);

                this.Log(LogLevel.Info, "Interactive sign-in of a new account");
                return Task.FromResult(Issue(username));
            });
        }

        public Task RemoveAsync(IAccount account)
        {
            var accounts = AccountStore.Load();
            accounts.RemoveAll(u => string.Equals(u, account?.Username, StringComparison.OrdinalIgnoreCase));
            AccountStore.Save(accounts);
            this.Log(LogLevel.Info, "Account removed");
            return Task.CompletedTask;
        }

        private void Log(LogLevel level, string message)
        {
            if (this.logCallback != null && level <= this.logLevel)
            {
                this.logCallback(level, "MSAL stand-in (" + this.clientId + "): " + message, false);
            }
        }

        // An unsigned JWT: {"alg":"none","typ":"JWT"} . payload . (empty signature)
        private static AuthenticationResult Issue(string username)
        {
            int lifetime;
            if (!int.TryParse(Environment.GetEnvironmentVariable("STANDIN_TOKEN_LIFETIME"), NumberStyles.Integer, CultureInfo.InvariantCulture, out lifetime))
            {
                lifetime = 3600;
            }

            var now = DateTimeOffset.UtcNow;
            var expiresOn = now.AddSeconds(lifetime);
            var payload = new Dictionary<string, object>
            {
                { "preferred_username", username },
                { "name", DisplayName(username) },
                { "oid", new Guid(MD5.HashData(Encoding.UTF8.GetBytes(username.ToLowerInvariant()))).ToString() },
                { "iat", now.ToUnixTimeSeconds() },
                { "exp", expiresOn.ToUnixTimeSeconds() }
            };

            var token = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonSerializer.Serialize(payload)) + ".";
            return new AuthenticationResult(token, expiresOn, new StandInAccount(username));
        }

        // "jane.doe@pelsara.com" -> "Jane Doe"
        private static string DisplayName(string username)
        {
            var local = username.Split('@')[0];
            var parts = local.Split(new[] { '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", parts.Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
