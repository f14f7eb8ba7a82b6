/*
 * Serves the country list from an in-memory cache backed by the local database, and on each load
 * asks the countries request whether the server has a newer version. GetCountriesAsync is the
 * entry point: overlapping callers share one in-flight load. The core load fills the cache field,
 * and later calls reuse it until ClearCache resets it. A version row named after CountryModel
 * records which server version the stored countries came from.
 */
namespace LeadershipOIApp.Repositories
{
    using LeadershipOIApp.Data;
    using LeadershipOIApp.Repositories.Interfaces;
    using LeadershipOIApp.WebServices.Requests.Interfaces;
    using Microsoft.EntityFrameworkCore;
        using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Countries repository.
    /// </summary>
    public class CountriesRepository : ICountriesRepository
    {
        private readonly ICountriesRequest countriesRequest;

        /// <summary>
        /// Cached list. When it is null, the next load reads the database and contacts the server
        /// again.
        /// </summary>
        private List<CountryModel> countries;
        private Task<List<CountryModel>> getCountriesTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="CountriesRepository"/> class.
        /// </summary>
        /// <param name="countriesRequest">The countries request.</param>
        public CountriesRepository(ICountriesRequest countriesRequest)
        {
            this.countriesRequest = countriesRequest;
        }

        /// <summary>
        /// Gets the countries asynchronous.
        /// </summary>
        /// <returns>Countries list.</returns>
        public async Task<List<CountryModel>> GetCountriesAsync()
        {
            if (getCountriesTask == null)
            {
                this.getCountriesTask = GetCountriesAsyncCore();
                var result = await this.getCountriesTask;
                // Clearing the task lets the next call start a fresh core load, which returns the
                // cached list directly while it is set.
                this.getCountriesTask = null;

                return result;
            }
            else
            {
                return await this.getCountriesTask;
            }
        }

        public async Task<CountryModel> GetCountryByIdAsync(string id)
        {
            var countries = await GetCountriesAsync();
            if (countries != null)
            {
                // Matches the id against each country's ISO2 code and returns null when none
                // matches.
                return countries.Where(c => c.ISO2 == id).FirstOrDefault();
            }
            return null;
        }

        private async Task<List<CountryModel>> GetCountriesAsyncCore()
        {
            if (this.countries == null)
            {
                using (var db = new MobileDbContext())
                {
                    var localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == nameof(CountryModel));
                    // Local rows are cached before the request, so they stay in use when the
                    // server returns a null version or the same version as the stored one.
                    this.countries = db.Countries.AsNoTracking().ToList();
                    var serverEntity = await countriesRequest.StartRequestAsync(localEntity?.Version);
                    // The local rows are replaced only when the version differs. With no stored
                    // version row, as on a first run, one is added and no existing rows are
                    // removed before the server's countries are added.
                    if (serverEntity.Version != null && serverEntity.Version != localEntity?.Version)
                    {
                        if (localEntity == null)
                        {
                            db.Add(new EntityVersion() { Name = nameof(CountryModel), Version = serverEntity.Version} );
                        }
                        else
                        {
                            localEntity.Version = serverEntity.Version;
                            db.RemoveRange(countries);
                            db.SaveChanges();
                        }
                        db.AddRange(serverEntity.Countries);
                        this.countries = serverEntity.Countries;
                        db.SaveChanges();
                    }
                }
            }

            // Returns an empty list if the server's list was null.
            return this.countries ?? new List<CountryModel>();
        }

        /// <summary>
        /// Removes all countries from the cache.
        /// </summary>
        public void ClearCache()
        {
            this.countries = null;
        }
    }
}
