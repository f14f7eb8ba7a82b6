/*
 * Represents one area of interest, with its ordered keywords and the user's note, activation and
 * dirty flags, and raises change notifications through BindableBase.SetProperty.
 * LabelAreaOfInterest is computed from Label and Note, so the Note setter raises a notification
 * for it as well.
 */
using System;
using System.Collections.Generic;
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;

namespace LeadershipOIApp
{
    public class AreaOfInterest : BindableBase
    {
        public int Id { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Icon name (client-side resource)
        /// </summary>
        public string Icon { get; set; }

        public int OrderObject { get; set; }

        /// <summary>
        /// This is the list of dynamic keywords of this aera of interest
        /// </summary>
        public virtual ICollection<Keyword> Keywords { get; set; }

        private string note;

        public string Note
        {
            get
            {
                return note;
            }
            set
            {
                // LabelAreaOfInterest depends on Note, so its notification is raised only when
                // SetProperty reports that Note actually changed.
                if (SetProperty(ref note, value))
                {
                    OnPropertyChanged("LabelAreaOfInterest");
                }
            }
        }

        private bool isDirty;
        public bool IsDirty
        {
            get { return isDirty; }
            set { SetProperty(ref isDirty, value); }
        }

        private bool activate;
        public bool Activate
        {
            get
            {
                return activate;
            }
            set
            {
                SetProperty(ref activate, value);
            }
        }

        public string LabelAreaOfInterest
        {
            get
            {
                // A null or empty note, or one containing the localized "NAText" value, shows the
                // bare Label; any other note, e.g. Label "Roof" with note "leak", gives "Roof...".
                if (string.IsNullOrEmpty(Note) || Note.Contains("NAText".ProvideValue()))
                {
                    return Label;
                    
                }
                return Label + "...";
            }
        }
    }
}
