/*
 * Holds the user's profile fields and tells listeners through PropertyChanged when one of the
 * editable profile values changes. Each notifying setter goes through SetProperty, which writes
 * the backing field and raises the event only when the value really differs. IsFilled reports
 * whether the fields needed for a complete profile are present.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace LeadershipOIApp
{
    public class ProfileModel : PelsaraModel, INotifyPropertyChanged
    {
        private string countryRegistrationId;
        private string countryVisitIds;
        private string regionId;
        private string lineOfBusinessId;
        private string preferredLocale;
        private string jobTitle;
        private string managerEmail;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Email, Login and Name are plain auto-properties, so changing them raises no
        /// PropertyChanged event.
        /// </summary>
        public string Email { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public string CountryRegistrationId
        {
            get
            {
                return countryRegistrationId;
            }

            set
            {
                SetProperty(ref countryRegistrationId, value);
            }
        }
        public string CountryVisitIds
        {
            get
            {
                return countryVisitIds;
            }

            set
            {
                SetProperty(ref countryVisitIds, value);
            }
        }
        public string RegionId
        {
            get
            {
                return regionId;
            }

            set
            {
                SetProperty(ref regionId, value);
            }
        }
        public string LineOfBusinessId
        {
            get
            {
                return lineOfBusinessId;
            }

            set
            {
                SetProperty(ref lineOfBusinessId, value);
            }
        }
        public string PreferredLocale
        {
            get
            {
                return preferredLocale;
            }

            set
            {
                SetProperty(ref preferredLocale, value);
            }
        }
        /// <summary>
        /// Computed on each read from the running platform, with no backing field, so it never
        /// raises a change event.
        /// </summary>
        public string Device
        {
            get
            {
                return Xamarin.Forms.Device.RuntimePlatform;
            }
        }

        public string JobTitle
        {
            get
            {
                return jobTitle;
            }

            set
            {
                SetProperty(ref jobTitle, value);
            }
        }

        public string ManagerEmail
        {
            get
            {
                return managerEmail;
            }

            set
            {
                SetProperty(ref managerEmail, value);
            }
        }

        /// <summary>
        /// CountryRegistrationId and LineOfBusinessId only need to be non-null, so an empty string
        /// counts as filled, while the other four checked fields must be non-empty. Email, Login,
        /// Name and PreferredLocale are not checked. No event is raised for IsFilled itself when
        /// its inputs change.
        /// </summary>
        public bool IsFilled
        {
            get
            {
                return !string.IsNullOrEmpty(JobTitle) &&
                    CountryRegistrationId != null &&
                    !string.IsNullOrEmpty(CountryVisitIds) &&
                    !string.IsNullOrEmpty(RegionId) &&
                    !string.IsNullOrEmpty(ManagerEmail) &&
                    LineOfBusinessId != null;
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when nothing is subscribed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with object.Equals, so setting a string equal to the current one raises
        /// nothing. The caller's property name fills propertyName, so setting RegionId from "1" to
        /// "2" raises PropertyChanged with "RegionId".
        /// </summary>
        private void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(storage, value))
            {
                storage = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
