using System;
using System.Threading.Tasks;
using LeadershipOIApp.Services.Interfaces;
using Xamarin.Forms;

namespace LeadershipOIApp.Linux
{
    /// <summary>
    /// The platform head for this machine: does what the phone heads (MainActivity, AppDelegate) do.
    /// It starts the phone-platform stand-in (stubs/FormsHost), sets the device variables, registers
    /// the platform services into App.Container and runs the shared App on the console screen.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            FormsHost.Phone.Init();
            FormsHost.Phone.Start(CreateApp);
            FormsHost.Phone.RunConsole(Console.In, Console.Out);
            return 0;
        }

        /// <summary>
        /// Called on the main thread of the phone stand-in, as the platform calls LoadApplication.
        /// </summary>
        public static Application CreateApp()
        {
            GlobalAppVariables.AppVersion = typeof(Program).Assembly.GetName().Version.ToString(3);
            GlobalAppVariables.OsType = "Linux";
            GlobalAppVariables.SystemName = Environment.OSVersion.Platform.ToString();
            GlobalAppVariables.SystemVersion = Environment.OSVersion.Version.ToString();
            GlobalAppVariables.UniqueIdentifier = Environment.MachineName;
            GlobalAppVariables.ModelType = "FormsHost";

            App.Container.Register<ITrackingAuthorization, Services.TrackingAuthorization>().AsSingleton();
            App.Container.Register<IStorageService, Services.StorageService>();
            App.Container.Register<IPathService, Services.PathService>();
            App.Container.Register<IImageService, Services.ImageService>();
            App.Container.Register<IThumbnailService, Services.ThumbnailService>();
            App.Container.Register<ICloseApplication, Services.CloseApplication>();
            App.Container.Register<IBrowserCookiesService, Services.BrowserCookiesService>();

            var app = new App();
            AppDomain.CurrentDomain.UnhandledException += app.CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += app.TaskSchedulerOnUnobservedTaskException;
            return app;
        }
    }
}
