/*
 * Stores a visit as serialized JSON alongside copied ids, owner, status and dirty flag, so these
 * can be read without deserializing; GetVisit rebuilds the full model.
 */
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Models
{
    public class VisitWrapper
    {
        public string Id { get; set; }
        public int RemoteId { get; set; }
        public string Owner { get; set; }
        public bool IsDirty { get; set; }
        public VisitStatus Status { get; set; }

        public string JsonContent { get; set; }

        public VisitModel GetVisit()
        {
            return JsonConvert.DeserializeObject<VisitModel>(JsonContent);
        }

        /// <summary>
        /// Takes a JSON snapshot of the visit, so later changes to visit are not reflected in the
        /// wrapper.
        /// </summary>
        public static VisitWrapper FromVisitModel(VisitModel visit)
        {
            return new VisitWrapper()
            {
                Id = visit.UniqueId,
                RemoteId = visit.Id,
                Status = visit.StatusId,
                Owner = visit.UserLogin,
                IsDirty = visit.IsDirty,
                JsonContent = JsonConvert.SerializeObject(visit)
            };
        }
    }
}
