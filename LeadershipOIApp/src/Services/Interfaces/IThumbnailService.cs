/*
 * Byte-array image transforms: a thumbnail of a given size and quality, and an
 * orientation-corrected copy.
 */
namespace LeadershipOIApp.Services.Interfaces
{
	public interface IThumbnailService
	{
		byte[] GenerateThumbnail(byte[] image, int width, int height, int quality);
		byte[] GeneratePictureWithOrientation(byte[] image);
	}
}
