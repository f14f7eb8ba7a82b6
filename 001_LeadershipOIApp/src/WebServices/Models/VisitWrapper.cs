using Newtonsoft.Json;
using Visit = LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp.WebServices.Models
{
    public class VisitWrapper
    {
        public string Id { get; set; }
        public int RemoteId { get; set; }
        public string Owner { get; set; }
        public bool IsDirty { get; set; }
        public Visit.VisitStatus Status { get; set; }

        public string JsonContent { get; set; }

        public Visit.VisitModel GetVisit()
        {
            return JsonConvert.DeserializeObject<Visit.VisitModel>(JsonContent);
        }

        public static VisitWrapper FromVisitModel(Visit.VisitModel visit)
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
