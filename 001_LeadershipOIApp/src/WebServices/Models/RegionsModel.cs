using System.Collections.Generic;
using LeadershipOIApp.Models.NewVisits.Reference;

namespace LeadershipOIApp.WebServices.Models
{
    public class RegionsModel : PelsaraModel
    {
        public string Version { get; set; }
        public List<RegionModel> Regions { get; set; }
    }
}
