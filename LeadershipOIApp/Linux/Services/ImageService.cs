using System.IO;
using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// Turns a picture file upright according to its EXIF orientation.
    /// </summary>
    public class ImageService : IImageService
    {
        public bool FixOrientation(string path)
        {
            var content = File.ReadAllBytes(path);
            var upright = ThumbnailService.Orient(content, out var changed);
            if (changed)
            {
                File.WriteAllBytes(path, upright);
            }
            return changed;
        }
    }
}
