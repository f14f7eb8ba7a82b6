/*
 * Async load and save of the VisitsModel collection; the save reports success as a bool.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp.DataServices.Interfaces
{
    public interface IVisitDataService
    {
        Task<VisitsModel> Load();

        Task<bool> SaveAsync(VisitsModel visits);
    }
}
