/*
 * Wraps two language calls on the inherited request pipeline: a GET of the language list for a
 * version, and a POST that changes the user's profile language. Both first build the address with
 * CreateRequest and then call SendRequestAsync.
 */
using System;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class LanguagesRequest : PELSARARequest, ILanguagesRequest
    {
        public LanguagesRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        public async Task<LanguagesModel> StartRequestAsync(string version)
        {
            LanguagesModel response = null;
            // For example, version "3" turns the address into the Language CheckVersion path
            // followed by "/3".
            version = "/" + version;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_LANGUAGES) + version, MethodsEnum.GET))
            {
                response = await SendRequestAsync<LanguagesModel>();
            }

            return response;
        }

        /// <summary>
        /// Updates the User Profile Language.
        /// </summary>
        public Task<StatusModel> UpdateUserProfileLanguage(string languageCode)
        {
            // The bool from CreateRequest is not checked here, so SendRequestAsync runs whatever
            // it returns; the language code becomes the last path segment.
            CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.SET_USER_LANGUAGE) + "/" + languageCode, MethodsEnum.POST);

            return SendRequestAsync<StatusModel>();
        }
    }
}
