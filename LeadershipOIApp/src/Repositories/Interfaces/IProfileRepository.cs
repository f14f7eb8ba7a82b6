/*
 * Profile contract: push an update and report success, save a ProfileModel synchronously, and add
 * a country of visit asynchronously.
 */
using System.Threading.Tasks;
using LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface IProfileRepository
    {
        Task<bool> UpdateProfileAsync();

        void SaveProfile(ProfileModel profile);

        Task AddCountryOfVisitAsync(CountryModel country);
    }
}
