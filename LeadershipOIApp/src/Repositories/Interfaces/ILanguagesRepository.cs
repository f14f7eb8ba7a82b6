/*
 * Lists the available languages and records the user's chosen language code, both asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface ILanguagesRepository
    {
        Task<List<LanguageModel>> GetLanguagesAsync();

        Task SetUserLanguage(string languageCode);
    }
}
