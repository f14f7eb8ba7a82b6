/*
 * Wraps one area of interest for binding by exposing a display label that signals an attached note
 * and two commands that edit the note text. The label depends on the note and on a localized
 * not-applicable text. Both commands treat a note equal to that text as empty before changing it.
 */
using System.Windows.Input;
using LeadershipOIApp.Localized;
using Xamarin.Forms;

namespace LeadershipOIApp.ViewModels
{
    using LeadershipOIApp.Core;
    using LeadershipOIApp.WebServices.Models;

    public class AreaOfInterestViewModel : BindableBase
    {
        private AreaOfInterest aoi;

        public AreaOfInterestViewModel(AreaOfInterest data)
        {
            this.AreaOfInterest = data;
            this.PrependTextCommand = new Command<string>(this.ExecutePrependText);
            this.AppendTextCommand = new Command<string>(this.ExecuteAppendText);
        }

        public AreaOfInterest AreaOfInterest
        {
            get { return this.aoi; }
            set
            {
                this.SetProperty(ref this.aoi, value);
                // Raises a change for the derived label too, since it is computed from the wrapped
                // model and has no field of its own.
                this.OnPropertyChanged(nameof(this.LabelAreaOfInterest));
            }
        }

        private string NotApplicableText
        {
            get { return LocalizedExtension.ProvideValue("NAText"); }
        }

        public string LabelAreaOfInterest
        {
            get
            {
                // An empty note, or one that includes the not-applicable text, shows the bare
                // label; any other note adds "...", so "Roof" with note "Leak. " reads "Roof...".
                if (string.IsNullOrEmpty(this.AreaOfInterest.Note) || this.AreaOfInterest.Note.Contains(this.NotApplicableText))
                {
                    return this.AreaOfInterest.Label;
                }
                else
                {
                    return this.AreaOfInterest.Label + "...";
                }
            }
        }

        public ICommand PrependTextCommand { get; private set; }

        public ICommand AppendTextCommand { get; private set; }

        private void ExecutePrependText(string text)
        {
            // Inserted text that contains the not-applicable marker leaves an existing note as it
            // is; with an empty note it falls through and becomes the whole note.
            if (text.Contains(NotApplicableText) && !string.IsNullOrEmpty(this.AreaOfInterest.Note))
            {
                this.AreaOfInterest.Note = this.AreaOfInterest.Note;
            }
            else
            {
                if (this.AreaOfInterest.Note == this.NotApplicableText)
                {
                    this.AreaOfInterest.Note = string.Empty;
                }

                // Skips the insert when the note already starts with the text, so repeating the
                // command does not stack it: "Urgent: " before "Leak. " gives "Urgent: Leak. "
                // once.
                if (string.IsNullOrEmpty(this.AreaOfInterest.Note) || !this.AreaOfInterest.Note.StartsWith(text))
                {
                    this.AreaOfInterest.Note = text + this.AreaOfInterest.Note;
                }
            }
        }

        private void ExecuteAppendText(string text)
        {
            if (this.AreaOfInterest.Note == this.NotApplicableText)
            {
                this.AreaOfInterest.Note = string.Empty;
            }

            // Each appended entry ends with ". ", so "A. " plus "B" becomes "A. B. "; a null note
            // concatenates as empty.
            this.AreaOfInterest.Note = this.AreaOfInterest.Note + text + ". ";
        }
    }
}
