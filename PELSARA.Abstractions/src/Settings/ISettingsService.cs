using System.Collections.Generic;

namespace PELSARA.Abstractions.Settings
{
    public interface ISettingsService
    {
        /// <summary>
        /// Gets the respective ApplicationSetting entity
        /// </summary>
        ISettingValueModel GetApplicationSetting(string code);
        
        /// <summary>
        /// Get the value of a given setting.
        /// </summary>
        string GetApplicationSettingValue(string code, string defaultValue = null);

        /// <summary>
        /// Gets the collection of settings explictly defined for the given user
        /// </summary>
        IEnumerable<ISettingUserValueModel> GetUserSettings(long userId);

        /// <summary>
        /// Gets the collection of application settings explictly defined for theg give user, but only returns
        /// the collection of settings explictly defined to be visible.
        /// </summary>
        IEnumerable<ISettingUserValueModel> GetUserSettings(long userId, bool visibleOnly);

        /// <summary>
        /// Save a new setting value
        /// </summary>
        int SaveApplicationSettingValue(string code, string value);

        /// <summary>
        /// Save the given user setting data
        /// </summary>
        ISettingUserValueModel SaveUserSettingValue(ISettingUserValueModel model);
    }
}
