/*
 * Drives the app through publishing, deleting and sharing visits, and checks the result in three
 * places: the screen, the device database read through MobileDbContext, and the API's state.json
 * and outbox folder under Api.DataDir. The Visits helper class sets up each test. SignedIn signs
 * in and saves a full profile, NewVisit or Model builds a visit on the form or in code, and
 * OpenPublished submits one through IVisitsRepository and opens it after a restart. Each test
 * opens its own session in a using block, so the session is disposed even when an assertion fails.
 * One test sets the offline variable and clears it again before its last checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FormsHost;
using LeadershipOIApp.Data;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Models;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.Views;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LeadershipOIApp.Tests
{
    /// <summary>A signed-in user with a filled profile, visits made on the screen or through the repository, and what the API and the database hold.</summary>
    internal static class Visits
    {
        /// <summary>Signs in once, fills the profile (countries of visit: DE) in the database and the API, and restarts on the visits list.</summary>
        public static AppSession SignedIn()
        {
            // The profile page's save button must be seen before the profile row is read below.
            // Single throws if the database holds no profile or more than one.
            var s = new AppSession();
            s.See("SaveProfileButton");
            var profiles = s.Resolve<IProfileRepository>();
            ProfileModel profile;
            // The row is read through a short-lived context that is disposed at once, and the
            // changed object is then written back through the repository.
            using (var db = new MobileDbContext()) profile = db.UserProfiles.Single();
            profile.CountryRegistrationId = "FR";
            profile.RegionId = "EUR";
            profile.LineOfBusinessId = "LI";
            profile.CountryVisitIds = "DE";
            profile.JobTitle = "Engineer";
            profile.ManagerEmail = "boss@pelsara.com";
            profiles.SaveProfile(profile);
            // The profile is saved on the device first and then pushed. A false answer fails the
            // set-up, so no later step runs against an API without the profile.
            Assert.True(profiles.UpdateProfileAsync().GetAwaiter().GetResult());
            // With a filled profile, the restart lands on the visits list, whose create button is
            // awaited next.
            s.Start();
            s.See("CreateVisitButton");
            return s;
        }

        /// <summary>+ on the list, then the form filled (Spain, the city, a plant, healthcare; the date is now).</summary>
        public static void NewVisit(AppSession s, string city = "Madrid", bool fill = true)
        {
            // The city field is awaited before anything is typed. With fill false, the form is
            // left empty, and the incomplete-publish test relies on that.
            Phone.Tap("CreateVisitButton");
            s.See("CityEntry");
            if (!fill) return;
            // Country, city, location, site type and line of business are all set. The visit date
            // is left as the form sets it.
            Phone.Pick("CountryPicker", "Spain");
            Phone.Type("CityEntry", city);
            Phone.Type("LocationEntry", "North plant");
            Phone.Pick("SiteTypePicker", "Production plant");
            Phone.Pick("LineOfBusinessPicker", "Healthcare");
        }

        /// <summary>
        /// Builds a draft in code with every field set and a visit date one hour in the past. The
        /// city is what the helpers below use to find the visit on the server and in the database.
        /// </summary>
        public static VisitModel Model(AppSession s, string city) => new VisitModel
        {
            CreationDate = DateTime.UtcNow, VisitDate = DateTime.UtcNow.AddHours(-1), UserLogin = s.Account, LocationName = "Depot",
            City = city, CountryId = "BE", LineOfBusinessId = "LI", SiteTypeId = 1, StatusId = VisitStatus.Draft,
        };

        /// <summary>A visit published through the repository, then the app restarted and the visit opened from the list.</summary>
        public static VisitModel OpenPublished(AppSession s, string city)
        {
            // Model adds no pictures, and the repository's answer must come back Published.
            var visit = s.Resolve<IVisitsRepository>().SubmitVisitToServer(Model(s, city)).GetAwaiter().GetResult();
            Assert.Equal(VisitStatus.Published, visit.StatusId);
            // After the restart, the city is both awaited and tapped as the text of the visit's
            // row.
            s.Start();
            s.See(city);
            Phone.Tap(city);
            s.See("CityEntry");
            return visit;
        }

        /// <summary>
        /// Reads the API's whole state from disk on each call, so every assertion sees what the API
        /// last wrote.
        /// </summary>
        public static JObject ApiState() => JObject.Parse(File.ReadAllText(Path.Combine(Api.DataDir, "state.json")));

        /// <summary>
        /// Returns null when the account has no visit in that city. SingleOrDefault throws if two
        /// of its visits share a city, which is why each test uses its own city.
        /// </summary>
        public static JObject ServerVisit(AppSession s, string city) => ApiState()["Visits"]
            .Where(v => (string)v["Owner"] == s.Account).Select(v => (JObject)v["Visit"]).SingleOrDefault(v => (string)v["City"] == city);

        public static VisitWrapper Row(string city)
        {
            // All rows are loaded before filtering because the city sits inside the stored visit,
            // readable only through GetVisit. Returns null when no row matches.
            using (var db = new MobileDbContext()) return db.Visits.ToList().SingleOrDefault(r => r.GetVisit().City == city);
        }

        /// <summary>
        /// Localized text is looked up on the main thread, so the tests match what the screen shows
        /// whatever the language.
        /// </summary>
        public static string Text(string key) => Phone.Main.Invoke(() => key.ProvideValue());

        /// <summary>
        /// Looks at every alert shown so far in the session, not only the one open now.
        /// </summary>
        public static bool AlertShown(string key) => Phone.Alerts.Any(a => a.Message == Text(key));

        /// <summary>
        /// Each file in the outbox counts as one sent mail, and the sharing tests compare these
        /// counts before and after.
        /// </summary>
        public static string[] Outbox() => Directory.GetFiles(Path.Combine(Api.DataDir, "outbox"));
    }

    public class PublishTests
    {
        [Fact]
        public void PublishingSendsTheVisitWithItsPictureAndAddsItsCountryToTheProfile()
        {
            using (var s = Visits.SignedIn())
            {
                Visits.NewVisit(s);
                // The camera tap adds one picture, so the published server visit must carry
                // exactly one picture with content.
                Phone.Tap("cameraPic");
                // The published banner is awaited before the server and database are read.
                Phone.Slide("SlideToPublishSlidingBoxControl");
                s.See("PublishedStackLayoutControl");

                var server = Visits.ServerVisit(s, "Madrid");
                Assert.Equal((int)VisitStatus.Published, (int)server["StatusId"]);
                var picture = server["Pictures"].Single();
                Assert.True((bool)picture["HasContent"]);
                // The API stores the picture's content in its pictures folder, named by the
                // picture id plus .jpg.
                Assert.True(File.Exists(Path.Combine(Api.DataDir, "pictures", (string)picture["Id"] + ".jpg")));
                var row = Visits.Row("Madrid");
                Assert.Equal(VisitStatus.Published, row.Status);
                // The row keeps the server's id as RemoteId, which links the local visit to the
                // server one.
                Assert.Equal((int)server["Id"], row.RemoteId);

                // The visit's country joins the countries of visit, on the device and on the server.
                Assert.True(Phone.WaitFor(() => (string)Visits.ApiState()["Profiles"][s.Account]["CountryVisitIds"] == "DE,ES", TimeSpan.FromSeconds(10)));
                // The API side is polled for up to ten seconds before the device is checked. ES is
                // appended after DE, the country already in the profile, giving DE,ES.
                using (var db = new MobileDbContext()) Assert.Equal("DE,ES", db.UserProfiles.Single().CountryVisitIds);

                // The same form, given a new visit, shows the slider and not the published banner.
                Phone.Back();
                // Porto keeps this new visit apart from the Madrid one just published.
                Visits.NewVisit(s, "Porto");
                Assert.True(Phone.Exists("SlideToPublishSlidingBoxControl"));
                Assert.False(Phone.Exists("PublishedStackLayoutControl"));
            }
        }

        [Fact]
        public void AnIncompleteVisitOrAFailedSendingIsNotPublished()
        {
            using (var s = Visits.SignedIn())
            {
                // The slider only shows for a filled visit; its handler refuses an incomplete one.
                Visits.NewVisit(s, fill: false);
                // The page is taken before the call so the handler runs on the form just opened.
                // GetMethod returns null if the handler is renamed, and Invoke then throws.
                var page = Phone.CurrentPage;
                MethodInfo slide = typeof(CreateVisitPage).GetMethod("Handle_OnSlideButton", BindingFlags.NonPublic | BindingFlags.Instance);
                Phone.Main.Invoke(() => slide.Invoke(page, null));
                // WaitIdle lets the handler's async work raise its alert before the open alert is
                // read.
                Phone.WaitIdle();
                Assert.Equal(Visits.Text("IncompletePublishError"), Phone.OpenAlert?.Message);
                Phone.Ok();

                Phone.Back();
                Visits.NewVisit(s);
                // With the offline variable set, the send fails. It is cleared only after every
                // alert is dismissed, so the checks below read the API again.
                Environment.SetEnvironmentVariable("STANDIN_OFFLINE", "1");
                Phone.Slide("SlideToPublishSlidingBoxControl");
                Assert.True(Visits.AlertShown("PublishError"));
                while (Phone.OpenAlert != null) Phone.Ok();
                Environment.SetEnvironmentVariable("STANDIN_OFFLINE", null);
                // After the failure the form stays unpublished: the slider is back, there is no
                // banner, and the server has no Madrid visit.
                Assert.True(Phone.Exists("SlideToPublishSlidingBoxControl"));
                Assert.False(Phone.Exists("PublishedStackLayoutControl"));
                Assert.Null(Visits.ServerVisit(s, "Madrid"));
            }
        }

        [Fact]
        public void SubmittingCreatesThenUpdatesAndWaitsForMissingPictures()
        {
            using (var s = Visits.SignedIn())
            {
                var repository = s.Resolve<IVisitsRepository>();
                var visit = Visits.Model(s, "Lyon");
                // No file is written for the picture yet, and this is what keeps the first submit
                // short of publishing.
                var picture = new Picture { Id = Guid.NewGuid(), Taken = DateTime.Now };
                visit.Pictures.Add(picture);

                // Id 0: created; the picture's file is missing, so the visit waits for it.
                var first = repository.SubmitVisitToServer(visit).GetAwaiter().GetResult();
                Assert.True(first.Id > 0);
                Assert.Equal(VisitStatus.PendingPictureUpload, first.StatusId);
                // The pending status is held both on the server and in the device row.
                Assert.Equal((int)VisitStatus.PendingPictureUpload, (int)Visits.ServerVisit(s, "Lyon")["StatusId"]);
                Assert.Equal(VisitStatus.PendingPictureUpload, Visits.Row("Lyon").Status);

                // With its id it is updated (no second server visit), the picture goes up and it is published.
                var taken = Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()).GetAwaiter().GetResult();
                // The photo is copied to the path the app uses for this picture's id, so the
                // second submit finds its content.
                File.Copy(taken.Path, s.Resolve<IPathService>().GetPicturePath(picture.Id));
                visit.Id = first.Id;
                var second = repository.SubmitVisitToServer(visit).GetAwaiter().GetResult();
                // Same id both times: the second submit updated the visit created by the first.
                Assert.Equal(first.Id, second.Id);
                Assert.Equal(VisitStatus.Published, second.StatusId);
                Assert.Single(Visits.ApiState()["Visits"].Where(v => (string)v["Owner"] == s.Account));
                var server = Visits.ServerVisit(s, "Lyon");
                Assert.Equal((int)VisitStatus.Published, (int)server["StatusId"]);
                // The single picture now has content on the server.
                Assert.True((bool)server["Pictures"].Single()["HasContent"]);
                Assert.Equal(VisitStatus.Published, Visits.Row("Lyon").Status);
            }
        }

        [Fact]
        public void DeletingOnTheServerRemovesTheVisitEverywhere()
        {
            using (var s = Visits.SignedIn())
            {
                // OpenPublished leaves the form of the published visit open.
                Visits.OpenPublished(s, "Ghent");
                Phone.Tap("DeleteButtonControl");
                // Buttons are found by their localized text. This tap asks for removal on the
                // server as well before the delete is confirmed.
                Phone.Tap(Visits.Text("RequestRemoval"));
                Phone.Tap(Visits.Text("NewWalkthroughDeleteButton"));
                // Back on the list, the visit must be gone from the screen, the database and the
                // server.
                s.See("CreateVisitButton");
                Assert.False(Phone.Exists("Ghent"));
                Assert.Null(Visits.Row("Ghent"));
                Assert.Null(Visits.ServerVisit(s, "Ghent"));
            }
        }

        [Fact]
        public void DeletingOnlyLocallyKeepsTheServerVisitHidden()
        {
            using (var s = Visits.SignedIn())
            {
                // A published visit deleted on the device only: archived, still on the server, not brought back by the list.
                Visits.OpenPublished(s, "Bruges");
                // Only the confirm button is tapped here, without the removal request.
                Phone.Tap("DeleteButtonControl");
                Phone.Tap(Visits.Text("NewWalkthroughDeleteButton"));
                s.See("CreateVisitButton");
                // The row is kept with status Archived instead of being removed.
                Assert.Equal(VisitStatus.Archived, Visits.Row("Bruges").Status);
                Assert.NotNull(Visits.ServerVisit(s, "Bruges"));
                s.Start();
                s.See("CreateVisitButton");
                // WaitFor returning false means the city did not appear on the reloaded list
                // within three seconds.
                Assert.False(Phone.WaitFor("Bruges", TimeSpan.FromSeconds(3)));

                // A draft (never sent) goes, even with the server box ticked.
                Visits.NewVisit(s, "Toledo");
                // Leaving the form stores the visit as a draft on the list, where it is then
                // reopened.
                Phone.Back();
                s.See("Toledo");
                Phone.Tap("Toledo");
                s.See("CityEntry");
                Phone.Tap("DeleteButtonControl");
                Phone.Tap(Visits.Text("RequestRemoval"));
                Phone.Tap(Visits.Text("NewWalkthroughDeleteButton"));
                s.See("CreateVisitButton");
                // Unlike the archived published visit above, no row at all is left for the draft.
                Assert.Null(Visits.Row("Toledo"));
                Assert.False(Phone.Exists("Toledo"));
            }
        }

        [Fact]
        public void SharingAPublishedVisitMailsItsReport()
        {
            using (var s = Visits.SignedIn())
            {
                Visits.OpenPublished(s, "Antwerp");
                // The outbox is counted first because earlier sends may already have left files
                // there.
                int before = Visits.Outbox().Length;
                Phone.Tap(Visits.Text("EmailTheReportButton"));
                // The addresses are typed into the element named by the account, with a semicolon
                // between them.
                Phone.Type(s.Account, "ann@pelsara.com;bob@example.com");
                // The [2] suffix picks the second element showing the Share text.
                Phone.Tap(Visits.Text("Share") + "[2]");
                s.See(Visits.Text("VisitReportEmailed"));

                // The last file by name is read as the new mail.
                var mail = File.ReadAllText(Visits.Outbox().OrderBy(f => f).Last());
                Assert.Equal(before + 1, Visits.Outbox().Length);
                // Addresses typed with a semicolon appear in the mail joined by a comma and a
                // space.
                Assert.Contains("ann@pelsara.com, bob@example.com", mail);
                Assert.Contains("Antwerp", mail);
            }
        }

        [Fact]
        public void ACancelledOrRefusedSharingIsNotReportedAsSent()
        {
            using (var s = Visits.SignedIn())
            {
                // The visit is kept for its server id, which is deleted further on.
                var visit = Visits.OpenPublished(s, "Namur");
                int before = Visits.Outbox().Length;

                // Cancelled during the countdown: nothing is sent.
                Phone.Tap(Visits.Text("EmailTheReportButton"));
                Phone.Type(s.Account, "ann@pelsara.com");
                // The share tap runs on a separate task so this thread can press Cancel while the
                // countdown text is on screen.
                var sharing = Task.Run(() => Phone.Tap(Visits.Text("Share") + "[2]"));
                // Polls for up to five seconds until the countdown's text can be found.
                Assert.True(SpinWait.SpinUntil(() => Phone.Find(Visits.Text("VisitSentReportTo")) != null, 5000));
                Phone.Tap(Visits.Text("CancelButton"));
                // The task is waited on before the outbox is counted, so the cancelled share has
                // fully returned.
                sharing.Wait();
                Phone.WaitIdle();
                Assert.Equal(before, Visits.Outbox().Length);
                Assert.False(Phone.Exists(Visits.Text("VisitReportEmailed")));

                // Refused by the server, where the visit is gone: the error, not the confirmation.
                Assert.True(Phone.Main.Invoke(() => s.Resolve<IVisitRequest>().DeleteVisit(visit.Id)).GetAwaiter().GetResult());
                Phone.Tap(Visits.Text("EmailTheReportButton"));
                Phone.Type(s.Account, "ann@pelsara.com");
                Phone.Tap(Visits.Text("Share") + "[2]");
                Assert.True(Visits.AlertShown("SharingError"));
                Phone.Ok();
                Assert.False(Phone.Exists(Visits.Text("VisitReportEmailed")));
                // Neither the cancelled nor the refused attempt added a mail.
                Assert.Equal(before, Visits.Outbox().Length);
            }
        }

        [Fact]
        public void SharingWithAnInvalidAddressSendsNothing()
        {
            using (var s = Visits.SignedIn())
            {
                Visits.OpenPublished(s, "Liege");
                int before = Visits.Outbox().Length;
                // Each input is rejected: plain words, a second address with no domain, a trailing
                // semicolon and an empty field.
                foreach (var emails in new[] { "not an address", "ann@pelsara.com;bob", "ann@pelsara.com;", "" })
                {
                    // Alerts are counted first so that exactly one new alert, the email error, is
                    // expected for each attempt.
                    int alerts = Phone.Alerts.Count;
                    Phone.Tap(Visits.Text("EmailTheReportButton"));
                    Phone.Type(s.Account, emails);
                    Phone.Tap(Visits.Text("Share") + "[2]");
                    Assert.Equal(Visits.Text("SharingEmailError"), Phone.Alerts.Skip(alerts).Single().Message);
                    Phone.Ok();
                }

                // No attempt reached the outbox.
                Assert.Equal(before, Visits.Outbox().Length);
            }
        }
    }
}
