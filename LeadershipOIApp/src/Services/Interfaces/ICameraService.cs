/*
 * Gets a Picture asynchronously, either by taking a photo or by picking an existing one.
 */
using LeadershipOIApp.Models;
using System.Threading.Tasks;

namespace LeadershipOIApp.Services.Interfaces
{
    public interface ICameraService
    {
        Task<Picture> TakePictureAsync();

        Task<Picture> PickPictureAsync();
    }
}
