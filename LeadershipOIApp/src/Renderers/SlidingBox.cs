/*
 * Implements a slide-to-confirm control: an orange thumb is dragged to the right across a gradient
 * track that carries a localized prompt. A full-size GestureBox sits last in the AbsoluteLayout,
 * so it lies on top and receives the pans. BoxPanned moves the thumb while the drag runs. On
 * release it either raises OnSlideComplete near the right end or animates the thumb back.
 * panStartX carries the thumb's offset between gestures, and InitializeLayout returns the thumb to
 * the start.
 */
using System;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="SlidingBox" />.
    /// </summary>
    public class SlidingBox : ContentView
    {
        /// <summary>
        /// The callback takes no arguments, so subscribers learn only that the slide reached the
        /// end.
        /// </summary>
        public delegate void OnSlideCompleteDelegate();

        /// <summary>
        /// Thumb offset at the start of the current drag. It is reset to 0 after a snap-back, but
        /// it keeps the thumb's offset after a completed slide until InitializeLayout runs.
        /// </summary>
        double panStartX = 0;
        Button thumb;
        StackLayout thumbWithText;
        StackLayout thumbWithShadow;
        PELSARALabel labelVisitCompleted;

        public event OnSlideCompleteDelegate OnSlideComplete;

        public SlidingBox()
            : base()
        {

            thumbWithText = new StackLayout()
            {
                IsVisible = true,
                AutomationId = "thumbWithText",
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };

            GradientBox boxGradient = new GradientBox { AutomationId = "boxGradient", Start = Color.FromHex("#484848"), End = Color.FromHex("#5D5D5F") };

            var publishLabel = new PELSARALabel { Margin = new Thickness(0, 0, 0, 0), FontSize = 15, SingleLine = false, FontFamily = "RobotoCondensed-Regular.ttf", BackgroundColor = Color.Transparent, AutomationId = "publishLabel", FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#D2D3D5"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

            // Text is bound one-way to the translator's indexer, so the prompt follows the
            // translator's "MarkVisitAsComplete" entry.
            publishLabel.SetBinding(Label.TextProperty, new Binding { Mode = BindingMode.OneWay, Path = "[MarkVisitAsComplete]", Source = Localized.Translator.Instance });

            // Its starting translation uses thumbWithText.Width, read here before layout has run.
            // InitializeLayout and the pan handler later position it one thumb width to the left
            // of the thumb.
            labelVisitCompleted = new PELSARALabel
            {
                Margin = new Thickness(2, 2, 0, 2),
                FontSize = 15,
                BackgroundColor = Color.White,
                SingleLine = false,
                AutomationId = "visitCompletedLabel",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Green,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TranslationX = -thumbWithText.Width
            };

            labelVisitCompleted.SetBinding(Label.TextProperty, new Binding { Mode = BindingMode.OneWay, Path = "[VisitCompleted]", Source = Localized.Translator.Instance });

            // The thumb is an orange block with an image above a 3-unit darker strip. The strip is
            // the only part added at a fixed height, with both parts packed at zero spacing.
            thumbWithShadow = new StackLayout()
            {
                Margin = new Thickness(5, 5, 0, 5),
                AutomationId = "thumbWithShadow",
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                WidthRequest = 70
            };

            var stackShadow = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#eb661d"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "buttonThumb",
                Spacing = 0,
                WidthRequest = 70
            };
            Image thumbImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "thumbImage",
                Source = "publishThumb"
            };

            stackShadow.Children.Add(thumbImage);

            BoxView boxShadow = new BoxView()
            {
                HeightRequest = 3,
                WidthRequest = 70,
                AutomationId = "boxShadow",
                BackgroundColor = Color.FromHex("#D45E28")
            };

            thumbWithShadow.Children.Add(stackShadow);
            thumbWithShadow.Children.Add(boxShadow);

            thumb = new ButtonRenderer()
            {
                Margin = new Thickness(3, 3, 0, 3),
                BackgroundColor = Color.FromHex("#eb661d"),
                ImageSource = "publishThumb",
                AutomationId = "thumb",
                BorderColor = Color.Transparent,
                WidthRequest = 70,
                CornerRadius = 0,
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // An empty 70-wide spacer that keeps the prompt text from starting under the thumb's
            // resting place.
            BoxView boxTransparent = new BoxView()
            {
                WidthRequest = 70,
                AutomationId = "boxTransparent",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            thumbWithText.Children.Add(boxTransparent);
            thumbWithText.Children.Add(publishLabel);

            AbsoluteLayout.SetLayoutFlags(thumbWithShadow, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            // X and width are absolute (0 and 70) while Y and height are proportional, so the
            // thumb spans the full height at the left edge; dragging moves it only through
            // TranslationX.
            AbsoluteLayout.SetLayoutBounds(thumbWithShadow, new Rectangle(0, 0, 70, 1));

            AbsoluteLayout.SetLayoutFlags(thumbWithText, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(thumbWithText, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(boxGradient, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(boxGradient, new Rectangle(0, 0, 1, 1));

            var gestureBox = new GestureBox();
            gestureBox.Pan += BoxPanned;
            AbsoluteLayout.SetLayoutFlags(gestureBox, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(gestureBox, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(labelVisitCompleted, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(labelVisitCompleted, new Rectangle(-thumbWithText.Width, 0, 1, 1));

            AbsoluteLayout content = new AbsoluteLayout()
            {
                Children = {
                    boxGradient,
                    thumbWithText,
                    thumbWithShadow,
                    gestureBox
                }
            };

            this.Content = content;
        }

        /// <summary>
        /// The InitializeLayout.
        /// </summary>
        public async void InitializeLayout()
        {
            await thumbWithShadow.TranslateTo(0, 0, 250);
            await labelVisitCompleted.TranslateTo(-thumbWithShadow.Width, 0, 250);
            panStartX = 0;
        }

        /// <summary>
        /// The BoxPanned.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="Xamarin.Forms.PanUpdatedEventArgs"/>.</param>
        async void BoxPanned(object sender, Xamarin.Forms.PanUpdatedEventArgs e)
        {
            // Completion and cancellation are handled alike. The current thumb translation plus
            // the gesture's final TotalX, plus the thumb width, is compared with the control width
            // minus 40. For example, with a width of 300 and a thumb of 70, an offset of 195 and
            // TotalX of 0 give 265, which reaches 260 and raises OnSlideComplete.
            if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
            {
                panStartX = thumbWithShadow.TranslationX;

                if ((panStartX + e.TotalX) + thumbWithShadow.Width >= this.Width - 40)
                {
                    if (OnSlideComplete != null)
                    {
                        OnSlideComplete.Invoke();
                    }
                }
                else
                {
                    // Below the threshold, the thumb animates home and then the label follows.
                    // panStartX is zeroed only afterwards, so the next drag starts from the left
                    // edge.
                    await thumbWithShadow.TranslateTo(0, 0, 250);
                    await labelVisitCompleted.TranslateTo(-thumbWithShadow.Width, 0, 250);
                    panStartX = 0;
                }
            }
            else
            {
                // While the drag runs, the thumb follows only if its new offset stays above 0 and
                // its right edge stays inside the control. A drag to the left of the start leaves
                // the thumb at its last position rather than at 0.
                if (panStartX + e.TotalX > 0 && panStartX + e.TotalX + thumbWithShadow.Width < this.Width)
                {
                    thumbWithShadow.TranslationX = panStartX + e.TotalX;
                    // The label trails the thumb by exactly one thumb width, for example a thumb
                    // offset of 100 with width 70 gives a label offset of 30.
                    labelVisitCompleted.TranslationX = thumbWithShadow.TranslationX - thumbWithShadow.Width;
                }
                else if (panStartX + e.TotalX + thumbWithShadow.Width >= this.Width && e.StatusType == GestureStatus.Running)
                {
                    // Past the right edge during a running pan, the thumb is pinned flush right.
                    // For example, a width of 300 and a thumb of 70 give a translation of 230, so
                    // it cannot overshoot.
                    thumbWithShadow.TranslationX = this.Width - thumbWithShadow.Width;
                    labelVisitCompleted.TranslationX = thumbWithShadow.TranslationX - thumbWithShadow.Width;
                }
            }
        }
    }
}
