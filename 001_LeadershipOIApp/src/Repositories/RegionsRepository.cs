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

                    RegionsModel regionModel = await regionsRequest.StartRequestAsync(localEntity?.Version);

                    if (regionModel.Version != null)
                    {
                        if (regionModel.Version != localEntity?.Version)
                        {
                            if (localEntity == null)
                            {
                                var entityVersion = new EntityVersion()
                                {
                                    Name = "RegionModel",
                                    Version = regionModel.Version
                                };
                                db.Add(entityVersion);
                            }
                            else
                            {
                                localEntity.Version = regionModel.Version;
                                db.RemoveRange(regions);
                                db.SaveChanges();
                            }
                            
                            db.AddRange(regionModel.Regions);

                            regions = regionModel.Regions;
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
            return regionList.FirstOrDefault(r => r.RegionId == id);
        }

        public void ClearCache()
        {
            regions = null;
        }
    }
}
