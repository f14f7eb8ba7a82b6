/*
 * Fetches the lines of business for a given version with a GET on the LineOfBusiness CheckVersion
 * address plus "/" and the version. It uses the same inherited CreateRequest then SendRequestAsync
 * order as the other CheckVersion requests.
 */
using System;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class LinesOfBusinessRequest : PELSARARequest, ILinesOfBusinessRequest
    {
        public LinesOfBusinessRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        public async Task<LinesOfBusinessModel> StartRequestAsync(string version)
        {
            LinesOfBusinessModel response = null;
            version = "/" + version;

            // When CreateRequest returns false, no call is made and the method returns null rather
            // than throwing.
            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_LINES_OF_BUSINESS) + version, MethodsEnum.GET))
            {
                response = await SendRequestAsync<LinesOfBusinessModel>();
            }

            return response;
        }

    }
}
