using System.Collections.Generic;
using Newtonsoft.Json;

namespace LeadershipOIApp
{
    public class SiteType
    {
        public int Id { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// This is the list of areas of interest for this site type
        /// </summary>
        public virtual ICollection<AreaOfInterest> AreasOfInterest { get; set; }

        public SiteType Clone() {
            return JsonConvert.DeserializeObject<SiteType>(JsonConvert.SerializeObject(this));
        }
    }
}
