/*
 * Builds a modal confirmation popup on top of PopupBase in one of three layouts, chosen by the
 * constructor: a general confirm/cancel card, a delete card with an optional checkbox, or a
 * cancel-only card with a progress bar. Each constructor calls one Set method once. That method
 * builds a white card inside a full-screen stack and assigns the result to Content. All buttons
 * share BtnClicked, which tells confirm from cancel by comparing the sender with btnOk, records
 * the choice in IsCanceled and then calls Close. The delete layout also broadcasts a
 * MessagingCenter message that carries the checkbox state kept in isChecked.
 */
using System;
using LeadershipOIApp.Helpers.Popup;
using LeadershipOIApp.Localized;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    public class PELSARAConfirmPopup : PopupBase
    {
        /// <summary>
        /// Confirm button. BtnClicked compares the sender against it, so in the progress layout,
        /// where it stays null, every click counts as a cancel.
        /// </summary>
        PELSARAButton btnOk;
        /// <summary>
        /// State of the delete layout's checkbox. It starts false, is flipped by OnCheckBoxTapped
        /// and is sent with the delete message.
        /// </summary>
        bool isChecked;
        /// <summary>
        /// Checkbox image whose Source is swapped between the checked and unchecked icons on each
        /// tap.
        /// </summary>
        Image checkBox;
        /// <summary>
        /// Set only by the delete layout; it makes a confirm click broadcast the delete message.
        /// </summary>
        bool isDeletable;
        /// <summary>
        /// Public so callers can advance the bar after construction. Only the progress layout
        /// creates it, so it stays null for the other two constructors.
        /// </summary>
        public CustomProgressBar ProgressBar;

        /// <summary>
        /// General confirm/cancel popup. isLoad shows a spinner in place of the card, and
        /// grayBackground draws the confirm button as plain gray text.
        /// </summary>
        public PELSARAConfirmPopup(string title, string message, string confirmMessage, string cancelMessage, bool isLoad = false, bool grayBackground = false)
        {
            SetPopupContent(title, message, confirmMessage, cancelMessage, isLoad, grayBackground);
        }

        /// <summary>
        /// Delete popup; deleteFromServer decides whether the remove-request checkbox row is
        /// usable.
        /// </summary>
        public PELSARAConfirmPopup(bool deleteFromServer = false)
        {
            SetPopupDeleteContent(deleteFromServer);
        }

        /// <summary>
        /// Progress popup with a message, an uppercased emails line, a bar and only a cancel
        /// button.
        /// </summary>
        public PELSARAConfirmPopup(string message, string emails, string cancelMessage)
        {
            SetPopupWithProgressBar(message, emails, cancelMessage);
        }

        /// <summary>
        /// Returns an AbsoluteLayout holding a single running spinner, centered in the layout.
        /// </summary>
        protected AbsoluteLayout CreateLoadingIndicatorAbsoluteLayout(View content)
        {
            AbsoluteLayout absolute = new AbsoluteLayout();
            ActivityIndicator activityIndicator = CreateLoadingIndicator();
            // PositionProportional makes the 0.5 values fractions of the layout, so the spinner
            // lands in the middle, while AutoSize keeps its natural size.
            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            absolute.Children.Add(activityIndicator);
            return absolute;
        }

        /// <summary>
        /// Silver spinner drawn at twice its normal size through Scale, already running when
        /// created.
        /// </summary>
        protected ActivityIndicator CreateLoadingIndicator() => new ActivityIndicator()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.Start,
            Scale = 2,
            Color = Color.Silver,
            IsVisible = true,
            IsRunning = true,
        };

        /// <summary>
        /// Builds the delete layout from text resolved through ProvideValue: a title, a message, a
        /// checkbox row, and cancel and delete buttons. The confirm path sends isChecked to
        /// MessagingCenter subscribers.
        /// </summary>
        void SetPopupDeleteContent(bool deleteFromServer)
        {
            isDeletable = true;
            btnOk = new PELSARAButton()
            {
                Text = "NewWalkthroughDeleteButton".ProvideValue(),
                TextColor = Color.FromHex("#383838"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                FontFamily = "RobotoCondensed-Bold.ttf",
                BackgroundColor = Color.FromHex("#eb661d"),
                BorderColor = Color.Transparent,
                ColorType = ColorTypeEnum.Orange,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 80,
                HeightRequest = 38
            };
            // Uppercased after the text is resolved, so the button shows the resolved text in
            // capitals.
            btnOk.Text = btnOk.Text.ToUpper();
            btnOk.Clicked += BtnClicked;

            PELSARAButton button = new PELSARAButton()
            {
                Text = "CancelButton".ProvideValue(),
                TextColor = Color.FromHex("#383838"),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                FontSize = 14,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex("#eb661d"),
                ColorType = ColorTypeEnum.Orange,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 80,
                HeightRequest = 38
            };
            button.Text = button.Text.ToUpper();
            // Cancel shares BtnClicked; because it is not btnOk, a click here sets IsCanceled.
            button.Clicked += BtnClicked;

            Label popupMessage = new Label()
            {
                Text = "RemoveVisitPopup".ProvideValue(),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "RobotoCondensed-Regular.ttf",
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#383838")
            };

            PELSARALabel popupTitle = new PELSARALabel()
            {
                Text = "DeletePrompt".ProvideValue(),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#383838"),
                Margin = new Thickness(2)
            };
            popupTitle.Text = popupTitle.Text.ToUpper();

            Label requestRemovalLabel = new Label()
            {
                Text = "RequestRemoval".ProvideValue(),
                FontSize = 14,
                FontFamily = "RobotoCondensed-Regular.ttf",
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#383838")
            };

            checkBox = new Image()
            {
                Source = "uncheckedIcon",
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(2),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            StackLayout checkBoxStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Without server deletion the row is grayed out, shows the disabled icon and has
            // IsEnabled set to false.
            if (!deleteFromServer)
            {
                requestRemovalLabel.TextColor = Color.Gray;
                checkBox.Source = "checkboxDisabled";
                checkBoxStack.IsEnabled = false;
            }
            // The recognizer sits on the whole row, so tapping either the icon or the label goes
            // to OnCheckBoxTapped.
            checkBoxStack.GestureRecognizers.Add(new TapGestureRecognizer((view, parameter) => OnCheckBoxTapped(view, parameter)));
            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 25),
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout cardBody = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };

            // Child order sets the vertical order: title, message, checkbox row, then the button
            // row with cancel on the left and delete on the right.
            card.Children.Add(popupTitle);
            card.Children.Add(popupMessage);
            cardBody.Children.Add(button);
            cardBody.Children.Add(btnOk);
            checkBoxStack.Children.Add(checkBox);
            checkBoxStack.Children.Add(requestRemovalLabel);
            card.Children.Add(checkBoxStack);
            card.Children.Add(cardBody);

            // The page itself stays transparent; any dimming comes from the backing stack below.
            BackgroundColor = Color.Transparent;

            StackLayout back = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // Only on iOS is the full-screen backing tinted black at 60% opacity; on other
            // platforms it stays transparent.
            if (Device.RuntimePlatform == "iOS")
            {
                back.BackgroundColor = new Color(0, 0, 0, 0.6);
            }
            back.Children.Add(card);
            // No tap-to-dismiss is attached to the backing here, so the two buttons are the
            // popup's own ways to close it.
            Content = back;
        }

        /// <summary>
        /// Builds the general layout from caller text. Loader is taken from isLoad and later
        /// decides whether the card or a spinner becomes Content, and whether tapping the backing
        /// dismisses.
        /// </summary>
        void SetPopupContent(string title, string message, string confirmMessage, string cancelMessage, bool isLoad, bool grayBackground)
        {
            Loader = isLoad;
            PELSARAButton button = new PELSARAButton()
            {
                Text = cancelMessage,
                TextColor = Color.FromHex("#383838"),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                FontSize = 14,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex("#eb661d"),
                ColorType = ColorTypeEnum.Orange,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 80,
                HeightRequest = 38
            };
            // ToUpper runs on cancelMessage here, and later on confirmMessage and title, so all
            // three need a non-null value.
            button.Text = button.Text.ToUpper();
            button.Clicked += BtnClicked;

            // grayBackground gives the confirm button gray text on a transparent background with
            // no ColorType. Otherwise it matches the orange cancel button.
            if (grayBackground)
            {
                btnOk = new PELSARAButton()
                {
                    Text = confirmMessage,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    FontFamily = "RobotoCondensed-Bold.ttf",
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 80,
                    HeightRequest = 38
                };
            }
            else
            {
                btnOk = new PELSARAButton()
                {
                    Text = confirmMessage,
                    TextColor = Color.FromHex("#383838"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    FontFamily = "RobotoCondensed-Bold.ttf",
                    BackgroundColor = Color.FromHex("#eb661d"),
                    BorderColor = Color.Transparent,
                    ColorType = ColorTypeEnum.Orange,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 80,
                    HeightRequest = 38
                };
            }
            btnOk.Text = btnOk.Text.ToUpper();
            btnOk.Clicked += BtnClicked;

            Label popupMessage = new Label()
            {
                Text = message,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#383838")
            };

            PELSARALabel popupTitle = new PELSARALabel()
            {
                Text = title,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Regular.ttf",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#383838"),
                Margin = new Thickness(2)
            };
            popupTitle.Text = popupTitle.Text.ToUpper();

            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 25),
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout cardBody = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };

            card.Children.Add(popupTitle);
            card.Children.Add(popupMessage);
            // An empty cancelMessage leaves the cancel button out of the row, so only the confirm
            // button is shown.
            if (cancelMessage != string.Empty)
            {
                cardBody.Children.Add(button);
            }
            cardBody.Children.Add(btnOk);
            card.Children.Add(cardBody);

            BackgroundColor = Color.Transparent;

            StackLayout back = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            if (Device.RuntimePlatform == "iOS")
            {
                back.BackgroundColor = new Color(0, 0, 0, 0.6);
            }


            back.Children.Add(card);

            // With Loader set, the card built above is not shown, and Content becomes the centered
            // spinner layout instead.
            if (!Loader)
            {
                Content = back;
            }
            else
            {
                Content = CreateLoadingIndicatorAbsoluteLayout(this);
            }

            // Tap-to-dismiss on the backing is added only when not loading, and such a tap counts
            // as a cancel.
            if (!Loader)
            {
                back.GestureRecognizers.Add(new TapGestureRecognizer((v, o) => DismissPopup(v, o)));
            }
        }

        /// <summary>
        /// Builds the progress layout: a message, uppercased emails, a bar starting at 10%, and a
        /// single cancel button. btnOk is never created here.
        /// </summary>
        void SetPopupWithProgressBar(string message, string emails, string cancelMessage)
        {
            PELSARAButton button = new PELSARAButton()
            {
                Text = cancelMessage,
                TextColor = Color.FromHex("#383838"),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                FontSize = 14,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex("#eb661d"),
                ColorType = ColorTypeEnum.Orange,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 80,
                HeightRequest = 38
            };
            button.Text = button.Text.ToUpper();
            button.Clicked += BtnClicked;

            Label popupMessage = new Label
            {
                Text = message,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#383838")
            };

            PELSARALabel popupEmails = new PELSARALabel()
            {
                Text = emails,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#383838")
            };
            popupEmails.Text = popupEmails.Text.ToUpper();

            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 25),
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout cardBody = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };

            // A Progress of 0.1 shows the bar 10% filled from the start; callers move it through
            // the public ProgressBar field.
            ProgressBar = new CustomProgressBar()
            {
                Margin = new Thickness(0, 20, 0, 20),
                Progress = 0.1,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            card.Children.Add(popupMessage);
            card.Children.Add(popupEmails);
            card.Children.Add(ProgressBar);
            cardBody.Children.Add(button);
            card.Children.Add(cardBody);
            BackgroundColor = Color.Transparent;

            StackLayout back = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            if (Device.RuntimePlatform == "iOS")
            {
                back.BackgroundColor = new Color(0, 0, 0, 0.6);
            }

            back.Children.Add(card);
            // No tap-to-dismiss is attached, so within the popup only the cancel button closes it.
            Content = back;
        }

        /// <summary>
        /// Shared click handler. Example: in the delete layout with the box ticked, tapping delete
        /// sets IsCanceled false, sends "DeleteFromPELSARA" with true, then closes. Tapping cancel
        /// instead sets IsCanceled true and closes without sending a message.
        /// </summary>
        void BtnClicked(object sender, EventArgs e)
        {
            if (sender == btnOk)
            {
                IsCanceled = false;
                if (isDeletable)
                {
                    // Subscribers receive this popup as the sender and the checkbox state as the
                    // argument.
                    MessagingCenter.Send(this, "DeleteFromPELSARA", isChecked);
                }
            }
            else
            {
                IsCanceled = true;
            }
            // Close is called on both paths, after IsCanceled has been set.
            Close();
        }

        /// <summary>
        /// Handles a tap on the backing: it marks the popup canceled and closes it unless Loader is
        /// set. It is attached only in the general layout when not loading.
        /// </summary>
        void DismissPopup(View v, object o)
        {
            IsCanceled = true;
            if (!Loader)
            {
                Close();
            }
        }

        /// <summary>
        /// Flips isChecked and swaps the icon to match. Example: the first tap on an unchecked box
        /// shows checkedIcon and sets isChecked to true.
        /// </summary>
        void OnCheckBoxTapped(View view, object parameter)
        {
            if (isChecked)
            {
                checkBox.Source = "uncheckedIcon";
                isChecked = false;
            }
            else
            {
                checkBox.Source = "checkedIcon";
                isChecked = true;
            }
        }
    }
}
