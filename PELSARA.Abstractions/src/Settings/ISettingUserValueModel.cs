/*
 * The user-level setting shape read by GetUserSettings and saved by SaveUserSettingValue: Id and
 * UserId may be null, while SettingId is required.
 */
namespace PELSARA.Abstractions.Settings
{
    public interface ISettingUserValueModel
    {
        bool AllowOverride { get; set; }

        string Code { get; set; }

        string Description { get; set; }

        long? Id { get; set; }

        long SettingId { get; set; }

        long? UserId { get; set; }

        bool UserVisible { get; set; }

        string Value { get; set; }
    }
}
