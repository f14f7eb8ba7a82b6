using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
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
    public class RegionsRequest : HttpClientBasedRequest, IRegionsRequest
    {
        private readonly ILocalize localizationService;

        public RegionsRequest(IUserService userService, ILogger logger, ILocalize localizationService)
            : base(userService, logger, localizationService)
        {
            this.localizationService = localizationService;
        }

        /// <summary>
        /// The version becomes the last path segment: "3" gives ".../api/Region/CheckVersion/3".
        /// A missing connection or a failed request gives an error model (Error set).
        /// </summary>
        public async Task<RegionsModel> StartRequestAsync(string version)
        {
            var connection = await NetworkAvailabilityHelpers.IsConnected(this.userService);
            if (connection == ConnectionStatusEnum.NO_WIFI)
            {
                return PelsaraModel.GetErrorModel<RegionsModel>("-1008", "ErrorNoWifiTitle".ProvideValue(), "ErrorNoWifiMsg".ProvideValue());
            }
            else if (connection != ConnectionStatusEnum.OK)
            {
                return PelsaraModel.GetErrorModel<RegionsModel>("-1007", "ErrorNoInternetTitle".ProvideValue(), "ErrorNoInternetMsg".ProvideValue());
            }

            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_REGIONS) + "/" + version;

            try
            {
                await this.userService.RefreshTokenIfNeeded("RegionsRequest.StartRequestAsync");
                this.CheckToken();

                // The client lives as long as the app: the descriptions follow the language chosen
                // since.
                this.client.DefaultRequestHeaders.AcceptLanguage.Clear();
                this.client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.localizationService.ApplicationCulture.TwoLetterISOLanguageName));

                using (var response = await this.client.GetAsync(url))
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<RegionsModel>(content);
                    }

                    this.logger.Log("[RegionsRequest] Failed Request", new Dictionary<string, string>() {
                        { "GET", url },
                        { "StatusCode", ((int)response.StatusCode).ToString() }
                    });

                    return PelsaraModel.GetErrorModel<RegionsModel>("-1000", "ErrorServerTitle".ProvideValue(), $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception e)
            {
                this.logger.Log("[RegionsRequest] Failed Request", e);

                return PelsaraModel.GetErrorModel<RegionsModel>("-1004", "ErrorServerTitle".ProvideValue(), e.Message);
            }
        }
    }
}
