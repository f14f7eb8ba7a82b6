/*
 * Carousel of tip pages that logs each newly shown page's title through the app's logger.
 */
using System;
using LeadershipOIApp.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipsPage : CarouselPage
    {
        public TipsPage()
        {
            InitializeComponent();
        }

        void CarouselPage_CurrentPageChanged(object sender, System.EventArgs e)
        {
            // Any exception, including one from an empty StackLayout, is swallowed so that
            // switching pages never fails.
            try
            {
                ILogger logger = App.Container.Resolve<ILogger>();
                // The title is the text of the first child of the page's ScrollView → StackLayout;
                // if any step's type doesn't match, the title is null.
                string currentPageTitle = (((sender as TipsPage)?.CurrentPage?.Content as ScrollView)?.Content as StackLayout)?.Children[0] is Label ? ((((sender as TipsPage)?.CurrentPage?.Content as ScrollView)?.Content as StackLayout)?.Children[0] as Label).Text : null;
                logger.Log("Tips", "Title", currentPageTitle);
            }
            catch (Exception) { }
        }
    }
}
