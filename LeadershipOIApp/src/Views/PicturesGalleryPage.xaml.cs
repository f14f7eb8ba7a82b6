/*
 * Code-behind for a picture gallery page that lays the grid out in three square columns, opens a
 * picture's details on tap unless editing, and animates a floating button that fans out two action
 * buttons. While the page is visible it listens to view-model property changes and a
 * "MyItemsChanged" message that reloads the grid. Both are detached on disappearing, and an open
 * menu is closed first.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Extensions;
using LeadershipOIApp.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PicturesGalleryPage : PageBase<PicturesGalleryPageViewModel>
    {
        /// <summary>
        /// Records whether the button menu is expanded; ToggleFab reads it to choose animation
        /// targets and then flips it.
        /// </summary>
        private bool isFabOpen;

        public PicturesGalleryPage(INavigationService navigationService, ILogger logger) : base(navigationService, logger)
        {
            InitializeComponent();
            this.SizeChanged += OnSizeChanged;
        }

        protected override void OnAppearing()
        {
            isFabOpen = false;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            MessagingCenter.Subscribe<PicturesGalleryPageViewModel>(this, "MyItemsChanged", (sender) => { PicturesGrid.ReloadData(); });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (isFabOpen)
            {
                ToggleFab();
            }

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            MessagingCenter.Unsubscribe<PicturesGalleryPageViewModel>(this, "MyItemsChanged");
            base.OnDisappearing();
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Each cell is a third of the page width, rounded down. For example, a width of 400
            // gives 133, and the row height is set to 133 so cells are square.
            PicturesGrid.MinItemWidth = Math.Floor(Width / 3);
            PicturesGrid.RowHeight = (int)PicturesGrid.MinItemWidth;
        }

        private void OnPictureTapped(object sender, object e)
        {
            // While editing, taps do not navigate.
            if (!ViewModel.IsEditing)
            {
                Navigate<PictureDetailsPage>(e);
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Toggling edit mode collapses an open menu.
            if (e.PropertyName == "IsEditing" && isFabOpen)
            {
                ToggleFab();
            }
        }

        private void ToggleFab()
        {
            PicturesGrid.ReloadData();
            var fromColor = isFabOpen ? (Color)Resources["FabOnColor"] : (Color)Resources["FabOffColor"];
            var toColor = !isFabOpen ? (Color)Resources["FabOnColor"] : (Color)Resources["FabOffColor"];
            // From closed, the icon turns to 45 degrees and the buttons rise 150 and 75 units;
            // from open, all values return to zero.
            var angle = isFabOpen ? 0 : 45;
            var takePictureY = isFabOpen ? 0 : -150;
            var pickPictureY = isFabOpen ? 0 : -75;

            fabCircle.ColorTo(fromColor, toColor, c => fabCircle.BackgroundColor = c, 250, Easing.CubicOut);
            fabPicto.RotateTo(angle, 250, Easing.CubicOut);
            takePicture.TranslateTo(0, takePictureY, 250, Easing.CubicOut);
            pickPicture.TranslateTo(0, pickPictureY, 250, Easing.CubicOut);
            // The flag flips only after the animations start, because their targets depend on the
            // old value.
            isFabOpen = !isFabOpen;
        }

        private void OnFabTapped(object sender, EventArgs e)
        {
            ToggleFab();
        }

        private void OnPictoTapped(object sender, EventArgs e)
        {
            // Tapping the icon can only close the menu, never open it.
            if (isFabOpen)
            {
                ToggleFab();
            }
        }
    }
}
