/*
 * Response holding visits with PelsaraModel status; the constructor starts visits as an empty list
 * rather than null.
 */
using System.Collections.Generic;
using LeadershipOIApp.WebServices.Models;
using Newtonsoft.Json;

namespace LeadershipOIApp
{
    public class VisitsModel : PelsaraModel
    {
        public VisitsModel() {
            visits = new List<VisitModel>();
        }

        public List<VisitModel> visits { get; set; }
    }
}
