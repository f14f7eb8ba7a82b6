/*
 * Sends requests for subclasses through one HttpClient per instance and deserializes JSON replies
 * into PelsaraModel subtypes. The constructor sets the language, JSON accept, app version and
 * device headers on the client once. SendModelAsync checks connectivity, refreshes the token, puts
 * the current bearer token on the client's default headers through CheckToken, then sends. Errors
 * come back as error models rather than exceptions.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests
{
    public class HttpClientBasedRequest
    {
        protected readonly IUserService userService;
        protected readonly ILogger logger;

        /// <summary>
        /// Shared by every call on this instance, so the Authorization header set by CheckToken
        /// stays on it for later requests.
        /// </summary>
        protected readonly HttpClient client;

        public HttpClientBasedRequest(IUserService userService, ILogger logger, ILocalize localizationService)
        {
            this.userService = userService;
            this.logger = logger;

            client = new HttpClient();

            string osParams = GlobalAppVariables.OsType + "_" + GlobalAppVariables.SystemName + "_" + GlobalAppVariables.SystemVersion + "_" + GlobalAppVariables.UniqueIdentifier + "_" + GlobalAppVariables.ModelType;

            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(localizationService.ApplicationCulture.TwoLetterISOLanguageName));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("app_version", GlobalAppVariables.AppVersion);
            client.DefaultRequestHeaders.Add("os_type", EmailsHelper.RemoveSpecialCharacters(osParams));
        }

        /// <summary>
        /// Virtual so subclasses can supply a different header value; the default is "Bearer "
        /// followed by the user's token.
        /// </summary>
        protected virtual string Token => "Bearer " + this.userService.Token;

        /// <summary>
        /// Replaces the default Authorization header with Token. When the user is logged out, any
        /// existing header is left as it is.
        /// </summary>
        protected virtual void CheckToken()
        {
            if (!this.userService.IsLoggedIn)
                return;

            // Cleared first so the header holds only the current token.
            if (client.DefaultRequestHeaders.Authorization != null)
                client.DefaultRequestHeaders.Remove("Authorization");

            client.DefaultRequestHeaders.Add("Authorization", this.Token);
        }

        /// <summary>
        /// Sends the request with a current bearer token and reads the answer as T. A missing
        /// connection or a failed request gives an error model (Error set).
        /// </summary>
        protected async Task<T> SendModelAsync<T>(string caller, HttpMethod method, string url, Func<HttpContent> content = null) where T : PelsaraModel, new()
        {
            var connection = await NetworkAvailabilityHelpers.IsConnected(this.userService);
            if (connection == ConnectionStatusEnum.NO_WIFI)
            {
                return PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_WIFI_CONNECTION, "ErrorNoWifiTitle".ProvideValue(), "ErrorNoWifiMsg".ProvideValue());
            }
            else if (connection != ConnectionStatusEnum.OK)
            {
                return PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_INTERNET_CONNECTION, "ErrorNoInternetTitle".ProvideValue(), "ErrorNoInternetMsg".ProvideValue());
            }

            try
            {
                // The refresh runs before CheckToken so the header gets the refreshed token.
                await this.userService.RefreshTokenIfNeeded(caller);
                this.CheckToken();

                // content is a factory, so each send builds fresh HttpContent, which is disposed
                // together with the request.
                using (var request = new HttpRequestMessage(method, url) { Content = content?.Invoke() })
                using (var response = await this.client.SendAsync(request))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    // Only 2xx replies are deserialized; the rest are logged with their status
                    // code.
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(body);
                    }

                    this.logger.Log($"[{this.GetType().Name}] Failed Request", new Dictionary<string, string>() {
                        { method.Method, url },
                        { "StatusCode", ((int)response.StatusCode).ToString() }
                    });

                    // The message holds the numeric status and reason, for example "404 Not
                    // Found".
                    return PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_JSON_RESPONSE_SERVER, "ErrorServerTitle".ProvideValue(), $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the refresh, the send or deserialization all end here as a
                // failed-request error model.
                this.logger.Log($"[{this.GetType().Name}] Failed Request", e);

                return PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NAME_FAILED, "ErrorServerTitle".ProvideValue(), e.Message);
            }
        }
    }
}
