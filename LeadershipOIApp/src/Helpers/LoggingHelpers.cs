/*
 * Turns exceptions into flat key/value details for loggers, and builds and posts a diagnostic
 * report. SendLogs first checks the network. It then gathers device details through
 * GetDeviceDetails, and the user's local database rows and former file stores through
 * GetLocalDataAsync. It posts them as JSON with a bearer token to the System endpoint over one
 * shared HttpClient. Failures inside SendLogs are caught and logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Data;
using LeadershipOIApp.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace LeadershipOIApp.Helpers
{
    /// <summary>
    /// Exception details for the loggers, and the user's diagnostic report.
    /// </summary>
    public static class LoggingHelpers
    {
        #region Private variables

        /// <summary>
        /// One client serves all reports; each request carries its own headers, so the client's
        /// shared defaults are never changed.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        // The stores of the former file persistence (ProfileDataService, VisitDataService): left
        // only when their move into the database failed.
        private static readonly string[] legacyEntityStores = { "ProfileModelV2", "VisitsModelV2" };

        #endregion

        #region Public methods

        /// <summary>
        /// Type, message, source and stack of the exception and of each inner one ("Inner1.Type"...).
        /// A null exception gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetDetails(this Exception exception)
        {
            // Keys stay unique because each level has its own prefix, so Add never meets a
            // duplicate.
            var details = new Dictionary<string, string>();
            var prefix = string.Empty;
            var level = 0;

            // Walks down the InnerException chain: the outer exception has no prefix, its inner
            // one uses Inner1., the next Inner2., so a doubly wrapped error gives Type,
            // Inner1.Type and Inner2.Type.
            while (exception != null)
            {
                details.Add(prefix + "Type", exception.GetType().FullName);
                details.Add(prefix + "Message", exception.Message);
                details.Add(prefix + "Source", exception.Source ?? string.Empty);
                details.Add(prefix + "StackTrace", exception.StackTrace ?? string.Empty);

                // A WebException always adds its Status; the numeric status code is added only
                // when a response came back as an HttpWebResponse.
                if (exception is WebException webException)
                {
                    details.Add(prefix + "WebExceptionStatus", webException.Status.ToString());
                    if (webException.Response is HttpWebResponse response)
                    {
                        details.Add(prefix + "StatusCode", ((int)response.StatusCode).ToString());
                    }
                }

                exception = exception.InnerException;
                // The pre-increment makes the first inner prefix Inner1, not Inner0.
                prefix = $"Inner{++level}.";
            }

            return details;
        }

        /// <summary>
        /// Sends the diagnostic report of the signed-in user (device details, the local visits
        /// and reference versions, what is left of the former file stores) to the API's System
        /// endpoint. The outcome is logged.
        /// </summary>
        public static async Task SendLogs(ILogger logger, IUserService userService, IStorageService storageService)
        {
            try
            {
                // This overload also honours the WiFi-only setting, so no report is sent without
                // WiFi when that setting is "true".
                if (await NetworkAvailabilityHelpers.IsConnected(userService) != ConnectionStatusEnum.OK)
                {
                    logger.Log("SendLogs: not sent as network is not available");
                    return;
                }

                // Logs is already a JSON string, so it is serialized again as one string value
                // inside the report, not as nested objects.
                var report = new
                {
                    UserName = userService.UserName,
                    AppVersion = GlobalAppVariables.AppVersion,
                    OsType = GlobalAppVariables.OsType,
                    Details = GetDeviceDetails(logger),
                    Logs = await GetLocalDataAsync(logger, userService, storageService)
                };

                var token = await userService.RefreshTokenIfNeeded("LoggingHelpers.SendLogs");
                // The OS parameters are joined with underscores, then stripped of other characters
                // for the header, so blanks in a model name, for example, disappear.
                var osParams = GlobalAppVariables.OsType + "_" + GlobalAppVariables.SystemName + "_" + GlobalAppVariables.SystemVersion + "_" + GlobalAppVariables.UniqueIdentifier + "_" + GlobalAppVariables.ModelType;

                using (var request = new HttpRequestMessage(HttpMethod.Post, PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.SYSTEM)))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Headers.Add(GlobalHeaderHttpKeys.APPVERSION, GlobalAppVariables.AppVersion);
                    request.Headers.Add(GlobalHeaderHttpKeys.OSTYPE, EmailsHelper.RemoveSpecialCharacters(osParams));
                    request.Content = new StringContent(JsonConvert.SerializeObject(report), Encoding.UTF8, "application/json");

                    // Any status, errors included, is only logged; SendAsync does not throw on a
                    // non-success code, so the catch sees network and earlier failures only.
                    using (var response = await client.SendAsync(request))
                    {
                        logger.Log("SendLogs", "StatusCode", ((int)response.StatusCode).ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Failures of the network check, database reads, token refresh or send are logged
                // here instead of reaching the caller.
                logger.Log("SendLogs failed", e);
            }
        }

        #endregion

        #region Private methods

        private static Dictionary<string, string> GetDeviceDetails(ILogger logger)
        {
            // ReportDate uses the round-trip format, an ISO 8601 UTC timestamp.
            var details = new Dictionary<string, string>
            {
                { "SystemName", GlobalAppVariables.SystemName },
                { "SystemVersion", GlobalAppVariables.SystemVersion },
                { "ModelType", GlobalAppVariables.ModelType },
                { "UniqueIdentifier", GlobalAppVariables.UniqueIdentifier },
                { "Culture", System.Globalization.CultureInfo.CurrentCulture.Name },
                { "ReportDate", DateTime.UtcNow.ToString("o") }
            };

            // The logger's custom properties go along with every event it sends.
            if (logger is BaseLogger baseLogger)
            {
                // Device values win: a logger property with the same key as one above is skipped.
                foreach (var property in baseLogger.CustomProperties.Where(p => !details.ContainsKey(p.Key)))
                {
                    details.Add(property.Key, property.Value);
                }
            }

            return details;
        }

        private static async Task<string> GetLocalDataAsync(ILogger logger, IUserService userService, IStorageService storageService)
        {
            var data = new Dictionary<string, object>();

            // A context of its own, disposed once both reads are done; AsNoTracking keeps the
            // read-only rows out of its change tracker.
            using (var db = new MobileDbContext())
            {
                var owner = userService.UserName;
                // Only the signed-in user's visits go into the report.
                data.Add("Visits", await db.Visits.AsNoTracking().Where(v => v.Owner == owner).ToListAsync());
                data.Add("EntityVersions", await db.EntityVersions.AsNoTracking().ToListAsync());
            }

            // Each store is read on its own: one that fails is logged and left out of the report,
            // and the rest are still read.
            foreach (var entityStore in legacyEntityStores)
            {
                try
                {
                    data.Add(entityStore, await storageService.Load(entityStore));
                }
                catch (Exception e)
                {
                    logger.Log("SendLogs: failed to read " + entityStore, e);
                }
            }

            // Indented so the report is readable as plain text.
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        #endregion
    }
}
