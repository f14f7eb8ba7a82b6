/*
 * Provides translated strings, looked up by key and locale, from an in-memory list. The list is
 * loaded from the local database and synced against a server version, and a resource file acts as
 * the fallback. GetLocalizedStringsAsync first switches the localization service to the user's
 * locale, then lets overlapping callers share one in-flight load. After the core load finishes its
 * versioned sync, it notifies the localization service. GetTranslation reads only the cached list,
 * so until a load has completed every key resolves to the English resource value.
 */
using LeadershipOIApp.Data;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Microsoft.EntityFrameworkCore;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories
{
    public class LocalizedStringsRepository : ILocalizedStringsRepository
    {
        private readonly ILocalizedStringsRequest request;
        private readonly ILocalize localizationService;
        /// <summary>
        /// Null until the first load or when no load has run, which makes GetTranslation use the
        /// resource fallback.
        /// </summary>
        private List<L10NStringModel> localizedStrings;
        Task<List<L10NStringModel>> getLocalizedStringsTask = null;

        public LocalizedStringsRepository(ILocalizedStringsRequest request, ILocalize localizationService)
        {
            this.request = request;
            this.localizationService = localizationService;
        }

        public async Task<List<L10NStringModel>> GetLocalizedStringsAsync(string userPreferredLocale)
        {
            // The language is switched on every call, even when a running load is being reused.
            localizationService.ChangeLanguage(userPreferredLocale);

            if (getLocalizedStringsTask == null)
            {
                getLocalizedStringsTask = GetLocalizedStringsAsyncCore();
                var strings = await getLocalizedStringsTask;
                getLocalizedStringsTask = null;
                return strings;
            }

            return await getLocalizedStringsTask;
        }

        public async Task<List<L10NStringModel>> GetLocalizedStringsAsyncCore()
        {
            if (localizedStrings == null)
            {
                using (MobileDbContext db = new MobileDbContext())
                {
                    EntityVersion localEntity = db.EntityVersions.FirstOrDefault(e => e.Name == "L10NStringModel");

                    // Include loads each string's per-locale values along with it, and
                    // GetTranslation depends on them.
                    localizedStrings = db.LocalizedStaticStrings.AsNoTracking().Include(e => e.StringValues).ToList();

                    LocalizedStringsModel serverModel = await request.StartRequestAsync(localEntity?.Version);

                    if (serverModel.Version != null)
                    {
                        if (serverModel.Version != localEntity?.Version)
                        {
                            if (localEntity == null)
                            {
                                var entityVersion = new EntityVersion() { Name = "L10NStringModel", Version = serverModel.Version };
                                db.Add(entityVersion);
                            }
                            else
                            {
                                localEntity.Version = serverModel.Version;

                                db.RemoveRange(localizedStrings);
                                db.SaveChanges();
                            }

                            db.AddRange(serverModel.LocalizedStrings);

                            localizedStrings = serverModel.LocalizedStrings;
                            db.SaveChanges();
                        }
                    }

                    // Runs after each real load, whether or not the server version changed, but
                    // not when the cache was already filled.
                    localizationService.NotifyTranslationRepositoryUpdated();
                }
            }

            return localizedStrings ?? new List<L10NStringModel>();
        }

        /// <summary>
        /// Lookup order is a cached entry whose key matches ignoring case, then its value for the
        /// exact locale, then its "en" value, then the English resource entry. For example, locale
        /// "fr" with only an "en" value stored returns the "en" value.
        /// </summary>
        public string GetTranslation(string key, string locale)
        {
            // The fallback is looked up on every call, even when a stored value ends up being
            // returned.
            string fallbackString = GetResourceFallbackString(key);

            if (localizedStrings == null)
            {
                return fallbackString;
            }

            var localizedString = localizedStrings.FirstOrDefault(s => s.Key.ToUpper() == key.ToUpper());

            if (localizedString == null ||
                localizedString.StringValues == null ||
                localizedString.StringValues.Count() == 0)
            {
                return fallbackString;
            }

            // Locale codes are compared exactly, so "fr-FR" does not match a value stored as "fr".
            var localizedStringValue = localizedString.StringValues.FirstOrDefault(v => v.LocaleCode == locale);

            if (localizedStringValue == null)
            {
                localizedStringValue = localizedString.StringValues.FirstOrDefault(v => v.LocaleCode == "en");
            }

            return localizedStringValue?.Value ?? fallbackString;
        }

        // Gets the fallback resource file value just in case the 
        // API or Database isn't translated in a given locale
        public string GetResourceFallbackString(string text)
        {
            // Always reads the English culture of the resource set, and GetString returns null
            // when the key is not there.
            var ci = new CultureInfo("en");
            var typeInfo = typeof(LocalizedExtension).GetTypeInfo();
            var resourceId = LocalizedExtension.ResourceId;
            var assembly = typeInfo.Assembly;

            var resources = new ResourceManager(resourceId, assembly);
            return resources.GetString(text, ci);
        }
    }
}
