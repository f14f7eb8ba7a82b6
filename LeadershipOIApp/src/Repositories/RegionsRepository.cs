/*
 * Supplies regions from an in-memory cache, which is filled on first use from the local database
 * and then brought in line with the server. The stored "RegionModel" version is sent with the
 * request. When the server answers with a non-null version that differs, the version row is
 * created or updated, and the server's regions replace the local rows and the cache. No in-flight
 * task is shared, so calls that overlap before the cache is set each run their own load.
 */
using LeadershipOIApp.Data;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Microsoft.EntityFrameworkCore;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories
{
    public class RegionsRepository : IRegionsRepository
    {
        private readonly IRegionsRequest regionsRequest;
        /// <summary>
        /// Null until the first load and after ClearCache.
        /// </summary>
        private List<RegionModel> regions;

        public RegionsRepository(IRegionsRequest regionsRequest)
        {
            this.regionsRequest = regionsRequest;
        }

        public async Task<List<RegionModel>> GetRegionsAsync()
        {
            if (regions == null)
            {
                using (MobileDbContext db = new MobileDbContext())
                {
                    EntityVersion localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == "RegionModel");
                    regions = db.Regions.AsNoTracking().ToList();

                    // The cache already holds the local rows at this point, so a null or unchanged
                    // server version keeps them.
                    RegionsModel serverModel = await regionsRequest.StartRequestAsync(localEntity?.Version);

                    if (serverModel.Version != null)
                    {
                        if (serverModel.Version != localEntity?.Version)
                        {
                            if (localEntity == null)
                            {
                                var entityVersion = new EntityVersion()
                                {
                                    Name = "RegionModel",
                                    Version = serverModel.Version
                                };
                                db.Add(entityVersion);
                            }
                            else
                            {
                                localEntity.Version = serverModel.Version;
                                // The old rows are removed and saved before the server rows are
                                // added.
                                db.RemoveRange(regions);
                                db.SaveChanges();
                            }
                            
                            db.AddRange(serverModel.Regions);

                            regions = serverModel.Regions;
                            db.SaveChanges();
                        }
                    }
                }
            }

            return regions ?? new List<RegionModel>();
        }

        public async Task<RegionModel> GetRegionByIdAsync(string id)
        {
            var regionList = await GetRegionsAsync();
            // GetRegionsAsync returns an empty list rather than null, so an unknown id simply
            // yields null.
            return regionList.FirstOrDefault(r => r.RegionId == id);
        }

        public void ClearCache()
        {
            regions = null;
        }
    }
}
