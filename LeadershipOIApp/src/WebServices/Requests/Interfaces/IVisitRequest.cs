/*
 * Visit web calls: list visits, create or update a visit (each returning a VisitsModel), delete by
 * integer id and report success, and email the visit details to an emails string.
 */
using LeadershipOIApp.WebServices.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface IVisitRequest
    {
        Task<VisitsModel> GetVisits();

        Task<VisitsModel> CreateVisit(VisitModel visit);

        Task<VisitsModel> UpdateVisit(VisitModel visit);

        Task<bool> DeleteVisit(int visitId);

        Task EmailVisitDetails(int visitId, string emails);
    }
}
