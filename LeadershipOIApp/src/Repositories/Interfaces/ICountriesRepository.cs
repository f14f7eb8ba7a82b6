/*
 * Asynchronous country list and lookup by string id, plus ClearCache to drop the countries held
 * locally.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface ICountriesRepository
    {
        Task<List<CountryModel>> GetCountriesAsync();

        Task<CountryModel> GetCountryByIdAsync(string id);

        void ClearCache();
    }
}
