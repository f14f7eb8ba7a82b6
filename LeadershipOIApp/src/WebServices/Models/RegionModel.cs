/*
 * Region record with a numeric key, region code and description.
 */
namespace LeadershipOIApp.WebServices.Models
{
    public class RegionModel
    {
        public long Id { get; set; }
        public string RegionId { get; set; }
        public string Description { get; set; }
    }
}
