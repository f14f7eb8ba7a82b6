using System.Threading.Tasks;
using LeadershipOIApp.Renderers;
using Xamarin.Forms;

namespace LeadershipOIApp.Helpers.Popup
{
    /// <summary>
    /// Defines the <see cref="PopupBase" />. A subclass builds its Content; PELSARAPopups shows it
    /// over a page until Close() is called.
    /// </summary>
    public class PopupBase : ContentView
    {
        /// <summary>
        /// A loader popup only shows progress, so it is closed by code and not by the back button.
        /// </summary>
        public bool Loader { get; set; }

        public bool IsCanceled { get; set; }

        /// <summary>
        /// Set while the popup is shown; completed with !IsCanceled once the popup is gone.
        /// </summary>
        internal TaskCompletionSource<bool> Result { get; set; }

        internal bool IsClosing { get; set; }

        internal PopupPage Host { get; set; }

        internal INavigation HostNavigation { get; set; }

        /// <summary>
        /// Closing twice, or closing a popup that was never shown, does nothing.
        /// </summary>
        public void Close()
        {
            PELSARAPopups.Close(this);
        }

        /// <summary>
        /// An orange button as the popups draw them.
        /// </summary>
        protected static PELSARAButton CreateButton(string text, LayoutOptions horizontalOptions)
        {
            return new PELSARAButton()
            {
                Text = text,
                TextColor = Color.FromHex("#383838"),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "RobotoCondensed-Bold.ttf",
                FontSize = 14,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex("#eb661d"),
                ColorType = ColorTypeEnum.Orange,
                HorizontalOptions = horizontalOptions,
                WidthRequest = 80,
                HeightRequest = 38
            };
        }
    }
}
