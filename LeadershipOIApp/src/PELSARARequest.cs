/*
 * Sends JSON requests over HttpWebRequest on behalf of subclasses, in three steps. CreateRequest
 * builds the request with language, version and device headers. WriteHttpBodyAsync optionally
 * serializes and writes a body. SendRequestAsync sends the request and deserializes the reply into
 * a PelsaraModel subtype. The current request lives in the Request property and the last body in
 * lastHttpBodyObj, so one instance handles one request at a time. Failures come back as error
 * models; a 409 reply refreshes the login and resends, and a 401 may send the app to the login
 * page.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LeadershipOIApp
{
    public class PELSARARequest
    {
        private readonly ILogger logger;
        private readonly ILocalize localizationService;

        protected IUserService UserService { get; private set; }

        /// <summary>
        /// The one request being built and sent. CreateRequest replaces it and the other methods
        /// read it, so CreateRequest must run first.
        /// </summary>
        protected HttpWebRequest Request { get; set; }

        /// <summary>
        /// Passing a null userService or logger throws ArgumentNullException. CreateRequest reads
        /// localizationService later for the language header.
        /// </summary>
        public PELSARARequest(IUserService userService, ILogger logger, ILocalize localizationService)
        {
            this.UserService = userService ?? throw new ArgumentNullException(nameof(userService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.localizationService = localizationService;
        }

        /// <summary>
        /// Builds a fresh request for uri, stores it in Request in place of any earlier one, and
        /// returns true. It throws on a null, empty or whitespace uri, and the Uri constructor
        /// throws on a malformed one.
        /// </summary>
        protected bool CreateRequest(string uri, MethodsEnum method = MethodsEnum.POST)
        {
            if (uri == null || String.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Request = WebRequest.CreateHttp(new Uri(uri));

            Request.Method = method.ToString();

            // GET requests carry no body, so only other methods get a JSON content type.
            if (method != MethodsEnum.GET)
            {
                Request.ContentType = "application/json; charset=utf8";
            }
            Request.Accept = "application/json";

            // Sends the two-letter code of the app culture, for example "fr" for a French culture.
            Request.Headers["Accept-Language"] = this.localizationService.ApplicationCulture.TwoLetterISOLanguageName;

            Request.Headers["app_version"] = GlobalAppVariables.AppVersion;

            // Joins OS type, system name, system version, unique identifier and model type with
            // underscores, in that order.
            string osParams = GlobalAppVariables.OsType + "_" + GlobalAppVariables.SystemName + "_" + GlobalAppVariables.SystemVersion + "_" + GlobalAppVariables.UniqueIdentifier + "_" + GlobalAppVariables.ModelType;

            Request.Headers["os_type"] = EmailsHelper.RemoveSpecialCharacters(osParams);

            // WriteHttpBodyAsync overwrites this with the body's byte count; a request that never
            // gets a body is sent with a zero-length body.
            Request.ContentLength = 0; // before writing it can be 0

            return true;
        }

        /// <summary>
        /// Serializes httpBodyObj to JSON and writes it to the current Request; call it after
        /// CreateRequest and before SendRequestAsync. Returns (true, a T marked successful) when
        /// the body is written and (false, an error T) when serializing or opening the stream
        /// fails. Returns (false, null) when connectivity is not OK, so callers must allow a null
        /// model.
        /// </summary>
        protected async Task<Tuple<bool, T>> WriteHttpBodyAsync<T>(object httpBodyObj) where T : PelsaraModel, new()
        {
            // UC - In the case that your session poop while the user is working
            // Need to keep a reference to the last body object set by the user 
            // so that when we try to resend the request we still have it 
            lastHttpBodyObj = httpBodyObj;

            // if connection is ok
            if (await NetworkAvailabilityHelpers.IsConnected(UserService) == ConnectionStatusEnum.OK)
            {
                // Sets the bearer header before the body is written, because HttpWebRequest
                // headers cannot change once writing to the request stream has started.
                await this.SetAuthTokenToNextRequest($"{Request.Method} -> {Request.RequestUri.AbsolutePath}");

                T model = null;
                bool isSuccess = false;

                string httpBodyStr = String.Empty;

                try
                {
                    // JsonConvert.SerializeObject(null) yields the text "null", so a null body
                    // object is written as that text and does not reach the no-data branch.
                    httpBodyStr = JsonConvert.SerializeObject(httpBodyObj) ?? String.Empty;
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_HTTP_WRITE_JSON_SERIALIZE, "ErrorWritingHttpBodyJsonSerializeTitle".ProvideValue(), "ErrorWritingHttpBodyJsonSerializeMsg".ProvideValue() + "_" + ex.Message);
                }

                // before writing it can be 0
                // don't forget to set it otherwise the request body will be empty
                if (isSuccess && (Request != null && httpBodyStr.Length > 0))
                {
                    // ContentLength must be the UTF-8 byte count, not the string length: {"a":"é"}
                    // is 9 characters but 10 bytes.
                    Byte[] data = Encoding.UTF8.GetBytes(httpBodyStr);
                    Request.ContentLength = data.Length;
                    Request.AllowWriteStreamBuffering = true;

                    Stream httpBodyStream = Stream.Null;

                    try
                    {
                        // Any failure to open the stream becomes the Stream.Null sentinel that the
                        // check below tests.
                        httpBodyStream = await Request.GetRequestStreamAsync();
                    }
                    catch
                    {
                        httpBodyStream = Stream.Null;
                    }

                    if (httpBodyStream != null && !httpBodyStream.Equals(Stream.Null))
                    {
                        //Write the providing data to body request
                        httpBodyStream.Write(data, 0, data.Length);
                        httpBodyStream.Flush();
                        httpBodyStream.Close();

                        // This model only signals that the body was sent; it holds no server data.
                        model = new T();
                        model.SetSuccessfulStatus();
                        isSuccess = true;
                    }
                    else
                    {
                        logger.Log("[PELSARARequest] Trying to write http body data but unable to get data stream", "URL", Request.RequestUri.AbsoluteUri);
                        isSuccess = false;
                        model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_HTTP_WRITE_BODY_WRONG_URL, "ErrorWritingHttpBodyWrongUrlTitle".ProvideValue(), "ErrorWritingHttpBodyWrongUrlMsg".ProvideValue() + " (" + Request.RequestUri.AbsoluteUri + ")");
                    }
                }
                else if (Request == null)
                {
                    logger.Log("[PELSARARequest] Trying to write http body data but no request has been set", "IsLoggedIn", this.UserService.IsLoggedIn.ToString());
                    isSuccess = false;
                    model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_HTTP_WRITE_BODY_NO_REQUEST, "ErrorWritingHttpBodyNoRequestTitle".ProvideValue(), "ErrorWritingHttpBodyNoRequestMsg".ProvideValue());
                }
                else if (httpBodyStr.Length <= 0)
                {
                    logger.Log("[PELSARARequest] Trying to write http body data but no data to write");
                    isSuccess = false;
                    model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_HTTP_WRITE_BODY_NO_DATA, "ErrorWritingHttpBodyNoDataTitle".ProvideValue(), "ErrorWritingHttpBodyNoDataMsg".ProvideValue() + "_" + httpBodyStr);
                }

                return new Tuple<bool, T>(isSuccess, model);
            }
            else
            {
                return new Tuple<bool, T>(false, null);
            }
        }

        /// <summary>
        /// Sends the current Request and deserializes the response body into T. A missing
        /// connection, a missing request, network errors and non-success statuses all return error
        /// models. A 409 triggers a login refresh and a resend, and that resend's result is
        /// returned; a 401 returns an authentication error model.
        /// </summary>
        protected async Task<T> SendRequestAsync<T>() where T : PelsaraModel, new()
        {
            T model = null;

            var connectionResult = await NetworkAvailabilityHelpers.IsConnected(UserService);
            if (connectionResult == ConnectionStatusEnum.NO_INTERNET)
            {
                logger.Log("[PELSARARequest] No internet connection found: unable to send the request");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_INTERNET_CONNECTION, "ErrorNoInternetTitle".ProvideValue(), "ErrorNoInternetMsg".ProvideValue());
            }
            else if (connectionResult == ConnectionStatusEnum.NO_WIFI)
            {
                logger.Log("[PELSARARequest] No wifi connection found with settings restriction: unable to send the request");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_NO_WIFI_CONNECTION, "ErrorNoWifiTitle".ProvideValue(), "ErrorNoWifiMsg".ProvideValue());
            }
            else if (connectionResult == ConnectionStatusEnum.OK && Request != null)
            {
                // These flags are set in the WebException handler and acted on after the
                // try/catch, where the refresh and the resend run.
                bool authorizationIssue = false;
                bool conflictIssue = false;

                // Handle tocken auto refresh based on api-response logic
                await this.SetAuthTokenToNextRequest($"{Request.Method} -> {Request.RequestUri.AbsolutePath}");

                try
                {
                    // With HttpWebRequest a non-success HTTP status surfaces as a WebException, so
                    // status handling happens in the catch below.
                    using (WebResponse response = await Request.GetResponseAsync())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(stream);
                            string content = sr.ReadToEnd();

                            // Deserialization runs on the thread pool so a large reply does not
                            // occupy the calling thread.
                            model = await Task.Run(() =>
                            {
                                return JsonConvert.DeserializeObject<T>(content);
                            });
                        }
                    }
                }
                catch (WebException wexc)
                {
                    logger.Log("[PELSARARequest] Failed Request", new Dictionary<string, string>() {
                            { Request.Method, Request.RequestUri.AbsolutePath },
                            { "Exception Details", JsonConvert.SerializeObject(LoggingHelpers.GetDetails(wexc)) }
                        });

                    if (wexc.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NAME_RESOLUTION_FAILURE, "ErrorServerTitle".ProvideValue(), "ErrorUnableToFindDNS".ProvideValue() + "\n" + "(" + Request.RequestUri.AbsoluteUri + ")");
                    }
                    else
                    {
                        // Response is null for failures such as timeouts. In that case neither
                        // flag is set and the generic server error below applies.
                        HttpWebResponse wres = wexc.Response as HttpWebResponse;

                        if (wres != null)
                        {
                            authorizationIssue = wres.StatusCode == HttpStatusCode.Unauthorized;
                            conflictIssue = wres.StatusCode == HttpStatusCode.Conflict;
                        }
                    }

                    // 401 and 409 are left without a model here because they are handled after the
                    // try/catch.
                    if (model == null && !authorizationIssue && !conflictIssue)
                    {
                        model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_JSON_RESPONSE_SERVER, "ErrorServerTitle".ProvideValue(), wexc.Message);
                    }
                }
                catch (Exception exc)
                {
                    logger.Log("[PELSARARequest] Failed Request", new Dictionary<string, string>() {
                            { Request.Method, Request.RequestUri.AbsolutePath },
                            { "Exception Details", JsonConvert.SerializeObject(LoggingHelpers.GetDetails(exc)) }
                        });

                    model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NAME_FAILED, "ErrorServerTitle".ProvideValue(), exc.Message);
                }

                // Refreshes the login, aborts the used request and rebuilds it with the same URL,
                // method and saved body, since an HttpWebRequest cannot be sent twice. The
                // resend's model replaces this one.
                if (conflictIssue)
                {
                    logger.Log("[PELSARARequest] Need to refresh token for request", this.Request.Method, this.Request.RequestUri.AbsolutePath);
                    bool loginRefreshed = await this.UserService.LoginRefreshAsync($"{Request.Method} -> {Request.RequestUri.AbsolutePath}");
                    Request.Abort();

                    if (loginRefreshed)
                    {
                        logger.Log("[PELSARARequest] Need to refresh token [OK] for request", this.Request.Method, this.Request.RequestUri.AbsolutePath);

                        await this.ReCreateRequest<T>();
                        // Handle tocken auto refresh based on api-response logic
                        model = await SendRequestAsync<T>();
                    }
                    else
                    {
                        logger.Log("[PELSARARequest] Need to refresh token [FAILED] for request", this.Request.Method, this.Request.RequestUri.AbsolutePath);
                        model = PelsaraModel.GetErrorModel<T>("-1003", "ErrorAuthenticationTitle".ProvideValue(), "ErrorWrongLoginAlertMsg".ProvideValue());
                    }
                }

                if (authorizationIssue == true)
                {
                    // this is to prevent logins biking if the stored user is disappeared or could not be reached for some unknow reason
                    if (Request != null)
                    {
                        // sameToken is true when the rejected request carried the token
                        // UserService still holds, so no newer token exists. In that case, or when
                        // the user is logged out, the app goes to the login page; an
                        // authentication error model is returned either way.
                        bool sameToken = ("Bearer " + this.UserService.Token).Equals(Request.Headers["Authorization"]);

                        if (!this.UserService.IsLoggedIn || sameToken)
                        {
                            ((App)Application.Current).GoToLogin(); // if authentication issues go back to login page
                        }
                    }

                    model = PelsaraModel.GetErrorModel<T>("-1003", "ErrorAuthenticationTitle".ProvideValue(), "ErrorWrongLoginAlertMsg".ProvideValue());
                }
            }
            else
            {
                // Reached when Request is null while online, or for any connection status other
                // than the three handled above.
                logger.Log("[PELSARARequest] No request has been instantiated", "Note", "this.GetRequest() must be called before");
                model = PelsaraModel.GetErrorModel<T>(GlobalVariablesRequest.ERROR_CODE_REQUEST_NOT_INSTANTIATED, "ErrorGenericTitle".ProvideValue(), "No request has been instanciated. this.GetRequest() must be called before");
            }

            return model;
        }

        /// <summary>
        /// The last body passed to WriteHttpBodyAsync, kept so ReCreateRequest can write it again.
        /// It is never cleared, so it always reflects the latest body write on this instance.
        /// </summary>
        private object lastHttpBodyObj = null;
        /// <summary>
        /// Rebuilds Request from the old request's absolute URI and parsed method string, then
        /// rewrites the saved body only for POST and PUT. Other methods are recreated without a
        /// body.
        /// </summary>
        private async Task ReCreateRequest<T>() where T : PelsaraModel, new()
        {
            MethodsEnum methodEnum;
            Enum.TryParse(Request.Method, out methodEnum);

            this.CreateRequest(Request.RequestUri.AbsoluteUri, methodEnum);

            switch (methodEnum)
            {
                case MethodsEnum.POST:
                case MethodsEnum.PUT:
                    await this.WriteHttpBodyAsync<T>(lastHttpBodyObj);
                    break;
            }
        }

        /// <summary>
        /// Awaits UserService's token refresh and puts the resulting token into Request's
        /// Authorization header. caller is a "METHOD -&gt; path" label passed to the refresh.
        /// </summary>
        private async Task SetAuthTokenToNextRequest(string caller)
        {
            var refToken = await UserService.RefreshTokenIfNeeded(caller);
            Request.Headers["Authorization"] = $"Bearer {refToken}";
        }
    }
}
