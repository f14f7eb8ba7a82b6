using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using System.Net.Http;
using System.Net.Http.Headers;

namespace LeadershipOIApp.WebServices.Requests
{
    public class HttpClientBasedRequest
    {
        protected readonly IUserService userService;
        protected readonly ILogger logger;

        protected readonly HttpClient client;

        public HttpClientBasedRequest(IUserService userService, ILogger logger, ILocalize localizationService)
        {
            this.userService = userService;
            this.logger = logger;

            HttpClientHandler clientHandler = null;
            if (clientHandler != null)
            {
                client = new HttpClient(clientHandler);
            }
            else
            {
                client = new HttpClient();
            }

            string osParams = GlobalAppVariables.OsType + "_" + GlobalAppVariables.SystemName + "_" + GlobalAppVariables.SystemVersion + "_" + GlobalAppVariables.UniqueIdentifier + "_" + GlobalAppVariables.ModelType;

            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(localizationService.ApplicationCulture.TwoLetterISOLanguageName));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("app_version", GlobalAppVariables.AppVersion);
            client.DefaultRequestHeaders.Add("os_type", EmailsHelper.RemoveSpecialCharacters(osParams));
        }

        protected virtual string Token => "Bearer " + this.userService.Token;

        protected virtual void CheckToken()
        {
            if (!this.userService.IsLoggedIn)
                return;

            if (client.DefaultRequestHeaders.Authorization != null)
                client.DefaultRequestHeaders.Remove("Authorization");

            client.DefaultRequestHeaders.Add("Authorization", this.Token);
        }
    }
}
