/*
 * Saves or deletes a user name, and reports the login state and the stored name.
 */
namespace LeadershipOIApp
{
    public interface ICredentialsService
    {
        bool IsLoggedIn { get; }

        string UserName { get; }

        void SaveCredentials(string userName);

        void DeleteCredentials();
    }
}
