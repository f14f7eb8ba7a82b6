/*
 * Site types are fetched asynchronously and looked up by an integer id rather than a string, with
 * ClearCache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface ISiteTypesRepository
    {
        Task<List<SiteType>> GetSiteTypesAsync();

        Task<SiteType> GetSiteTypeByIdAsync(int id);

        void ClearCache();
    }
}
