/*
 * Fetches the localized strings for a version string asynchronously.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ILocalizedStringsRequest
    {
        Task<LocalizedStringsModel> StartRequestAsync(string version);
    }
}
