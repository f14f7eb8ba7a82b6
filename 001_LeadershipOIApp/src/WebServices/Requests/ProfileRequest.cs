using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Requests
{
    public class ProfileRequest : HttpClientBasedRequest, IProfileRequest
    {
        public ProfileRequest(IUserService userService, ILogger logger, ILocalize localizationService)
            : base(userService, logger, localizationService)
        {
        }

        /// <summary>
        /// Sends the profile to the API. The answer's Status.error_code is "0" when it was stored;
        /// a missing connection or a failed request gives an error model (Error set).
        /// </summary>
        public async Task<StatusModel> StartUpdateRequestAsync(ProfileModel profile)
        {
            var connection = await NetworkAvailabilityHelpers.IsConnected(this.userService);
            if (connection == ConnectionStatusEnum.NO_WIFI)
            {
                return PelsaraModel.GetErrorModel<StatusModel>("-1008", "ErrorNoWifiTitle".ProvideValue(), "ErrorNoWifiMsg".ProvideValue());
            }
            else if (connection != ConnectionStatusEnum.OK)
            {
                return PelsaraModel.GetErrorModel<StatusModel>("-1007", "ErrorNoInternetTitle".ProvideValue(), "ErrorNoInternetMsg".ProvideValue());
            }

            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.UPDATEPROFILE);

            try
            {
                await this.userService.RefreshTokenIfNeeded("ProfileRequest.StartUpdateRequestAsync");
                this.CheckToken();

                var body = new StringContent(JsonConvert.SerializeObject(profile), Encoding.UTF8, "application/json");
                using (var response = await this.client.PostAsync(url, body))
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<StatusModel>(content);
                    }

                    this.logger.Log("[ProfileRequest] Failed Request", new Dictionary<string, string>() {
                        { "POST", url },
                        { "StatusCode", ((int)response.StatusCode).ToString() }
                    });

                    return PelsaraModel.GetErrorModel<StatusModel>("-1000", "ErrorServerTitle".ProvideValue(), $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception e)
            {
                this.logger.Log("[ProfileRequest] Failed Request", e);

                return PelsaraModel.GetErrorModel<StatusModel>("-1004", "ErrorServerTitle".ProvideValue(), e.Message);
            }
        }
    }
}
