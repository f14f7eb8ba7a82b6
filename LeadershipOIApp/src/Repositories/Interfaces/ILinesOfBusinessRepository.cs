/*
 * Same shape as the countries repository, for lines of business: fetch all, look one up by string
 * id, or clear the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface ILinesOfBusinessRepository
    {
        Task<List<LineOfBusinessModel>> GetLinesOfBusinessAsync();

        Task<LineOfBusinessModel> GetLineOfBusinessByIdAsync(string id);

        void ClearCache();
    }
}
