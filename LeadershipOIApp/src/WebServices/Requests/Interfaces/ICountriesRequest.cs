/*
 * Fetches the countries model for a version string asynchronously.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ICountriesRequest
    {
        Task<CountriesModel> StartRequestAsync(string version);
    }
}
