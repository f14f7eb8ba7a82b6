/*
 * Versioned list of lines of business, with PelsaraModel status and error checking.
 */
using System.Collections.Generic;

namespace LeadershipOIApp
{
    public class LinesOfBusinessModel : PelsaraModel
    {
        public string Version { set; get; }
        public List<LineOfBusinessModel> LinesOfBusiness { get; set; }
    }
}
