/*
 * Stores the single ProfileModel as one JSON entry named "ProfileModelV2" and takes its save,
 * delete-on-null and load behavior from DataServiceBase.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.DataServices.Interfaces;
using System.Diagnostics.CodeAnalysis;


namespace LeadershipOIApp.DataServices
{
    [ExcludeFromCodeCoverage]
    public class ProfileDataService : DataServiceBase<ProfileModel>, IProfileDataService
    {
        public ProfileDataService(IStorageService storageService, ILogger logger) : base(storageService, logger)
        {
            this.EntityStore = "ProfileModelV2";
        }
    }
}
