/*
 * Drives the gallery of pictures for one visit. On arrival it wraps each of the visit's pictures
 * in a PictureViewModel with its thumbnail, and it keeps that list in step with the visit's own
 * Pictures list. An editing mode lets the user select pictures and remove them, which also deletes
 * their files through the picture service; picking or taking a picture adds it to both lists. Each
 * change to the visit's pictures sends a "MyItemsChanged" message and marks the visit dirty, and
 * saving is left to whatever owns the visit.
 */
namespace LeadershipOIApp.ViewModels
{
    using Core;
    using Repositories.Interfaces;
    using LeadershipOIApp.Services.Interfaces;
    using LeadershipOIApp.WebServices.Models;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Models;
    using Xamarin.Forms;

    public class PicturesGalleryPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IVisitsRepository visitsRepository;
        private readonly IPictureService pictureService;
        private readonly ICameraService cameraService;
        private VisitViewModel visit;
        private ObservableCollection<PictureViewModel> pictures;
        private bool isEditing;
        /// <summary>
        /// Kept equal to the number of selected pictures while editing, and reset to 0 when editing
        /// ends.
        /// </summary>
        private int selectedPicturesCount;
        public PicturesGalleryPageViewModel(IVisitsRepository visitsRepository, IPictureService pictureService, ICameraService cameraService)
        {
            this.visitsRepository = visitsRepository;
            this.pictureService = pictureService;
            this.cameraService = cameraService;
            this.Pictures = new ObservableCollection<PictureViewModel>();
            this.ToggleEditingCommand = new Command(this.ExecuteToggleEditing);
            this.ToggleSelectionCommand = new Command(this.ExecuteToggleSelection);
            this.RemoveSelectedPicturesCommand = new Command(this.ExecuteRemoveSelectedPictures);
            this.PickPictureCommand = new Command(this.ExecutePickPicture);
            this.TakePictureCommand = new Command(this.ExecuteTakePicture);
        }

        public ObservableCollection<PictureViewModel> Pictures
        {
            get
            {
                return this.pictures;
            }
            set
            {
                this.SetProperty(ref this.pictures, value);
            }
        }

        public bool IsEditing
        {
            get
            {
                return this.isEditing;
            }
            set
            {
                this.SetProperty(ref this.isEditing, value);
            }
        }

        public int SelectedPicturesCount
        {
            get
            {
                return this.selectedPicturesCount;
            }
            set
            {
                this.SetProperty(ref this.selectedPicturesCount, value);
            }
        }

        public ICommand ToggleEditingCommand { get; private set; }

        public ICommand ToggleSelectionCommand { get; private set; }

        public ICommand RemoveSelectedPicturesCommand { get; private set; }

        public ICommand PickPictureCommand { get; private set; }

        public ICommand TakePictureCommand { get; private set; }

        public async void OnNavigatedTo(object argument)
        {
            this.IsEditing = false;
            // The argument must be a VisitViewModel; the cast throws otherwise.
            this.visit = (VisitViewModel)argument;
            this.Pictures.Clear();
            // The new list is filled off-screen and assigned once, so the view gets a single
            // Pictures change instead of one per item while thumbnails load.
            ObservableCollection<PictureViewModel> pictures = new ObservableCollection<PictureViewModel>();
            foreach (Picture data in this.visit.Data.Pictures)
            {
                var viewModel = new PictureViewModel(data, this.pictureService);
                await viewModel.InitializeAsync();
                pictures.Add(viewModel);
            }
            this.Pictures = pictures;
        }

        public void OnNavigatedFrom()
        {
            // Leaving while in edit mode goes through the toggle, so every selection flag and the
            // count are cleared before the list is emptied.
            if (this.IsEditing)
            {
                this.ExecuteToggleEditing(null);
            }

            this.Pictures.Clear();
        }

        private void ExecuteToggleEditing(object obj)
        {
            this.IsEditing = !this.IsEditing;

            // Only turning editing off clears selections; turning it on keeps them as they are.
            if (!this.IsEditing)
            {
                this.SelectedPicturesCount = 0;
                foreach (PictureViewModel picture in this.Pictures)
                {
                    picture.IsSelected = false;
                }
            }
        }

        private void ExecuteToggleSelection(object obj)
        {
            // Taps outside edit mode do nothing; the count is recounted over the whole list rather
            // than adjusted by one, so it always matches the flags.
            if (this.IsEditing)
            {
                var viewModel = (PictureViewModel)obj;
                viewModel.IsSelected = !viewModel.IsSelected;
                this.SelectedPicturesCount = this.Pictures.Count(p => p.IsSelected);
            }
        }

        private async void ExecuteRemoveSelectedPictures(object obj)
        {
            if (this.IsEditing)
            {
                // Both lists are materialized before Clear, since the lazy queries would otherwise
                // read the emptied collection; the bound list is then refilled with the unselected
                // pictures.
                var remainingPictures = this.Pictures.Where(p => !p.IsSelected).ToList();
                var selectedPictures = this.Pictures.Where(p => p.IsSelected).ToList();
                this.Pictures.Clear();
                foreach (PictureViewModel remainingPicture in remainingPictures)
                {
                    this.Pictures.Add(remainingPicture);
                }

                this.IsEditing = false;
                this.SelectedPicturesCount = 0;

                foreach (PictureViewModel viewModel in selectedPictures)
                {
                    // Each removed picture is dropped from the visit's data when present, and its
                    // stored file is deleted by Id in either case.
                    if (this.visit.Data.Pictures.Contains(viewModel.Data))
                    {
                        this.visit.Data.Pictures.Remove(viewModel.Data);
                    }

                    this.pictureService.DeletePicture(viewModel.Data.Id);
                }

                MessagingCenter.Send(this, "MyItemsChanged");
                this.visit.Data.IsDirty = true;
            }
        }

        private async void ExecutePickPicture(object obj)
        {
            var picture = await this.cameraService.PickPictureAsync();
            await this.SavePictureAsync(picture);
        }

        private async void ExecuteTakePicture(object obj)
        {
            var picture = await this.cameraService.TakePictureAsync();
            await this.SavePictureAsync(picture);
        }

        private async Task SavePictureAsync(Picture picture)
        {
            // A null picture from the camera service is ignored; otherwise the thumbnail is
            // created before the item enters the bound list.
            if (picture != null)
            {
                var newPictureViewModel = new PictureViewModel(picture, this.pictureService);
                await newPictureViewModel.InitializeAsync();
                this.Pictures.Add(newPictureViewModel);
                this.visit.Data.Pictures.Add(picture);

                MessagingCenter.Send(this, "MyItemsChanged");
                this.visit.Data.IsDirty = true;
            }
        }
    }
}
