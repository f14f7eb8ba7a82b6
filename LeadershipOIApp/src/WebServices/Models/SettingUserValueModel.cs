/*
 * A user's value for one setting, with code, text, nullable record and user ids, and override and
 * visibility flags.
 */
namespace LeadershipOIApp.WebServices.Models
{
    public class SettingUserValueModel
    {
        public long SettingId { get; set; }
        public string Code { get; set; }
        public long? Id { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public long? UserId { get; set; }
        public bool AllowOverride { get; set; }
        public bool UserVisible { get; set; }
    }
}
