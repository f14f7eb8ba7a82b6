/*
 * Wraps a Picture for list binding and adds a selection flag used in edit mode plus a thumbnail
 * string that the picture service fills in. Thumbnail stays null until InitializeAsync is awaited,
 * so callers create the view model and initialize it before showing it.
 */
namespace LeadershipOIApp.ViewModels
{
    using System.Threading.Tasks;
    using Core;
    using Models;
    using Services.Interfaces;

    public class PictureViewModel : BindableBase
    {
        private readonly IPictureService pictureService;
        private Picture data;
        private bool isSelected;
        private string thumbnail;

        public PictureViewModel(Picture data, IPictureService pictureService)
        {
            this.pictureService = pictureService;
            this.data = data;
        }

        public Picture Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.SetProperty(ref this.data, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.SetProperty(ref this.isSelected, value);
            }
        }

        public string Thumbnail
        {
            get
            {
                return this.thumbnail;
            }
            set
            {
                this.SetProperty(ref this.thumbnail, value);
            }
        }

        /// <summary>
        /// A null Data leaves Thumbnail unset; otherwise the service generates the thumbnail from
        /// the picture Id.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (this.Data != null)
            {
                this.Thumbnail = await this.pictureService.GenerateLocalPictureThumbnail(this.data.Id);
            }
        }
    }
}
