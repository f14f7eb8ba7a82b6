// Stand-in for the Xam.Plugin.Media package (Plugin.Media, Plugin.Media.Abstractions).
// There is no camera and no gallery here: "taking" a photo draws a new JPEG (a coloured
// gradient with the date and time) into a temporary file; "picking" one copies the next
// image of the folder named by STANDIN_GALLERY into a temporary file (null when it has none).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new StandInMedia();
    }

    internal class StandInMedia : IMedia
    {
        private int nextGalleryImage;

        /// <summary>
        /// These three flags are fixed at true here, whereas the plugin reports what the device
        /// actually supports.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// This stub never returns null and never throws MediaPermissionException, unlike the
        /// plugin, which gives null when the user cancels and throws when camera or storage
        /// permission is denied.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var now = DateTime.Now;
            var scale = Scale(options.PhotoSize);
            int width = (int)(1600 * scale), height = (int)(1200 * scale);
            var hue = (float)(now.TimeOfDay.TotalSeconds * 7 % 360);

            var path = TempPath(string.IsNullOrEmpty(options.Name) ? Guid.NewGuid() + ".jpg" : options.Name);
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                var canvas = surface.Canvas;
                using (var paint = new SKPaint())
                {
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(0, 0), new SKPoint(width, height),
                        new[] { SKColor.FromHsv(hue, 70, 95), SKColor.FromHsv((hue + 120) % 360, 80, 45) },
                        SKShaderTileMode.Clamp);
                    canvas.DrawRect(0, 0, width, height, paint);
                }

                using (var font = new SKFont(SKTypeface.Default, height / 12f))
                using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true })
                {
                    canvas.DrawText(now.ToString("yyyy-MM-dd HH:mm:ss"), width / 2f, height / 2f, SKTextAlign.Center, font, paint);
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, Quality(options.CompressionQuality)))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }

            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>
        /// The PhotoSize option is ignored here and JPEG files are copied unchanged, so
        /// CompressionQuality only affects PNG sources; the plugin resizes and compresses the
        /// picked photo to match the options.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var folder = Environment.GetEnvironmentVariable("STANDIN_GALLERY");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Task.FromResult<MediaFile>(null);
            }

            var images = Directory.GetFiles(folder)
                .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
            if (images.Length == 0)
            {
                return Task.FromResult<MediaFile>(null);
            }

            var source = images[this.nextGalleryImage++ % images.Length];
            var path = TempPath(Guid.NewGuid() + ".jpg");
            if (Path.GetExtension(source).ToLowerInvariant() == ".png")
            {
                // The app keeps pictures as JPEG: a PNG is re-encoded.
                using (var bitmap = SKBitmap.Decode(source))
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, Quality(options?.CompressionQuality ?? 100)))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
            else
            {
                File.Copy(source, path, true);
            }

            return Task.FromResult(new MediaFile(path));
        }

        private static string TempPath(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "standin-media");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetFileName(name));
        }

        private static int Quality(int compressionQuality) => compressionQuality <= 0 || compressionQuality > 100 ? 100 : compressionQuality;

        private static double Scale(PhotoSize size)
        {
            switch (size)
            {
                case PhotoSize.Small: return 0.25;
                case PhotoSize.Medium: return 0.5;
                case PhotoSize.Large: return 0.75;
                default: return 1;
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            this.Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(this.Path);

        public void Dispose()
        {
        }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(string message) : base(message)
        {
        }
    }
}
