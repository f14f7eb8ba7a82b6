/*
 * Shows a card listing the given countries, each row a mark label beside a tappable name, between
 * a title and cancel/OK buttons. The marks are a set of ISO2 codes, and checkMarks maps each code
 * to the label that shows it. ToggleCountry and SetSelection change the set and then refresh the
 * labels. Both buttons share one handler, which records which was pressed and closes the popup.
 * Call SetSelection before showing to preset marks, and GetSelection after closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LeadershipOIApp.Helpers.Popup;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Renderers;
using Xamarin.Forms;

namespace LeadershipOIApp.Core.Controls
{
    /// <summary>
    /// Defines the <see cref="CountriesPopup" />. Tapping a country marks or unmarks it; the
    /// confirm button keeps the marked countries, cancel keeps nothing.
    /// </summary>
    public class CountriesPopup : PopupBase
    {
        /// <summary>
        /// Fixed at construction: the rows are built once from it, and GetSelection filters it, so
        /// its order is the order of the result.
        /// </summary>
        readonly List<CountryModel> countries;
        /// <summary>
        /// ISO2 codes currently marked, which may include codes no row has.
        /// </summary>
        readonly HashSet<string> selectedCountries = new HashSet<string>();
        /// <summary>
        /// One mark label per distinct non-null ISO2, the first row's; rows sharing a code share
        /// one set entry, but only that label shows it.
        /// </summary>
        readonly Dictionary<string, Label> checkMarks = new Dictionary<string, Label>();
        PELSARAButton btnOk;
        bool isConfirmed;

        public CountriesPopup(List<CountryModel> countries)
        {
            // A null list gives a card with only the title and buttons; the field must be set
            // before SetPopupContent, which reads it.
            this.countries = countries ?? new List<CountryModel>();
            SetPopupContent();
        }

        /// <summary>
        /// Marks the given countries, matched by ISO2; null marks none.
        /// </summary>
        public void SetSelection(List<CountryModel> selection)
        {
            // Clearing first makes the given list replace the marks rather than add to them.
            selectedCountries.Clear();
            if (selection != null)
            {
                foreach (CountryModel country in selection)
                {
                    selectedCountries.Add(country.ISO2);
                }
            }

            // Every registered label is refreshed: after marks {FR, DE} and SetSelection([DE,
            // IT]), the FR label hides, DE stays, and IT shows if a row has it.
            foreach (var checkMark in checkMarks)
            {
                checkMark.Value.IsVisible = selectedCountries.Contains(checkMark.Key);
            }
        }

        /// <summary>
        /// The marked countries in list order once confirmed; null while not confirmed or when
        /// cancelled.
        /// </summary>
        public List<CountryModel> GetSelection()
        {
            // Null here, unlike the empty list returned after OK with nothing marked, lets callers
            // tell a cancel from a cleared selection.
            if (!isConfirmed)
            {
                return null;
            }

            // Codes in the set that no listed country has are dropped; a country listed twice
            // appears twice.
            return countries.Where(c => selectedCountries.Contains(c.ISO2)).ToList();
        }

        void SetPopupContent()
        {
            StackLayout countriesStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            foreach (CountryModel country in countries)
            {
                Label checkMark = new Label()
                {
                    Text = "\u2713",
                    FontSize = 15,
                    WidthRequest = 20,
                    TextColor = Color.FromHex("#eb661d"),
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = false
                };

                PELSARALabel countryLabel = new PELSARALabel()
                {
                    Text = country.Description,
                    FontSize = 15,
                    TextColor = Color.FromHex("#383838"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Each closure captures its own iteration's country, so a tap toggles that row;
                // only the name label takes taps, not the mark.
                countryLabel.GestureRecognizers.Add(new TapGestureRecognizer((v, o) => ToggleCountry(country)));

                StackLayout row = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 8),
                    Children = { checkMark, countryLabel }
                };

                // The null check comes first because a Dictionary rejects a null key; a repeated
                // code keeps the first row's label.
                if (country.ISO2 != null && !checkMarks.ContainsKey(country.ISO2))
                {
                    checkMarks.Add(country.ISO2, checkMark);
                }
                countriesStack.Children.Add(row);
            }

            // The cancel button is not kept in a field, because BtnClicked tells the buttons apart
            // by comparing the sender with btnOk alone.
            PELSARAButton button = CreateButton("CancelButton".ProvideValue(), LayoutOptions.StartAndExpand);
            button.Clicked += BtnClicked;

            btnOk = CreateButton("OKButton".ProvideValue(), LayoutOptions.EndAndExpand);
            btnOk.Clicked += BtnClicked;

            PELSARALabel popupTitle = new PELSARALabel()
            {
                Text = "CountryVisit".ProvideValue(),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#383838"),
                Margin = new Thickness(2)
            };

            StackLayout cardBody = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Children = { button, btnOk }
            };

            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 25),
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            card.Children.Add(popupTitle);
            // Only the list scrolls, so the title and buttons stay in the card however many
            // countries there are.
            card.Children.Add(new ScrollView() { Content = countriesStack, VerticalOptions = LayoutOptions.FillAndExpand });
            card.Children.Add(cardBody);

            BackgroundColor = Color.Transparent;
            Content = card;
        }

        void ToggleCountry(CountryModel country)
        {
            // Remove returns false when the code was absent, so one lookup both unmarks a marked
            // code and marks an unmarked one.
            if (!selectedCountries.Remove(country.ISO2))
            {
                selectedCountries.Add(country.ISO2);
            }

            Label checkMark;
            // Rows without an ISO2, or without their own label, change the set only; the null
            // check again guards the Dictionary lookup.
            if (country.ISO2 != null && checkMarks.TryGetValue(country.ISO2, out checkMark))
            {
                checkMark.IsVisible = selectedCountries.Contains(country.ISO2);
            }
        }

        void BtnClicked(object sender, EventArgs e)
        {
            // Both flags are set before Close(), so anything reading GetSelection or IsCanceled
            // once the popup has closed sees which button was pressed.
            isConfirmed = sender == btnOk;
            IsCanceled = !isConfirmed;
            Close();
        }
    }
}
