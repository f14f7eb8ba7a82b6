/*
 * Flattens a SiteType into its Id plus the whole object serialized as JSON; GetSiteType
 * deserializes that JSON into a new SiteType instance.
 */
using Newtonsoft.Json;

namespace LeadershipOIApp
{
    public class SiteTypeWrapper
    {
        public int Id { get; set; }
        public string JsonContent { get; set; }

        public SiteType GetSiteType() {
            return JsonConvert.DeserializeObject<SiteType>(JsonContent);
        }

        public static SiteTypeWrapper FromSiteType(SiteType siteType) {
            return new SiteTypeWrapper {
                Id = siteType.Id,
                JsonContent = JsonConvert.SerializeObject(siteType)
	        };
        }
    }
}
