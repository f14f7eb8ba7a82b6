// Stand-in for the app's server (the PELSARA API): the HTTP endpoints of the shared contract,
// answering with the JSON (Newtonsoft, the app's property names) that the app's models deserialize.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelsaraApi
{
    public static class PelsaraApiServer
    {
        /// <summary>
        /// Builds the server for url (e.g. "http://127.0.0.1:0") keeping its files in dataDir; seed.json is read
        /// from beside the program. After StartAsync, app.Urls holds the bound address. The ApiStore is a service.
        /// </summary>
        public static WebApplication Build(string url, string dataDir)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var store = new ApiStore(dataDir, Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);

            var app = builder.Build();

            #region Authentication

            app.MapPost("/authentication/login", (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                var profile = store.Change(s => store.GetOrCreateProfile(s, user));
                return Json(Ok(ProfileJson(profile)));
            });

            app.MapPost("/authentication/updateProfile", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                var sent = (await ReadBody(request) as JObject)?.ToObject<StoredProfile>();
                if (sent == null)
                {
                    return Fail(400, "The body is not a profile");
                }
                store.Change(s =>
                {
                    var existing = store.GetOrCreateProfile(s, user);
                    sent.UserId = existing.UserId;
                    sent.Login = user.Account;
                    sent.Email = string.IsNullOrEmpty(sent.Email) ? existing.Email : sent.Email;
                    sent.Name = string.IsNullOrEmpty(sent.Name) ? existing.Name : sent.Name;
                    return s.Profiles[user.Key] = sent;
                });
                return Json(Ok());
            });

            #endregion

            #region Reference lists (CheckVersion)

            MapCheckVersion(app, store, "TypeSite", "SiteTypes", "SiteTypes", lang => SiteTypes(store.Localize(store.Seed["SiteTypes"], lang)));
            MapCheckVersion(app, store, "LineOfBusiness", "LinesOfBusiness", "LinesOfBusiness", lang => Project(store, "LinesOfBusiness", lang, "Id", "Code", "Description"));
            MapCheckVersion(app, store, "Country", "Countries", "Countries", lang => Project(store, "Countries", lang, "Id", "ISO2", "Description"));
            MapCheckVersion(app, store, "Region", "Regions", "Regions", lang => Project(store, "Regions", lang, "Id", "RegionId", "Description"));
            MapCheckVersion(app, store, "Language", "Languages", "Languages", lang => Project(store, "Languages", lang, "Id", "Name", "Locale"));
            MapCheckVersion(app, store, "LocalizedString", "LocalizedStrings", "LocalizedStrings", lang => LocalizedStrings(store, lang));

            app.MapPost("/api/Language/ChangeUserProfileLanguage/{code}", (HttpRequest request, string code) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                if (!store.HasLanguage(code))
                {
                    return Fail(400, "Unknown language: " + code);
                }
                store.Change(s => store.GetOrCreateProfile(s, user).PreferredLocale = code);
                return Json(Ok());
            });

            #endregion

            #region Visits

            app.MapGet("/api/Visit", (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                var visits = store.Read(s => new JArray(s.Visits.Where(v => v.Owner == user.Key).Select(v => v.Visit.DeepClone())));
                return Json(Ok(new JObject { ["visits"] = visits }));
            });

            app.MapPost("/api/Visit", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                if (!(await ReadBody(request) is JObject visit))
                {
                    return Fail(400, "The body is not a visit");
                }
                store.Change(s =>
                {
                    visit["Id"] = s.NextVisitId++;
                    if (string.IsNullOrEmpty((string)visit["UserLogin"]))
                    {
                        visit["UserLogin"] = user.Account;
                    }
                    s.Visits.Add(new StoredVisit { Owner = user.Key, Visit = visit });
                    return visit;
                });
                return Json(Ok(new JObject { ["visits"] = new JArray(visit.DeepClone()) }));
            });

            app.MapPut("/api/Visit", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                if (!(await ReadBody(request) is JObject visit))
                {
                    return Fail(400, "The body is not a visit");
                }
                int id = (int?)visit["Id"] ?? 0;
                var stored = store.Change(s =>
                {
                    var existing = s.Visits.FirstOrDefault(v => v.Owner == user.Key && (int?)v.Visit["Id"] == id);
                    if (existing != null)
                    {
                        if (string.IsNullOrEmpty((string)visit["UserLogin"]))
                        {
                            visit["UserLogin"] = existing.Visit["UserLogin"];
                        }
                        existing.Visit = visit;
                    }
                    return existing;
                });
                return stored == null ? Fail(404, "Unknown visit: " + id) : Json(Ok(new JObject { ["visits"] = new JArray(visit.DeepClone()) }));
            });

            app.MapDelete("/api/Visit/{id:int}", (HttpRequest request, int id) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                bool deleted = store.Change(s => s.Visits.RemoveAll(v => v.Owner == user.Key && (int?)v.Visit["Id"] == id) > 0);
                return Json(Ok(new JObject { ["Deleted"] = deleted }));
            });

            app.MapPost("/api/Visit/Shared", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                var body = await ReadBody(request) as JObject;
                int id = (int?)body?["VisitId"] ?? 0;
                var emails = ((string)body?["Emails"] ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => e.Trim()).Where(e => e.Length > 0).ToList();
                var invalid = emails.Where(e => !IsEmail(e)).ToList();
                if (emails.Count == 0 || invalid.Count > 0)
                {
                    return Fail(400, "Invalid e-mail address: " + (emails.Count == 0 ? "(none)" : string.Join("; ", invalid)));
                }
                var visit = store.Read(s => s.Visits.FirstOrDefault(v => v.Owner == user.Key && (int?)v.Visit["Id"] == id)?.Visit.DeepClone() as JObject);
                if (visit == null)
                {
                    return Fail(404, "Unknown visit: " + id);
                }
                var sender = store.Change(s => store.GetOrCreateProfile(s, user));
                store.WriteVisitMail(emails, visit, sender, store.Language(request.Headers.AcceptLanguage));
                return Json(Ok());
            });

            #endregion

            #region Pictures, settings, system

            app.MapPost("/api/Picture", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                if (!request.HasFormContentType)
                {
                    return Fail(400, "multipart/form-data expected");
                }
                var form = await request.ReadFormAsync();
                var file = form.Files["file"];
                if (!Guid.TryParse(form["id"].ToString(), out Guid id) || file == null)
                {
                    return Fail(400, "Fields id (guid) and file are required");
                }
                using (var content = new MemoryStream())
                {
                    await file.CopyToAsync(content);
                    store.SavePicture(id, form["taken"].ToString(), content.ToArray(), user.Key);
                }
                return Json(Ok());
            });

            app.MapGet("/api/Picture/{id}", (HttpRequest request, string id) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                byte[] content = Guid.TryParse(id, out Guid guid) ? store.LoadPicture(guid) : null;
                return content == null
                    ? Json(new JObject { ["Status"] = "NotFound", ["Content"] = null }, 404)
                    : Json(new JObject { ["Status"] = "OK", ["Content"] = Convert.ToBase64String(content) });
            });

            app.MapGet("/api/Settings", (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                string lang = store.Language(request.Headers.AcceptLanguage);
                var profile = store.Change(s => store.GetOrCreateProfile(s, user));
                var overrides = store.SettingsOverrides()["UserSettings"] as JObject ?? new JObject();
                var settings = new JArray(store.Seed["UserSettings"].Select(setting =>
                {
                    var value = overrides[(string)setting["Code"]];
                    return new JObject
                    {
                        ["SettingId"] = setting["SettingId"],
                        ["Code"] = setting["Code"],
                        ["Id"] = value == null ? null : setting["SettingId"],
                        ["Description"] = store.Localize(setting["Description"], lang),
                        ["Value"] = value == null ? setting["Value"] : (string)value,
                        ["UserId"] = profile.UserId,
                        ["AllowOverride"] = setting["AllowOverride"],
                        ["UserVisible"] = setting["UserVisible"],
                    };
                }));
                return Json(settings);
            });

            app.MapGet("/api/Settings/AppMinVersion/{osType}", (string osType) =>
            {
                string version = store.MinAppVersion(osType);
                return version == null ? Fail(404, "Unknown OS type: " + osType) : Json(version);
            });

            app.MapPost("/api/System", async (HttpRequest request) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                var report = await ReadBody(request);
                if (report == null)
                {
                    return Fail(400, "The body is not JSON");
                }
                store.WriteLog(report, user.Account);
                return Json(Ok());
            });

            #endregion

            return app;
        }

        #region Helpers

        /// <summary>
        /// GET /api/{path}/CheckVersion/{version?}: the client's version equal to the current one gives only
        /// {"Version": current}; else the version and the whole list in the Accept-Language language.
        /// </summary>
        private static void MapCheckVersion(WebApplication app, ApiStore store, string path, string versionKey, string listName, Func<string, JToken> list)
        {
            app.MapGet("/api/" + path + "/CheckVersion/{version?}", (HttpRequest request, string version) =>
            {
                var user = ReadToken(request, out IResult error);
                if (user == null)
                {
                    return error;
                }
                string lang = store.Language(request.Headers.AcceptLanguage);
                string current = store.Version(versionKey, lang);
                var body = new JObject { ["Version"] = current };
                if (version != current)
                {
                    body[listName] = list(lang);
                }
                return Json(Ok(body));
            });
        }

        /// <summary>Each site type with every area of interest of the seed, Activate true for its own ones (the app switches them by site type).</summary>
        private static JToken SiteTypes(JToken siteTypes)
        {
            var all = siteTypes.SelectMany(s => s["AreasOfInterest"]).GroupBy(a => (int)a["Id"]).Select(g => g.First()).OrderBy(a => (int)a["OrderObject"]).ToList();
            foreach (var siteType in siteTypes)
            {
                var own = siteType["AreasOfInterest"].Select(a => (int)a["Id"]).ToList();
                siteType["AreasOfInterest"] = new JArray(all.Select(a =>
                {
                    var aoi = a.DeepClone();
                    aoi["Activate"] = own.Contains((int)a["Id"]);
                    return aoi;
                }));
            }
            return siteTypes;
        }

        private static JArray Project(ApiStore store, string list, string lang, params string[] fields)
        {
            return new JArray(store.Seed[list].Select(item => new JObject(fields.Select(f => new JProperty(f, store.Localize(item[f], lang))))));
        }

        /// <summary>L10NStringModel items: values in every seed language (the app picks its locale), Description in lang.</summary>
        private static JArray LocalizedStrings(ApiStore store, string lang)
        {
            var strings = new JArray();
            long stringId = 0;
            long valueId = 0;
            foreach (var entry in ((JObject)store.Seed["LocalizedStrings"]).Properties())
            {
                stringId++;
                var values = new JArray(((JObject)entry.Value).Properties().Select(v => new JObject
                {
                    ["Id"] = ++valueId,
                    ["StringId"] = stringId,
                    ["LocaleCode"] = v.Name,
                    ["AutoText"] = v.Value,
                    ["ManualText"] = null,
                    ["Value"] = v.Value,
                }));
                strings.Add(new JObject
                {
                    ["Id"] = stringId,
                    ["Key"] = entry.Name,
                    ["GroupId"] = 1,
                    ["Description"] = store.Localize(entry.Value, lang),
                    ["Type"] = "Label",
                    ["StringValues"] = values,
                });
            }
            return strings;
        }

        /// <summary>The unsigned JWT of the sign-in stand-in: missing or unreadable → 401, exp &lt;= now → 409.</summary>
        private static TokenUser ReadToken(HttpRequest request, out IResult error)
        {
            error = null;
            string header = request.Headers.Authorization.ToString();
            try
            {
                if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    string payload = header.Substring(7).Trim().Split('.')[1].Replace('-', '+').Replace('_', '/');
                    payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                    var claims = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                    string account = (string)claims["preferred_username"];
                    if (!string.IsNullOrWhiteSpace(account))
                    {
                        long? exp = (long?)claims["exp"];
                        if (exp.HasValue && exp.Value <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                        {
                            error = Fail(409, "The token has expired");
                            return null;
                        }
                        return new TokenUser { Account = account.Trim(), Key = account.Trim().ToLowerInvariant(), Name = (string)claims["name"] };
                    }
                }
            }
            catch (Exception)
            {
                // an unreadable token is answered as a missing one
            }
            error = Fail(401, "Missing or unreadable token");
            return null;
        }

        private static bool IsEmail(string text)
        {
            if (!Regex.IsMatch(text, @"^[^@\s;,<>]+@[^@\s;,<>]+\.[A-Za-z]{2,}$"))
            {
                return false;
            }
            try
            {
                return new MailAddress(text).Address == text;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static async Task<JToken> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync();
                try
                {
                    return JsonConvert.DeserializeObject<JToken>(text, ApiStore.JsonSettings);
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        private static JObject ProfileJson(StoredProfile profile)
        {
            var json = JObject.FromObject(profile);
            json.Remove("UserId");
            return json;
        }

        /// <summary>Adds the successful Status ({"error_code": "0"}) that PelsaraModel.IsValid and the repositories check.</summary>
        private static JObject Ok(JObject body = null)
        {
            body = body ?? new JObject();
            body["Status"] = new JObject { ["error_code"] = "0", ["error_title"] = "OK", ["error_message"] = "OK" };
            return body;
        }

        /// <summary>The PelsaraModel error shape, with the HTTP status code as error code.</summary>
        private static IResult Fail(int status, string message)
        {
            string code = status.ToString();
            string title = status == 401 || status == 409 ? "Authentication" : "Error";
            return Json(new JObject
            {
                ["Status"] = new JObject { ["error_code"] = code, ["error_title"] = title, ["error_message"] = message },
                ["Error"] = new JObject { ["ErrorCode"] = code, ["ErrorTitle"] = title, ["ErrorMessage"] = message },
            }, status);
        }

        private static IResult Json(JToken body, int status = 200)
        {
            return Results.Content(body.ToString(Formatting.None), "application/json; charset=utf-8", Encoding.UTF8, status);
        }

        private static IResult Json(string text) => Json(new JValue(text));

        #endregion
    }
}
