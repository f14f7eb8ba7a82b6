/*
 * Navigates the detail NavigationPage of the current master page and keeps one page instance per
 * page type. NavigateAsync resolves a page from the container the first time its type is requested
 * and reuses it afterwards. It hands the argument over through PageBase.NavigatingTo, then pops
 * back to the page if it is already on the stack or pushes it if not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.Core
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Cache of resolved pages keyed by page type; this class never removes entries, so each
        /// type keeps the same instance and state.
        /// </summary>
        private Dictionary<Type, Page> pages;

        public NavigationService()
        {
            pages = new Dictionary<Type, Page>();
        }

        public async Task NavigateAsync<T>(object argument) where T : Page
        {
            if (!pages.ContainsKey(typeof(T)))
            {
                pages.Add(typeof(T), App.Container.Resolve<T>());
            }

            var page = pages[typeof(T)];
            // Only PageBase pages receive the argument; other page types are shown without it.
            if (page is PageBase pageBase)
                pageBase.NavigatingTo(argument);

            if (App.CurrentMasterPage.Detail.Navigation.NavigationStack.Contains(page))
            {
                var foundPage = false;
                // Counts the pages above the target: for stack [Home, A, B, C] and target A,
                // pagesAfter is 2, and two pops leave A on top.
                var pagesAfter = 0;
                foreach (var stackPage in App.CurrentMasterPage.Detail.Navigation.NavigationStack)
                {
                    if (foundPage)
                        pagesAfter++;
                    if (stackPage == page)
                        foundPage = true;
                }
                var navigationPage = (NavigationPage)App.CurrentMasterPage.Detail;
                for(var i = 0; i < pagesAfter; ++i)
                    await navigationPage.PopAsync();
            }
            else
                await ((NavigationPage)App.CurrentMasterPage.Detail).PushAsync(pages[typeof(T)], true);
        }

        public bool ContainsPage(Type page)
        {
            // Matches on the exact runtime type, so a subclass of the given type is not found.
            foreach (var stackPage in App.CurrentMasterPage.Detail.Navigation.NavigationStack)
                if (stackPage.GetType() == page)
                    return true;
            return false;
        }

        public async Task<Page> GoBackAsync()
        {
            return await App.CurrentMasterPage.Detail.Navigation.PopAsync();
        }

        public async Task GoHomeAsync()
        {
            await App.CurrentMasterPage.Detail.Navigation.PopToRootAsync();
        }
    }
}
