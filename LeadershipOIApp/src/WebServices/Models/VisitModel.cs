using System;
using System.Collections.Generic;
using LeadershipOIApp.Core;
using LeadershipOIApp.Models;
using Newtonsoft.Json;

namespace LeadershipOIApp.WebServices.Models
{
    /// <summary>
    /// A visit as the API and the local Visits table (VisitWrapper.JsonContent) hold it. The
    /// fields the visit form edits raise their change, and with it IsFilled and IsReadyToPublish.
    /// Id, StatusId, IsDirty and PublishDate raise nothing of their own, so that setting them after
    /// a publication does not mark the visit as modified again.
    /// </summary>
    public class VisitModel : BindableBase
    {
        #region Private variables

        private VisitStatus statusId;
        private DateTime? visitDate;
        private string locationName;
        private string city;
        private string countryId;
        private string lineOfBusinessId;
        private int siteTypeId;
        private string generalNotes;

        #endregion

        #region Constructors

        public VisitModel()
        {
            // Every new visit gets its local key; a deserialized visit takes the one it carries.
            this.UniqueId = Guid.NewGuid().ToString();
            this.Pictures = new List<Picture>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Server id; 0 until the visit is first published.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Local key of the visit (VisitWrapper.Id).
        /// </summary>
        public string UniqueId { get; set; }

        public VisitStatus StatusId
        {
            get
            {
                return this.statusId;
            }
            set
            {
                if (this.statusId != value)
                {
                    this.statusId = value;
                    this.OnPropertyChanged(nameof(this.IsReadyToPublish));
                }
            }
        }

        public bool IsDirty { get; set; }

        public string UserLogin { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// UTC date and time of the visit.
        /// </summary>
        public DateTime? VisitDate
        {
            get
            {
                return this.visitDate;
            }
            set
            {
                this.SetFilledProperty(ref this.visitDate, value);
            }
        }

        public DateTime? PublishDate { get; set; }

        public string DeviceType { get; set; }

        public string AppVersion { get; set; }

        public string LocationName
        {
            get
            {
                return this.locationName;
            }
            set
            {
                this.SetFilledProperty(ref this.locationName, value);
            }
        }

        public string City
        {
            get
            {
                return this.city;
            }
            set
            {
                this.SetFilledProperty(ref this.city, value);
            }
        }

        /// <summary>
        /// ISO2 code of the country.
        /// </summary>
        public string CountryId
        {
            get
            {
                return this.countryId;
            }
            set
            {
                this.SetFilledProperty(ref this.countryId, value);
            }
        }

        /// <summary>
        /// Code of the line of business.
        /// </summary>
        public string LineOfBusinessId
        {
            get
            {
                return this.lineOfBusinessId;
            }
            set
            {
                this.SetFilledProperty(ref this.lineOfBusinessId, value);
            }
        }

        public int SiteTypeId
        {
            get
            {
                return this.siteTypeId;
            }
            set
            {
                this.SetFilledProperty(ref this.siteTypeId, value);
            }
        }

        public string GeneralNotes
        {
            get
            {
                return this.generalNotes;
            }
            set
            {
                this.SetProperty(ref this.generalNotes, value);
            }
        }

        public List<AreaOfInterest> AreasOfInterest { get; set; }

        public List<Picture> Pictures { get; set; }

        /// <summary>
        /// Location, city, country, line of business and site type are set, and the visit date is
        /// not in the future.
        /// </summary>
        [JsonIgnore]
        public bool IsFilled
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.LocationName)
                    && !string.IsNullOrWhiteSpace(this.City)
                    && !string.IsNullOrEmpty(this.CountryId)
                    && !string.IsNullOrEmpty(this.LineOfBusinessId)
                    && this.SiteTypeId > 0
                    && this.VisitDate.HasValue
                    && new DateTime(this.VisitDate.Value.Ticks, DateTimeKind.Utc) <= DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A filled visit that has not been published yet.
        /// </summary>
        [JsonIgnore]
        public bool IsReadyToPublish
        {
            get
            {
                return this.IsFilled && this.StatusId == VisitStatus.Draft;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A deep copy, pictures and areas of interest included.
        /// </summary>
        public VisitModel Clone()
        {
            return JsonConvert.DeserializeObject<VisitModel>(JsonConvert.SerializeObject(this));
        }

        #endregion

        #region Private methods

        private void SetFilledProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.SetProperty(ref storage, value, propertyName))
            {
                this.OnPropertyChanged(nameof(this.IsFilled));
                this.OnPropertyChanged(nameof(this.IsReadyToPublish));
            }
        }

        #endregion
    }
}
