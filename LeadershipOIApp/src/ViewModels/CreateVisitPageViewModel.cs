/*
 * Backs the screen for creating or editing a visit. On navigation it loads the country, site type
 * and line-of-business pick lists once, then wraps either a fresh draft or a clone of the passed
 * visit in a VisitViewModel. While the screen is shown it listens to property changes on the visit
 * data and on each area of interest, and marks the visit dirty so that leaving the screen saves a
 * clone locally. Submit, share, delete and picture capture go through the visits repository and
 * the camera and picture services. Handlers are attached in OnNavigatedTo and detached in
 * OnNavigatedFrom, so the two calls must pair up.
 */
namespace LeadershipOIApp.ViewModels
{
    using Core;
    using LeadershipOIApp.Models;
    using LeadershipOIApp.Repositories.Interfaces;
    using LeadershipOIApp.Services.Interfaces;
    using LeadershipOIApp.WebServices.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class CreateVisitPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IVisitsRepository visitsRepository;
        private readonly ISiteTypesRepository siteTypesRepository;
        private readonly ICountriesRepository countriesRepository;
        private readonly ILinesOfBusinessRepository linesOfBusinessRepository;
        private readonly IUserService userService;
        private readonly ICameraService cameraService;
        private readonly IPictureService pictureService;
        private readonly ILogger logger;
        private VisitViewModel visit;
        private ObservableCollection<AreaOfInterestViewModel> aois;
        private ObservableCollection<CountryModel> countries;
        private ObservableCollection<SiteType> siteTypes;
        private ObservableCollection<LineOfBusinessModel> linesOfBusiness;
        private bool isBusy;
        /// <summary>
        /// Guards the lookup loading in OnNavigatedTo; it starts true and the ProfileUpdated
        /// message sets it back to true, so the country order, which depends on the profile, is
        /// rebuilt the next time the screen is shown.
        /// </summary>
        private bool firstLoad = true;
        public CreateVisitPageViewModel(IVisitsRepository visitsRepository, ISiteTypesRepository siteTypesRepository, ICountriesRepository countriesRepository
            , ILinesOfBusinessRepository linesOfBusinessRepository
            , IUserService userService, ICameraService cameraService, IPictureService pictureService, ILogger logger)
        {
            this.visitsRepository = visitsRepository;
            this.siteTypesRepository = siteTypesRepository;
            this.countriesRepository = countriesRepository;
            this.linesOfBusinessRepository = linesOfBusinessRepository;
            this.userService = userService;
            this.cameraService = cameraService;
            this.pictureService = pictureService;
            this.logger = logger;
            this.countries = new ObservableCollection<CountryModel>();
            this.siteTypes = new ObservableCollection<SiteType>();
            this.linesOfBusiness = new ObservableCollection<LineOfBusinessModel>();
            this.aois = new ObservableCollection<AreaOfInterestViewModel>();
            this.TakePictureCommand = new Command(this.ExecuteTakePicture);
            MessagingCenter.Subscribe<ProfileViewModel>(this, "ProfileUpdated", (sender) => { firstLoad = true; });

        }

        public VisitViewModel Visit
        {
            get
            {
                return this.visit;
            }
            set
            {
                this.SetProperty(ref this.visit, value);
            }
        }

        public void AddPicture(Picture picture)
        {
            // Marks the visit dirty before adding, so OnNavigatedFrom will save the new picture
            // with the visit.
            this.Visit.Data.IsDirty = true;
            this.Visit.Data.Pictures.Add(picture);
        }

        public string Username
        {
            get
            {
                return this.userService.UserName;
            }
        }
        public ObservableCollection<AreaOfInterestViewModel> Aois
        {
            get
            {
                return this.aois;
            }
            set
            {
                this.SetProperty(ref this.aois, value);
            }
        }

        public ObservableCollection<CountryModel> Countries
        {
            get
            {
                return this.countries;
            }
            set
            {
                this.SetProperty(ref this.countries, value);
            }
        }

        public ObservableCollection<SiteType> SiteTypes
        {
            get
            {
                return this.siteTypes;
            }
            set
            {
                this.SetProperty(ref this.siteTypes, value);
            }
        }
        public ObservableCollection<LineOfBusinessModel> LinesOfBusiness
        {
            get
            {
                return this.linesOfBusiness;
            }
            set
            {
                this.SetProperty(ref this.linesOfBusiness, value);
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.SetProperty(ref this.isBusy, value);
            }
        }

        public bool IsVisitEditable
        {
            get
            {
                // False when there is no visit or no data yet; only drafts can be edited, and
                // OnNavigatedTo raises a change for this after replacing the visit.
                return Visit?.Data?.StatusId == VisitStatus.Draft;
            }
        }

        public ICommand TakePictureCommand { get; private set; }

