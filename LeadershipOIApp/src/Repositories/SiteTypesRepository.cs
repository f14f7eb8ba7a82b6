/*
 * Supplies site types, which are stored in the database as SiteTypeWrapper rows and converted to
 * and from SiteType at the edge. GetSiteTypesAsync lets overlapping callers share one in-flight
 * load. The private core reads the stored "SiteType" version and the wrapped rows, converts them
 * into the cache, then queries the server with that version. When the server returns a non-null
 * version that differs, the core updates or creates the version row, deletes the old wrappers and
 * stores wrappers built from the server list. It then caches that server list directly.
 */
using LeadershipOIApp.Data;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Microsoft.EntityFrameworkCore;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories
{
    public class SiteTypesRepository : ISiteTypesRepository
    {
        private readonly ISiteTypesRequest siteTypesRequest;
        private List<SiteType> siteTypes;
        /// <summary>
        /// The load that is running now, shared by callers that overlap. It is null when no load is
        /// running.
        /// </summary>
        Task<List<SiteType>> getSiteTypesTask = null;

        public SiteTypesRepository(ISiteTypesRequest siteTypesRequest)
        {
            this.siteTypesRequest = siteTypesRequest;
        }

        public async Task<List<SiteType>> GetSiteTypesAsync()
        {
            if (getSiteTypesTask == null)
            {
                getSiteTypesTask = GetSiteTypesAsyncCore();
                var siteTypes = await getSiteTypesTask;
                // Clearing the task lets a later call run the core again, and that call returns
                // the cached field without I/O.
                getSiteTypesTask = null;
                return siteTypes;
            }

            return await getSiteTypesTask;
        }

        public async Task<SiteType> GetSiteTypeByIdAsync(int id)
        {
            var siteTypes = await GetSiteTypesAsync();
            return siteTypes?.Where(s => s.Id == id).FirstOrDefault();
        }

        private async Task<List<SiteType>> GetSiteTypesAsyncCore()
        {
            if (siteTypes == null)
            {
                using (MobileDbContext db = new MobileDbContext())
                {
                    EntityVersion localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == "SiteType");

                    List<SiteTypeWrapper> siteTypeWrappers = db.SiteTypes.AsNoTracking().ToList();
                    // Rows are converted on load, so callers never see the wrapper type.
                    siteTypes = siteTypeWrappers.Select(s => s.GetSiteType()).ToList();

                    var serverModel = await siteTypesRequest.StartRequestAsync(localEntity?.Version);

                    if (serverModel.Version != null)
                    {
                        if (serverModel.Version != localEntity?.Version)
                        {
                            if (localEntity == null)
                            {
                                var entityVersion = new EntityVersion() { Name = "SiteType", Version = serverModel.Version };
                                db.Add(entityVersion);
                            }
                            else
                            {                                
                                localEntity.Version = serverModel.Version;

                                // The wrapper rows read above are deleted, not the converted list,
                                // because the wrappers are what is stored.
                                db.RemoveRange(siteTypeWrappers);
                                db.SaveChanges();
                            }

                            // Wrappers are built from the server list so they can be saved. The
                            // cache keeps the unwrapped list.
                            siteTypeWrappers = serverModel.SiteTypes.Select(s => SiteTypeWrapper.FromSiteType(s)).ToList();
                            db.AddRange(siteTypeWrappers);

                            siteTypes = serverModel.SiteTypes;
                            db.SaveChanges();
                        }
                    }
                }
            }

            // Never returns null, which leaves GetSiteTypeByIdAsync's null check unused in
            // practice.
            return siteTypes ?? new List<SiteType>();
        }

        public void ClearCache()
        {
            siteTypes = null;
        }
    }
}
