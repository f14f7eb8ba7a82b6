/*
 * Asynchronous region list and lookup by string id, with ClearCache to drop the regions held;
 * mirrors the countries repository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface IRegionsRepository
    {
        Task<List<RegionModel>> GetRegionsAsync();

        Task<RegionModel> GetRegionByIdAsync(string id);

        void ClearCache();
    }
}
