// Stand-in for the platform services a phone's Forms.Init installs (Xamarin.Forms has no platform for Linux):
// main-thread dispatch, timers, the animation ticker, rough native sizes, device info, system styles and the
// application's isolated storage. It draws nothing: sizes are estimates from text length and font size.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainThread main;

        public PlatformServices(MainThread main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => !this.main.IsMainThread;
        /// <summary>
        /// The theme is fixed at Light here, whereas a real platform reports the device's current
        /// light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Phone.RuntimePlatform;
        public void BeginInvokeOnMainThread(Action action) => this.main.BeginInvoke(action);
        public Ticker CreateTicker() => new PhoneTicker(this.main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => this.GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }
        }

        // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption (Android's sizes).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new double[] { 14, 10, 12, 17, 22, 16, 19, 24, 16, 12 }[(int)size];

        /// <summary>
        /// Every color name gives Color.Default in this stub, whereas Android's platform services
        /// map its known system color names to real colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();
        public void OpenUriAction(Uri uri) => Phone.OpenUri(uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => this.main.StartTimer(interval, callback);
        public void QuitApplication() => Phone.Quit();

        /// <summary>Rough sizes: text width ≈ characters × font size × 0.5, a line ≈ font size × 1.3, controls 44 high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes here come from character counts instead of measuring rendered text as a real
            // renderer does; for example, a Button with 10 characters at font size 14 asks for 10
            // × 14 × 0.5 + 24 = 94 wide and 44 high.
            double fontSize = view is IFontElement font && font.FontSize > 0 ? font.FontSize : 14;
            string text = Screen.Describe(view).Text ?? (view as Entry)?.Placeholder ?? (view as Editor)?.Placeholder ?? (view as Picker)?.Title ?? string.Empty;
            double width;
            double height;
            if (view is Label || view is Editor)
            {
                double lineHeight = fontSize * 1.3;
                int lines = 0;
                width = 0;
                foreach (string line in text.Split('\n'))
                {
                    double lineWidth = line.Length * fontSize * 0.5;
                    int wrapped = !double.IsInfinity(widthConstraint) && widthConstraint > 0 && lineWidth > widthConstraint ? (int)Math.Ceiling(lineWidth / widthConstraint) : 1;
                    lines += wrapped;
                    width = Math.Max(width, wrapped > 1 ? widthConstraint : lineWidth);
                }

                height = lines * lineHeight;
                if (view is Editor)
                {
                    width = double.IsInfinity(widthConstraint) ? 200 : widthConstraint;
                    height = Math.Max(44, height + 16);
                }
            }
            else if (view is Button || view is Entry || view is Picker || view is DatePicker || view is TimePicker || view is SearchBar)
            {
                width = (text.Length * fontSize * 0.5) + 24;
                height = 44;
            }
            else if (view is Switch)
            {
                width = 51;
                height = 31;
            }
            else if (view is Slider || view is Stepper || view is ProgressBar)
            {
                width = double.IsInfinity(widthConstraint) ? 200 : widthConstraint;
                height = view is ProgressBar ? 4 : 44;
            }
            else if (view is Image || view is ImageButton || view is CheckBox || view is RadioButton)
            {
                width = 24;
                height = 24;
            }
            else
            {
                width = 40;
                height = 40;
            }

            if (!double.IsInfinity(widthConstraint)) width = Math.Min(width, widthConstraint);
            if (!double.IsInfinity(heightConstraint)) height = Math.Min(height, heightConstraint);
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, fontSize), height));
        }
    }

    /// <summary>The animation clock: signals every 16 ms on the main thread while animations run.</summary>
    internal sealed class PhoneTicker : Ticker
    {
        private readonly MainThread main;
        private int generation;

        public PhoneTicker(MainThread main)
        {
            this.main = main;
        }

        protected override void EnableTimer()
        {
            int mine = Interlocked.Increment(ref this.generation);
            this.main.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (mine != this.generation) return false;
                this.SendSignals();
                return mine == this.generation;
            });
        }

        protected override void DisableTimer() => Interlocked.Increment(ref this.generation);
    }

    /// <summary>A phone of 360×640 dp at scale 2, held upright.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            // Orientation is set once to Portrait and never changes in this stub, whereas a real
            // device updates it when the phone is turned.
            this.CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(Phone.ScreenBounds.Width, Phone.ScreenBounds.Height);
        public override double ScalingFactor => 2;
    }

    /// <summary>The system text styles that Device.Styles names.</summary>
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            { Device.Styles.TitleStyleKey, Device.Styles.TitleStyle },
            { Device.Styles.SubtitleStyleKey, Device.Styles.SubtitleStyle },
            { Device.Styles.BodyStyleKey, Device.Styles.BodyStyle },
            { Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemTextStyle },
            { Device.Styles.ListItemDetailTextStyleKey, Device.Styles.ListItemDetailTextStyle },
            { Device.Styles.CaptionStyleKey, Device.Styles.CaptionStyle },
        };
    }

    /// <summary>The application's isolated storage: a folder under the app's data folder (read at each use).</summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private static string PathOf(string path)
        {
            string root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage");
            Directory.CreateDirectory(root);
            return System.IO.Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(PathOf(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access, share));
    }
}