        public async void OnNavigatedTo(object argument)
        {
            this.IsBusy = true;
            if (this.firstLoad)
            {
                var localCountries = await this.countriesRepository.GetCountriesAsync();
                var localSiteTypes = await this.siteTypesRepository.GetSiteTypesAsync();
                var localLinesOfBusiness = await this.linesOfBusinessRepository.GetLinesOfBusinessAsync();

                var profile = this.userService.GetProfileModel();

                // The profile's registration country and its comma-separated visit countries are
                // resolved through the repository; ids that resolve to null are dropped.
                var usercountry = await this.countriesRepository.GetCountryByIdAsync(profile.CountryRegistrationId);
                var visitcountries = new List<CountryModel>();

                //Get all the visitcountries
                if (!string.IsNullOrEmpty(profile.CountryVisitIds))
                {
                    foreach (var countryId in profile.CountryVisitIds.Split(','))
                    {
                        var country = await this.countriesRepository.GetCountryByIdAsync(countryId);
                        if (country != null)
                        {
                            visitcountries.Add(country);
                        }
                    }
                }
                //Add user Country
                if (usercountry != null)
                {
                    visitcountries.Add(usercountry);
                }

                //Order list and remove duplicates
                visitcountries = visitcountries.Distinct().OrderBy(c => c.Description).ToList();

                // Distinct and Contains rely on CountryModel equality; the picker list is cleared
                // and refilled in place rather than replaced.
                this.countries.Clear();

                //Set order on gui
                foreach (var country in localCountries.OrderBy(c => c.Description))
                {
                    this.countries.Add(country);

                    // Every country is added in description order, and countries the user visits
                    // or is registered in are then moved to their position in the sorted
                    // visitcountries list, so they lead the picker. Example: local A, B, C, D with
                    // visit countries B, D gives [B, A] after B and [B, D, A, C] after D. This
                    // works because both lists share the same sort key, so each moved item's
                    // target index is already filled.
                    if (visitcountries.Contains(country))
                    {
                        var current = this.countries.IndexOf(country);
                        var index = visitcountries.IndexOf(country);
                        this.countries.Move(current, index);
                    }
                }

                this.siteTypes.Clear();
                foreach (var siteType in localSiteTypes)
                {
                    this.siteTypes.Add(siteType);
                }

                this.linesOfBusiness.Clear();
                foreach (var lineOfBusiness in localLinesOfBusiness)
                {
                    this.linesOfBusiness.Add(lineOfBusiness);
                }

                // The lists stay cached until a ProfileUpdated message arrives.
                this.firstLoad = false;
            }

            var tempVisit = argument as VisitModel;
            // A missing VisitModel argument means a new visit: a draft stamped with the current
            // UTC time, user, device type and app version, not yet dirty, and with an empty site
            // type whose areas are all switched off.
            if (tempVisit == null)
            {
                this.logger.Log("Setting up screen for the new Visit...");
                this.Visit = new VisitViewModel(new VisitModel
                {
                      CreationDate = DateTime.UtcNow
                    ,VisitDate = DateTime.UtcNow
                    ,UserLogin = this.userService.UserName
                    ,DeviceType = GlobalAppVariables.OsType
                    ,AppVersion = GlobalAppVariables.AppVersion
                    ,IsDirty = false
                    ,StatusId = VisitStatus.Draft
                }, this.pictureService)
                {
                    SiteType = await this.GetEmptySiteTypeAsync()
                };
            }
            else
            {
                this.logger.Log($"Setting up screen for the Existing Visit  Id: {tempVisit.Id}, Created on: {tempVisit.CreationDate:dd-MMM-yyyy HH:mm:ss} ");
                // The passed model is cloned so edits on this screen change only the copy until it
                // is saved; a SiteTypeId of 0 means none was chosen and gets the empty site type.
                var existingVisit = new VisitViewModel(tempVisit.Clone(), this.pictureService);
                await existingVisit.UpdateThumbnailsAsync();
                existingVisit.SiteType = tempVisit.SiteTypeId == 0
                    ? await this.GetEmptySiteTypeAsync()
                    : await this.siteTypesRepository.GetSiteTypeByIdAsync(tempVisit.SiteTypeId);

                existingVisit.Country = await this.countriesRepository.GetCountryByIdAsync(tempVisit.CountryId);
                existingVisit.Lob = await this.linesOfBusinessRepository.GetLineOfBusinessByIdAsync(tempVisit.LineOfBusinessId);
                this.Visit = existingVisit;
            }

            // Attached after Visit is replaced, so the handlers hang on the current data and on
            // the areas of interest present at this point.
            this.AddVisitEventHandlers();

            try
            {
                // A failure while reading the visit's areas is logged and leaves the previous Aois
                // in place rather than stopping the setup.
                this.Aois = this.Visit.Aois;
            }
            catch (Exception ex)
            {
                logger.Log("Failed to Set Aois", ex);
            }

            this.OnPropertyChanged(nameof(this.IsVisitEditable));
            this.logger.Log("Setting up screen completed");
            this.IsBusy = false;
        }

        public void OnNavigatedFrom()
        {
            // Detaches the handlers added in OnNavigatedTo; the visit is saved as a clone only
            // when a tracked change has set IsDirty.
            this.RemoveVisitEventHandlers();
            if (this.visit != null && this.visit.Data.IsDirty)
            {
                this.visitsRepository.SaveLocalVisit(this.Visit.Data.Clone(), "CreateVisitPageViewModel.OnNavigatedFrom");
            }
        }

