/*
 * Builds an overlay popup that asks for an email address. It has a title, a wrapped message, a
 * labelled entry and cancel/confirm buttons, all stacked in a white card over a backdrop. The
 * btnOk and input fields are shared with the handlers, so a click can tell the buttons apart and
 * read the typed text. Confirming publishes the entry text through MessagingCenter under
 * "ShareEmail" and then closes the popup. Cancelling, or tapping the backdrop, sets the inherited
 * IsCanceled flag and closes. Tapping the card only drops keyboard focus from the entry.
 */
using System;
using LeadershipOIApp.Helpers.Popup;
using LeadershipOIApp.Localized;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    public class PELSARAInputPopup : PopupBase
    {
        /// <summary>
        /// Kept as a field so BtnClicked can compare the sender against it by reference; the cancel
        /// button is a local because any other sender counts as cancel.
        /// </summary>
        PELSARAButton btnOk;
        /// <summary>
        /// Kept as a field so the confirm handler can read the typed text and the card tap can
        /// unfocus it.
        /// </summary>
        PELSARAEntry input;

        public PELSARAInputPopup(string title, string message, string inputTitle, string inputText, string confirmMessage, string cancelMessage, bool isLoad = false)
        {
            // Any exception thrown while building the content is caught and discarded, so the
            // popup is still constructed. If the failure comes before Content is assigned, the
            // popup has no content.
            try
            {
                SetPopupContent(title, message, inputTitle, inputText, confirmMessage, cancelMessage, isLoad);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Stacks the given view and a spinner in one AbsoluteLayout. The view's proportional
        /// bounds (0, 0, 1, 1) make it fill the whole layout. The spinner is added second, so it
        /// draws on top, and its proportional position (0.5, 0.5) with auto size keeps it centred
        /// at its natural size.
        /// </summary>
        protected AbsoluteLayout CreateLoadingIndicatorAbsoluteLayout(View content)
        {
            var absolute = new AbsoluteLayout();
            var indicator = CreateLoadingIndicator();
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
            absolute.Children.Add(content);
            AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            absolute.Children.Add(indicator);

            return absolute;
        }

        /// <summary>
        /// Returns an indicator that is already visible and running, scaled to twice its size, so
        /// it spins as soon as it is attached.
        /// </summary>
        protected ActivityIndicator CreateLoadingIndicator()
        {
            var loadingIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Start, Scale = 2, Color = Color.Silver, IsVisible = true, IsRunning = true };

            return loadingIndicator;
        }

        void SetPopupContent(string title, string message, string inputTitle, string inputText, string confirmMessage, string cancelMessage, bool isLoad = false)
        {

            // Copies the load flag into the inherited Loader property before any view is built.
            Loader = isLoad;
            var btnCancel = new PELSARAButton { Text = cancelMessage, TextColor = Color.FromHex("#383838"), FontAttributes = FontAttributes.Bold, FontFamily = "RobotoCondensed-Bold.ttf" };
            btnCancel.HorizontalOptions = LayoutOptions.StartAndExpand;
            btnCancel.FontSize = 14;
            btnCancel.BorderColor = Color.Transparent;
            btnCancel.BackgroundColor = Color.FromHex("#eb661d");
            btnCancel.ColorType = ColorTypeEnum.Orange;
            btnCancel.WidthRequest = 80;
            btnCancel.HeightRequest = 35;

            // Upper-casing dereferences the text, so a null cancel text throws here; the
            // constructor's catch absorbs it before Content is set.
            btnCancel.Text = btnCancel.Text.ToUpper();

            btnCancel.Clicked += BtnClicked;

            // Built like the cancel button, but aligned to the end so that the two buttons sit at
            // opposite sides of the button row.
            btnOk = new PELSARAButton { Text = confirmMessage, TextColor = Color.FromHex("#383838"), FontAttributes = FontAttributes.Bold, FontSize = 14, FontFamily = "RobotoCondensed-Bold.ttf", BackgroundColor = Color.FromHex("#eb661d"), BorderColor = Color.Transparent, ColorType = ColorTypeEnum.Orange };
            btnOk.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnOk.WidthRequest = 80;
            btnOk.HeightRequest = 35;

            btnOk.Text = btnOk.Text.ToUpper();

            btnOk.Clicked += BtnClicked;

            // The colon is appended before upper-casing, so an input title of "Email" is shown as
            // "EMAIL:"; a null input title still yields ":".
            var inputLabel = new PELSARALabel { Text = inputTitle + ":", FontSize = 14, FontFamily = "RobotoCondensed-Bold.ttf", FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#808080") };
            inputLabel.Margin = new Thickness(2);
            inputLabel.HorizontalOptions = LayoutOptions.Start;

            inputLabel.Text = inputLabel.Text.ToUpper();

            // The initial text comes from inputText; the email keyboard layout is set just below.
            input = new PELSARAEntry { Text = inputText, Placeholder = "Email", TextColor = Color.FromHex("#383838"), FontSize = 14, FontFamily = "RobotoCondensed-Regular.ttf" };
            input.Margin = new Thickness(1);
            input.HorizontalOptions = LayoutOptions.FillAndExpand;
            input.Keyboard = Keyboard.Email;


            var titleLabel = new PELSARALabel { Text = title, FontSize = 16, FontFamily = "RobotoCondensed-Bold.ttf", TextColor = Color.FromHex("#383838") };
            titleLabel.Margin = new Thickness(2);
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.HorizontalOptions = LayoutOptions.Start;
            titleLabel.VerticalOptions = LayoutOptions.Start;

            // A null title throws at this upper-casing step and ends the setup early, with no
            // Content assigned.
            titleLabel.Text = titleLabel.Text.ToUpper();

            var messageLabel = new PELSARALabel { Text = message, FontSize = 14, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromHex("#383838") };

            var stackPopup = new StackLayout { Orientation = StackOrientation.Vertical };
            stackPopup.Padding = new Thickness(10);
            stackPopup.BackgroundColor = Color.White;
            // The bottom margin of 130 against 20 elsewhere offsets the vertically centred card
            // upward within the backdrop.
            stackPopup.Margin = new Thickness(20, 20, 20, 130);
            stackPopup.VerticalOptions = LayoutOptions.CenterAndExpand;
            stackPopup.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackPopup.Children.Add(titleLabel);
            stackPopup.Children.Add(messageLabel);
            var stackInput = new StackLayout { Orientation = StackOrientation.Horizontal };
            stackInput.BackgroundColor = Color.FromHex("b9b9b9");
            stackInput.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackInput.VerticalOptions = LayoutOptions.FillAndExpand;
            stackInput.Children.Add(input);

            stackPopup.Children.Add(inputLabel);
            stackPopup.Children.Add(stackInput);
            var stackButtons = new StackLayout { Orientation = StackOrientation.Horizontal };
            stackButtons.HorizontalOptions = LayoutOptions.Fill;
            stackButtons.VerticalOptions = LayoutOptions.End;
            stackButtons.Children.Add(btnCancel);
            stackButtons.Children.Add(btnOk);
            stackPopup.Children.Add(stackButtons);

            // The page itself stays transparent; any dimming comes only from the backdrop stack.
            BackgroundColor = Color.Transparent;
            var prePopupStack = new StackLayout();
            prePopupStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            prePopupStack.VerticalOptions = LayoutOptions.FillAndExpand;
            prePopupStack.BackgroundColor = Color.Transparent;

            // Only on iOS does the backdrop get a black tint at 0.6 alpha; on other platforms it
            // stays fully transparent.
            if (Device.RuntimePlatform == "iOS")
            {
                prePopupStack.BackgroundColor = new Color(0, 0, 0, 0.6);
            }
            prePopupStack.Children.Add(stackPopup);
            // Content is assigned only after the whole card is assembled, so a failure in any
            // earlier step leaves the popup without content.
            Content = prePopupStack;
            stackPopup.GestureRecognizers.Add(new TapGestureRecognizer((v, o) => DismissKeyboard(v, o)));
            prePopupStack.GestureRecognizers.Add(new TapGestureRecognizer((v, o) => DismissPopup(v, o)));
        }

        /// <summary>
        /// The message is sent before Close, so subscribers to "ShareEmail" get the text while the
        /// popup is still open. IsCanceled is set in both branches before Close runs.
        /// </summary>
        void BtnClicked(object sender, EventArgs e)
        {
            if (sender == btnOk)
            {
                IsCanceled = false;
                MessagingCenter.Send(this, "ShareEmail", input.Text);
            }
            else
            {
                IsCanceled = true;
            }
            Close();
        }

        /// <summary>
        /// Removes focus from the entry, which lets the soft keyboard hide without closing the
        /// popup.
        /// </summary>
        void DismissKeyboard(View v, object o)
        {
            input.Unfocus();
        }

        /// <summary>
        /// Treated the same as pressing cancel: IsCanceled is set to true, nothing is sent, and the
        /// popup closes.
        /// </summary>
        void DismissPopup(View v, object o)
        {

            IsCanceled = true;

            Close();
        }
    }
}
