// Stand-in for the Microsoft.AppCenter package (AppCenter, Analytics, Crashes).
// It sends nothing anywhere: each call appends one readable line to a log file,
// STANDIN_LOG or else <app data folder>/appcenter.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Gate = new object();

        // The user id that later lines are written with.
        internal static string UserId { get; private set; }

        public static void SetUserId(string userId)
        {
            UserId = userId;
            Write("User", userId ?? "(none)");
        }

        // Appends "<time> [user] <kind> <text>" to the log file.
        internal static void Write(string kind, string text)
        {
            var path = Environment.GetEnvironmentVariable("STANDIN_LOG");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "appcenter.log");
            }

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{UserId ?? "-"}] {kind} {text}".Replace("\r", " ").Replace("\n", " ");
            lock (Gate)
            {
                var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return string.Empty;
            }

            return " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("Event", name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var text = exception == null ? "(no exception)" : exception.GetType().FullName + ": " + exception.Message;
            AppCenter.Write("Error", text + AppCenter.Format(properties));
        }
    }
}