        public async Task ExecuteDeleteVisitAsync(bool deleteOnServer)
        {
            // Clearing IsDirty first keeps OnNavigatedFrom from saving the visit again after it is
            // deleted locally. A server delete is tried only when asked for and when the visit has
            // a positive Id, such as one copied from a submit result.
            this.Visit.Data.IsDirty = false;
            this.visitsRepository.DeleteLocalVisit(this.Visit.Data);
            if (deleteOnServer && this.Visit.Data.Id > 0)
            {
                if (await this.visitsRepository.DeleteRemoteVisit(this.Visit.Data))
                {
                    this.logger.Log($"Remote Visit Id {this.Visit.Data.Id} removed");
                }
                else
                {
                    this.logger.Log($"Remove remote Visit Id {this.Visit.Data.Id} done no work");
                }
            }
        }

        public async Task<bool> ExecuteSubmitVisitAsync()
        {
            this.IsBusy = true;
            // On a non-null result the server's Id and status are copied back; the method returns
            // true only for a positive Id, and a null result makes result?.Id > 0 false.
            var result = await this.visitsRepository.SubmitVisitToServer(this.Visit.Data);
            if (result != null)
            {
                this.Visit.Data.Id = result.Id;
                this.Visit.Data.StatusId = result.StatusId;
            }
            this.IsBusy = false;
            return result?.Id > 0;
        }

        private void AddVisitEventHandlers()
        {
            this.logger.Log("CreateVisitPageViewModel: AddVisitEventHandlers");
            // The same handler serves the visit data and every area of interest, so a change to
            // any of them can mark the visit dirty.
            this.Visit.Data.PropertyChanged += this.OnDataPropertyChanged;
            foreach (var aoi in this.Visit.Aois)
            {
                aoi.AreaOfInterest.PropertyChanged += this.OnDataPropertyChanged;
            }
        }

        private void RemoveVisitEventHandlers()
        {
            this.logger.Log("CreateVisitPageViewModel: RemoveVisitEventHandlers");
            // The null checks allow this to run before any visit has been loaded.
            if (this.Visit?.Data != null)
            {
                this.Visit.Data.PropertyChanged -= this.OnDataPropertyChanged;
            }

            if (this.Visit?.Aois != null)
            {
                foreach (var aoi in this.Visit.Aois)
                {
                    aoi.AreaOfInterest.PropertyChanged -= this.OnDataPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Property names that change without counting as an edit; OnDataPropertyChanged ignores
        /// them when deciding whether to set IsDirty.
        /// </summary>
        private readonly string[] metaProperties =
        {
            "IsFilled"
            ,"IsReadyToPublish"
            ,"LabelAreaOfInterest"
            ,"UserLogin"
        };
        public async Task<bool> ExecuteShareVisitAsync(string emails)
        {
            try
            {
                // The visit is saved locally before sharing by Id; any failure is logged with the
                // address list and rethrown, so true is returned only after the share call
                // completes.
                this.visitsRepository.SaveLocalVisit(this.Visit.Data.Clone(), "CreateVisitPageViewModel.ExecuteShareVisitAsync");
                await this.visitsRepository.ShareVisitAsync(this.Visit.Data.Id, emails);
            }
            catch (Exception ex)
            {
                this.logger.Log("Failed to Share Visit with '" + emails + "'", ex);
                throw;
            }
            return true;
        }
        /// <summary>
        /// Returns an empty site type. for this purpose the list of existing site types is retrieved
        /// in order to get all existing AoIs. Then the list is cloned, switched off and returned
        /// </summary>
        private async Task<SiteType> GetEmptySiteTypeAsync()
        {
            // With no site types, the returned site type has no areas at all.
            var emptyAois = new List<AreaOfInterest>();
            var siteTypes = await this.siteTypesRepository.GetSiteTypesAsync();
            if (siteTypes.Count > 0)
            {
                foreach (var aoi in siteTypes.First().Clone().AreasOfInterest)
                {
                    aoi.Activate = false;
                    emptyAois.Add(aoi);
                }
            }

            return new SiteType { AreasOfInterest = emptyAois };
        }

        private async void ExecuteTakePicture(object obj)
        {
            // A null picture is ignored; otherwise it is added, the thumbnails are refreshed and a
            // clone of the visit is saved right away instead of waiting for OnNavigatedFrom.
            var picture = await this.cameraService.TakePictureAsync();
            if (picture != null)
            {
                this.AddPicture(picture);
                await this.Visit.UpdateThumbnailsAsync();
                this.visitsRepository.SaveLocalVisit(this.Visit.Data.Clone(), "CreateVisitPageViewModel.ExecuteTakePicture");
            }
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A site type change swaps in the visit's new list of areas so the bound list follows
            // it.
            if (e.PropertyName == "SiteTypeId")
            {
                this.Aois = this.Visit.Aois;
            }

            // Any property not listed in metaProperties, on either the visit or an area, marks the
            // visit dirty.
            if (!this.metaProperties.Contains(e.PropertyName))
            {
                this.Visit.Data.IsDirty = true;
            }
        }
    }
}
