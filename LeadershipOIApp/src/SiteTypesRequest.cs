/*
 * Asks the server for site types by version: the version is appended to the site-types address, a
 * GET request is sent through the shared base class, and the parsed answer is returned.
 */
using System;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class SiteTypesRequest : PELSARARequest, ISiteTypesRequest
    {
        public SiteTypesRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        /// <summary>
        /// The version becomes the last path segment: "6" gives ".../api/TypeSite/CheckVersion/6".
        /// The method returns null when CreateRequest returns false.
        /// </summary>
        public async Task<SiteTypesModel> StartRequestAsync(string version)
        {
            SiteTypesModel response = null;
            // A null version leaves only the slash, since string concatenation treats null as an
            // empty string.
            version = "/" + version;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_SITETYPES) + version, MethodsEnum.GET))
            {
                // The model is passed on as SendRequestAsync gives it, without any check.
                response = await SendRequestAsync<SiteTypesModel>();
            }

            return response;
        }
    }
}
