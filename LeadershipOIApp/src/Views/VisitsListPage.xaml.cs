/*
 * Shows the visits grid and turns taps into navigation. Tapping a grid item opens CreateVisitPage
 * with that visit's data, and the add icon opens it with null after a short press animation.
 * OnInfoIconTapped opens TipsPage. Grid and add taps are ignored and logged while the view model
 * is busy. Each time the page appears, a warning popup is shown if the visits repository reports
 * anomalies, and size changes resize the grid cells.
 */
using Acr.UserDialogs;
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LeadershipOIApp.Renderers;
using LeadershipOIApp.Localized;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitsListPage : PageBase<VisitsListPageViewModel>
    {
        private readonly IVisitsRepository visitsRepository;

        private const string CATEGORY = "VisitsList";
        private const string SUB_CATEGORY = "Tapped";

        public VisitsListPage(INavigationService navigationService, ILogger logger, IVisitsRepository visitsRepository) : base(navigationService, logger)
        {
            this.visitsRepository = visitsRepository;
            InitializeComponent();
            // Grid taps go to ExecuteItemTapped, which expects a VisitViewModel as the tapped
            // item.
            VisitsGrid.TappedCommand = new Command(ExecuteItemTapped);
            var addTap = new TapGestureRecognizer();
            addTap.Tapped += OnAddIconTapped;
            addIcon.GestureRecognizers.Add(addTap);
            this.SizeChanged += OnSizeChanged;
            logger.Log(CATEGORY);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is not cleared here, so the popup reappears on every appearance while it
            // stays set.
            if (visitsRepository.AnomaliesDetected)
            {
                var anomalyPopup = new PELSARAConfirmPopup(LocalizedExtension.ProvideValue("Warning"), LocalizedExtension.ProvideValue("DuplicateVisit"), LocalizedExtension.ProvideValue("OKButton"), string.Empty);
                this.DisplayPopup(anomalyPopup);
            }
        }
        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Two items per row; a width of 375 gives MinItemWidth 187 and RowHeight 287.
            VisitsGrid.MinItemWidth = Math.Floor(this.Width / 2);
            VisitsGrid.RowHeight = (int)VisitsGrid.MinItemWidth + 100;
        }

        private void ExecuteItemTapped(object item)
        {
            // An item of any other type makes this cast throw.
            var visit = (VisitViewModel)item;
            if (ViewModel.IsBusy)
            {
                Logger.Log(CATEGORY, "TappedEdit", "While page is Busy");
                return;
            }

            Navigate<CreateVisitPage>(visit.Data);
            Logger.Log(CATEGORY, SUB_CATEGORY, "Modify");
        }

        private async void OnAddIconTapped(object sender, EventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                Logger.Log(CATEGORY, "TappedAdd", "While page is Busy");
                return;
            }

            // Shrinks the icon to 80% and back, 100 ms each way, before navigating.
            await addIcon.ScaleTo(0.8, 100, Easing.Linear);
            await addIcon.ScaleTo(1, 100, Easing.Linear);

            // Null opens the create page for a new visit rather than editing one.
            Navigate<CreateVisitPage>(null);
            Logger.Log(CATEGORY, SUB_CATEGORY, "Add");
        }

        private void OnInfoIconTapped(object sender, EventArgs e)
        {
            Navigate<TipsPage>(null);
            Logger.Log(CATEGORY, SUB_CATEGORY, "Tips");
        }
    }
}
