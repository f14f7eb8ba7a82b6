/*
 * Fetches the site types model for a version string asynchronously.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ISiteTypesRequest
    {
        Task<SiteTypesModel> StartRequestAsync(string version);
    }
}
