/*
 * Local picture store keyed by Guid: check whether a picture exists, read and write its bytes
 * asynchronously, generate a thumbnail that returns a string, and delete a picture, or a thumbnail
 * by its path.
 */
using System;
using System.Threading.Tasks;

namespace LeadershipOIApp.Services.Interfaces
{
    public interface IPictureService
    {
        bool PictureExists(Guid pictureId);

        Task<byte[]> RetrieveLocalPicture(Guid pictureId);

        Task WriteLocalPicture(Guid pictureId, byte[] content);

        Task<string> GenerateLocalPictureThumbnail(Guid pictureId);

        void DeletePicture(Guid pictureId);

        void DeleteThumbnail(string path);
    }
}
