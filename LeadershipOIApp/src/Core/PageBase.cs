/*
 * Base pages that carry a navigation argument into their view model. NavigationService calls
 * NavigatingTo before it pushes or pops, and that call stores the argument. When a generic page
 * appears, OnAppearing passes the stored argument to the view model's OnNavigatedTo, and
 * OnDisappearing calls OnNavigatedFrom. Exceptions from either view-model hook are logged and not
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.Core
{
    public abstract class PageBase : ContentPage
    {
        private readonly INavigationService navigationService;

        public PageBase(INavigationService navigationService, ILogger logger)
        {
            this.navigationService = navigationService;
            Logger = logger;
        }

        protected ILogger Logger { get; private set; }

        /// <summary>
        /// The argument is kept until the next NavigatingTo, so a page that reappears after a back
        /// navigation gets the same argument again.
        /// </summary>
        protected object LastArgument { get; set; }

        public void NavigatingTo(object argument)
        {
            LastArgument = argument;
        }

        /// <summary>
        /// Runs as async void: callers cannot await it, and any exception thrown by NavigateAsync
        /// is not caught here.
        /// </summary>
        protected async void Navigate<P>(object argument = null) where P : Page
        {
            if (navigationService != null)
            {
                await navigationService.NavigateAsync<P>(argument);
            }
            else
            {
                Logger?.Log($"Navigation not set in {GetType().Name}");
            }
        }

        protected async Task<Page> GoBackAsync()
        {
            return await navigationService.GoBackAsync();
        }
    }

    public abstract class PageBase<T> : PageBase where T : class, IPageViewModel
    {
        public PageBase(INavigationService navigationService, ILogger logger) : base(navigationService, logger)
        {
            // The view model is resolved from the container once for each page instance and also
            // becomes the binding context.
            ViewModel = App.Container.Resolve<T>();
            BindingContext = ViewModel;
        }

        protected T ViewModel { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel != null)
            {
                try
                {
                    ViewModel.OnNavigatedTo(LastArgument);
                }
                catch (Exception e)
                {
                    Logger.Log($"Error on navigated to for {ViewModel.GetType().Name}", e);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (ViewModel != null)
            {
                try
                {
                    ViewModel.OnNavigatedFrom();
                }
                catch (Exception e)
                {
                    Logger.Log($"Error on navigated from for {ViewModel.GetType().Name}", e);
                }
            }
        }
    }
}
