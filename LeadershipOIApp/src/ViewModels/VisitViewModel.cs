/*
 * Wraps a VisitModel for binding. Most edits made in the view are written straight into the model:
 * the site type, line of business, country, areas of interest, visit date and time, publish date,
 * and notes. Choosing a site type also builds or refreshes the list of area-of-interest view
 * models from that site type's definitions. VisitDate is held in UTC and shown in local time. Up
 * to three picture view models provide thumbnails, which are loaded in UpdateThumbnailsAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp.ViewModels
{
    public class VisitViewModel : BindableBase
    {
        private readonly IPictureService pictureService;

        private VisitModel data;
        private SiteType siteType;
        private LineOfBusinessModel lob;
        private CountryModel country;
        private ObservableCollection<AreaOfInterestViewModel> aois;
        /// <summary>
        /// View models for the first three pictures only. A field is null while there is no picture
        /// at that position.
        /// </summary>
        public PictureViewModel firstThumbnail;
        public PictureViewModel secondThumbnail;
        public PictureViewModel thirdThumbnail;

        public VisitViewModel(VisitModel data, IPictureService pictureService)
        {
            this.pictureService = pictureService;
            this.data = data;
            // The thumbnails are only created here; their content is loaded later by
            // UpdateThumbnailsAsync.
            if (this.data.Pictures.Count > 0)
            {
                firstThumbnail = new PictureViewModel(this.data.Pictures[0], pictureService);
            }
            if (this.data.Pictures.Count > 1)
            {
                secondThumbnail = new PictureViewModel(this.data.Pictures[1], pictureService);
            }
            if (this.data.Pictures.Count > 2)
            {
                thirdThumbnail = new PictureViewModel(this.data.Pictures[2], pictureService);
            }
        }

        public VisitModel Data
        {
            get => data;
            set
            {
                if (SetProperty(ref data, value))
                {
                    // Replacing the model refreshes only the published flag and the site type; the
                    // other bindings are not notified.
                    OnPropertyChanged(nameof(IsPublished));
                    OnPropertyChanged(nameof(SiteType));
                }
            }
        }
        public string UpperLocationName => Data.LocationName?.ToUpper();

        public string DisplayAddress
        {
            get
            {
                var address = Data.City;
                if (!string.IsNullOrEmpty(address) && Country != null)
                {
                    address += ", ";
                }
                // Joins the city and the country. For a city of Paris and a set country the result
                // is "Paris, " followed by the country text; without a city only the country text
                // remains, and without a country only the city.
                return address + Country?.ToString();
            }
        }
        public bool IsFilled => Data.IsFilled;
        /// <summary>
        /// A visit waiting for picture upload also counts as published.
        /// </summary>
        public bool IsPublished => Data.StatusId == VisitStatus.Published || Data.StatusId == VisitStatus.PendingPictureUpload;
        public bool IsPendingPictureUpload => Data.StatusId == VisitStatus.PendingPictureUpload;
        public bool IsPublishedAndModified => IsPublished && data.IsDirty;
        public bool IsPublishedAndSynced => IsPublished && !data.IsDirty;

        public SiteType SiteType
        {
            get => siteType;
            set
            {
                // The areas of interest are built or refreshed from the incoming site type before
                // it is stored, because SetAois and UpdateAois receive the new value as an
                // argument.
                if (Aois == null)
                {
                    SetAois(value);
                }
                else
                {
                    UpdateAois(value);
                }
                if (SetProperty(ref siteType, value))
                {
                    // The site type id in the model is updated only when the value changes to a
                    // non-null site type. IsFilled is raised in every case.
                    if (SiteType != null)
                    {
                        Data.SiteTypeId = SiteType.Id;
                    }
                }
                OnPropertyChanged(nameof(IsFilled));
            }
        }

        public LineOfBusinessModel Lob
        {
            get => lob;
            set
            {
                // Setting null clears the field but leaves the model's line of business code as it
                // was. The Country setter behaves the same way.
                if (SetProperty(ref lob, value) && Lob != null)
                {
                    Data.LineOfBusinessId = Lob.Code;
                    OnPropertyChanged(nameof(IsFilled));
                }
            }
        }

        public CountryModel Country
        {
            get => country;
            set
            {
                if (SetProperty(ref country, value) && Country != null)
                {
                    Data.CountryId = Country.ISO2;
                    OnPropertyChanged(nameof(IsFilled));
                }
            }
        }

        public ObservableCollection<AreaOfInterestViewModel> Aois
        {
            get => aois;
            set
            {
                if (SetProperty(ref aois, value))
                {
                    // Writes the underlying AreaOfInterest objects back into the model. The
                    // collection must not be null.
                    Data.AreasOfInterest = Aois.Select(a => a.AreaOfInterest).ToList();
                    OnPropertyChanged(nameof(IsFilled));
                }
            }
        }

        public DateTime? VisitDate
        {
            get
            {
                // The stored ticks are treated as UTC. Reading requires the model's VisitDate to
                // have a value.
                var date = new DateTime(Data.VisitDate.Value.Ticks, DateTimeKind.Utc);
                return date.ToLocalTime();
            }
            set
            {
                if (Data.VisitDate.HasValue && value.HasValue)
                {
                    var utc = new DateTime(Data.VisitDate.Value.Ticks, DateTimeKind.Utc);
                    // Keeps the current local time of day and adds it to the picked value. A
                    // picked midnight value with an existing local time of 14:30 becomes that day
                    // at 14:30, which is then stored as UTC.
                    var date = value.Value.Add(utc.ToLocalTime().TimeOfDay);
                    var local = new DateTime(date.Ticks, DateTimeKind.Local);
                    Data.VisitDate = local.ToUniversalTime();
                    OnPropertyChanged(nameof(VisitTime));
                    OnPropertyChanged(nameof(VisitTextDateInfo));
                }
            }
        }

        public TimeSpan? VisitTime
        {
            get
            {
                var date = new DateTime(Data.VisitDate.Value.Ticks, DateTimeKind.Utc);
                return date.ToLocalTime().TimeOfDay;
            }
            set
            {
                if (Data.VisitDate.HasValue && value.HasValue)
                {
                    var utc = new DateTime(Data.VisitDate.Value.Ticks, DateTimeKind.Utc);
                    // Keeps the current local date and replaces the time. A local visit at 09:00
                    // set to 15:45 becomes the same local day at 15:45, converted back to UTC.
                    var date = utc.ToLocalTime().Date.Add(value.Value);
                    var local = new DateTime(date.Ticks, DateTimeKind.Local);
                    Data.VisitDate = local.ToUniversalTime();
                    OnPropertyChanged(nameof(VisitTime));
                    OnPropertyChanged(nameof(VisitTextDateInfo));
                }
            }
        }

        public DateTime? PublishDate
        {
            get => Data.PublishDate;
            // Assigns unless both the old and new values are null. No change is raised.
            set { if (Data.PublishDate.HasValue || value.HasValue) Data.PublishDate = value; }
        }

        public string GeneralNotes
        {
            get => Data.GeneralNotes;
            set => Data.GeneralNotes = value;
        }

        public string VisitTextDateInfo
        {
            get
            {
                var result = Localized.LocalizedExtension.ProvideValue("FillOutAllInfoFieldsAbove");
                var date = new DateTime(Data.VisitDate.Value.Ticks, DateTimeKind.Utc);
                // Unpublished visits scheduled later than now show the "complete after" text with
                // the local time formatted as day-month-year hours:minutes. Otherwise the default
                // prompt is shown.
                if (date.ToLocalTime() > DateTime.Now && IsPublished == false)
                {
                    result = Localized.LocalizedExtension.ProvideValue("MarkVisitCompleteAfter") +
                             date.ToLocalTime().ToString("dd-MM-yyyy HH:mm");
                }
                return result;

            }

        }
        /// <summary>
        /// Each thumbnail string is null when no view model exists at that position.
        /// </summary>
        public string FirstThumbnail => firstThumbnail?.Thumbnail;
        public string SecondThumbnail => secondThumbnail?.Thumbnail;
        public string ThirdThumbnail => thirdThumbnail?.Thumbnail;
        public int PicturesCount => Data.Pictures.Count;

        public async Task UpdateThumbnailsAsync()
        {
            // Creates view models for pictures added since construction, then loads each one in
            // turn before notifying the bindings.
            if (firstThumbnail == null && data.Pictures.Count > 0)
            {
                firstThumbnail = new PictureViewModel(data.Pictures[0], pictureService);
            }
            if (secondThumbnail == null && data.Pictures.Count > 1)
            {
                secondThumbnail = new PictureViewModel(data.Pictures[1], pictureService);
            }
            if (thirdThumbnail == null && data.Pictures.Count > 2)
            {
                thirdThumbnail = new PictureViewModel(data.Pictures[2], pictureService);
            }

            if (firstThumbnail != null)
            {

                await firstThumbnail.InitializeAsync();
            }
            if (secondThumbnail != null)
            {
                await secondThumbnail.InitializeAsync();
            }
            if (thirdThumbnail != null)
            {
                await thirdThumbnail.InitializeAsync();
            }
            OnPropertyChanged(nameof(FirstThumbnail));
            OnPropertyChanged(nameof(SecondThumbnail));
            OnPropertyChanged(nameof(ThirdThumbnail));
            OnPropertyChanged(nameof(PicturesCount));
        }

        private void SetAois(SiteType selectedSiteType)
        {
            var selected = new ObservableCollection<AreaOfInterestViewModel>();
            var aois = new List<AreaOfInterest>();
            // The site type's areas of interest, ordered by OrderObject. This is null when no site
            // type is given.
            var available = selectedSiteType?.AreasOfInterest.OrderBy(a => a.OrderObject).ToList();
            // Areas already saved on the visit take precedence; the site type's list is used only
            // when the visit has none.
            if (Data.AreasOfInterest != null && Data.AreasOfInterest.Count() != 0)
            {
                aois = Data.AreasOfInterest.OrderBy(a => a.OrderObject).ToList();
            }
            else if (selectedSiteType != null)
            {
                aois = available;
            }
            foreach (var aoi in aois)
            {
                if (available != null)
                {
                    var availableAoi = available.Where(a => a.Id == aoi.Id).FirstOrDefault();
                    // Display details come from the site type's matching entry, and become null
                    // when there is no match.
                    aoi.Keywords = availableAoi?.Keywords;
                    aoi.Icon = availableAoi?.Icon;
                    aoi.Label = availableAoi?.Label;
                }
                selected.Add(new AreaOfInterestViewModel(aoi));
            }
            Aois = selected;
        }
        private void UpdateAois(SiteType selectedSiteType)
        {
            if (selectedSiteType != null)
            {
                // A new collection instance makes the Aois setter detect a change and write the
                // list back into the model.
                var selected = new ObservableCollection<AreaOfInterestViewModel>(Aois.ToList());

                foreach (var aoi in selected)
                {
                    var siteTypeAoi = selectedSiteType.AreasOfInterest.FirstOrDefault(a => aoi.AreaOfInterest.Id == a.Id);
                    // Areas the user has edited keep their own Activate value; the others take the
                    // site type's value.
                    if (siteTypeAoi != null && !aoi.AreaOfInterest.IsDirty)
                    {
                        aoi.AreaOfInterest.Activate = siteTypeAoi.Activate;
                    }
                }

                Aois = selected;
            }
        }
    }
}
