/*
 * Server response listing regions with a version string, plus PelsaraModel status.
 */
using System.Collections.Generic;

namespace LeadershipOIApp.WebServices.Models
{
    public class RegionsModel : PelsaraModel
    {
        public string Version { get; set; }
        public List<RegionModel> Regions { get; set; }
    }
}
