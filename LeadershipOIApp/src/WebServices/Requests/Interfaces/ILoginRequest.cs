/*
 * Exchanges a token for the user's ProfileModel asynchronously.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ILoginRequest
    {
        Task<ProfileModel> StartRequestAsync(string token);
    }
}
