// Stand-in for the app's server (the PELSARA API): the seed data, the state that clients send
// (profiles, visits, pictures), the settings overrides, the outbox of shared visits and the received logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelsaraApi
{
    /// <summary>The signed-in account read from the sign-in stand-in's token.</summary>
    public class TokenUser
    {
        public string Account { get; set; }
        /// <summary>The account in lower case: the key of its profile and the owner of its visits.</summary>
        public string Key { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A user's profile; the same property names as the app's ProfileModel (UserId is the server's own).</summary>
    public class StoredProfile
    {
        public long UserId { get; set; }
        public string Email { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public string CountryRegistrationId { get; set; }
        public string CountryVisitIds { get; set; }
        public string RegionId { get; set; }
        public string LineOfBusinessId { get; set; }
        public string PreferredLocale { get; set; }
        public string JobTitle { get; set; }
        public string ManagerEmail { get; set; }
    }

    public class StoredVisit
    {
        public string Owner { get; set; }
        public JObject Visit { get; set; }
    }

    public class StoredPicture
    {
        public string Owner { get; set; }
        public string Taken { get; set; }
        public string File { get; set; }
    }

    /// <summary>Everything the server keeps between restarts (state.json in the data folder).</summary>
    public class ApiState
    {
        public int NextVisitId { get; set; } = 1;
        public long NextUserId { get; set; } = 1;
        public Dictionary<string, StoredProfile> Profiles { get; set; } = new Dictionary<string, StoredProfile>();
        public List<StoredVisit> Visits { get; set; } = new List<StoredVisit>();
        public Dictionary<string, StoredPicture> Pictures { get; set; } = new Dictionary<string, StoredPicture>();
    }

    public class ApiStore
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly object gate = new object();
        private readonly string[] locales;

        public ApiStore(string dataDir, string seedPath)
        {
            this.DataDir = Path.GetFullPath(dataDir);
            foreach (var folder in new[] { "", "outbox", "logs", "pictures" })
            {
                Directory.CreateDirectory(Path.Combine(this.DataDir, folder));
            }

            this.Seed = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(seedPath), JsonSettings);
            this.locales = this.Seed["Languages"].Select(l => (string)l["Locale"]).ToArray();
            this.State = File.Exists(this.StatePath)
                ? JsonConvert.DeserializeObject<ApiState>(File.ReadAllText(this.StatePath), JsonSettings)
                : new ApiState();
        }

        public string DataDir { get; }
        public JObject Seed { get; }
        public ApiState State { get; }
        public string OutboxDir => Path.Combine(this.DataDir, "outbox");
        public string LogsDir => Path.Combine(this.DataDir, "logs");
        private string StatePath => Path.Combine(this.DataDir, "state.json");

        /// <summary>Runs a change of the state under the lock and writes state.json.</summary>
        public T Change<T>(Func<ApiState, T> change)
        {
            lock (this.gate)
            {
                T result = change(this.State);
                string temp = this.StatePath + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(this.State, Formatting.Indented));
                File.Move(temp, this.StatePath, true);
                return result;
            }
        }

        public T Read<T>(Func<ApiState, T> read)
        {
            lock (this.gate)
            {
                return read(this.State);
            }
        }

        /// <summary>The profile of the account, created on first use with empty job fields.</summary>
        public StoredProfile GetOrCreateProfile(ApiState state, TokenUser user)
        {
            if (!state.Profiles.TryGetValue(user.Key, out StoredProfile profile))
            {
                profile = new StoredProfile { UserId = state.NextUserId++, Login = user.Account, Email = user.Account, Name = user.Name ?? user.Account, PreferredLocale = "en" };
                state.Profiles[user.Key] = profile;
            }
            return profile;
        }

        #region Seed and languages

        /// <summary>The first two-letter language of an Accept-Language header when the seed has it, else "en".</summary>
        public string Language(string acceptLanguage)
        {
            string first = (acceptLanguage ?? string.Empty).Split(',')[0].Split(';')[0].Trim().ToLowerInvariant();
            string code = first.Length >= 2 ? first.Substring(0, 2) : first;
            return this.locales.Contains(code) ? code : "en";
        }

        public bool HasLanguage(string code) => this.locales.Contains(code);

        /// <summary>The current version of a seed list in a language, e.g. "1-fr": descriptions differ per language.</summary>
        public string Version(string list, string lang) => (string)this.Seed["Versions"][list] + "-" + lang;

        /// <summary>A copy of the seed node where every {"en": ..., "fr": ...} text is the text in lang (fallback en).</summary>
        public JToken Localize(JToken token, string lang)
        {
            if (token is JObject obj)
            {
                if (obj.Count > 0 && obj.Properties().All(p => this.locales.Contains(p.Name) && p.Value.Type == JTokenType.String))
                {
                    return (obj[lang] ?? obj["en"] ?? obj.Properties().First().Value).DeepClone();
                }
                var copy = new JObject();
                foreach (var property in obj.Properties())
                {
                    copy[property.Name] = this.Localize(property.Value, lang);
                }
                return copy;
            }
            if (token is JArray array)
            {
                return new JArray(array.Select(t => this.Localize(t, lang)));
            }
            return token?.DeepClone();
        }

        /// <summary>settings.json in the data folder (optional, read at each use): {"AppMinVersion": {"Linux": "9.0.0"}, "UserSettings": {"UseWifiOnly": "true"}}.</summary>
        public JObject SettingsOverrides()
        {
            string path = Path.Combine(this.DataDir, "settings.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), JsonSettings) : new JObject();
        }

        public string MinAppVersion(string osType)
        {
            string os = osType.Split('_')[0];
            foreach (var source in new[] { this.SettingsOverrides()["AppMinVersion"] as JObject, (JObject)this.Seed["AppMinVersion"] })
            {
                var match = source?.Properties().FirstOrDefault(p => string.Equals(p.Name, os, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return (string)match.Value;
                }
            }
            return null;
        }

        #endregion

        #region Files: pictures, outbox, logs

        public void SavePicture(Guid id, string taken, byte[] content, string owner)
        {
            string file = Path.Combine("pictures", id.ToString("D") + ".jpg");
            File.WriteAllBytes(Path.Combine(this.DataDir, file), content);
            this.Change(s => s.Pictures[id.ToString("D")] = new StoredPicture { Owner = owner, Taken = taken, File = file });
        }

        public byte[] LoadPicture(Guid id)
        {
            var picture = this.Read(s => s.Pictures.TryGetValue(id.ToString("D"), out StoredPicture p) ? p : null);
            string path = picture == null ? null : Path.Combine(this.DataDir, picture.File);
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public string WriteLog(JToken report, string account)
        {
            string path = Path.Combine(this.LogsDir, Stamp() + "-" + Safe(account) + ".json");
            var entry = new JObject { ["ReceivedAt"] = DateTime.UtcNow.ToString("o"), ["Account"] = account, ["Report"] = report };
            File.WriteAllText(path, entry.ToString(Formatting.Indented));
            return path;
        }

        /// <summary>Writes one readable mail (.eml, plain text) listing the visit's data to the outbox.</summary>
        public string WriteVisitMail(IList<string> to, JObject visit, StoredProfile sender, string lang)
        {
            string Find(string list, string key, string value, string field)
            {
                var item = this.Seed[list].FirstOrDefault(i => string.Equals((string)i[key], value, StringComparison.OrdinalIgnoreCase));
                return item == null ? value : (string)this.Localize(item[field], lang) + " (" + value + ")";
            }

            string[] statuses = { "Draft", "Published", "Archived", "PendingPictureUpload" };
            var status = visit["StatusId"];
            string statusText = status?.Type == JTokenType.Integer && (int)status >= 0 && (int)status < statuses.Length ? statuses[(int)status] : (string)status;
            string siteTypeId = (string)visit["SiteTypeId"];

            var body = new StringBuilder();
            body.AppendLine($"{sender.Name} ({sender.Login}) shares the report of a visit.");
            body.AppendLine();
            body.AppendLine($"Visit: {(int?)visit["Id"]}");
            body.AppendLine($"Status: {statusText}");
            body.AppendLine($"Visit date: {(string)visit["VisitDate"]}");
            body.AppendLine($"Published: {(string)visit["PublishDate"]}");
            body.AppendLine($"Country: {Find("Countries", "ISO2", (string)visit["CountryId"], "Description")}");
            body.AppendLine($"City: {(string)visit["City"]}");
            body.AppendLine($"Location: {(string)visit["LocationName"]}");
            body.AppendLine($"Site type: {Find("SiteTypes", "Id", siteTypeId, "Label")}");
            body.AppendLine($"Line of business: {Find("LinesOfBusiness", "Code", (string)visit["LineOfBusinessId"], "Description")}");
            body.AppendLine($"General notes: {(string)visit["GeneralNotes"]}");
            body.AppendLine("Areas of interest:");
            foreach (var aoi in (visit["AreasOfInterest"] as JArray ?? new JArray()).OfType<JObject>())
            {
                if (!string.IsNullOrEmpty((string)aoi["Note"]) || (bool?)aoi["Activate"] == true)
                {
                    body.AppendLine($"  - {(string)aoi["Label"]}: {(string)aoi["Note"]}");
                }
            }
            body.AppendLine($"Pictures: {(visit["Pictures"] as JArray)?.Count ?? 0}");

            string subject = $"Visit report {(int?)visit["Id"]}: {(string)visit["LocationName"]}, {(string)visit["City"]}";
            var mail = new StringBuilder();
            mail.Append("From: no-reply@api.stand-in.invalid\r\n");
            mail.Append($"To: {string.Join(", ", to)}\r\n");
            mail.Append($"Subject: {subject}\r\n");
            mail.Append($"Date: {DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)}\r\n");
            mail.Append("MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n");
            mail.Append(body.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n"));

            string path = Path.Combine(this.OutboxDir, $"{Stamp()}-visit-{(int?)visit["Id"]}.eml");
            File.WriteAllText(path, mail.ToString(), new UTF8Encoding(false));
            return path;
        }

        private static string Stamp() => DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff", CultureInfo.InvariantCulture);

        private static string Safe(string text) => new string((text ?? "anonymous").Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray());

        #endregion
    }
}
