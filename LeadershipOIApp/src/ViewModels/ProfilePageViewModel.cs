/*
 * Backs the profile page by loading the localized lists of regions, countries, lines of business
 * and languages, then building a ProfileViewModel from the user's stored profile and saving it
 * whenever its Data raises PropertyChanged. ReloadReferentialData drives every load. It runs on
 * navigation, and again with languageChanged set when a LocalizationUpdated message arrives, so
 * the cached lists are refetched. The lists must be replaced before LoadProfile, because every
 * profile selection is found by looking its id up in them. OnNavigatedFrom and Dispose undo the
 * event and message subscriptions.
 */
using Acr.UserDialogs;
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;
using LeadershipOIApp.WebServices.Models;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.ViewModels
{
    public class ProfilePageViewModel : BindableBase, IPageViewModel, IDisposable
    {
        private readonly ICountriesRepository countriesRepository;
        private readonly IRegionsRepository regionsRepository;
        private readonly ILanguagesRepository languagesRepository;
        private readonly ILinesOfBusinessRepository linesOfBusinessRepository;
        private readonly IProfileRepository profileRepository;
        private readonly IUserService userService;
        private readonly ILocalize localizationService;
        private readonly ILogger logger;
        private ProfileViewModel profile;
        private bool isBusy;
        private ObservableCollection<CountryModel> countries = new ObservableCollection<CountryModel>();
        private ObservableCollection<LanguageModel> languages = new ObservableCollection<LanguageModel>();
        private ObservableCollection<RegionModel> regions = new ObservableCollection<RegionModel>();
        private ObservableCollection<LineOfBusinessModel> linesOfBusiness = new ObservableCollection<LineOfBusinessModel>();

        public ProfilePageViewModel(ICountriesRepository countriesRepository, IRegionsRepository regionsRepository, ILinesOfBusinessRepository linesOfBusinessRepository,
            ILanguagesRepository languagesRepository, IProfileRepository profileRepository, IUserService userService, ILocalize localizationService, ILogger logger)
        {
            this.countriesRepository = countriesRepository;
            this.regionsRepository = regionsRepository;
            this.linesOfBusinessRepository = linesOfBusinessRepository;
            this.languagesRepository = languagesRepository;
            this.profileRepository = profileRepository;
            this.userService = userService;
            this.localizationService = localizationService;
            this.logger = logger;

            // A LocalizationUpdated message triggers a reload with languageChanged true; the
            // returned task is discarded rather than awaited.
            MessagingCenter.Subscribe<LocalizationService>(this, "LocalizationUpdated", (sender) => ReloadReferentialData(true).ConfigureAwait(false));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<LocalizationService>(this, "LocalizationUpdated");
        }

        public ProfileViewModel Profile { get => profile; set => this.SetProperty(ref profile, value); }
        public bool IsBusy { get => isBusy; set => this.SetProperty(ref isBusy, value); }
        public ObservableCollection<CountryModel> Countries { get => countries; set => this.SetProperty(ref countries, value); }
        public ObservableCollection<LanguageModel> Languages { get => languages; set => SetProperty(ref languages, value); }
        public ObservableCollection<RegionModel> Regions { get => regions; set => SetProperty(ref regions, value); }
        public ObservableCollection<LineOfBusinessModel> LinesOfBusiness { get => linesOfBusiness; set => SetProperty(ref linesOfBusiness, value); }

        public void OnNavigatedFrom()
        {
            // Detaches the autosave handler attached in ReloadReferentialData, so later changes to
            // Data stop calling SaveProfile through this instance.
            if (Profile != null)
                Profile.Data.PropertyChanged -= OnDataPropertyChanged;
        }

        public async void OnNavigatedTo(object argument)
        {
            await ReloadReferentialData();
        }

        public async Task ReloadReferentialData(bool languageChanged = false)
        {
            IsBusy = true;

            // if language changed, clear caches of localized referential data
            if (languageChanged)
            {
                // The three caches are emptied so the fetches below cannot return lists cached
                // under the previous language; languages are not cleared, but the repository is
                // given the new two-letter code, e.g. "fr".
                await languagesRepository.SetUserLanguage(localizationService.ApplicationCulture.TwoLetterISOLanguageName);
                regionsRepository.ClearCache();
                countriesRepository.ClearCache();
                linesOfBusinessRepository.ClearCache();
            }

            // Regions and countries are sorted by Description and languages by Name, while lines
            // of business keep the repository's order.
            var regions = (await regionsRepository.GetRegionsAsync()).OrderBy(c => c.Description);
            var countries = (await countriesRepository.GetCountriesAsync()).OrderBy(c => c.Description);
            var linesOfBusiness = await linesOfBusinessRepository.GetLinesOfBusinessAsync();
            var languages = (await languagesRepository.GetLanguagesAsync()).OrderBy(l => l.Name);

            // These lists must be in place before LoadProfile, which resolves the profile's ids
            // against them.
            Regions = new ObservableCollection<RegionModel>(regions);
            Countries = new ObservableCollection<CountryModel>(countries);
            LinesOfBusiness = new ObservableCollection<LineOfBusinessModel>(linesOfBusiness);
            Languages = new ObservableCollection<LanguageModel>(languages);

            LoadProfile();
            // The handler is attached only after LoadProfile has built the new profile, so the
            // setter writes made while building it do not reach SaveProfile through it.
            if (Profile != null)
                Profile.Data.PropertyChanged += OnDataPropertyChanged;
            else
                await UserDialogs.Instance.AlertAsync("Failed to load Profile. Please check your network connection and/or restart application");

            IsBusy = false;
        }

        public async Task<bool> UpdateProfileAsync()
        {
            return await profileRepository.UpdateProfileAsync();
        }

        private void LoadProfile()
        {
            var profileModel = userService.GetProfileModel();
            var profilevm = new ProfileViewModel(profileModel, userService, localizationService);
            // An id with no match leaves that property null, and because the setters write back
            // only non-null values, Data keeps its old id.
            profilevm.Country = Countries.FirstOrDefault(c => c.ISO2 == profileModel.CountryRegistrationId);
            profilevm.Lob = LinesOfBusiness.FirstOrDefault(l => l.Code == profileModel.LineOfBusinessId);
            profilevm.Region = Regions.FirstOrDefault(r => r.RegionId == profileModel.RegionId);

            SetInitialLanguage(profileModel, profilevm);

            var visitCountries = new List<CountryModel>();
            // CountryVisitIds holds comma-separated ISO2 codes, e.g. "FR,DE,ZZ": codes absent from
            // Countries such as ZZ are dropped, and the VisitCountries setter then rewrites Data
            // to "FR,DE"; codes are not trimmed, so " DE" would not match.
            if (!string.IsNullOrWhiteSpace(profileModel.CountryVisitIds))
            {
                var operationalCountries = profileModel.CountryVisitIds.Split(',');
                foreach (var countryId in operationalCountries)
                {
                    var currentItem = Countries.FirstOrDefault(c => c.ISO2 == countryId);
                    if (currentItem != null)
                        visitCountries.Add(currentItem);
                }
            }
            profilevm.VisitCountries = visitCountries;
            Profile = profilevm;
        }

        private void SetInitialLanguage(ProfileModel profileModel, ProfileViewModel profilevm)
        {
            // Auto-detection runs only for a profile not yet filled in and only while this page
            // has no Profile, i.e. on the first load; later reloads keep PreferredLocale as
            // stored.
            if (!profileModel.IsFilled && Profile == null)
            {
                var autoDetectLocale = localizationService.DeviceCulture.TwoLetterISOLanguageName;
                var supportsAutoDetectLocale = Languages.Any(l => l.Locale == autoDetectLocale);
                // The device language is kept only if it appears in Languages, e.g. a German
                // device with no "de" entry, or an empty list, gets "en".
                if (supportsAutoDetectLocale)
                    profileModel.PreferredLocale = autoDetectLocale;
                else
                    profileModel.PreferredLocale = "en";
            }

            // Because profilevm is new, Language has no previous value, so the next assignment
            // only stores the locale in Data and never calls ChangeLanguage; a locale missing from
            // Languages leaves Language null.
            profilevm.Language = null;
            profilevm.Language = Languages.FirstOrDefault(r => r.Locale == profileModel.PreferredLocale);
        }

        internal void SaveProfile()
        {
            profileRepository.SaveProfile(Profile.Data);
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on Data, whatever its name, saves the whole profile.
            SaveProfile();
        }
    }
}
