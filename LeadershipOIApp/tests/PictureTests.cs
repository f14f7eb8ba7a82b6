/*
 * UI tests of taking, picking and removing pictures on a new visit. They check that each picture
 * is stored as a JPEG with a "_thumb" copy beside it in the path service's folder and is listed on
 * the visit. They also check that the gallery's details page shows the stored file, titled with
 * the time the picture was taken.
 */
using System;
using System.IO;
using System.Linq;
using FormsHost;
using LeadershipOIApp.Services.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace LeadershipOIApp.Tests
{
    public class PictureTests
    {
        [Fact]
        public void TakingPicturesStoresThemWithThumbnailsOnTheVisit()
        {
            using (var s = Visits.SignedIn())
            {
                Visits.NewVisit(s);
                Phone.Tap("cameraPic");
                // The tap on the placeholder numbered 2 adds a second picture, giving the two
                // asserted below.
                Phone.Tap("PicturePlaceHolder[2]");

                var pictures = Visits.Row("Madrid").GetVisit().Pictures;
                Assert.Equal(2, pictures.Count);
                var paths = s.Resolve<IPathService>();
                foreach (var picture in pictures)
                {
                    Assert.True(File.Exists(paths.GetPicturePath(picture.Id)));
                    // A thumbnail's path is the picture path with ".jpg" replaced by "_thumb.jpg".
                    Assert.True(File.Exists(paths.GetPicturePath(picture.Id).Replace(".jpg", "_thumb.jpg")));
                }

                // The rendered screen must name both thumbnail files.
                Assert.Contains(pictures[0].Id + "_thumb.jpg", s.Screen);
                Assert.Contains(pictures[1].Id + "_thumb.jpg", s.Screen);
            }
        }

        [Fact]
        public void TheGalleryPicksTakesRemovesAndShowsPictures()
        {
            var gallery = Directory.CreateTempSubdirectory("gallery-").FullName;
            // A photo from the device camera, copied into a temporary folder, becomes the one file
            // the gallery offers through STANDIN_GALLERY.
            var photo = CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()).GetAwaiter().GetResult();
            File.Copy(photo.Path, Path.Combine(gallery, "site.jpg"));
            Environment.SetEnvironmentVariable("STANDIN_GALLERY", gallery);
            // The finally clears the variable even when the test fails, so later tests get no
            // gallery.
            try
            {
                using (var s = Visits.SignedIn())
                {
                    Visits.NewVisit(s);
                    Phone.Tap("PicutresGalleryButton");
                    s.See("PicturesGrid");
                    Phone.Tap("pickPicture");
                    Phone.Tap("takePicture");
                    // One picked picture plus one taken picture produce a second thumbnail.
                    Assert.True(Phone.Exists("PictureThumbnail[2]"));

                    // Tap a picture: its details, titled with the date it was taken.
                    Phone.Tap("PictureThumbnail");
                    var details = Phone.CurrentPage;
                    // The page's views are read on the main thread. The result is null when the
                    // content is not an Image with a file source.
                    var image = Phone.Main.Invoke(() => (((ContentPage)details).Content as Image)?.Source as FileImageSource);
                    Phone.Back();

                    // Select the second and remove it.
                    Phone.Tap("ItemMenuConfirm");
                    Phone.Tap("PictureThumbnail[2]");
                    Phone.Tap(Visits.Text("RemoveSelectedPhotos"));
                    Assert.False(Phone.Exists("PictureThumbnail[2]"));
                    // Going back twice leaves the pictures grid, then the visit form, before the
                    // visit is read.
                    Phone.Back();
                    s.See("CityEntry");
                    Phone.Back();
                    s.See("CreateVisitButton");

                    var kept = Visits.Row("Madrid").GetVisit().Pictures.Single();
                    var paths = s.Resolve<IPathService>();
                    // The second picture was removed, so the kept one is the first, whose details
                    // were opened above.
                    Assert.Equal(paths.GetPicturePath(kept.Id), image.File);
                    // The title is the taken time in the current culture's general "G" format.
                    Assert.Equal(string.Format("{0:G}", kept.Taken), details.Title);
                    // Only one thumbnail is left on disk, so removing the second picture also
                    // deleted its thumbnail.
                    Assert.Single(Directory.GetFiles(paths.PicturesFolder, "*_thumb.jpg"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_GALLERY", null);
            }
        }
    }
}
