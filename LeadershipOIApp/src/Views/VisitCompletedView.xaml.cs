/*
 * Shows a visit's completed state in Xamarin.Forms: a slide-to-publish control, email and delete
 * actions, and an info label. Setting the bindable Visit property runs OnVisitChanged. That
 * handler resets the layout through InitializeContentView and then fills the label through
 * UpdateInfoText. User actions are passed on through three parameterless events, and the view does
 * no publishing itself. SwitchToPublishedState animates the switch from the slider and warning to
 * the published panel.
 */
using System;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Renderers;
using LeadershipOIApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer

    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class VisitCompletedView : ContentView
    {
        public delegate void OnButtonClickedDelegate();

        public event OnButtonClickedDelegate OnEmailButtonClicked;
        public event OnButtonClickedDelegate OnDeleteButtonClicked;
        public event OnButtonClickedDelegate OnSlideButton;

        /// <summary>
        /// The default is null, and OnVisitChanged ignores null, so clearing Visit leaves the
        /// previous visit's layout and text on screen.
        /// </summary>
        public static readonly BindableProperty VisitProperty =
            BindableProperty.Create("Visit", typeof(VisitViewModel), typeof(VisitCompletedView), null, propertyChanged: OnVisitChanged);

        public VisitCompletedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads Visit.IsPublished without a null check, so it must run only after a non-null Visit
        /// is set, as OnVisitChanged ensures. For published visits, the controls keep whatever
        /// visibility and opacity they already have.
        /// </summary>
        public void InitializeContentView()
        {
            this.SlideToPublishSlidingBoxControl.InitializeLayout();

            // If not published, set the content view to the non-published view
            if (!this.Visit.IsPublished)
            {
                // Restores the opacity that SwitchToPublishedState fades to zero, and hides the
                // banner it shows, so a view given a new unpublished visit shows the slider and
                // warning again.
                this.PublishedStackLayoutControl.IsVisible = false;
                this.SlideToPublishSlidingBoxControl.Opacity = 1;
                this.InfoTextReadyToPublishStackLayoutControl.Opacity = 1;
                this.InfoTextLabelControl.Text = "";
            }
        }

        public VisitViewModel Visit
        {
            get { return (VisitViewModel)GetValue(VisitProperty); }
            set { SetValue(VisitProperty, value); }
        }

        private static void OnVisitChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var thisView = (VisitCompletedView) bindable;
            var newVisit = (VisitViewModel) newValue;

            if (newValue != null)
            {
                // Order matters: InitializeContentView blanks the label for unpublished visits,
                // and UpdateInfoText then writes the final text.
                thisView.InitializeContentView();
                thisView.UpdateInfoText(newVisit);                
            }
        }

        private void UpdateInfoText(VisitViewModel visit)
        {
            if (visit != null)
            {
                // Both flags are needed, so a published but unfilled visit gets an empty label.
                if (visit.IsFilled && visit.IsPublished)
                {
                    this.InfoTextLabelControl.Text = $"{LocalizedExtension.ProvideValue("VisitDetailsSent")} {visit.PublishDate}. {LocalizedExtension.ProvideValue("VisitDetailsLocked")}";
                }
                else
                {
                    this.InfoTextLabelControl.Text = "";
                }
            }
        }

        void EmailBtn_Clicked(object sender, EventArgs e)
        {
            OnEmailButtonClicked?.Invoke();
        }

        private async void DeleteIcon_Tapped(object sender, EventArgs e)
        {
            if (OnDeleteButtonClicked != null)
            {
                // Shrinks to 0.8 scale over 100 ms and back over 100 ms, so listeners hear about
                // the tap about 200 ms later. With no subscriber, there is no animation either.
                await DeleteButtonControl.ScaleTo(0.8, 100, Easing.Linear);
                await DeleteButtonControl.ScaleTo(1, 100, Easing.Linear);

                OnDeleteButtonClicked();
            }
        }

        void Handle_OnSlideComplete()
        {
            if (OnSlideButton != null)
            {
                OnSlideButton();
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The three fades run one after another, about 750
        /// ms in total, before the text is set. Visit must be non-null for PublishDate.
        /// </summary>
        public async void SwitchToPublishedState()
        {
            await SlideToPublishSlidingBoxControl.FadeTo(0, 250, Easing.Linear);

            PublishedStackLayoutControl.IsVisible = true;
            await PublishedStackLayoutControl.FadeTo(1, 250, Easing.Linear);

            await InfoTextReadyToPublishStackLayoutControl.FadeTo(0, 250, Easing.Linear);
            this.InfoTextLabelControl.Text = $"{LocalizedExtension.ProvideValue("VisitDetailsSent")} {this.Visit.PublishDate}. {LocalizedExtension.ProvideValue("VisitDetailsLocked")}";
        }
    }
}
