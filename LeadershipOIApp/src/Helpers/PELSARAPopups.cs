using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LeadershipOIApp.Helpers.Popup;
using Xamarin.Forms;

namespace LeadershipOIApp.Helpers
{
    public static class PELSARAPopups
    {
        /// <summary>
        /// Shown popups in the order they were pushed; the last one is in front.
        /// </summary>
        private static readonly List<PopupBase> openPopups = new List<PopupBase>();

        /// <summary>
        /// Pushes and pops run one after another, so a popup closed before its push finished
        /// is still removed, and a new popup is not pushed while another is being popped.
        /// </summary>
        private static Task pending = Task.CompletedTask;

        /// <summary>
        /// Same as ShowPopup over this page. The result is true when the popup was not cancelled.
        /// </summary>
        public static Task<bool> DisplayPopup(this Page page, PopupBase popup)
        {
            return ShowPopup(page, popup);
        }

        /// <summary>
        /// Shows the popup on a modal page above the given page. The task completes when Close()
        /// has removed it, with true unless the popup was cancelled.
        /// </summary>
        public static Task<bool> ShowPopup(Page page, PopupBase popup)
        {
            // Showing a popup that is already shown waits for the same close.
            if (popup.Result != null)
            {
                return popup.Result.Task;
            }

            popup.Result = new TaskCompletionSource<bool>();
            popup.IsClosing = false;
            Task<bool> result = popup.Result.Task;
            INavigation navigation = page.Navigation;

            Enqueue(async () =>
            {
                openPopups.Add(popup);
                if (!popup.IsClosing)
                {
                    popup.Host = new PopupPage(popup);
                    popup.HostNavigation = navigation;
                    await navigation.PushModalAsync(popup.Host, false);
                }
            });

            return result;
        }

        internal static void Close(PopupBase popup)
        {
            if (popup.Result == null || popup.IsClosing)
            {
                return;
            }

            popup.IsClosing = true;
            Enqueue(PopClosedPopupsAsync);
        }

        /// <summary>
        /// Removes closed popups from the front. A popup closed under one that is still open
        /// stays until the one above it closes.
        /// </summary>
        private static async Task PopClosedPopupsAsync()
        {
            while (openPopups.Count > 0 && openPopups[openPopups.Count - 1].IsClosing)
            {
                PopupBase popup = openPopups[openPopups.Count - 1];
                openPopups.RemoveAt(openPopups.Count - 1);

                if (popup.Host != null)
                {
                    // The page may already be gone, e.g. when the main page was replaced.
                    if (popup.HostNavigation.ModalStack.LastOrDefault() == popup.Host)
                    {
                        await popup.HostNavigation.PopModalAsync(false);
                    }
                    popup.Host.Content = null;
                    popup.Host = null;
                    popup.HostNavigation = null;
                }

                TaskCompletionSource<bool> result = popup.Result;
                popup.Result = null;
                result.TrySetResult(!popup.IsCanceled);
            }
        }

        private static void Enqueue(Func<Task> action)
        {
            pending = RunAfterAsync(pending, action);
        }

        private static async Task RunAfterAsync(Task previous, Func<Task> action)
        {
            await previous;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                // A failed push or pop must not stop the popups queued after it.
                System.Diagnostics.Debug.WriteLine("PELSARAPopups: " + e);
            }
        }
    }
}
