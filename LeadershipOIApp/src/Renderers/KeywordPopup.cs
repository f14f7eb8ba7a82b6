/*
 * Builds a white card that lists a keyword's prefills as tappable labels above a Cancel button.
 * Tapping a prefill stores it in SelectedPrefill, clears IsCanceled and closes; Cancel clears
 * SelectedPrefill, sets IsCanceled and closes. Each label's background and each separator's
 * visibility are bound to the prefill's OrderObject through two converters from the application
 * resources, so those resources must exist when the popup is built.
 */
using System;
using LeadershipOIApp.Helpers.Popup;
using LeadershipOIApp.Localized;
using LeadershipOIApp.WebServices.Models;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="KeywordPopup" />. It lists the prefills of a keyword; tapping one
    /// selects it and closes the popup.
    /// </summary>
    public class KeywordPopup : PopupBase
    {
        /// <summary>
        /// All content is built here, and keyword is read at once, starting with its Label.
        /// </summary>
        public KeywordPopup(Keyword keyword)
        {
            SetPopupContent(keyword);
        }

        /// <summary>
        /// The tapped prefill, or null when the popup was cancelled.
        /// </summary>
        public Prefill SelectedPrefill { get; private set; }

        void SetPopupContent(Keyword keyword)
        {
            // Colours come from the App resources: green for good (> 0), orange for needs work
            // (< 0), white for neutral (0), which also gets a separator line.
            var colorConverter = (IValueConverter)Application.Current.Resources["PrefillOrderToColorConverter"];
            // Both are looked up with the resource dictionary indexer, which throws if a key is
            // absent.
            var neutralConverter = (IValueConverter)Application.Current.Resources["PrefillOrderToBooleanConverter"];

            PELSARALabel popupTitle = new PELSARALabel()
            {
                Text = keyword.Label,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                SingleLine = false,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#383838"),
                Margin = new Thickness(2, 2, 2, 10)
            };

            StackLayout prefillsStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            // When Prefills is null the card has only the title and the Cancel button.
            if (keyword.Prefills != null)
            {
                foreach (Prefill prefill in keyword.Prefills)
                {
                    PELSARALabel prefillLabel = new PELSARALabel()
                    {
                        BindingContext = prefill,
                        Text = prefill.Label,
                        FontSize = 15,
                        SingleLine = false,
                        LineBreakMode = LineBreakMode.WordWrap,
                        Padding = new Thickness(10),
                        TextColor = Color.FromHex("#383838")
                    };
                    // The binding path resolves against the label's BindingContext, the prefill,
                    // so each label follows its own prefill's OrderObject.
                    prefillLabel.SetBinding(BackgroundColorProperty, new Binding(nameof(Prefill.OrderObject), converter: colorConverter));
                    // Each pass captures its own prefill, so a tap selects the prefill shown by
                    // that label.
                    prefillLabel.GestureRecognizers.Add(new TapGestureRecognizer((v, o) => PrefillTapped(prefill)));

                    BoxView separator = new BoxView()
                    {
                        BindingContext = prefill,
                        HeightRequest = 1,
                        Color = Color.LightGray
                    };
                    separator.SetBinding(IsVisibleProperty, new Binding(nameof(Prefill.OrderObject), converter: neutralConverter));

                    prefillsStack.Children.Add(prefillLabel);
                    // Each prefill adds two children, its label and then its separator.
                    prefillsStack.Children.Add(separator);
                }
            }

            PELSARAButton button = CreateButton("CancelButton".ProvideValue(), LayoutOptions.End);
            button.Clicked += BtnClicked;

            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 25),
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            card.Children.Add(popupTitle);
            // Only the prefill list sits in the ScrollView; the title and the button are outside
            // it.
            card.Children.Add(new ScrollView() { Content = prefillsStack });
            card.Children.Add(button);

            // Left transparent so that the dimmed background of the hosting PopupPage shows around
            // the card.
            BackgroundColor = Color.Transparent;

            StackLayout back = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            back.Children.Add(card);
            Content = back;
        }

        void PrefillTapped(Prefill prefill)
        {
            SelectedPrefill = prefill;
            // Set explicitly so that a selection always completes as not cancelled.
            IsCanceled = false;
            Close();
        }

        void BtnClicked(object sender, EventArgs e)
        {
            // Cleared so that a cancelled popup never reports a prefill.
            SelectedPrefill = null;
            IsCanceled = true;
            Close();
        }
    }
}
