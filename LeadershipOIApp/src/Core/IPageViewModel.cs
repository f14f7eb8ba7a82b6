/*
 * Hooks a page view model receives on arrival, with the navigation argument, and on departure.
 */
namespace LeadershipOIApp.Core
{
    public interface IPageViewModel
    {
        void OnNavigatedTo(object argument);
        void OnNavigatedFrom();
    }
}
