// Stand-in for the Xamarin.Essentials package (the served one throws on this platform):
// only the members the app calls. SecureStorage keeps its values in a plain JSON file in the
// app's data folder (nothing is encrypted); Launcher opens nothing, it records the URI in
// STANDIN_LAUNCHER_LOG (default <app data folder>/launcher.log) and prints it; Connectivity
// reports Internet over WiFi unless STANDIN_OFFLINE=1 (no internet) or STANDIN_NO_WIFI=1 (cellular only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                string value;
                return Task.FromResult(Load().TryGetValue(key, out value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }

            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                var removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Record(uri);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This always gives true, unlike Xamarin.Essentials, which gives false when no app can
        /// open the URI.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Record(uri);
            return Task.FromResult(true);
        }

        private static void Record(Uri uri)
        {
            var path = Environment.GetEnvironmentVariable("STANDIN_LAUNCHER_LOG");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "launcher.log");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.AppendAllText(path, uri + Environment.NewLine);
            Console.WriteLine("Launcher: " + uri);
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    /// <summary>
    /// These values are read from environment variables on each access and never change on their
    /// own; this stub has no ConnectivityChanged event, unlike Xamarin.Essentials.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => IsSet("STANDIN_OFFLINE") ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                if (IsSet("STANDIN_OFFLINE"))
                {
                    return new ConnectionProfile[0];
                }

                return IsSet("STANDIN_NO_WIFI") ? new[] { ConnectionProfile.Cellular } : new[] { ConnectionProfile.WiFi };
            }
        }

        private static bool IsSet(string name) => Environment.GetEnvironmentVariable(name) == "1";
    }
}
