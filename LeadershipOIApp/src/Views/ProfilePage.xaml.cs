/*
 * Code-behind for a profile editing page. It validates and saves the profile held by the view
 * model, and turns each "change" button into focus on the matching picker or entry, or a countries
 * popup for visited countries. Every change action and the page opening are logged under one
 * analytics category. The Save tap and the hardware back button both run the same save routine:
 * check the manager email, then the filled-in state, then call SaveProfile and UpdateProfileAsync,
 * and finally replace the main page.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Renderers;
using LeadershipOIApp.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Core.Controls;
using Acr.UserDialogs;

namespace LeadershipOIApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : PageBase<ProfilePageViewModel>
	{
        /// <summary>
        /// Shared category for the constructor's page-open log and the per-button change logs.
        /// </summary>
        const string ANALYTICS_CATEGORY = "Profile";
        public ProfilePage(INavigationService navigationService, ILogger logger) : base(navigationService, logger)
		{
			InitializeComponent();
            logger.Log(ANALYTICS_CATEGORY);
        }

        /// <summary>
        /// Declared async void, so neither caller can await it or observe its exceptions; the page
        /// stays open whenever validation fails.
        /// </summary>
        async void SaveProfileAsync()
        {
            if (ViewModel?.Profile?.Data == null)
                return;

            // The trimmed value is written back, so surrounding spaces neither fail the check nor
            // get saved; a null email stays null.
            ViewModel.Profile.Data.ManagerEmail = ViewModel.Profile.Data.ManagerEmail?.Trim();
            if (!EmailsHelper.IsValidPelsaraEmail(ViewModel.Profile.Data.ManagerEmail))
            {
                var popupConfirm = new PELSARAConfirmPopup("", LocalizedExtension.ProvideValue("InvalidManagerEmail"), LocalizedExtension.ProvideValue("OKButton"), string.Empty, false, true);
                if (await this.DisplayPopup(popupConfirm))
                {
                    popupConfirm.Close();
                }
                return;
            }

            // Only reached with a valid manager email; IsFilled decides between saving and the
            // missing-fields popup.
            if (ViewModel.Profile.Data.IsFilled)
            {
                ViewModel.IsBusy = true;
                // SaveProfile runs before the remote update call.
                ViewModel.SaveProfile();
                var result = await ViewModel.UpdateProfileAsync();
                ViewModel.IsBusy = false;

                if (result)
                {
                    PELSARAConfirmPopup popup = new PELSARAConfirmPopup(LocalizedExtension.ProvideValue("Congratulations"), LocalizedExtension.ProvideValue("ProfileSucceesfullySaved"), LocalizedExtension.ProvideValue("OKButton"), string.Empty, false, true);
                    // The update message goes out before the popup is awaited, so subscribers see
                    // the new profile while the popup is still showing.
                    MessagingCenter.Send(ViewModel.Profile, "ProfileUpdated");
                    await this.DisplayPopup(popup);
                    // Replacing MainPage is how the user leaves this page after saving.
                    Application.Current.MainPage = App.CurrentMasterPage;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(LocalizedExtension.ProvideValue("UpdateProfileError"), LocalizedExtension.ProvideValue("ErrorGenericTitle"), LocalizedExtension.ProvideValue("OKButton"));
                    // The page is left on failure too, after the error alert.
                    Application.Current.MainPage = App.CurrentMasterPage;
                }
            }
            else
            {
                var popupConfirm = new PELSARAConfirmPopup("", LocalizedExtension.ProvideValue("MandatoryFieldsMissing"), LocalizedExtension.ProvideValue("OKButton"), string.Empty, false, true);
                if (await this.DisplayPopup(popupConfirm))
                {
                    popupConfirm.Close();
                }
            }
        }

        async void HandleChangeClicked(object sender, EventArgs e)
        {
            var button = sender as PELSARAButton;
            // Each button matches at most one branch, so at most one "Change" key is added; an
            // unrecognised sender logs an empty dictionary.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (button == this.changeCountry)
            {
                this.countryRegistrationPicker.Focus();

                dict.Add("Change", "Country");
            }

            if (button == this.changeLanguage)
            {
                this.preferredLanguagePicker.Focus();

                dict.Add("Change", "Language");
            }

            if (button == this.changeLOB)
            {
                this.lobPicker.Focus();

                dict.Add("Change", "LOB");
            }

            if (button == this.changeJobTitle)
            {
                this.jobTitleEntry.Focus();

                dict.Add("Change", "Job Title");
            }

            if (button == this.changeManagerEmail)
            {
                this.managerEmailEntry.Focus();

                dict.Add("Change", "Manager Email");
            }

            if (button == this.changeRegion)
            {
                this.regionRegistrationPicker.Focus();

                dict.Add("Change", "Region");
            }

            if(button == this.changeCountryVisits)
            {
                // The popup gets its own copy of the country list rather than the view model's
                // list.
                List<CountryModel> newItemsSource = new List<CountryModel>(ViewModel.Countries);

                var popup = new CountriesPopup(newItemsSource );
                popup.SetSelection(ViewModel.Profile?.VisitCountries);

                await PELSARAPopups.ShowPopup(Application.Current.MainPage, popup);

                // Visited countries are replaced only when the popup returns a selection and a
                // profile exists; otherwise they stay unchanged.
                if (popup.GetSelection() != null && ViewModel.Profile != null)
                {
                    ViewModel.Profile.VisitCountries = popup.GetSelection();
                }

                dict.Add("Change", "Country Visits");

            }

            Logger.Log(ANALYTICS_CATEGORY, dict);
        }

        void OnSaveTapped(object sender, EventArgs e)
        {
            this.SaveProfileAsync();
        }

        // BackButtonPressed
        protected override bool OnBackButtonPressed()
        {
            this.SaveProfileAsync();
            // Returning true stops the default back navigation; the page can only be left through
            // the save routine's outcome.
            return true;
        }

    }
}
