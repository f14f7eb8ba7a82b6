/*
 * Wraps a ProfileModel for editing: each selection property keeps the chosen object for binding
 * and writes its id back into Data, while JobTitle and ManagerEmail read and write Data directly.
 * Data is the object the profile page saves on every change, so these write-throughs feed that
 * save. Changing an already-set language also switches the app language through ILocalize.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;
using LeadershipOIApp.WebServices.Models;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LeadershipOIApp.ViewModels
{
    public class ProfileViewModel : BindableBase
    {
        private readonly IUserService userService;
        private readonly ILocalize localizationService;
        private LineOfBusinessModel lob;
        private LanguageModel language;
        private CountryModel country;
        private List<CountryModel> visitCountries;
        private RegionModel region;
        private ProfileModel data;
        private string jobTitle;
        private string managerEmail;

        public ProfileViewModel(ProfileModel data, IUserService userService, ILocalize localizationService)
        {
            this.userService = userService;
            this.localizationService = localizationService;
            this.data = data;
        }

        public ProfileModel Data { get => data; set => SetProperty(ref data, value); }
        public LineOfBusinessModel Lob {
            get => lob;
            set
            {
                // The id is written only when SetProperty returns true and the new value is
                // non-null; clearing the selection leaves the old id in Data, and Country and
                // Region follow the same rule.
                if (SetProperty(ref lob, value) && Lob != null)
                    Data.LineOfBusinessId = Lob.Code;
            }
        }

        public LanguageModel Language {
            get => language;
            set
            {
                // Computed before SetProperty overwrites the field: switching English to French
                // calls ChangeLanguage("fr"), while a first assignment from null only updates
                // PreferredLocale.
                var previousLanguageSet = (language != null) && (value != null);
                if (SetProperty(ref language, value) && language != null)
                {
                    Data.PreferredLocale = language.Locale;
                    // don't call when changing language by app request
                    if (previousLanguageSet)
                        localizationService.ChangeLanguage(language.Locale);
                }
            }
        }

        public CountryModel Country
        {
            get => country;
            set
            {
                if (SetProperty(ref country, value) && Country != null)
                    Data.CountryRegistrationId = Country.ISO2;
            }
        }

        public List<CountryModel> VisitCountries
        {
            get => visitCountries;
            set
            {
                if (SetProperty(ref visitCountries, value) && VisitCountries != null)
                {
                    // Codes are joined with commas, e.g. FR and DE give "FR,DE";
                    // VisitCountriesDescription is computed from this list, so its change is
                    // raised here.
                    var operationalCountriesArray = VisitCountries.Select(c => c.ISO2);
                    Data.CountryVisitIds = String.Join(",", operationalCountriesArray);
                    OnPropertyChanged("VisitCountriesDescription");
                }
            }
        }

        public String VisitCountriesDescription
        {
            get
            {
                // Descriptions are joined with a bare comma, and an unset list gives an empty
                // string.
                if (VisitCountries != null)
                    return String.Join(",", VisitCountries.Select(item => item.Description));
                else
                    return "";
            }
        }

        public RegionModel Region
        {
            get => region;
            set
            {
                if (SetProperty(ref region, value) && Region != null)
                    Data.RegionId = Region.RegionId;
            }
        }

        /// <summary>
        /// The backing fields only raise change notifications; a null assignment updates the field
        /// but leaves Data unchanged.
        /// </summary>
        public string JobTitle { get => Data.JobTitle; set { if (value != null) Data.JobTitle = value; SetProperty(ref jobTitle, value); } }

        public string ManagerEmail { get => Data.ManagerEmail; set { if (value != null) Data.ManagerEmail = value; SetProperty(ref managerEmail, value); } }
    }
}
