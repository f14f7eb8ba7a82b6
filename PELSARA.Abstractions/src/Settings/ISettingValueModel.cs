/*
 * An application setting's code, description, Id and value, as returned by GetApplicationSetting.
 */
namespace PELSARA.Abstractions.Settings
{
    public interface ISettingValueModel
    {
        string Code { get; set; }

        string Description { get; set; }

        long Id { get; set; }

        string Value { get; set; }
    }
}
