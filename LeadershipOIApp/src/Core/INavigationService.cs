/*
 * Navigation contract: open a Page type with an argument, check whether a page type is present, go
 * back and get the page, or go home.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.Core
{
    public interface INavigationService
    {
        Task NavigateAsync<T>(object argument) where T : Page;

        bool ContainsPage(Type page);

        Task<Page> GoBackAsync();

        Task GoHomeAsync();
    }
}
