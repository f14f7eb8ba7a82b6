using System.Threading.Tasks;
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
    }
}
