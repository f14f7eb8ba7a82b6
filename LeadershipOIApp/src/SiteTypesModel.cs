/*
 * Versioned list of site types, with PelsaraModel status and error checking.
 */
using System.Collections.Generic;

namespace LeadershipOIApp
{
    public class SiteTypesModel : PelsaraModel
    {
        public string Version { set; get; }
        public List<SiteType> SiteTypes { get; set; }
    }
}
