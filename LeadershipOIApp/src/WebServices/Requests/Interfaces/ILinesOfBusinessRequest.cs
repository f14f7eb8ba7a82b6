/*
 * Fetches the lines of business for a version string asynchronously.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface ILinesOfBusinessRequest
    {
        Task<LinesOfBusinessModel> StartRequestAsync(string version);
    }
}
