/*
 * Stores the VisitsModel as one JSON entry named "VisitsModelV2" and takes its save,
 * delete-on-null and load behavior from DataServiceBase.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.DataServices.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace LeadershipOIApp.DataServices
{
    [ExcludeFromCodeCoverage]
    public class VisitDataService : DataServiceBase<VisitsModel>, IVisitDataService
    {
        public VisitDataService(IStorageService storageService, ILogger logger) : base(storageService, logger)
        {
            this.EntityStore = "VisitsModelV2";
        }
    }
}
