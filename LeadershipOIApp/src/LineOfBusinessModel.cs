/*
 * Line-of-business entry; Clone returns an independent copy by round-tripping the object through
 * Newtonsoft JSON serialization.
 */
using Newtonsoft.Json;

namespace LeadershipOIApp
{
    public class LineOfBusinessModel
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        public LineOfBusinessModel Clone() {
            return JsonConvert.DeserializeObject<LineOfBusinessModel>(JsonConvert.SerializeObject(this));
        }
    }
}
