using System.Threading.Tasks;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// Clears the sign-in browser session, so the next interactive sign-in starts afresh.
    /// </summary>
    public class BrowserCookiesService : IBrowserCookiesService
    {
        public Task ClearCookiesAsync()
        {
            Microsoft.Identity.Client.StandInBrowserSession.Clear();
            return Task.CompletedTask;
        }
    }
}
