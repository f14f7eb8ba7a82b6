using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Requests
{
    public class SettingsRequest : HttpClientBasedRequest, ISettingsRequest
    {
        public SettingsRequest(IUserService userService, ILogger logger, ILocalize localizationService)
            : base(userService, logger, localizationService)
        {
        }

        /// <summary>
        /// The settings of the signed-in user; null when the request fails.
        /// </summary>
        public async Task<List<SettingUserValueModel>> GetUserSettingsAsync()
        {
            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.SETTINGS);

            try
            {
                await this.userService.RefreshTokenIfNeeded("SettingsRequest.GetUserSettingsAsync");
                this.CheckToken();

                using (var response = await this.client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();

                    return JsonConvert.DeserializeObject<List<SettingUserValueModel>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                this.logger.Log("[SettingsRequest] Failed to get user settings", e);

                return null;
            }
        }

        /// <summary>
        /// The lowest app version the API accepts for this OS type, e.g. "1.0.0". It needs no
        /// token and reads nothing local, so it can run before sign-in and before the database is
        /// built. A failed request throws.
        /// </summary>
        public async Task<string> GetAppMinVersionAsync()
        {
            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.SETTINGS) + "/AppMinVersion/" + Uri.EscapeDataString(GlobalAppVariables.OsType);

            using (var response = await this.client.GetAsync(url))
            {
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
