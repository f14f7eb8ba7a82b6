/*
 * Async load and save of a ProfileModel; the save reports success as a bool.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.DataServices.Interfaces
{
    public interface IProfileDataService
    {
        Task<ProfileModel> Load();

        Task<bool> SaveAsync(ProfileModel profile);
    }
}
