/*
 * Keeps the signed-in user name in SecureStorage under "UserName". Being logged in means that the
 * stored value is non-blank. Reading the name blocks until the asynchronous lookup completes.
 */
using Xamarin.Essentials;

namespace LeadershipOIApp.Services
{
    public class CredentialsService : ICredentialsService
    {
        public bool IsLoggedIn => !string.IsNullOrWhiteSpace(UserName);

        public string UserName => SecureStorage.GetAsync("UserName").Result;
        
        public void SaveCredentials(string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                SecureStorage.SetAsync("UserName", userName);
            }
        }
        public void DeleteCredentials()
        {
            SecureStorage.Remove("UserName");
        }
    }
}
