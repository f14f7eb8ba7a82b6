/*
 * Shows and hides an area-of-interest panel from its view model's AreaOfInterest.Activate flag.
 * The flag sets MainContent's visibility and turns Toggler to 180 or 0 degrees. Binding changes
 * and Activate changes apply that state without animation, while the switch flips the flag, marks
 * it dirty and animates. A keyword tap opens a popup, and the chosen prefill is added to the notes
 * with a prefix chosen by its order.
 */
using System;
using System.ComponentModel;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreaOfInterestView : ContentView
    {
        /// <summary>
        /// Open state that ToggleControl copies to MainContent visibility and Toggler rotation.
        /// </summary>
        bool isOpen;
        public AreaOfInterestView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context skips the sync; a context of another type makes the cast throw.
            var vm = (AreaOfInterestViewModel)BindingContext;
            if (vm != null)
            {
                ToggleControl(false, vm.AreaOfInterest.Activate);
            }
        }

        private void ToggleControl(bool animate = false, bool? position = default)
        {
            // With no position the state flips, so a switch click turns open into closed; a given
            // value forces the state.
            isOpen = !position.HasValue ? !isOpen : position.Value;

            MainContent.IsVisible = isOpen;

            if (animate)
            {
                Toggler.RotateTo(isOpen ? 180 : 0);
            }
            else
            {
                Toggler.Rotation = isOpen ? 180 : 0;
            }

        }

        void OnSwitchClicked(object sender, EventArgs e)
        {
            var vm = (AreaOfInterestViewModel)BindingContext;
            if (vm != null)
            {
                vm.AreaOfInterest.Activate = !vm.AreaOfInterest.Activate;
                vm.AreaOfInterest.IsDirty = true;
            }
            // No position is passed, so isOpen flips on its own rather than being read from the
            // new Activate value.
            ToggleControl(true);
        }

        async void OnKeywordTapped(object sender, object e)
        {
            // Focus leaves the editor while the popup is open and comes back only after text is
            // appended.
            Notes.Unfocus();

            var popup = new Renderers.KeywordPopup((Keyword)e);
            await PELSARAPopups.ShowPopup(Application.Current.MainPage, popup);

            if (popup.SelectedPrefill != null)
            {
                var vm = (AreaOfInterestViewModel)BindingContext;
                // A negative OrderObject picks the needs-work prefix and zero or more picks the
                // good one, so -1 gives NeedsWorkText plus the label.
                if (popup.SelectedPrefill.OrderObject < 0)
                {
                    vm.AppendTextCommand.Execute(LocalizedExtension.ProvideValue("NeedsWorkText") + popup.SelectedPrefill.Label);
                }
                else
                {
                    vm.AppendTextCommand.Execute(LocalizedExtension.ProvideValue("GoodText") + popup.SelectedPrefill.Label);
                }
                Notes.Focus();
            }


        }

        private void OnAoiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Activate")
            {
                var vm = (AreaOfInterestViewModel)BindingContext;
                ToggleControl(false, vm.AreaOfInterest.Activate);
            }

        }

        void OnRatingTapped(object sender, System.EventArgs e)
        {
            Notes.Focus();
        }

        void OnEditorFocused(object sender, FocusEventArgs e)
        {
            var vm = (AreaOfInterestViewModel)BindingContext;
            // The note is cleared only when focus is gained and the text exactly equals the
            // localized NAText.
            if (e.IsFocused && vm.AreaOfInterest.Note == LocalizedExtension.ProvideValue("NAText"))
            {
                vm.AreaOfInterest.Note = string.Empty;
            }
        }
    }
}
