namespace LeadershipOIApp.Data
{
    /// <summary>
    /// The version of a reference list (countries, regions...) held in the local database, as the
    /// API's CheckVersion last answered it. Name is the list's entity name.
    /// </summary>
    public class EntityVersion
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
