/*
 * Versioned list of countries, with PelsaraModel status and error checking.
 */
using System.Collections.Generic;

namespace LeadershipOIApp
{
    public class CountriesModel : PelsaraModel
    {
        public string Version { set; get; }
        public List<CountryModel> Countries { get; set; }
    }
}
