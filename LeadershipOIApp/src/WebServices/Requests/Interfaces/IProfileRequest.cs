/*
 * Sends a profile update asynchronously and returns a StatusModel.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface IProfileRequest
    {
        Task<StatusModel> StartUpdateRequestAsync(ProfileModel profile);
    }
}
