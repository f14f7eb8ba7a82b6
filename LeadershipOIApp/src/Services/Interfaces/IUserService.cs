/*
 * User session contract: user name, token and profile, login state, login and login refresh,
 * logout, and a token refresh that returns a string. The login, login refresh and token refresh
 * calls take a caller string.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.Services.Interfaces
{
    public interface IUserService
    {
        string UserName { get; }

        string Token { get; }

        ProfileModel GetProfileModel();

        bool IsLoggedIn { get; }

        Task<bool> LoginAsync(string caller);

        Task<bool> LoginRefreshAsync(string caller);

        Task<bool> LogoutAsync();

        Task<string> RefreshTokenIfNeeded(string caller);
    }
}
