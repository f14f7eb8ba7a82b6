/*
 * Plain data holder of an id, a label and an OrderObject number.
 */
using LeadershipOIApp.Localized;
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Models
{
    public class Prefill
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int OrderObject { get; set; }
    }
}
