using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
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
            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.UPDATEPROFILE);

            return await this.SendModelAsync<StatusModel>("ProfileRequest.StartUpdateRequestAsync", HttpMethod.Post, url,
                () => new StringContent(JsonConvert.SerializeObject(profile), Encoding.UTF8, "application/json"));
        }
    }
}
