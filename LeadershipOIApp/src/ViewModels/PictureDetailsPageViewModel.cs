/*
 * Supplies the title and file path for a page that shows one picture, both taken from the
 * PictureViewModel passed on navigation.
 */
namespace LeadershipOIApp.ViewModels
{
    using Core;
    using LeadershipOIApp.Services.Interfaces;

    public class PictureDetailsPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IPathService pathService;
        private PictureViewModel picture;
        private string pageTitle;
        private string path;

        public PictureDetailsPageViewModel(IPathService pathService)
        {
            this.pathService = pathService;
        }

        public string PageTitle
        {
            get
            {
                return this.pageTitle;
            }
            private set
            {
                this.SetProperty(ref this.pageTitle, value);
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            private set
            {
                this.SetProperty(ref this.path, value);
            }
        }

        public void OnNavigatedTo(object argument)
        {
            // The argument must be a PictureViewModel; the direct cast throws InvalidCastException
            // for any other non-null type.
            this.picture = (PictureViewModel)argument;
            // The "G" format gives the current culture's general date with long time.
            this.PageTitle = string.Format("{0:G}", this.picture.Data.Taken);
            // The path comes from the path service, looked up by the picture's Id.
            this.Path = this.pathService.GetPicturePath(this.picture.Data.Id);
        }

        public void OnNavigatedFrom()
        {
        }
    }
}
