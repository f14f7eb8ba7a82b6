using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LeadershipOIApp.Tests
{
    /// <summary>
    /// One API stand-in on loopback for the whole run; each test signs in with its own account.
    /// </summary>
    public static class Api
    {
        private static WebApplication server;

        public static string Url { get; private set; }

        public static string DataDir { get; private set; }

        public static void Ensure()
        {
            if (server != null) return;
            DataDir = Directory.CreateTempSubdirectory("pelsara-api-").FullName;
            server = PelsaraApi.PelsaraApiServer.Build("http://127.0.0.1:0", DataDir);
            server.StartAsync().GetAwaiter().GetResult();
            Url = server.Urls.First();
            Environment.SetEnvironmentVariable("PELSARA_API_URL", Url);
        }

        /// <summary>Writes the stand-in's settings overrides (read on every request).</summary>
        public static void SetSettings(string json) => File.WriteAllText(Path.Combine(DataDir, "settings.json"), json);
    }

    /// <summary>
    /// A device with an empty data folder, the app started by the platform head as on a phone.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private static int count;

        public string DataDir { get; }

        public string Account { get; }

        public AppSession(bool start = true, string account = "")
        {
            Api.Ensure();
            ForgetProfilePages();
            DataDir = Directory.CreateTempSubdirectory("leadershipoi-app-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            Account = account == "" ? $"tester{++count}.{Guid.NewGuid().ToString("N").Substring(0, 6)}@pelsara.com" : account;
            Environment.SetEnvironmentVariable("STANDIN_ACCOUNT", Account);
            Environment.SetEnvironmentVariable("STANDIN_OFFLINE", null);
            Environment.SetEnvironmentVariable("STANDIN_NO_WIFI", null);
            Environment.SetEnvironmentVariable("STANDIN_TOKEN_LIFETIME", null);
            Api.SetSettings("{}");
            Phone.Init();
            if (start) Start();
        }

        /// <summary>Starts (or restarts) the app on the same device, as a new process would.</summary>
        public void Start()
        {
            if (Phone.App != null && !Phone.HasQuit) Phone.Quit();
            foreach (var name in new[] { "container", "currentMasterPage" })
            {
                typeof(App).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            Phone.Start(Linux.Program.CreateApp);
        }

        public T Resolve<T>() where T : class => App.Container.Resolve<T>();

        public string Screen => Phone.Render();

        /// <summary>Waits until the text shows on the screen in front.</summary>
        public void See(string x, int seconds = 15) => Assert.True(Phone.WaitFor(x, TimeSpan.FromSeconds(seconds)), $"'{x}' not shown on:\n{Phone.Render()}");

        public void Dispose()
        {
            if (Phone.App != null && !Phone.HasQuit) Phone.Quit();
            ForgetProfilePages();
        }

        /// <summary>
        /// Profile pages of apps started earlier in this process stay subscribed to the language message and would
        /// reload into the next test's database; on a phone each start is a new process.
        /// </summary>
        private static void ForgetProfilePages()
        {
            var subscriptions = (IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessagingCenter.Instance);
            subscriptions.Values.Cast<IEnumerable>().SelectMany(list => list.Cast<object>())
                .Select(sub => ((WeakReference)sub.GetType().GetProperty("Subscriber").GetValue(sub)).Target)
                .OfType<ViewModels.ProfilePageViewModel>().Distinct().ToList().ForEach(m => m.Dispose());
        }
    }
}
