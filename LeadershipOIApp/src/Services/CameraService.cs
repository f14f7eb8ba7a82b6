/*
 * Obtains photos through the Media plugin, either from the camera or from the gallery, and stores
 * each one at the local picture path that the path service derives from a new GUID. After the file
 * is in place, the image service corrects its orientation. The caller receives a Picture that
 * carries only that GUID and the capture time, so the file is found again through the path
 * service. Both methods return null when the plugin is unavailable or no photo was obtained.
 */
namespace LeadershipOIApp.Services
{
    using System;
    using System.Threading.Tasks;
    using LeadershipOIApp.Core;
    using LeadershipOIApp.Models;
    using LeadershipOIApp.Services.Interfaces;

    using Plugin.Media;
    using Plugin.Media.Abstractions;

    /// <summary>
    /// A service to take pictures and make them available to the app.
    /// </summary>

    public class CameraService : ICameraService
    {
        private readonly IPathService pathService;
        private readonly IImageService imageService;
        private readonly ILogger logger;

        public CameraService(IPathService pathService, IImageService imageService, ILogger logger)
        {
            this.pathService = pathService;
            this.imageService = imageService;
            this.logger = logger;
        }

        /// <summary>
        /// Takes a picture and saves it in a temporary location.
        /// </summary>
        /// <returns>Returns a new picture model when taking the picture is successful. Returns null, if not.</returns>
        public async Task<Picture> TakePictureAsync()
        {
            // All three checks must pass: initialization, camera presence, and photo support.
            // Otherwise the method returns null without prompting.
            if (await CrossMedia.Current.Initialize() && CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // The GUID both names the captured JPEG and identifies the returned Picture.
                var pictureIdentifier = Guid.NewGuid();
                MediaFile file = null;
                try
                {
                    // Requests medium size at 70 percent JPEG quality.
                    file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Name = $"{pictureIdentifier}.jpg", CompressionQuality = 70, PhotoSize = PhotoSize.Medium });
                }
                catch (MediaPermissionException)
                {
                    // A permission or cancellation exception is logged and leaves the file null,
                    // so the method returns null. Other exceptions propagate.
                    this.logger.Log("Permission to camera or media storage denied");
                }
                catch (TaskCanceledException e)
                {
                    this.logger.Log("Take Photo task was cancelled", e);
                }

                if (file != null)
                {
                    var pictureFilePath = file.Path;
                    // The file is moved only when the plugin stored it somewhere other than the
                    // expected picture path for this GUID.
                    if (!pictureFilePath.Equals(this.pathService.GetPicturePath(pictureIdentifier)))
                    {
                        pictureFilePath = this.pathService.MoveFromTempPath(pictureFilePath, pictureIdentifier);
                    }

                    this.imageService.FixOrientation(pictureFilePath);
                    // The Taken time is local device time.
                    return new Picture { Id = pictureIdentifier, Taken = DateTime.Now };
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Gets a picture from the gallery.
        /// </summary>
        /// <returns>Returns a new picture model when a picture is selected. Returns null, if not.</returns>
        public async Task<Picture> PickPictureAsync()
        {
            if (await CrossMedia.Current.Initialize() && CrossMedia.Current.IsPickPhotoSupported)
            {
                // Unlike the camera path, this call has no exception handling, so plugin errors
                // reach the caller.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 70, PhotoSize = PhotoSize.Medium });
                if (file != null)
                {
                    var pictureIdentifier = Guid.NewGuid();
                    // Gallery picks are always moved to the picture path derived from a freshly
                    // generated GUID.
                    var pictureFilePath = this.pathService.MoveFromTempPath(file.Path, pictureIdentifier);
                    this.imageService.FixOrientation(pictureFilePath);
                    return new Picture { Id = pictureIdentifier, Taken = DateTime.Now };
                }
            }

            return null;
        }
    }
}
