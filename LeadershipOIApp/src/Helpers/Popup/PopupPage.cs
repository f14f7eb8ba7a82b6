using Xamarin.Forms;

namespace LeadershipOIApp.Helpers.Popup
{
    /// <summary>
    /// Defines the <see cref="PopupPage" />, the modal page that holds a shown popup. Like a
    /// phone's popup layer, it is not a navigation step of the page underneath.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public PopupPage(PopupBase popup)
        {
            this.BackgroundColor = new Color(0, 0, 0, 0.4);
            this.Content = popup;
        }

        /// <summary>
        /// Back cancels the popup, except a loader, and never leaves the page underneath.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var popup = this.Content as PopupBase;
            if (popup != null && !popup.Loader)
            {
                popup.IsCanceled = true;
                popup.Close();
            }
            return true;
        }
    }
}
