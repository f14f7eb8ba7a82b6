/*
 * One language entry with an id, name and locale.
 */
namespace LeadershipOIApp
{
    public class LanguageModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
    }
}
