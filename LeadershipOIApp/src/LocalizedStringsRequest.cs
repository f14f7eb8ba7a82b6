/*
 * Fetches the localized strings for a given version with a GET on the LocalizedString CheckVersion
 * address, with the version appended as a path segment. The inherited CreateRequest builds the
 * request and SendRequestAsync deserializes the reply.
 */
using System;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class LocalizedStringsRequest : PELSARARequest, ILocalizedStringsRequest
    {
        public LocalizedStringsRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        public async Task<LocalizedStringsModel> StartRequestAsync(string version)
        {
            LocalizedStringsModel response = null;
            version = "/" + version;

            // A false result from CreateRequest skips sending, so callers must handle a null
            // model.
            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_LOCALIZED_STRINGS) + version, MethodsEnum.GET))
            {
                response = await SendRequestAsync<LocalizedStringsModel>();
            }

            return response;
        }
    }
}
