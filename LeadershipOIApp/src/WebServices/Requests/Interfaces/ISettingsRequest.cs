/*
 * Fetches the user's setting values as a list, and the minimum app version as a string.
 */
using LeadershipOIApp.WebServices.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ISettingsRequest
    {
        Task<List<SettingUserValueModel>> GetUserSettingsAsync();

        Task<string> GetAppMinVersionAsync();
    }
}
