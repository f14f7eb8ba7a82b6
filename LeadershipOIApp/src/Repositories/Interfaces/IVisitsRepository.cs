/*
 * Visit storage that spans local and server copies: fetch remote visits, list local ones, save and
 * delete local visits, submit and delete on the server, share by an emails string, and refresh
 * submitted visits. Callers can subscribe to VisitSaved, check whether a local save is running,
 * and read an anomaly flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp.Repositories.Interfaces
{
    public interface IVisitsRepository
    {
        Task<List<VisitModel>> GetVisitsAsync();

        List<VisitModel> GetLocalVisits();

        void ClearCache();
        
        Task UpdateSubmittedVisits();

        void SaveLocalVisit(VisitModel visit, string caller);
        
        bool SavingLocalVisitsInProgress { get; }
        
        event EventHandler VisitSaved;
        
        void DeleteLocalVisit(VisitModel visit);

        Task<bool> DeleteRemoteVisit(VisitModel visit);

        Task<VisitModel> SubmitVisitToServer(VisitModel visit);

        Task ShareVisitAsync(int visitId, string emails);
        
        bool AnomaliesDetected{get;}
    }
}
