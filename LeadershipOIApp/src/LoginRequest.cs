/*
 * Sends the login POST with a bearer token and turns the JSON reply into a ProfileModel.
 * StartRequestAsync first calls CreateRequest, which builds an HttpWebRequest into the shared
 * Request property, and then calls SendRequestAsync, which checks connectivity, awaits the
 * response and deserializes it. Errors from sending and parsing are caught rather than thrown. No
 * connection, a DNS failure, an HTTP error or any other exception each becomes an error model from
 * PelsaraModel.GetErrorModel, except a 409 reply, which yields null. A model that carries an Error
 * is logged and still returned.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class LoginRequest : ILoginRequest
    {
        private readonly ILogger logger;
        private readonly ILocalize localizationService;

        /// <summary>
        /// Kept between calls: CreateRequest falls back to the last URI it used when it is given an
        /// empty one.
        /// </summary>
        protected string Uri { set; get; } = string.Empty;

        public LoginRequest(ILogger logger, ILocalize localizationService)
        {
            // The logger is required; localizationService is stored as given and is read in
            // CreateRequest for the Accept-Language header.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.localizationService = localizationService;
        }

        /// <summary>
        /// Shared by the two steps. CreateRequest must fill it before SendRequestAsync, which
        /// otherwise returns the not-instantiated error model.
        /// </summary>
        private HttpWebRequest Request { get; set; }

        public async Task<ProfileModel> StartRequestAsync(string token)
        {
            // For a reference type such as ProfileModel, default is null, so when CreateRequest
            // fails the caller gets null rather than an error model.
            var model = default(ProfileModel);
            if (CreateRequest(token, PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.LOGIN), MethodsEnum.POST) && Request.Headers["Authorization"].Length > 0)
            {
                model = await this.SendRequestAsync<ProfileModel>();
                /**
                  Check if there's an error on the webservice. Any class that extends from SgmModel will have a Error parameter and a IsValid param
                  so it can trigger your code base of a webservice request.
                */
                if (model != null && model.Error != null)
                {
                    // Only the log happens here; the model that carries the error is still
                    // returned, so callers must check Error themselves.
                    logger.Log(model.Error.ErrorMessage, new Exception(model.Error.ErrorCode));
                }
            }

            return model;
        }

        protected bool CreateRequest(String token, string uri = "", MethodsEnum method = MethodsEnum.POST)
        {
            // Cleared first so that a call that fails to build a request cannot leave an earlier
            // request for SendRequestAsync to send.
            Request = null;
            uri = uri ?? string.Empty;
            // A null or empty uri keeps the stored Uri. For example, on a first call with "" while
            // Uri is still empty, no request is made, the failure is logged and false is returned.
            Uri = uri.Length > 0 ? uri : Uri;
            if (Uri.Length > 0)
            {
                Request = WebRequest.CreateHttp(new Uri(Uri));
                Request.ContentType = "application/json; charset=utf8";
                Request.Accept = "application/json";
                Request.PreAuthenticate = true;
                Request.Headers.Add("Authorization", "Bearer " + token);
                // Sends the two-letter code of the app culture, for example "en" for English
                // cultures.
                Request.Headers["Accept-Language"] = localizationService.ApplicationCulture.TwoLetterISOLanguageName;
                Request.Headers["app_version"] = GlobalAppVariables.AppVersion;
                var osParams = GlobalAppVariables.OsType + "_" + GlobalAppVariables.SystemName + "_" + GlobalAppVariables.SystemVersion + "_" + GlobalAppVariables.UniqueIdentifier + "_" + GlobalAppVariables.ModelType;
                // The device fields are joined with underscores and passed through
                // EmailsHelper.RemoveSpecialCharacters before being sent.
                Request.Headers["os_type"] = EmailsHelper.RemoveSpecialCharacters(osParams);
                Request.Method = method.ToString();
                // The POST is sent with an empty body, so the token in the Authorization header is
                // what the server receives.
                Request.ContentLength = 0;
                logger.Log("[LoginRequest] Created", new System.Collections.Generic.Dictionary<string, string>{
                    {"Method", method.ToString()},
                    {"Uri", uri}
                });
            }
            else
            {
                logger.Log("[LoginRequest] Trying to get request without URI");
            }

            return Request != null;
        }

        protected async Task<T> SendRequestAsync<T>() where T : PelsaraModel, new()
        {
            T model = default(T);
            // Connectivity is checked before anything goes on the network; the two failure states
            // return localized error models without sending.
            ConnectionStatusEnum connectionResult = NetworkAvailabilityHelpers.IsConnected();
            if (connectionResult == ConnectionStatusEnum.NO_INTERNET)
            {
                logger.Log("[LoginRequest] No internet connection found: unable to send the request");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_INTERNET_CONNECTION, "ErrorNoInternetTitle".ProvideValue(), "ErrorNoInternetMsg".ProvideValue());
            }
            else if (connectionResult == ConnectionStatusEnum.NO_WIFI)
            {
                logger.Log("[LoginRequest] No wifi connection found with settings restriction: unable to send the request");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_WIFI_CONNECTION, "ErrorNoWifiTitle".ProvideValue(), "ErrorNoWifiMsg".ProvideValue());
            }
            else if (connectionResult == ConnectionStatusEnum.OK && Request != null)
            {
                var authorizationIssue = false;
                var conflictIssue      = false;
                try
                {
                    using (var response = await Request.GetResponseAsync())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            var reader = new StreamReader(stream);
                            // ReadToEnd and the JSON parse both run inside Task.Run, so they
                            // happen off the calling thread. A parse failure throws outside
                            // WebException and is handled by the general catch.
                            model = await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(reader.ReadToEnd()));
                        }
                    }
                }
                catch (WebException exception)
                {
                    logger.Log("[LoginRequest] Failed Request", new System.Collections.Generic.Dictionary<string, string>{
                        {Request.Method, Request.RequestUri.AbsolutePath},
                        {"Exception Details", Newtonsoft.Json.JsonConvert.SerializeObject(LoggingHelpers.GetDetails(exception))}
                    });
                    // A DNS failure gets its own message with the full request URL appended on a
                    // new line.
                    if (exception.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NAME_RESOLUTION_FAILURE, "ErrorServerTitle".ProvideValue(),
                            "ErrorUnableToFindDNS".ProvideValue() + "\n(" + Request.RequestUri.AbsoluteUri + ")");
                    }
                    else
                    {
                        // Only an HTTP reply carries a status code; other WebExceptions leave both
                        // flags false and fall through to the generic server error.
                        if (exception.Response is HttpWebResponse)
                        {
                            var webExceptionResponse = ((HttpWebResponse)exception.Response);
                            authorizationIssue = webExceptionResponse.StatusCode == HttpStatusCode.Unauthorized;
                            conflictIssue      = webExceptionResponse.StatusCode == HttpStatusCode.Conflict;
                        }
                    }

                    // A 401 skips this step because it is replaced below. A 409 skips it too and
                    // nothing replaces it, so the method returns null on a conflict.
                    if (model == null && !authorizationIssue && !conflictIssue)
                    {
                        model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_JSON_RESPONSE_SERVER, "ErrorServerTitle".ProvideValue(),
                            exception.Message);
                    }
                }
                catch (Exception exception)
                {
                    logger.Log("[LoginRequest] Failed Request", new System.Collections.Generic.Dictionary<string, string>{
                        {Request.Method, Request.RequestUri.AbsolutePath},
                        {"Exception Details", Newtonsoft.Json.JsonConvert.SerializeObject(LoggingHelpers.GetDetails(exception))}
                    });
                    // Covers everything that is not a WebException, including malformed JSON in
                    // the reply.
                    model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NAME_FAILED, "ErrorServerTitle".ProvideValue(), exception.Message);
                }
                
                // Authorization may fail silently
                if (authorizationIssue)
                {
                    // Overwrites the null left by the WebException branch with the fixed code
                    // "-1003" and the wrong-login message.
                    model = PelsaraModel.GetErrorModel<T>("-1003", "ErrorAuthenticationTitle".ProvideValue(), "ErrorWrongLoginAlertMsg".ProvideValue());
                }
            }
            else
            {
                logger.Log("[LoginRequest] No request has been instantiated. this.GetRequest() must be called before");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NOT_INSTANTIATED, "ErrorGenericTitle".ProvideValue(), "No request has been instanciated. this.GetRequest() must be called before");
            }

            return model;
        }
    }
}
