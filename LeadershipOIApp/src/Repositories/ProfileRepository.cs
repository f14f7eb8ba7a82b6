/*
 * Keeps the one locally stored user profile and pushes it to the server. SaveProfile inserts that
 * row or overwrites it. UpdateProfileAsync sends the stored row and reports success only when the
 * server status carries the success error code. AddCountryOfVisitAsync appends a country code to
 * the comma-separated visit list, saves the profile, then sends it.
 */
using LeadershipOIApp.Data;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using System.Linq;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories
{
    public class ProfileRepository : IProfileRepository
    {
        private readonly IProfileRequest profileRequest;

        public ProfileRepository(IProfileRequest profileRequest)
        {
            this.profileRequest = profileRequest;
        }

        public async Task<bool> UpdateProfileAsync()
        {
            bool updated = false;

            using (MobileDbContext db = new MobileDbContext())
            {
                // SingleOrDefault throws if more than one profile row exists. When there is none,
                // no request is sent and false is returned.
                ProfileModel profile = db.UserProfiles.SingleOrDefault();

                if (profile != null)
                {
                    var statusModel = await profileRequest.StartUpdateRequestAsync(profile);
                    if (statusModel != null && statusModel.Status != null && statusModel.Status.error_code == GlobalVariablesRequest.ERROR_CODE_JSON_SUCCESS)
                    {
                        updated = true;
                    }
                }
            }

            return updated;
        }

        public void SaveProfile(ProfileModel profile)
        {
            using (MobileDbContext db = new MobileDbContext())
            {
                ProfileModel entity = db.UserProfiles.SingleOrDefault();
                if (entity == null)
                {
                    db.Add(profile);
                }
                else
                {
                    // Copies the given profile's values onto the tracked row rather than attaching
                    // a second entity.
                    db.Entry(entity).CurrentValues.SetValues(profile);
                }

                db.SaveChanges();
            }
        }

        public async Task AddCountryOfVisitAsync(CountryModel country)
        {
            using (MobileDbContext db = new MobileDbContext())
            {
                var profile = db.UserProfiles.SingleOrDefault();
                if (profile == null)
                {
                    return;
                }

                // If the code is already listed, nothing is saved or sent.
                if (profile.CountryVisitIds.Contains(country.ISO2))
                {
                    return;
                }

                // For example, visits "US" plus country "FR" become "US,FR".
                profile.CountryVisitIds = $"{profile.CountryVisitIds},{country.ISO2}";
                SaveProfile(profile);
                await UpdateProfileAsync();
            }
        }
    }
}
