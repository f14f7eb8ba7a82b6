/*
 * Helpers and UI tests for the profile. ApiProfile reads and writes an account's profile directly
 * on the test API, and ProfileTests drive the profile page. The tests cover saving and validating
 * fields, switching the language and its effect on texts and lists, and the English fallback for a
 * string deleted from the local database. They also cover the e-mail checks and which first page a
 * start shows for a given stored profile. Each test uses its own device, and the language test
 * gives the process back the English culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using FormsHost;
using LeadershipOIApp.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace LeadershipOIApp.Tests
{
    /// <summary>The profile of an account as the API stand-in keeps it, and a way to fill it before the app starts.</summary>
    internal static class ApiProfile
    {
        /// <summary>
        /// Reads the API's state.json and picks the profile stored under the lower-cased account,
        /// so an account in mixed case still finds it.
        /// </summary>
        public static JObject Of(string account) =>
            (JObject)JObject.Parse(File.ReadAllText(Path.Combine(Api.DataDir, "state.json")))["Profiles"][account.ToLowerInvariant()];

        /// <summary>Signs in on the API (as the app's sign-in would) and stores the given profile fields.</summary>
        public static void Prepare(string account, object fields)
        {
            // Base64url without padding, as JWT uses: '+' and '/' become '-' and '_', and trailing
            // '=' are cut.
            string B64(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // An unsigned JWT (alg "none", empty signature part) that names the account as
            // preferred_username and expires 3600 seconds after now.
            string token = B64(new { alg = "none", typ = "JWT" }) + "." + B64(new { preferred_username = account, name = "Tester", iat = now, exp = now + 3600 }) + ".";
            using (var http = new HttpClient { BaseAddress = new Uri(Api.Url) })
            {
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                // Login answers with the account's current profile as JSON, and the given fields
                // are merged over it.
                var profile = JObject.Parse(http.PostAsync("/authentication/login", null).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
                // Properties of the same name are replaced and new ones added. With Json.NET's
                // default merge settings, a null in fields does not overwrite the value from
                // login.
                profile.Merge(JObject.FromObject(fields));
                http.PostAsync("/authentication/updateProfile", new StringContent(profile.ToString(), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
        }

        /// <summary>A new device whose account already has a filled profile, started on the visits list.</summary>
        public static AppSession SignedInWithFilledProfile()
        {
            // The session is created without starting, so the profile is on the API before the app
            // first asks for it.
            var session = new AppSession(start: false);
            Prepare(session.Account, new { CountryRegistrationId = "FR", RegionId = "EUR", LineOfBusinessId = "HC", JobTitle = "Site manager", ManagerEmail = "boss@pelsara.com", CountryVisitIds = "DE" });
            session.Start();
            // CreateVisitButton belongs to the visits list, which a start shows for a filled
            // profile.
            session.See("CreateVisitButton");
            return session;
        }
    }

    public class ProfileTests
    {
        /// <summary>Waits for the profile page's lists (the language picker shows the profile's language once they are in).</summary>
        private static void SeeProfilePage(AppSession s)
        {
            s.See("SaveProfileButton");
            s.See("English");
        }

        private static void FillAllButCountriesOfVisit(string managerEmail)
        {
            // The manager e-mail is a parameter so a test can try another domain. Countries of
            // visit stay empty.
            Phone.Pick("countryRegistrationPicker", "France");
            Phone.Pick("regionRegistrationPicker", "Europe");
            Phone.Pick("lobPicker", "Healthcare");
            Phone.Type("jobTitleEntry", "Site manager");
            Phone.Type("managerEmailEntry", managerEmail);
        }

        [Fact]
        public void FillingInTheProfileUpdatesTheApiAndOpensTheVisitsList()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                Assert.Contains("\"Job title\"", s.Screen);
                // "b" is typed first, and the typing below must leave only the new text in the
                // field.
                FillAllButCountriesOfVisit("b");
                // typed on, as each keystroke adds to the field: the fields show the whole text
                Phone.Type("jobTitleEntry", "Site lead");
                // The spaces around the address stay in the field, yet the saved ManagerEmail
                // checked below is trimmed.
                Phone.Type("managerEmailEntry", "  boss@pelsara.com ");
                Assert.Contains("#jobTitleEntry \"Site lead\"", s.Screen);
                Assert.Contains("#managerEmailEntry \"  boss@pelsara.com \"", s.Screen);
                Phone.Tap("changeCountryVisits");
                Phone.Tap("Germany");
                Phone.Tap("Spain");
                Phone.Tap("OK");
                // The screen shows the chosen countries by name, comma-separated without spaces,
                // while the API receives their codes: "DE,ES".
                Assert.Contains("Germany,Spain", s.Screen);

                Phone.Tap("SaveProfileButton");
                s.See("Congratulations");
                Phone.Tap("OK");
                s.See("CreateVisitButton");

                // The profile is read straight from the API's state file, which shows what the
                // save sent.
                JObject profile = ApiProfile.Of(s.Account);
                Assert.Equal("FR", (string)profile["CountryRegistrationId"]);
                Assert.Equal("EUR", (string)profile["RegionId"]);
                Assert.Equal("HC", (string)profile["LineOfBusinessId"]);
                Assert.Equal("Site lead", (string)profile["JobTitle"]);
                Assert.Equal("boss@pelsara.com", (string)profile["ManagerEmail"]);
                Assert.Equal("DE,ES", (string)profile["CountryVisitIds"]);
            }
        }

        [Fact]
        public void ChangingTheLanguageSwitchesTheStringsTellsTheApiAndReloadsTheLists()
        {
            using (var s = new AppSession())
            {
                try
                {
                    SeeProfilePage(s);
                    Phone.Pick("lobPicker", "Healthcare");
                    // Picking French changes the page's texts at once and stores PreferredLocale
                    // "fr" on the API, with no save tapped.
                    Phone.Pick("preferredLanguagePicker", "Français");
                    s.See("Intitulé du poste");
                    Assert.Equal("Profil", Phone.CurrentPage.Title);
                    // The line of business picked before now shows its French name, so the lists
                    // were reloaded.
                    Assert.Contains("#lobPicker \"Santé\"", s.Screen);
                    Assert.Contains("#SaveProfileButton \"Enregistrer\"", s.Screen);
                    Assert.Equal("fr", (string)ApiProfile.Of(s.Account)["PreferredLocale"]);

                    Phone.Tap("changeCountryVisits");
                    // The country list of the visits dialog is in French too.
                    s.See("Allemagne");
                    Phone.Tap("Annuler");
                }
                finally
                {
                    // the culture is process-wide: give the next tests back the English one
                    Phone.Main.Invoke(() => { CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en"); return 0; });
                }
            }
        }

        [Fact]
        public void AStringMissingFromTheStoredListShowsItsEnglishText()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                // Deletes the key's row from the local strings table, then restarts the app on the
                // same data folder so it starts without that row.
                using (var db = new LeadershipOIApp.Data.MobileDbContext()) db.LocalizedStaticStrings.Where(t => t.Key == "ErrorNoInternetMsg").ExecuteDelete();
                s.Start();
                SeeProfilePage(s);
                // The key's English text comes back as the fallback for the deleted row.
                Assert.Equal("There is no internet connection. Please check your connection and try again.", Visits.Text("ErrorNoInternetMsg"));
            }
        }

        /// <summary>
        /// valid is the general address check; company also requires the company domain exactly.
        /// Case and surrounding spaces are ignored there, and a longer domain that merely starts
        /// with it fails. Two addresses joined by ';', a space inside, an empty string or null all
        /// give false without throwing.
        /// </summary>
        [Theory]
        [InlineData("a@b.com", true, false)]
        [InlineData(" Boss@PELSARA.com ", true, true)]
        [InlineData("boss@pelsara", false, false)]
        [InlineData("boss@notpelsara.com", true, false)]
        [InlineData("boss@pelsara.com.example.org", true, false)]
        [InlineData("a b@pelsara.com", false, false)]
        [InlineData("a@pelsara.com;b@pelsara.com", false, false)]
        [InlineData("", false, false)]
        [InlineData(null, false, false)]
        public void EmailChecks(string email, bool valid, bool company)
        {
            Assert.Equal(valid, EmailsHelper.IsValidEmail(email));
            Assert.Equal(company, EmailsHelper.IsValidPelsaraEmail(email));
        }

        [Fact]
        public void SavingRefusesAManagerOfAnotherDomainThenAMissingField()
        {
            using (var s = new AppSession())
            {
                SeeProfilePage(s);
                FillAllButCountriesOfVisit("boss@example.com");
                // A manager in another domain is refused first, before the empty countries of
                // visit are looked at.
                Phone.Tap("SaveProfileButton");
                s.See("Please enter a valid manager e-mail address.");
                Phone.Tap("OK");

                Phone.Type("managerEmailEntry", "boss@pelsara.com");
                Phone.Tap("SaveProfileButton");
                // With the domain right, the empty countries of visit now give the missing-field
                // message.
                s.See("Please fill in all the fields.");
                Phone.Tap("OK");
                s.See("SaveProfileButton");
                // Neither attempt reached the API: ManagerEmail is still null there.
                Assert.Null((string)ApiProfile.Of(s.Account)["ManagerEmail"]);
            }
        }

        /// <summary>
        /// ProfileModel.IsFilled at start: job title, region, manager e-mail and countries of visit must not be empty;
        /// country of registration and line of business only not null.
        /// </summary>
        [Theory]
        [InlineData("FR", "HC", "boss@pelsara.com", "DE", true)]
        [InlineData("", "", "boss@pelsara.com", "DE", true)]
        [InlineData("FR", "HC", "", "DE", false)]
        [InlineData("FR", "HC", "boss@pelsara.com", "", false)]
        [InlineData(null, "HC", "boss@pelsara.com", "DE", false)]
        public void StartShowsTheVisitsListOnlyForAFilledProfile(string country, string lob, string manager, string visitCountries, bool filled)
        {
            using (var s = new AppSession(start: false))
            {
                // RegionId and JobTitle are always filled here, so each row varies only the four
                // fields under test.
                ApiProfile.Prepare(s.Account, new { RegionId = "EUR", JobTitle = "Site manager", CountryRegistrationId = country, LineOfBusinessId = lob, ManagerEmail = manager, CountryVisitIds = visitCountries });
                s.Start();
                // The first page shown tells which way the start went: the visits list for a
                // filled profile, the profile page otherwise.
                s.See(filled ? "CreateVisitButton" : "SaveProfileButton");
            }
        }
    }
}
