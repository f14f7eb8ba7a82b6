/*
 * Sets up the app's menu shell: the detail area is a navigation stack rooted at the visits list,
 * and the menu gets its services from the app container. On iOS, opening the menu hides the
 * current detail page, and a back press closes an open menu first.
 */
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage {
		public MasterPage() {
            InitializeComponent();

            // Must stay a PELSARANavigationPage, because the IsPresentedChanged handler casts
            // Detail to it.
            this.Detail = new PELSARANavigationPage(App.Container.Resolve<VisitsListPage>());

            this.Master = new MenuPage(App.Container.Resolve<IUserService>(), App.Container.Resolve<IStorageService>(), App.Container.Resolve<LeadershipOIApp.Core.ILogger>());

            IsPresentedChanged += (s, e) =>
            {
                // Non-iOS platforms skip this entirely; the tint set on opening stays after
                // closing.
                if (Device.RuntimePlatform == Device.iOS)
                    if (IsPresented)
                    {
                        ((PELSARANavigationPage)Detail).CurrentPage.IsVisible = false;
                        ((PELSARANavigationPage)Detail).BackgroundColor = Color.FromHex("#E6C8C8C8");
                    }
                    else
                    {
                        ((PELSARANavigationPage)Detail).CurrentPage.IsVisible = true;
                    }

            };
		}

		protected override bool OnBackButtonPressed() {
            var ret = true;
            // Returning true marks the press as handled, so an open menu just closes.
            if (IsPresented)
                IsPresented = false;
            else
                ret = base.OnBackButtonPressed();
            return ret;
        }
	}
}
