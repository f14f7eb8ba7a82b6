using LeadershipOIApp.Core;
using LeadershipOIApp.Data;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LeadershipOIApp.Repositories
{
    /// <summary>
    /// Visits of the signed-in user: the rows of the Visits table whose Owner is the user name,
    /// kept in step with the API. A visit deleted only locally after its publication stays as an
    /// Archived row, hidden from the lists, so that the server's list does not bring it back.
    /// </summary>
    public class VisitsRepository : IVisitsRepository
    {
        private readonly IVisitRequest visitRequest;
        private readonly IPictureRequest pictureRequest;
        private readonly IPictureService pictureService;
        private readonly IUserService userService;
        private readonly ILogger logger;

        private List<VisitModel> localVisits;
        private Task<List<VisitModel>> getVisitsTask;
        private Task updateSubmittedVisitsTask;
        private int savingLocalVisits;

        public VisitsRepository(IVisitRequest visitRequest, IPictureRequest pictureRequest, IPictureService pictureService, IUserService userService, ILogger logger)
        {
            this.visitRequest = visitRequest;
            this.pictureRequest = pictureRequest;
            this.pictureService = pictureService;
            this.userService = userService;
            this.logger = logger;
        }

        /// <summary>
        /// Raised after SaveLocalVisit stored a visit.
        /// </summary>
        public event EventHandler VisitSaved;

        public bool SavingLocalVisitsInProgress => Volatile.Read(ref this.savingLocalVisits) > 0;

        /// <summary>
        /// True when two local rows of the user stand for one server visit.
        /// </summary>
        public bool AnomaliesDetected
        {
            get
            {
                var owner = this.userService.UserName;

                using (var db = new MobileDbContext())
                {
                    var remoteIds = db.Visits.AsNoTracking()
                        .Where(v => v.Owner == owner && v.RemoteId > 0 && v.Status != VisitStatus.Archived)
                        .Select(v => v.RemoteId)
                        .ToList();

                    return remoteIds.Count != remoteIds.Distinct().Count();
                }
            }
        }

        /// <summary>
        /// The local visits, latest visit date first. They are read from the database once and
        /// kept until a change or ClearCache.
        /// </summary>
        public List<VisitModel> GetLocalVisits()
        {
            if (this.localVisits == null)
            {
                var owner = this.userService.UserName;

                using (var db = new MobileDbContext())
                {
                    this.localVisits = db.Visits.AsNoTracking()
                        .Where(v => v.Owner == owner && v.Status != VisitStatus.Archived)
                        .ToList()
                        .Select(v => v.GetVisit())
                        .OrderByDescending(v => v.VisitDate)
                        .ToList();
                }
            }

            return this.localVisits.ToList();
        }

        /// <summary>
        /// Merges the server's visits into the local ones and returns the local list. A server
        /// visit is matched by server id or UniqueId; it is added when no local row matches, and
        /// replaces the matching rows that hold no local change (not dirty, no picture waiting).
        /// The pictures of the visits taken from the server are fetched when missing locally.
        /// Without an answer from the server the local list is returned.
        /// </summary>
        public async Task<List<VisitModel>> GetVisitsAsync()
        {
            if (this.getVisitsTask == null)
            {
                this.getVisitsTask = this.GetVisitsAsyncCore();
                try
                {
                    return await this.getVisitsTask;
                }
                finally
                {
                    this.getVisitsTask = null;
                }
            }

            return await this.getVisitsTask;
        }

        public void SaveLocalVisit(VisitModel visit, string caller)
        {
            this.logger.Log("VisitsRepository.SaveLocalVisit", "Caller", caller);

            Interlocked.Increment(ref this.savingLocalVisits);
            try
            {
                if (string.IsNullOrEmpty(visit.UserLogin))
                {
                    visit.UserLogin = this.userService.UserName;
                }

                this.SaveVisit(visit);
            }
            finally
            {
                Interlocked.Decrement(ref this.savingLocalVisits);
            }

            this.VisitSaved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the visit's row. A visit the server holds is kept as Archived (hidden) until
        /// DeleteRemoteVisit removes it on the server.
        /// </summary>
        public void DeleteLocalVisit(VisitModel visit)
        {
            using (var db = new MobileDbContext())
            {
                var row = db.Visits.Find(visit.UniqueId);
                if (row != null)
                {
                    if (row.RemoteId > 0 || visit.Id > 0)
                    {
                        var archived = row.GetVisit();
                        archived.Id = Math.Max(row.RemoteId, visit.Id);
                        archived.StatusId = VisitStatus.Archived;
                        archived.IsDirty = false;
                        db.Entry(row).CurrentValues.SetValues(VisitWrapper.FromVisitModel(archived));
                    }
                    else
                    {
                        db.Visits.Remove(row);
                    }

                    db.SaveChanges();
                }
            }

            this.localVisits = null;
        }

        /// <summary>
        /// Deletes the visit on the server; true when the server deleted it.
        /// </summary>
        public async Task<bool> DeleteRemoteVisit(VisitModel visit)
        {
            var deleted = await this.visitRequest.DeleteVisit(visit.Id);

            if (deleted)
            {
                // The server no longer lists it, so its archived rows are of no use.
                var owner = this.userService.UserName;
                using (var db = new MobileDbContext())
                {
                    db.Visits.RemoveRange(db.Visits.Where(v => v.Owner == owner && v.RemoteId == visit.Id && v.Status == VisitStatus.Archived).ToList());
                    db.SaveChanges();
                }

                this.localVisits = null;
            }

            return deleted;
        }

        /// <summary>
        /// Creates the visit on the server (Id 0) or updates it, then uploads the pictures whose
        /// content the server lacks. The visit is PendingPictureUpload while an upload is missing
        /// and Published once all went up. Returns the server's visit with the local key, status
        /// and pictures, as stored locally; null when the server did not take the visit. The given
        /// visit is left not dirty, with its pictures' HasContent updated.
        /// </summary>
        public async Task<VisitModel> SubmitVisitToServer(VisitModel visit)
        {
            this.logger.Log("VisitsRepository.SubmitVisitToServer", "Visit", $"{visit.UniqueId} (Id {visit.Id})");

            try
            {
                var toSend = visit.Clone();
                toSend.IsDirty = false;
                toSend.UserLogin = string.IsNullOrEmpty(toSend.UserLogin) ? this.userService.UserName : toSend.UserLogin;
                toSend.StatusId = toSend.Pictures.All(p => p.HasContent) ? VisitStatus.Published : VisitStatus.PendingPictureUpload;

                var response = toSend.Id == 0
                    ? await this.visitRequest.CreateVisit(toSend)
                    : await this.visitRequest.UpdateVisit(toSend);

                var serverVisit = this.GetSubmittedVisit(response);
                if (serverVisit == null)
                {
                    return null;
                }

                toSend.Id = serverVisit.Id;

                foreach (var picture in toSend.Pictures.Where(p => !p.HasContent))
                {
                    var content = await this.pictureService.RetrieveLocalPicture(picture.Id);
                    picture.HasContent = content != null && await this.pictureRequest.UploadPicture(picture, content);
                }

                if (toSend.StatusId == VisitStatus.PendingPictureUpload && toSend.Pictures.All(p => p.HasContent))
                {
                    // The server is told that the pictures are complete; when this fails the visit
                    // stays pending and UpdateSubmittedVisits sends it again.
                    toSend.StatusId = VisitStatus.Published;
                    var updated = this.GetSubmittedVisit(await this.visitRequest.UpdateVisit(toSend));
                    if (updated == null)
                    {
                        toSend.StatusId = VisitStatus.PendingPictureUpload;
                    }
                    else
                    {
                        serverVisit = updated;
                    }
                }

                serverVisit.UniqueId = visit.UniqueId;
                serverVisit.UserLogin = toSend.UserLogin;
                serverVisit.StatusId = toSend.StatusId;
                serverVisit.Pictures = toSend.Pictures;
                serverVisit.AreasOfInterest = serverVisit.AreasOfInterest ?? toSend.AreasOfInterest;
                serverVisit.IsDirty = false;

                this.SaveVisit(serverVisit);

                visit.IsDirty = false;
                foreach (var picture in visit.Pictures)
                {
                    picture.HasContent = toSend.Pictures.Any(p => p.Id == picture.Id && p.HasContent);
                }

                return serverVisit;
            }
            catch (Exception e)
            {
                this.logger.Log("VisitsRepository: failed to submit visit " + visit.UniqueId, e);

                return null;
            }
        }

        public async Task ShareVisitAsync(int visitId, string emails)
        {
            this.logger.Log("VisitsRepository.ShareVisitAsync", "VisitId", visitId.ToString());

            await this.visitRequest.EmailVisitDetails(visitId, emails);
        }

        /// <summary>
        /// Sends again the published visits changed since their last sending (dirty) and those
        /// whose pictures are not all on the server yet.
        /// </summary>
        public async Task UpdateSubmittedVisits()
        {
            if (this.updateSubmittedVisitsTask == null)
            {
                this.updateSubmittedVisitsTask = this.UpdateSubmittedVisitsCore();
                try
                {
                    await this.updateSubmittedVisitsTask;
                }
                finally
                {
                    this.updateSubmittedVisitsTask = null;
                }
            }
            else
            {
                await this.updateSubmittedVisitsTask;
            }
        }

        /// <summary>
        /// Drops the cached local list (e.g. at a change of user).
        /// </summary>
        public void ClearCache()
        {
            this.localVisits = null;
        }

        private async Task<List<VisitModel>> GetVisitsAsyncCore()
        {
            var serverModel = await this.visitRequest.GetVisits();
            if (serverModel == null || !serverModel.IsValid || serverModel.visits == null)
            {
                this.logger.Log("VisitsRepository: server visits not available, local visits only", "Error", serverModel?.Error?.ErrorMessage ?? "none");

                return this.GetLocalVisits();
            }

            var owner = this.userService.UserName;
            var takenFromServer = new List<VisitModel>();

            using (var db = new MobileDbContext())
            {
                var rows = db.Visits.Where(v => v.Owner == owner).ToList();

                foreach (var serverVisit in serverModel.visits)
                {
                    var matches = rows.Where(r => (serverVisit.Id > 0 && r.RemoteId == serverVisit.Id) || r.Id == serverVisit.UniqueId).ToList();

                    if (matches.Count == 0)
                    {
                        if (string.IsNullOrEmpty(serverVisit.UniqueId))
                        {
                            serverVisit.UniqueId = Guid.NewGuid().ToString();
                        }

                        serverVisit.UserLogin = owner;
                        serverVisit.IsDirty = false;

                        var row = VisitWrapper.FromVisitModel(serverVisit);
                        db.Visits.Add(row);
                        rows.Add(row);
                        takenFromServer.Add(serverVisit);
                    }
                    else
                    {
                        foreach (var row in matches.Where(r => !r.IsDirty && r.Status != VisitStatus.PendingPictureUpload && r.Status != VisitStatus.Archived))
                        {
                            var visit = serverVisit.Clone();
                            visit.UniqueId = row.Id;
                            visit.UserLogin = owner;
                            visit.IsDirty = false;

                            db.Entry(row).CurrentValues.SetValues(VisitWrapper.FromVisitModel(visit));
                            takenFromServer.Add(visit);
                        }
                    }
                }

                db.SaveChanges();
            }

            this.localVisits = null;

            foreach (var picture in takenFromServer.SelectMany(v => v.Pictures).Where(p => p.HasContent && !this.pictureService.PictureExists(p.Id)))
            {
                var response = await this.pictureRequest.GetPicture(picture.Id);
                if (response?.Content != null && response.Content.Length > 0)
                {
                    await this.pictureService.WriteLocalPicture(picture.Id, response.Content);
                }
                else
                {
                    this.logger.Log("VisitsRepository: picture not available on server", "Picture", picture.Id.ToString());
                }
            }

            return this.GetLocalVisits();
        }

        private async Task UpdateSubmittedVisitsCore()
        {
            if (await NetworkAvailabilityHelpers.IsConnected(this.userService) != ConnectionStatusEnum.OK)
            {
                this.logger.Log("VisitsRepository: update of submitted visits skipped as network is not available");
                return;
            }

            var visits = this.GetLocalVisits()
                .Where(v => v.Id > 0 && ((v.StatusId == VisitStatus.Published && v.IsDirty) || v.StatusId == VisitStatus.PendingPictureUpload))
                .ToList();

            foreach (var visit in visits)
            {
                var result = await this.SubmitVisitToServer(visit);
                this.logger.Log("VisitsRepository: submitted visit updated", visit.UniqueId, result == null ? "FAILED" : result.StatusId.ToString());
            }
        }

        /// <summary>
        /// visits[0] of a valid answer when it carries a server id; null otherwise (logged).
        /// </summary>
        private VisitModel GetSubmittedVisit(VisitsModel response)
        {
            var serverVisit = response != null && response.IsValid ? response.visits?.FirstOrDefault() : null;

            if (serverVisit == null || serverVisit.Id <= 0)
            {
                this.logger.Log("VisitsRepository: server did not take the visit", "Error", response?.Error?.ErrorMessage ?? "no visit in answer");
                return null;
            }

            return serverVisit;
        }

        /// <summary>
        /// Adds or replaces the visit's row, without raising VisitSaved.
        /// </summary>
        private void SaveVisit(VisitModel visit)
        {
            var wrapper = VisitWrapper.FromVisitModel(visit);

            using (var db = new MobileDbContext())
            {
                var existing = db.Visits.Find(wrapper.Id);
                if (existing == null)
                {
                    db.Visits.Add(wrapper);
                }
                else
                {
                    db.Entry(existing).CurrentValues.SetValues(wrapper);
                }

                db.SaveChanges();
            }

            this.localVisits = null;
        }
    }
}
