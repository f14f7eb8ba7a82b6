/*
 * Holds one shared set of sign-in settings and the API base address, created on first use of
 * Instance. GetUrl joins BaseUrl with a fixed path per PELSARAWebServicesUrl value, and the
 * request classes append their own segments, such as a version, to the result.
 */
using System;

namespace LeadershipOIApp
{
    /// <summary>
    /// Holds the sign-in settings and the API base address, and turns each PELSARAWebServicesUrl
    /// value into a full request URL.
    /// </summary>
    public class PELSARAWebServices
    {
        private System.Array envBaseUrl;
        /// <summary>
        /// Protected, so outside code gets an instance only through Instance, apart from
        /// subclasses.
        /// </summary>
        protected PELSARAWebServices()
        {
            AzureAdClientId = "YOUR_AZURE_AD_CLIENT_ID";
            AzureAdAuthority = "YOUR_AZURE_AD_TENANT_ID";
            AzureAdScopes = new string[]
            {   "User.Read", "openid", "profile",
                "api://YOUR_AZURE_AD_CLIENT_ID/access_apis"
            };
            // The PELSARA_API_URL environment variable overrides the built-in address, but it is
            // read only once, here; changing the variable afterwards has no effect on the shared
            // instance.
            BaseUrl = Environment.GetEnvironmentVariable("PELSARA_API_URL") ?? "https://api-leadadviser-oi.example";
        }

        public string AzureAdClientId { get; protected set; }

        public string AzureAdAuthority { get; protected set; }

        public string[] AzureAdScopes { get; protected set; }

        public string BaseUrl { get; protected set; }

        private static PELSARAWebServices instance = null;

        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards, so every
        /// request sees the same BaseUrl and sign-in settings.
        /// </summary>
        public static PELSARAWebServices Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PELSARAWebServices();
                }
                return instance;
            }
        }

        /// <summary>
        /// Builds each address as BaseUrl plus a fixed path; the result has no trailing slash,
        /// which is why callers prefix their extra segment with "/". GET_VISITS, SUBMIT_VISIT and
        /// UPDATE_VISIT all yield the same "/api/Visit" address. For example, GET_COUNTRIES gives
        /// BaseUrl followed by "/api/Country/CheckVersion".
        /// </summary>
        public string GetUrl(PELSARAWebServicesUrl webServicesUrl)
        {
            var resp = string.Empty;
            switch (webServicesUrl)
            {
                case PELSARAWebServicesUrl.LOGIN:
                    resp = BaseUrl + "/authentication/login";
                    break;
                case PELSARAWebServicesUrl.UPDATEPROFILE:
                    resp = BaseUrl + "/authentication/updateProfile";
                    break;
                case PELSARAWebServicesUrl.GET_SITETYPES:
                    resp = BaseUrl + "/api/TypeSite/CheckVersion";
                    break;
                case PELSARAWebServicesUrl.GET_LINES_OF_BUSINESS:
                    resp = BaseUrl + "/api/LineOfBusiness/CheckVersion";
                    break;
                case PELSARAWebServicesUrl.GET_COUNTRIES:
                    resp = BaseUrl + "/api/Country/CheckVersion";
                    break;
                case PELSARAWebServicesUrl.GET_REGIONS:
                    resp = BaseUrl + "/api/Region/CheckVersion";
                    break;
                case PELSARAWebServicesUrl.GET_VISITS:
                    resp = BaseUrl + "/api/Visit";
                    break;
                case PELSARAWebServicesUrl.SUBMIT_VISIT:
                    resp = BaseUrl + "/api/Visit";
                    break;
                case PELSARAWebServicesUrl.UPDATE_VISIT:
                    resp = BaseUrl + "/api/Visit";
                    break;

                case PELSARAWebServicesUrl.SHARE_VISIT:
                    resp = BaseUrl + "/api/Visit/Shared";
                    break;
                case PELSARAWebServicesUrl.PICTURES:
                    resp = BaseUrl + "/api/Picture";
                    break;
                case PELSARAWebServicesUrl.SETTINGS:
                    resp = BaseUrl + "/api/Settings";
                    break;

                case PELSARAWebServicesUrl.SYSTEM:
                    resp = BaseUrl + "/api/System";
                    break;

                case PELSARAWebServicesUrl.GET_LANGUAGES:
                    resp = BaseUrl + "/api/Language/CheckVersion";
                    break;
                case PELSARAWebServicesUrl.GET_LOCALIZED_STRINGS:
                    resp = BaseUrl + "/api/LocalizedString/CheckVersion";
                    break;

                case PELSARAWebServicesUrl.SET_USER_LANGUAGE:
                    resp = BaseUrl + "/api/Language/ChangeUserProfileLanguage";
                    break;

                // Any value without a case returns an empty string rather than throwing, so a
                // caller that appends "/3" would end up with just "/3".
                default:
                    resp = string.Empty;
                    break;

            }
            return resp;
        }



    }
}
