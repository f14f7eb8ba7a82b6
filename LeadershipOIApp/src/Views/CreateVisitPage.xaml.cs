/*
 * Code-behind for the visit editing page that links the page to its view model and to two kinds of
 * popup. While the page is visible, it listens to view model property changes and to two
 * MessagingCenter messages: a delete confirmation and an email share request. OnDisappearing
 * removes those same handlers and turns the master-detail swipe gesture back on, so subscribe and
 * unsubscribe calls must stay paired. The button handlers open popups, and the popups' answers
 * come back through those messages. A Visit change rebuilds the toolbar and the completed-visit
 * control, and an Aois change rebuilds the area-of-interest views.
 */
using System;
using System.ComponentModel;
using System.Linq;

using LeadershipOIApp.Core;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.Renderers;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateVisitPage : PageBase<CreateVisitPageViewModel>
    {
        /// <summary>
        /// Category and sub-category strings passed to every Logger.Log call on this page.
        /// </summary>
        private const string CATEGORY = "CreateVisit";
        private const string SUB_CATEGORY_TAPPED = "Tapped";
        private const string SUB_CATEGORY_ACTION = "Action";

        /// <summary>
        /// Used only by the share handler to check the network before and after the send countdown.
        /// </summary>
        private readonly IUserService userService;

        public CreateVisitPage(INavigationService navigationService, ILogger logger, IUserService userService)
            : base(navigationService, logger)
        {
            InitializeComponent();

            Logger.Log(CATEGORY);
            this.userService = userService;
        }

        protected override void OnAppearing()
        {
            // Each appearance adds one handler, so the matching removal in OnDisappearing is what
            // stops a handler from running twice after the page is shown again.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            // The bool that comes with the message is passed as deleteOnServer, and the page
            // navigates back once the delete finishes.
            MessagingCenter.Subscribe<PELSARAConfirmPopup, bool>(this, "DeleteFromPELSARA", async (confirmPopup, deleteOnServer) =>
            {
                Logger.Log(CATEGORY, SUB_CATEGORY_ACTION, "DeleteFromPELSARA");

                await ViewModel.ExecuteDeleteVisitAsync(deleteOnServer);
                await GoBackAsync();
            });

            MessagingCenter.Subscribe<PELSARAInputPopup, string>(this, "ShareEmail", async (inputPopup, email) =>
            {
                bool emailOk = !String.IsNullOrEmpty(email);
                if (emailOk)
                {
                    var emailsToCheck = email.Split(';');

                    foreach (string emailToCheck in emailsToCheck)
                    {
                        if (!EmailsHelper.IsValidEmail(emailToCheck))
                        {
                            emailOk = false;
                        }
                    }
                }

                if (emailOk)
                {
                    // The popup's progress bar gives the user a three-second window to cancel
                    // before anything is sent.
                    PELSARAConfirmPopup popup = new PELSARAConfirmPopup(LocalizedExtension.ProvideValue("VisitSentReportTo"), email, LocalizedExtension.ProvideValue("CancelButton"));

                    // When offline, the popup is never displayed and no countdown runs.
                    if (await NetworkAvailabilityHelpers.IsConnected(userService) == ConnectionStatusEnum.OK)
                    {
                        this.DisplayPopup(popup);
                        await popup.ProgressBar.ProgressTo(1.0, 3000, Easing.Linear);
                    }

                    // Stays false when offline, cancelled or when the send throws, so the success
                    // popup appears only after a confirmed send.
                    bool emailSuccessfullySent = false;
                    // The connection is checked again after the countdown, and a cancel during it
                    // also stops the send.
                    bool isOnline = !popup.IsCanceled && await NetworkAvailabilityHelpers.IsConnected(userService) == ConnectionStatusEnum.OK;

                    if (isOnline)
                    {
                        try
                        {
                            emailSuccessfullySent = await ViewModel.ExecuteShareVisitAsync(email);
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and shown as an alert, then the flow goes on
                            // so the progress popup still gets closed.
                            Logger.Log("Error when sending email", ex);
                            await UserDialogs.Instance.AlertAsync(LocalizedExtension.ProvideValue("SharingError"), LocalizedExtension.ProvideValue("ErrorGenericTitle"), LocalizedExtension.ProvideValue("OKButton"));
                        }
                    }

                    // Called on every path, including when the popup was never displayed.
                    popup.Close();

                    if (emailSuccessfullySent)
                    {
                        var popupConfirm = new PELSARAConfirmPopup("", LocalizedExtension.ProvideValue("VisitReportEmailed"), LocalizedExtension.ProvideValue("OKButton"), "", false, false);
                        // The confirmation is closed only when DisplayPopup returns true.
                        if (await this.DisplayPopup(popupConfirm))
                        {
                            popupConfirm.Close();
                        }
                    }
                }
                else
                {
                    // Shown for empty input and for any address that fails validation.
                    await UserDialogs.Instance.AlertAsync(LocalizedExtension.ProvideValue("SharingEmailError"), LocalizedExtension.ProvideValue("ErrorGenericTitle"), LocalizedExtension.ProvideValue("OKButton"));
                }

                Logger.Log(CATEGORY, SUB_CATEGORY_ACTION, "ShareEmail");
            });

            base.OnAppearing();

            ((MasterDetailPage)Application.Current.MainPage).IsGestureEnabled = false;
        }

        /// <summary>
        /// Undoes each step of OnAppearing: gesture, property handler and both message
        /// subscriptions.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            ((MasterDetailPage)Application.Current.MainPage).IsGestureEnabled = true;
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            MessagingCenter.Unsubscribe<PELSARAConfirmPopup, bool>(this, "DeleteFromPELSARA");
            MessagingCenter.Unsubscribe<PELSARAInputPopup, string>(this, "ShareEmail");
        }

        /// <summary>
        /// Child 0 of PageStack is left as it is, and children 1 to N hold one view per area of
        /// interest. With 3 areas and 2 children, two placeholders are added to reach 4 children,
        /// then indices 1 to 3 are replaced.
        /// </summary>
        private void UpdateAoiStack()
        {
            if (ViewModel.Aois != null)
            {
                // Placeholders with no binding context only create the slots that the indexer
                // assignment below writes into.
                while (PageStack.Children.Count < ViewModel.Aois.Count + 1)
                {
                    AreaOfInterestView view = new AreaOfInterestView()
                    {
                        BindingContext = null
                    };

                    PageStack.Children.Add(view);
                }

                var childIndex = 1;
                foreach (AreaOfInterestViewModel aoi in this.ViewModel.Aois)
                {
                    // A new view is created for each area on every update rather than rebinding
                    // the existing one.
                    AreaOfInterestView view = new AreaOfInterestView()
                    {
                        BindingContext = aoi
                    };

                    PageStack.Children[childIndex] = view;
                    childIndex++;
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Logger.Log("CreateVisitPage: OnViewModelPropertyChanged - " + e.PropertyName + " started");

            if(e.PropertyName == "Visit")
            {
                // Keeps the page's LastArgument in step with the current visit data whenever the
                // visit is replaced.
                this.LastArgument = ViewModel.Visit.Data;

                this.SetToolBarItems();
                this.VisitCompletedViewControl.Visit = this.ViewModel.Visit;

                this.Logger.Log("CreateVisitPage: OnViewModelPropertyChanged - " + e.PropertyName + " SetToolBarItems() and Setting Visit to VisitCompletedViewControl finished");
            }

            if (e.PropertyName == "Aois")
            {
                this.UpdateAoiStack();

                this.Logger.Log("CreateVisitPage: OnViewModelPropertyChanged - " + e.PropertyName + " UpdateAoiStack() finished");
            }
        }

        private void SetToolBarItems()
        {
            // Clearing first means repeated Visit changes leave exactly one camera button.
            this.ToolbarItems.Clear();

            ToolbarItem cameraToolBarItem = new ToolbarItem
            {
                IconImageSource = "cameraPic",
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Command = ViewModel.TakePictureCommand
            };

            this.ToolbarItems.Add(cameraToolBarItem);
        }

        /// <summary>
        /// The share popup opens only for a published visit with a positive Id, and it is prefilled
        /// with the user's name. The text the user enters comes back through the ShareEmail
        /// message. The tap is logged either way.
        /// </summary>
        private async void Handle_OnEmailButtonClicked()
        {
            if (this.ViewModel.Visit.Data.StatusId == VisitStatus.Published && this.ViewModel.Visit.Data.Id > 0)
            {
                PELSARAInputPopup popup = new PELSARAInputPopup(
                        LocalizedExtension.ProvideValue("Share"),
                        this.ViewModel.Visit.Data.LocationName,
                        LocalizedExtension.ProvideValue("LabelEmail"),
                        this.ViewModel.Username,
                        LocalizedExtension.ProvideValue("Share"),
                        LocalizedExtension.ProvideValue("CancelButton"),
                        true);

                await this.DisplayPopup(popup);
            }

            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "Email");
        }

        private async void Handle_OnDeleteButtonClicked()
        {
            // Deleting on the server is allowed when there is no publish date, or when the publish
            // date falls in the current UTC month and year. Published in March with the date now
            // in May: 3 < 5, so false. December of last year with the date now in January: the
            // year differs, so false.
            bool shouldDeleteOnServer = true;

            if (this.ViewModel != null)
            {
                int? publishMonth = this.ViewModel.Visit.Data.PublishDate?.Month;
                int? publishYear = this.ViewModel.Visit.Data.PublishDate?.Year;
                if (publishMonth != null && (publishMonth < DateTime.UtcNow.Month || publishYear != DateTime.UtcNow.Year))
                {
                    shouldDeleteOnServer = false;
                }
            }

            // The user's choice comes back through the DeleteFromPELSARA message, not from this
            // await.
            var popup = new PELSARAConfirmPopup(shouldDeleteOnServer);
            await this.DisplayPopup(popup);
            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "Delete");
        }

        /// <summary>
        /// Publishing requires IsFilled. PublishDate is set before the submit and cleared again if
        /// the submit fails, so a failed publish leaves the visit unpublished.
        /// </summary>
        private async void Handle_OnSlideButton()
        {
            if (this.ViewModel.Visit.Data.IsFilled)
            {
                this.ViewModel.Visit.PublishDate = DateTime.UtcNow;

                if (await this.ViewModel.ExecuteSubmitVisitAsync())
                {
                    // publication succeeded
                    this.VisitCompletedViewControl.SwitchToPublishedState();
                    // After a successful publish, the visit's country is added to the profile
                    // through the container-resolved repository.
                    await App.Container.Resolve<IProfileRepository>().AddCountryOfVisitAsync(this.ViewModel.Visit.Country);
                }
                else
                {
                    // publication failed
                    this.ViewModel.Visit.PublishDate = null;
                    // Resets the completed-visit control after a failed publish.
                    this.VisitCompletedViewControl.InitializeContentView();
                    await UserDialogs.Instance.AlertAsync(LocalizedExtension.ProvideValue("PublishError"), LocalizedExtension.ProvideValue("ErrorGenericTitle"), LocalizedExtension.ProvideValue("OKButton"));
                }

                Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "PublishCompleted");
            }
            else
            {
                // not completed
                await UserDialogs.Instance.AlertAsync(LocalizedExtension.ProvideValue("IncompletePublishError"), LocalizedExtension.ProvideValue("ErrorGenericTitle"), LocalizedExtension.ProvideValue("OKButton"));
                Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "PublishNotCompleted");
            }
        }

        private void FirstThumbnailTapped(object sender, EventArgs e)
        {
            // Navigation happens only when a thumbnail is present, but the tap is logged in both
            // cases.
            if (this.ViewModel.Visit.firstThumbnail != null)
            {
                this.Navigate<PictureDetailsPage>(this.ViewModel.Visit.firstThumbnail);
            }
            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "FirstThumbnail");
        }

        private void SecondThumbnailTapped(object sender, EventArgs e)
        {
            if (this.ViewModel.Visit.secondThumbnail != null)
            {
                this.Navigate<PictureDetailsPage>(this.ViewModel.Visit.secondThumbnail);
            }
            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "SecondThumbnail");
        }
        private void ThirdThumbnailTapped(object sender, EventArgs e)
        {
            if (this.ViewModel.Visit.thirdThumbnail != null)
            {
                this.Navigate<PictureDetailsPage>(this.ViewModel.Visit.thirdThumbnail);
            }
            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "ThirdThumbnail");
        }

        private void OnPicturesGalleryTapped(object sender, EventArgs e)
        {
            // The gallery receives the whole visit, not a single picture.
            this.Navigate<PicturesGalleryPage>(this.ViewModel.Visit);
            Logger.Log(CATEGORY, SUB_CATEGORY_TAPPED, "PictureGalery");
        }

    }
}
