using System;
using System.Net;
using System.Threading.Tasks;

using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;

namespace LeadershipOIApp
{
    public class VisitRequest : PELSARARequest, IVisitRequest
    {
        public VisitRequest(IUserService userService, ILogger logger, ILocalize localizationService) :
            base(userService, logger, localizationService)
        {

        }

        /// <summary>
        /// The visits of the signed-in user. The method returns null when CreateRequest returns
        /// false.
        /// </summary>
        public async Task<VisitsModel> GetVisits()
        {
            VisitsModel response = null;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_VISITS), MethodsEnum.GET))
            {
                response = await SendRequestAsync<VisitsModel>();
            }

            return response;
        }

        /// <summary>
        /// POSTs a new visit; visits[0] of the answer is the stored visit with its server id.
        /// </summary>
        public Task<VisitsModel> CreateVisit(VisitModel visit)
        {
            return SendVisitAsync(PELSARAWebServicesUrl.SUBMIT_VISIT, MethodsEnum.POST, visit);
        }

        /// <summary>
        /// PUTs a visit that the server already holds (Id > 0).
        /// </summary>
        public Task<VisitsModel> UpdateVisit(VisitModel visit)
        {
            return SendVisitAsync(PELSARAWebServicesUrl.UPDATE_VISIT, MethodsEnum.PUT, visit);
        }

        /// <summary>
        /// The visit id becomes the last path segment of a DELETE: 12 gives ".../api/Visit/12".
        /// True only when the server answers that it deleted the visit.
        /// </summary>
        public async Task<bool> DeleteVisit(int visitId)
        {
            VisitDeleteResponseModel response = null;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.GET_VISITS) + "/" + visitId, MethodsEnum.DELETE))
            {
                response = await SendRequestAsync<VisitDeleteResponseModel>();
            }

            return response != null && response.IsValid && response.Deleted;
        }

        /// <summary>
        /// Asks the server to e-mail the visit's report to the addresses (separated by ';'). A
        /// refused or failed request throws, with the error message.
        /// </summary>
        public async Task EmailVisitDetails(int visitId, string emails)
        {
            StatusModel response = null;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.SHARE_VISIT), MethodsEnum.POST))
            {
                var body = await WriteHttpBodyAsync<StatusModel>(new { VisitId = visitId, Emails = emails });
                response = body.Item1 || body.Item2 == null ? await SendRequestAsync<StatusModel>() : body.Item2;
            }

            if (response == null || !response.IsValid)
            {
                throw new WebException(response?.GetErrorMessage() ?? "Visit " + visitId + " could not be shared");
            }
        }

        private async Task<VisitsModel> SendVisitAsync(PELSARAWebServicesUrl url, MethodsEnum method, VisitModel visit)
        {
            VisitsModel response = null;

            if (CreateRequest(PELSARAWebServices.Instance.GetUrl(url), method))
            {
                var body = await WriteHttpBodyAsync<VisitsModel>(visit);
                // Without a connection the body is not written and SendRequestAsync gives the
                // matching error model.
                response = body.Item1 || body.Item2 == null ? await SendRequestAsync<VisitsModel>() : body.Item2;
            }

            return response;
        }
    }
}
