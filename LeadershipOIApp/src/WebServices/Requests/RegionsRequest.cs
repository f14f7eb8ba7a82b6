using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;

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
            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_REGIONS) + "/" + version;

            // The client lives as long as the app: the descriptions follow the language chosen
            // since.
            this.client.DefaultRequestHeaders.AcceptLanguage.Clear();
            this.client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.localizationService.ApplicationCulture.TwoLetterISOLanguageName));

            return await this.SendModelAsync<RegionsModel>("RegionsRequest.StartRequestAsync", HttpMethod.Get, url);
        }
    }
}
