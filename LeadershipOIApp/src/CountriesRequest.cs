/*
 * Fetches the country list for a given version by appending that version as a path segment to the
 * country CheckVersion address. The inherited CreateRequest builds the GET request and
 * SendRequestAsync sends it; if CreateRequest returns false, nothing is sent and null is returned.
 */
using System;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class CountriesRequest : PELSARARequest, ICountriesRequest
    {
        public CountriesRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        public async Task<CountriesModel> StartRequestAsync(string version)
        {
            CountriesModel response = null;
            // Concatenating a null version yields just "/", so the request still goes out with a
            // trailing slash.
            version = "/" + version;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_COUNTRIES) + version, MethodsEnum.GET))
            {
                response = await SendRequestAsync<CountriesModel>();
            }

            return response;
        }
    }
}
