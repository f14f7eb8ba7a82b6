namespace LeadershipOIApp.Services
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using LeadershipOIApp.Core;
    using LeadershipOIApp.Services.Interfaces;

    /// <summary>
    /// A service to load, generate thumbnails and delete pictures locally.
    /// </summary>
    public class PictureService : IPictureService
    {
        private static readonly Regex ThumbnailRegex = new Regex(@"\.jpg$", RegexOptions.Compiled);
        private const string ThumbnailSuffix = "_thumb.jpg";

        private readonly IThumbnailService thumbnailService;

        private readonly IPathService pathService;
        private readonly ILogger logger;

        public PictureService(IThumbnailService thumbnailService, IPathService pathService, ILogger logger)
        {
            this.thumbnailService = thumbnailService;
            this.pathService = pathService;
            this.logger = logger;
        }

        /// <summary>
        /// Checks if the picture is already loaded locally.
        /// </summary>
        /// <param name="pictureId">The picture identifier.</param>
        /// <returns>Returns true, if the picture exists.</returns>
        public bool PictureExists(Guid pictureId)
        {
            return File.Exists(this.pathService.GetPicturePath(pictureId));
        }

        /// <summary>
        /// Load the picture content from the local picture path.
        /// </summary>
        /// <param name="pictureId">The picture identifier.</param>
        /// <returns>Returns the picture content.</returns>
        public async Task<byte[]> RetrieveLocalPicture(Guid pictureId)
        {
            var path = this.pathService.GetPicturePath(pictureId);
            try
            {
                return await Task.Run(() => File.ReadAllBytes(path));
            }
            catch (Exception ex)
            {
                this.logger.Log($"Error getting picture {path}", ex);
                return null;
            }
        }

        /// <summary>
        /// Save the picture content to the local picture path.
        /// </summary>
        /// <param name="pictureId">The picture identifier.</param>
        /// <param name="content">The picture content.</param>
        /// <returns>A task representing the operation.</returns>
        public async Task WriteLocalPicture(Guid pictureId, byte[] content)
        {
            try
            {
                var path = this.pathService.GetPicturePath(pictureId);

                if (!File.Exists(path))
                {
                    content = this.thumbnailService.GeneratePictureWithOrientation(content);
                    await File.WriteAllBytesAsync(path, content);
                }
            }
            catch (Exception e)
            {
                this.logger.Log($"Error saving picture: {pictureId}", e);
            }
        }

        /// <summary>
        /// Generates a thumbnail from the the picture content.
        /// </summary>
        /// <param name="pictureId">The picture identifier.</param>
        /// <returns>Returns the new thumbnail path.</returns>
        public async Task<string> GenerateLocalPictureThumbnail(Guid pictureId)
        {
            const int thumbnailWidth = 400;
            const int thumbnailHeight = 400;
            const int quality = 85;

            var path = this.pathService.GetPicturePath(pictureId);

            if (File.Exists(path))
            {
                var thumbnailPath = ThumbnailRegex.Replace(path, ThumbnailSuffix);

                if (!File.Exists(thumbnailPath))
                {
                    var success = false;

                    await Task.Run(() =>
                    {
                        var pictureContent = File.ReadAllBytes(path);
                        if (pictureContent != null && pictureContent.Length > 0)
                        {
                            var thumbnailContent = this.thumbnailService.GenerateThumbnail(pictureContent, thumbnailWidth, thumbnailHeight, quality);
                            if (thumbnailContent != null && thumbnailContent.Length > 0)
                            {
                                if (File.Exists(thumbnailPath))
                                {
                                    this.logger.Log("Thumbnail " + thumbnailPath + " already exists when trying to generate it. Same Image must be assigned to multiple Visits");
                                    success = false;
                                    return;
                                }

                                try // Let's not loose time when we could not save thumbnail
                                {
                                    File.WriteAllBytes(thumbnailPath, thumbnailContent);
                                    success = true;
                                }
                                catch (Exception ex)
                                {
                                    this.logger.Log("Failed to create Thumbnail "+ thumbnailPath, ex);
                                    success = false;
                                }
                            }
                        }
                    }).ConfigureAwait(false);
                    return success ? thumbnailPath : null;
                }

                return thumbnailPath;
            }
            else
            {
                this.logger.Log("Picture file '" + path +"' does not exist when trying to generate Thumbnail");
            }
            return null;
        }

        /// <summary>
        /// Deletes the picture (and its thumbnail) for the provided picture identifier.
        /// </summary>
        /// <param name="pictureId">The picture identifier.</param>
        public void DeletePicture(Guid pictureId)
        {
            var path = this.pathService.GetPicturePath(pictureId);
            this.DeleteThumbnail(path);
            File.Delete(path);
        }

        /// <summary>
        /// Deletes the thumbnail for the provided picture path.
        /// </summary>
        /// <param name="path">The picture path.</param>
        public void DeleteThumbnail(string path)
        {
            File.Delete(ThumbnailRegex.Replace(path, ThumbnailSuffix));
        }
    }
}
