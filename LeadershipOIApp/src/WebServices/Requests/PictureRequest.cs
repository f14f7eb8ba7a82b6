/*
 * Fetches and uploads visit pictures over the HTTP client of its base class. Both calls first
 * check connectivity, then refresh the token if needed and call CheckToken before sending. Each
 * failure is logged and turned into null or false, so the caller never sees an exception. A
 * download comes back as JSON deserialized into GetPictureResponse, and an upload goes out as a
 * multipart form.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Models;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Requests
{
    public class PictureRequest : HttpClientBasedRequest, IPictureRequest
    {
        public PictureRequest(IUserService userService, ILogger logger, ILocalize localizationService)
            : base(userService, logger, localizationService)
        {
        }

        /// <summary>
        /// The picture's content from the server; null when it is unknown there, the connection
        /// is missing or the request fails.
        /// </summary>
        public async Task<GetPictureResponse> GetPicture(Guid id)
        {
            // When offline it returns null at once, before any URL is built or any token
            // refreshed, and writes no log entry.
            if (await NetworkAvailabilityHelpers.IsConnected(this.userService) != ConnectionStatusEnum.OK)
            {
                return null;
            }

            // The picture's Guid becomes the last path segment after the PICTURES base URL.
            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.PICTURES) + "/" + id;

            try
            {
                // The refresh runs inside the try, so a failed refresh is logged and yields null
                // instead of throwing.
                await this.userService.RefreshTokenIfNeeded("PictureRequest.GetPicture");
                this.CheckToken();

                using (var response = await this.client.GetAsync(url))
                {
                    // Only a success status is parsed. Any other status is logged with its numeric
                    // code and falls through to the final null.
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<GetPictureResponse>(await response.Content.ReadAsStringAsync());
                    }

                    this.logger.Log("[PictureRequest] Failed to get picture", new Dictionary<string, string>() {
                        { "GET", url },
                        { "StatusCode", ((int)response.StatusCode).ToString() }
                    });
                }
            }
            catch (Exception e)
            {
                // Network, token and JSON errors all end here. The id goes into the message
                // because the URL is not logged on this path.
                this.logger.Log("[PictureRequest] Failed to get picture " + id, e);
            }

            return null;
        }

        /// <summary>
        /// Sends the picture as multipart/form-data: "id", "taken" (ISO 8601) and the JPEG in
        /// "file". True when the server took it.
        /// </summary>
        public async Task<bool> UploadPicture(Picture picture, byte[] content)
        {
            if (await NetworkAvailabilityHelpers.IsConnected(this.userService) != ConnectionStatusEnum.OK)
            {
                return false;
            }

            var url = PELSARAWebServices.Instance.GetUrl(PELSARAWebServicesUrl.PICTURES);

            try
            {
                await this.userService.RefreshTokenIfNeeded("PictureRequest.UploadPicture");
                this.CheckToken();

                // Disposing the form also disposes the parts added to it, including the file
                // content.
                using (var form = new MultipartFormDataContent())
                {
                    var file = new ByteArrayContent(content);
                    file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");

                    form.Add(new StringContent(picture.Id.ToString()), "id");
                    // The "o" round-trip format keeps fractional seconds and the offset
                    // information of the value.
                    form.Add(new StringContent(picture.Taken.ToString("o")), "taken");
                    // The upload's file name is the picture id plus ".jpg"; the same id is also
                    // sent on its own in the "id" field.
                    form.Add(file, "file", picture.Id + ".jpg");

                    using (var response = await this.client.PostAsync(url, form))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            this.logger.Log("[PictureRequest] Failed to upload picture", new Dictionary<string, string>() {
                                { "POST", url },
                                { "Picture", picture.Id.ToString() },
                                { "StatusCode", ((int)response.StatusCode).ToString() }
                            });
                        }

                        // A non-success status was already logged above, so the caller only sees
                        // false.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                this.logger.Log("[PictureRequest] Failed to upload picture " + picture.Id, e);

                return false;
            }
        }
    }
}
