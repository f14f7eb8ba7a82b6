using System;
using System.Linq;
using System.Threading.Tasks;
using LeadershipOIApp.Data;
using LeadershipOIApp.Services.Interfaces;
using Xamarin.Essentials;

namespace LeadershipOIApp.Helpers
{
    /// <summary>
    /// Tells whether a request may go out now.
    /// </summary>
    public static class NetworkAvailabilityHelpers
    {
        /// <summary>
        /// Name of the local setting (AppSetting) that restricts requests to WiFi when "true".
        /// </summary>
        public const string UseWifiOnlySetting = "UseWifiOnly";

        /// <summary>
        /// OK when the device reaches the internet, NO_INTERNET otherwise.
        /// </summary>
        public static ConnectionStatusEnum IsConnected()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet
                ? ConnectionStatusEnum.OK
                : ConnectionStatusEnum.NO_INTERNET;
        }

        /// <summary>
        /// As IsConnected(), and NO_WIFI when the local setting "UseWifiOnly" is "true" and the
        /// internet is not reached over WiFi.
        /// </summary>
        public static async Task<ConnectionStatusEnum> IsConnected(IUserService userService)
        {
            var status = IsConnected();

            if (status == ConnectionStatusEnum.OK)
            {
                var useWifiOnly = await Task.Run(() =>
                {
                    using (var db = new MobileDbContext())
                    {
                        return db.LocalSettings.Find(UseWifiOnlySetting)?.Value;
                    }
                });

                if (string.Equals(useWifiOnly, "true", StringComparison.OrdinalIgnoreCase)
                    && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    status = ConnectionStatusEnum.NO_WIFI;
                }
            }

            return status;
        }
    }
}
