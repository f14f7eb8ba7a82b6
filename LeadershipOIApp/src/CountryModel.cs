/*
 * One country entry with an id, ISO2 code and description.
 */
namespace LeadershipOIApp
{
    public class CountryModel
    {
        public long Id { get; set; }
        public string ISO2 { get; set; }
        public string Description { get; set; }
    }
}
