/*
 * Drives the visits list page by showing visits from the repository, tracking progress while
 * reference data reloads, and rebuilding the list whenever the repository raises VisitSaved. The
 * first arrival, and the next one after a ProfileUpdated message resets firstLoad, shows locally
 * stored visits at once. It then clears and refetches the reference caches in parallel with
 * running UpdateSubmittedVisits and refreshing. Later arrivals only run UpdateSubmittedVisits and
 * refresh. The VisitSaved handler is attached in OnNavigatedTo and removed in OnNavigatedFrom, so
 * those calls must stay paired.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.ViewModels
{
    public class VisitsListPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IVisitsRepository visitsRepository;
        private readonly IPictureService pictureService;
        private readonly ICountriesRepository countriesRepository;
        private readonly IRegionsRepository regionsRepository;
        private readonly ISiteTypesRepository siteTypesRepository;
        private readonly ILinesOfBusinessRepository linesOfBusinessRepository;
        private readonly ILogger logger;
        private bool isBusy;
        private double workProgress;
        private bool firstLoad = true;
        /// <summary>
        /// Visits are held as a list of groups; the code here always builds exactly one group
        /// holding every visit.
        /// </summary>
        private ObservableCollection<ObservableCollection<VisitViewModel>> visits = new ObservableCollection<ObservableCollection<VisitViewModel>>();

        public VisitsListPageViewModel(IVisitsRepository visitsRepository, IPictureService pictureService, ICountriesRepository countriesRepository,
            IRegionsRepository regionsRepository, ISiteTypesRepository siteTypesRepository, ILinesOfBusinessRepository linesOfBusinessRepository, ILogger logger)
        {
            this.visitsRepository = visitsRepository;
            this.pictureService = pictureService;
            this.countriesRepository = countriesRepository;
            this.regionsRepository = regionsRepository;
            this.siteTypesRepository = siteTypesRepository;
            this.linesOfBusinessRepository = linesOfBusinessRepository;
            this.logger = logger;

            // use MessagingCenter as IoC to reload profile in case it has changed in profileviewmodel
            MessagingCenter.Subscribe<ProfileViewModel>(this, "ProfileUpdated", (sender) => firstLoad = true);
        }

        public bool IsBusy { get => isBusy; set => this.SetProperty(ref isBusy, value); }
        public double WorkProgress { get => workProgress; set => this.SetProperty(ref workProgress, value); }
        public ObservableCollection<ObservableCollection<VisitViewModel>> Visits
        {
            get => visits;
            set
            {
                SetProperty(ref visits, value);
                // IsFirstLaunchReady is derived from this collection, so replacing it must also
                // announce that property.
                OnPropertyChanged(nameof(IsFirstLaunchReady));
            }
        }

        /// <summary>
        /// True only when the single group exists but is empty, meaning the repository returned no
        /// visits; the initial empty collection gives false until a load builds the group.
        /// </summary>
        public bool IsFirstLaunchReady => visits != null && visits.Count > 0 && visits[0].Count == 0;

        public async void OnNavigatedTo(object argument)
        {
            logger.Log("VisitsListPageViewModel.OnNavigatedTo started");
            IsBusy = true;
            // Attached on every arrival; without the removal in OnNavigatedFrom, each return to
            // the page would add another handler and another refresh per save.
            visitsRepository.VisitSaved += VisitsRepositoryOnVisitSaved;
              
            if (firstLoad)
            {
                // Cleared before any await, so an arrival during this load takes the lighter path.
                firstLoad = false;
                await ShowLocalVisits("VisitsListPageViewModel.OnNavigatedTo");
                await LoadReferenceDataAndUpdateModifiedVisitsAsync();
            }
            else 
            {
                await UpdateModifiedVisitsAndRefreshAsync();
            }

            IsBusy = false;
            logger.Log("VisitsListPageViewModel.OnNavigatedTo finished");
        }

        private async void VisitsRepositoryOnVisitSaved(object sender, EventArgs e)
        {
            await RefreshVisits("VisitsRepositoryOnVisitSaved");
        }

        private async Task RefreshVisits(string caller)
        {
            logger.Log($"VisitsListPageViewModel.RefreshVisits started. Caller: {caller}");
            // Thumbnails are awaited one visit at a time, and Visits is replaced only once every
            // item is built, so the view sees a single change.
            var visits = await visitsRepository.GetVisitsAsync();
            var visitsCollections = new ObservableCollection<ObservableCollection<VisitViewModel>>();
            visitsCollections.Add(new ObservableCollection<VisitViewModel>());
            foreach (var visit in visits)
            {
                var newVisit = new VisitViewModel(visit, pictureService);
                await newVisit.UpdateThumbnailsAsync();
                visitsCollections[0].Add(newVisit);
            }

            Visits = visitsCollections;
            logger.Log($"VisitsListPageViewModel.RefreshVisits finished");
        }

        private async Task ShowLocalVisits(string caller)
        {
            logger.Log($"VisitsListPageViewModel.ShowLocalVisits started. Caller: {caller}");
            // Same construction as RefreshVisits, but the visits come synchronously from
            // GetLocalVisits instead of GetVisitsAsync.
            var visits = visitsRepository.GetLocalVisits();
            var visitsCollections = new ObservableCollection<ObservableCollection<VisitViewModel>>();
            visitsCollections.Add(new ObservableCollection<VisitViewModel>());
            foreach (var visit in visits)
            {
                var newVisit = new VisitViewModel(visit, pictureService);
                await newVisit.UpdateThumbnailsAsync();
                visitsCollections[0].Add(newVisit);  // put everything as a single month
            }

            Visits = visitsCollections;
            logger.Log($"VisitsListPageViewModel.ShowLocalVisits finished");
        }

        public void OnNavigatedFrom()
        {
            logger.Log($"VisitsListPageViewModel.OnNavigatedFrom");
            visitsRepository.VisitSaved -= VisitsRepositoryOnVisitSaved;
            Converters.VisitToColorConverter.ResetMapping();
        }

        private async Task LoadReferenceDataAndUpdateModifiedVisitsAsync()
        {
            logger.Log($"VisitsListPageViewModel.LoadReferenceDataAndUpdateModifiedVisitsAsync started");
            // force referential data reload
            regionsRepository.ClearCache();
            countriesRepository.ClearCache();
            siteTypesRepository.ClearCache();
            linesOfBusinessRepository.ClearCache();

            // All five tasks start at once; the last one refreshes after UpdateSubmittedVisits,
            // replacing the local list shown earlier.
            var tasks = new List<Task>
            {
                regionsRepository.GetRegionsAsync().LogExceptions("Get regions failed", logger),
                countriesRepository.GetCountriesAsync().LogExceptions("Get Countries failed", logger),
                siteTypesRepository.GetSiteTypesAsync().LogExceptions("Get Site Types failed", logger),
                linesOfBusinessRepository.GetLinesOfBusinessAsync().LogExceptions("Get Lines Of Business failed", logger),
                UpdateModifiedVisitsAndRefreshAsync().LogExceptions("Update Submitted Visits failed", logger)
            };

            var maxTasks = tasks.Count;
            // A double so the division is fractional: with five tasks, progress goes 0.2, 0.4,
            // 0.6, 0.8, 1.0 in order of completion.
            var taskFinished = 0.0;
            while (tasks.Count > 0)
            {
                // WhenAny returns a finished task without rethrowing its exception; removing it
                // makes the loop end after exactly maxTasks rounds.
                var firstTaskFinished = await Task.WhenAny(tasks);
                tasks.Remove(firstTaskFinished);
                
                // update work progress
                WorkProgress = (++taskFinished) / maxTasks;
            }
            logger.Log($"VisitsListPageViewModel.LoadReferenceDataAndUpdateModifiedVisitsAsync finished");
        }

        private Task UpdateModifiedVisitsAndRefreshAsync()
        {
            // ContinueWith runs the refresh whether UpdateSubmittedVisits succeeded, failed or was
            // cancelled; Unwrap makes the returned task complete only when that inner refresh
            // does.
            return visitsRepository.UpdateSubmittedVisits().ContinueWith((t) =>
            {
                t.LogExceptions("Update Submitted Visits failed", logger);
                return RefreshVisits("UpdateModifiedVisitsAndRefreshAsync:AfterUpdateSubmitted").LogExceptions("Refresh Visits after Updating Modified failed", logger);
            }).Unwrap();
        }
    }
}
