/*
 * Corrects the orientation of the image at a path and returns a bool result.
 */
namespace LeadershipOIApp.Services.Interfaces
{
    public interface IImageService
    {
        bool FixOrientation(string path);
    }
}
