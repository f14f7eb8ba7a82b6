/*
 * Serves the language list from an in-memory cache backed by the local database, and on each load
 * asks the languages request whether the server has a newer version. GetLanguagesAsync lets
 * overlapping callers share one in-flight load. The core load caches its result for the
 * repository's lifetime. A version row named after LanguageModel records the server version of the
 * stored rows.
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
    /// Languages repository.
    /// </summary>
    public class LanguagesRepository : ILanguagesRepository
    {
        private readonly ILanguagesRequest languagesRequest;

        /// <summary>
        /// Cached list. When it is null, the next core load reads the database and queries the
        /// server.
        /// </summary>
        private List<LanguageModel> languages;
        private Task<List<LanguageModel>> getLanguagesTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguagesRepository"/> class.
        /// </summary>
        /// <param name="languagesRequest">The languages request.</param>
        public LanguagesRepository(ILanguagesRequest languagesRequest)
        {
            this.languagesRequest = languagesRequest;
        }

        /// <summary>
        /// Gets the languages asynchronous.
        /// </summary>
        /// <returns>Languages list.</returns>
        public async Task<List<LanguageModel>> GetLanguagesAsync()
        {
            if (this.getLanguagesTask == null)
            {
                this.getLanguagesTask = GetLanguagesAsyncCore();
                var result = await this.getLanguagesTask;
                // Clearing the task lets the next call run the core load again, which then returns
                // the cached list.
                this.getLanguagesTask = null;
                return result;
            }
            else
            {
                return await this.getLanguagesTask;
            }
        }

        public async Task<List<LanguageModel>> GetLanguagesAsyncCore()
        {
            if (this.languages == null)
            {
                using (var db = new MobileDbContext())
                {
                    var localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == nameof(LanguageModel));
                    // Stored rows are cached before the request, so they remain in use when the
                    // server's version is null or unchanged.
                    this.languages = db.Languages.AsNoTracking().ToList();
                    var serverEntity = await languagesRequest.StartRequestAsync(localEntity?.Version);
                    // When a stored version row exists, it is updated, the old rows are deleted,
                    // and the server's rows are added. Without one, a version row is created and
                    // the server's rows are added.
                    if (serverEntity.Version != null && serverEntity.Version != localEntity?.Version)
                    {
                        if (localEntity == null)
                        {
                            db.Add(new EntityVersion() { Name = nameof(LanguageModel), Version = serverEntity.Version });
                        }
                        else
                        {
                            localEntity.Version = serverEntity.Version;
                            db.RemoveRange(languages);
                            db.SaveChanges();
                        }
                        db.AddRange(serverEntity.Languages);
                        this.languages = serverEntity.Languages;
                        db.SaveChanges();
                    }
                }
            }

            // If the cache ended up null, the result is a single English entry with locale "en".
            return this.languages ?? new List<LanguageModel>() { new LanguageModel() { Locale = "en", Name = "English" } };
        }

        /// <summary>
        /// Sets the user language.
        /// </summary>
        /// <param name="languageCode">The language locale.</param>
        public Task SetUserLanguage(string languageCode)
        {
            // Passes the locale to the request that updates the user's profile language.
            return this.languagesRequest.UpdateUserProfileLanguage(languageCode);
        }
    }
}
