/*
 * Serves lines of business from an in-memory cache, which is filled on first use from the local
 * database and then brought in line with the server. GetLinesOfBusinessAsync lets callers that
 * arrive while a load is running share that one load. GetLinesOfBusinessAsyncCore does the actual
 * work: it reads the stored version and the local rows, then sends that version with the request.
 * When the server returns a non-null version that differs, the core replaces both the rows and the
 * version. ClearCache drops the list so the next call loads again.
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
    public class LinesOfBusinessRepository : ILinesOfBusinessRepository
    {
        private readonly ILinesOfBusinessRequest linesOfBusinessRequest;
        /// <summary>
        /// Cached list. Null means it has not been loaded yet or was cleared, and then the next
        /// core call goes to the database and the server.
        /// </summary>
        private List<LineOfBusinessModel> linesOfBusiness;
        /// <summary>
        /// The load that is running now, so callers that overlap await the same task instead of
        /// starting a second one. It is null when no load is running.
        /// </summary>
        Task<List<LineOfBusinessModel>> getLinesOfBusinessTask = null;

        public LinesOfBusinessRepository(ILinesOfBusinessRequest linesOfBusinessRequest)
        {
            this.linesOfBusinessRequest = linesOfBusinessRequest;
        }

        public async Task<List<LineOfBusinessModel>> GetLinesOfBusinessAsync()
        {
            if (getLinesOfBusinessTask == null)
            {
                getLinesOfBusinessTask = GetLinesOfBusinessAsyncCore();
                var lobList = await getLinesOfBusinessTask;
                // Resetting the task after it completes lets a later call run the core again. That
                // call returns the cached list without I/O unless ClearCache ran in between.
                getLinesOfBusinessTask = null;
                return lobList;
            }

            return await getLinesOfBusinessTask;
        }

        public async Task<LineOfBusinessModel> GetLineOfBusinessByIdAsync(string id)
        {
            var linesOfBusinessList = await GetLinesOfBusinessAsync();
            // Matches on Code and gives null when no entry has that code.
            return linesOfBusinessList?.Where(l => l.Code == id).FirstOrDefault();
        }

        public async Task<List<LineOfBusinessModel>> GetLinesOfBusinessAsyncCore()
        {
            if (linesOfBusiness == null)
            {
                using (MobileDbContext db = new MobileDbContext())
                {
                    // The version row for this model is null on the first run, so a null version
                    // is sent to the server.
                    EntityVersion localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == "LineOfBusinessModel");

                    linesOfBusiness = db.LinesOfBusiness.AsNoTracking().ToList();

                    LinesOfBusinessModel serverModel = await linesOfBusinessRequest.StartRequestAsync(localEntity?.Version);

                    // A null server version keeps the local rows just read as the cached result.
                    if (serverModel.Version != null)
                    {
                        if (serverModel.Version != localEntity?.Version)
                        {
                            if (localEntity == null)
                            {
                                var entityVersion = new EntityVersion() { Name = "LineOfBusinessModel", Version = serverModel.Version };
                                db.Add(entityVersion);
                            }
                            else
                            {
                                localEntity.Version = serverModel.Version;

                                // The old rows are deleted and saved before the server rows are
                                // added.
                                db.RemoveRange(linesOfBusiness);
                                db.SaveChanges();
                            }

                            db.AddRange(serverModel.LinesOfBusiness);

                            linesOfBusiness = serverModel.LinesOfBusiness;
                            db.SaveChanges();
                        }
                    }
                }
            }

            return linesOfBusiness ?? new List<LineOfBusinessModel>();
        }

        public void ClearCache()
        {
            linesOfBusiness = null;
        }
    }
}
