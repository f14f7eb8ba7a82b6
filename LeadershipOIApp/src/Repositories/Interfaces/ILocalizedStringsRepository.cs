/*
 * Fetches the localized strings for a preferred locale asynchronously, and translates one key for
 * a locale synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface ILocalizedStringsRepository
    {
        Task<List<L10NStringModel>> GetLocalizedStringsAsync(string userPreferredLocale);

        string GetTranslation(string key, string locale);
    }
}
