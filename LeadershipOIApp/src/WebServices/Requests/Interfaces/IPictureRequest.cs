/*
 * Downloads a picture response by Guid, and uploads a Picture with its bytes, reporting success as
 * a bool.
 */
using LeadershipOIApp.Models;
using System;
using System.Threading.Tasks;

namespace LeadershipOIApp.WebServices.Requests.Interfaces
{
    public interface IPictureRequest
    {
        Task<GetPictureResponse> GetPicture(Guid id);

        Task<bool> UploadPicture(Picture picture, byte[] content);
    }
}
