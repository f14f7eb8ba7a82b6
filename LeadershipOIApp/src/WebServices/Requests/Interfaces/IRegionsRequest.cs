/*
 * Fetches the regions model for a version string asynchronously.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface IRegionsRequest
    {
        Task<RegionsModel> StartRequestAsync(string version);
    }
}
