// Stand-in for the Acr.UserDialogs package: only the alert the app uses.
// It draws no dialog of its own; the alert goes through the current Xamarin.Forms
// MainPage's DisplayAlert on the main thread and completes when it is answered.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    internal class FormsUserDialogs : IUserDialogs
    {
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                var page = Application.Current?.MainPage;
                if (page == null)
                {
                    Console.WriteLine($"Alert (no page to show it): {title} {message}");
                    return Task.CompletedTask;
                }

                return page.DisplayAlert(title, message, okText ?? "OK");
            });
        }
    }
}
