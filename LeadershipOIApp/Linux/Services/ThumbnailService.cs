/*
 * Makes JPEG thumbnails and upright copies of pictures with SkiaSharp. GenerateThumbnail decodes
 * the bytes, scales the bitmap to fit inside the requested box while keeping its aspect ratio, and
 * re-encodes it at the given quality. Orient reads the EXIF origin through a codec. When the
 * origin is TopLeft, the input array itself comes back unchanged; otherwise the decoded bitmap is
 * drawn through OriginMatrix onto a new bitmap and encoded at quality 90. Its changed flag lets
 * ImageService skip rewriting a file that is already upright.
 */
using LeadershipOIApp.Services.Interfaces;
using SkiaSharp;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// JPEG thumbnails and upright pictures with SkiaSharp.
    /// </summary>
    public class ThumbnailService : IThumbnailService
    {
        public byte[] GenerateThumbnail(byte[] image, int width, int height, int quality)
        {
            using (var bitmap = Decode(image))
            {
                // One factor for both sides keeps the aspect ratio: a 4000×3000 picture in a
                // 200×200 box gets min(0.05, 0.0667) = 0.05 and becomes 200×150. Max(1, …) keeps a
                // very thin side from truncating to 0 pixels.
                var scale = System.Math.Min((float)width / bitmap.Width, (float)height / bitmap.Height);
                var info = new SKImageInfo(System.Math.Max(1, (int)(bitmap.Width * scale)), System.Math.Max(1, (int)(bitmap.Height * scale)));
                using (var resized = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)))
                {
                    return Encode(resized, quality);
                }
            }
        }

        public byte[] GeneratePictureWithOrientation(byte[] image)
        {
            return Orient(image, out _);
        }

        internal static byte[] Orient(byte[] image, out bool changed)
        {
            SKEncodedOrigin origin;
            using (var codec = SKCodec.Create(new SKMemoryStream(image)))
            {
                origin = codec.EncodedOrigin;
            }
            changed = origin != SKEncodedOrigin.TopLeft;
            if (!changed)
            {
                return image;
            }

            using (var bitmap = Decode(image))
            {
                // These four origins turn the picture a quarter turn, so the upright bitmap swaps
                // width and height.
                var rotated = origin == SKEncodedOrigin.RightTop || origin == SKEncodedOrigin.LeftBottom
                    || origin == SKEncodedOrigin.LeftTop || origin == SKEncodedOrigin.RightBottom;
                using (var upright = new SKBitmap(rotated ? bitmap.Height : bitmap.Width, rotated ? bitmap.Width : bitmap.Height))
                using (var canvas = new SKCanvas(upright))
                {
                    canvas.SetMatrix(OriginMatrix(origin, bitmap.Width, bitmap.Height));
                    canvas.DrawBitmap(bitmap, 0, 0);
                    canvas.Flush();
                    return Encode(upright, 90);
                }
            }
        }

        private static SKMatrix OriginMatrix(SKEncodedOrigin origin, int w, int h)
        {
            switch (origin)
            {
                case SKEncodedOrigin.TopRight: return new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1);
                case SKEncodedOrigin.BottomRight: return new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1);
                case SKEncodedOrigin.BottomLeft: return new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1);
                case SKEncodedOrigin.LeftTop: return new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1);
                // For RightTop, a source point (x, y) lands at (h − y, x), so the source corners
                // (0, 0) and (w, h) map to (h, 0) and (0, w), filling the swapped h×w canvas.
                case SKEncodedOrigin.RightTop: return new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1);
                case SKEncodedOrigin.RightBottom: return new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1);
                case SKEncodedOrigin.LeftBottom: return new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1);
                default: return SKMatrix.Identity;
            }
        }

        private static SKBitmap Decode(byte[] image) => SKBitmap.Decode(image);

        private static byte[] Encode(SKBitmap bitmap, int quality)
        {
            using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                return data.ToArray();
            }
        }
    }
}
