/*
 * Fetches the languages for a version string, and updates the user's profile language by code,
 * returning a StatusModel.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ILanguagesRequest
    {
        Task<LanguagesModel> StartRequestAsync(string version);

        Task<StatusModel> UpdateUserProfileLanguage(string languageCode);
    }
}
