/*
 * Tests the visits list, the visit form with its areas of interest, and the rules of VisitModel
 * and VisitWrapper, using a session with a filled profile and a fixed past date. Visits are set up
 * either through the form or by Save, which calls the repository on the main thread. They are
 * checked on the screen, in MobileDbContext and in the API's state.json. SignedIn and Restart call
 * Quiet first, so no async handler of the previous app writes into the next one.
 */
using System;
using System.IO;
using System.Linq;
using FormsHost;
using LeadershipOIApp.Data;
using LeadershipOIApp.Models;
using LeadershipOIApp.Repositories.Interfaces;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.ViewModels;
using LeadershipOIApp.WebServices.Models;
using LeadershipOIApp.WebServices.Requests.Interfaces;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace LeadershipOIApp.Tests
{
    /// <summary>
    /// The visits list, the visit form and its areas of interest, and the visit rules they rest on.
    /// </summary>
    public class VisitTests
    {
        /// <summary>
        /// Ten days before today at 14:00 UTC, computed once per run. Being in the past lets visits
        /// built with it count as filled.
        /// </summary>
        private static readonly DateTime Past = DateTime.UtcNow.Date.AddDays(-10).AddHours(14);

        [Fact]
        public void VisitsListShowsLocalVisitsAndPushesModifiedPublishedOnes()
        {
            using (var s = SignedIn())
            {
                s.See("Prepare your next visit");

                // A draft kept on the device only, and a published visit changed since its sending.
                Save(Visit("Draft site"));
                // The published visit is created on the server first to get a real id.
                var published = Visit("Published site", status: VisitStatus.Published);
                published.Id = s.Resolve<IVisitRequest>().CreateVisit(published).GetAwaiter().GetResult().visits[0].Id;
                // Renaming the visit after its creation and marking it dirty makes it a changed
                // published visit for the list to send.
                published.LocationName = "Renamed site";
                published.IsDirty = true;
                Save(published);

                Restart(s);
                // The list shows location names in capitals.
                s.See("RENAMED SITE");
                // WorkProgress reaching 1 is the point at which the list's work counts as done;
                // the wait lasts up to fifteen seconds.
                Assert.True(Phone.WaitFor(() => ((VisitsListPageViewModel)Phone.CurrentPage.BindingContext).WorkProgress == 1, TimeSpan.FromSeconds(15)));
                var screen = s.Screen;
                Assert.Contains("DRAFT SITE", screen);
                Assert.Contains("<IncompleteIcon>", screen);
                Assert.Contains("<CompleteIcon>", screen);
                Assert.DoesNotContain("Prepare your next visit", screen);

                // The server now has the new name, and the row is no longer dirty.
                Assert.Equal("Renamed site", (string)ServerVisit(published.Id)["LocationName"]);
                using (var db = new MobileDbContext())
                {
                    Assert.False(db.Visits.Single(v => v.Id == published.UniqueId).IsDirty);
                    // The push added no row: the draft and the published visit are the only two.
                    Assert.Equal(2, db.Visits.Count());
                }

                // Back from a visit, the list is busy until a visit made on another device is in.
                var list = (VisitsListPageViewModel)Phone.CurrentPage.BindingContext;
                Phone.Tap("CreateVisitButton");
                s.See("CountryPicker");
                // Created straight on the server while the form is open, as another device would.
                s.Resolve<IVisitRequest>().CreateVisit(Visit("Other device site", status: VisitStatus.Published)).GetAwaiter().GetResult();
                bool? listedWhenDone = null;
                // The handler records, at the moment IsBusy turns false, whether the new visit is
                // already in the first group of the list.
                list.PropertyChanged += (o, e) => { if (e.PropertyName == "IsBusy" && !list.IsBusy) listedWhenDone = list.Visits[0].Any(v => v.Data.LocationName == "Other device site"); };
                Phone.Back();
                // The flag stays null until the handler runs, so its being set shows that the busy
                // state ended.
                Assert.True(Phone.WaitFor(() => listedWhenDone != null, TimeSpan.FromSeconds(15)));
                Assert.True(listedWhenDone);
            }
        }

        [Fact]
        public void CreateVisitSavesTheFormLocallyAndListsIt()
        {
            using (var s = SignedIn())
            {
                // A country of visit that the list no longer holds is passed over.
                using (var db = new MobileDbContext())
                {
                    // YU is added to the countries of visit and saved before the form opens.
                    db.UserProfiles.Single().CountryVisitIds = "DE,ES,YU";
                    db.SaveChanges();
                }

                Phone.Tap("CreateVisitButton");
                s.See("CountryPicker");

                // The countries of visit and the country of registration come first.
                Assert.Equal(new[] { "France", "Germany", "Spain", "Australia" }, ((Picker)Phone.Find("CountryPicker")).Items.Take(4));

                Phone.Pick("CountryPicker", "Germany");
                Phone.Type("CityEntry", "Berlin");
                Phone.Type("LocationEntry", "Spandau plant");
                Phone.Pick("SiteTypePicker", "Customer site");
                Phone.Pick("LineOfBusinessPicker", "Healthcare");
                // The date is typed in local time, the same way Past is compared below.
                Phone.Date("VisitDatePicker", Past.ToLocalTime().ToString("yyyy-MM-dd"));
                Phone.Time("VisitTimePicker", "09:30");
                Phone.Type("General notes", "Met the team");

                // The site type's areas of interest open: Delivery, Storage and People, not Safety.
                var screen = s.Screen;
                Assert.Contains("Unloading area", screen);
                Assert.Contains("Cylinder storage", screen);
                Assert.Contains("Team engagement", screen);
                Assert.DoesNotContain("Work permits", screen);

                // Leaving the form saves it on the device and returns to the list.
                Phone.Back();
                s.See("SPANDAU PLANT");
                Assert.Contains("Berlin", s.Screen);

                using (var db = new MobileDbContext())
                {
                    var visit = db.Visits.Single().GetVisit();
                    Assert.Equal(s.Account, visit.UserLogin);
                    // Germany is stored as DE, Customer site as 2 and Healthcare as HC.
                    Assert.Equal(("DE", "Berlin", 2, "HC", "Met the team"), (visit.CountryId, visit.City, visit.SiteTypeId, visit.LineOfBusinessId, visit.GeneralNotes));
                    // The stored date is Past's local day at 09:30 local time, as typed into the
                    // date and time pickers.
                    Assert.Equal(Past.ToLocalTime().Date.AddHours(9.5), visit.VisitDate.Value.ToLocalTime());
                    Assert.Equal(VisitStatus.Draft, visit.StatusId);
                    Assert.True(visit.IsReadyToPublish);
                    // Only areas 103, 104 and 105 are active after the site type was picked.
                    Assert.Equal(new[] { 103, 104, 105 }, visit.AreasOfInterest.Where(a => a.Activate).Select(a => a.Id).OrderBy(i => i));
                }
            }
        }

        [Fact]
        public void AreaOfInterestNotesTakePrefixesAndKeywordPrefills()
        {
            using (var s = SignedIn())
            {
                Phone.Tap("CreateVisitButton");
                s.See("CountryPicker");
                Phone.Pick("SiteTypePicker", "Production plant");

                // Safety, Operations and People are open, each with its keywords and note.
                Phone.Tap("Good[1]");
                Assert.Equal("Good: ", Notes(1));
                Phone.Tap("Personal protective equipment");
                s.See("PPE missing or worn incorrectly");
                Phone.Tap("PPE missing or worn incorrectly");
                // A keyword adds its own prefix, its text and ". " after whatever the note already
                // holds.
                Assert.Equal("Good: Needs work: PPE missing or worn incorrectly. ", Notes(1));
                Phone.Tap("Work permits");
                Phone.Tap("Permits displayed and up to date");
                // A second keyword appends in the same way, after the first.
                Assert.Equal("Good: Needs work: PPE missing or worn incorrectly. Good: Permits displayed and up to date. ", Notes(1));
                Assert.Contains("Safety...", s.Screen);

                Phone.Tap("Needs work[2]");
                Assert.Equal("Needs work: ", Notes(2));
                Phone.Tap("N/A[3]");
                // N/A replaces the note with "Not applicable" instead of adding a prefix.
                Assert.Equal("Not applicable", Notes(3));

                // A cancelled popup leaves the note alone.
                Phone.Tap("Team engagement");
                Phone.Tap("Cancel");
                // The note still reads "Not applicable" after the cancelled popup.
                Assert.Equal("Not applicable", Notes(3));

                // The arrow closes Operations and opens Ergonomics.
                Phone.Tap("Toggler[4]");
                Assert.DoesNotContain("Housekeeping", s.Screen);
                Phone.Tap("Toggler[14]");
                Assert.Contains("Workstations", s.Screen);

                Phone.Back();
                s.See("VisitsList");
                using (var db = new MobileDbContext())
                {
                    // ToDictionary throws on a duplicate id, so each area must appear once in the
                    // stored visit.
                    var aois = db.Visits.Single().GetVisit().AreasOfInterest.ToDictionary(a => a.Id);
                    Assert.StartsWith("Good: Needs work", aois[101].Note);
                    Assert.Equal("Not applicable", aois[103].Note);
                    // Area 107 was opened by hand, so it is both active and dirty, while 102 stays
                    // closed.
                    Assert.True(aois[107].Activate && aois[107].IsDirty);
                    Assert.False(aois[102].Activate);
                }
            }
        }

        [Fact]
        public void TappingAVisitShowsItsDataInTheForm()
        {
            using (var s = SignedIn())
            {
                var visit = Visit("Depot");
                visit.GeneralNotes = "Busy day";
                // Area 106 is open with a note and 107 is closed, both marked dirty.
                visit.AreasOfInterest = new[] { 106, 107 }.Select(id => new AreaOfInterest { Id = id, Activate = id == 106, IsDirty = true, Note = id == 106 ? "Good: exits clear" : null }).ToList();
                Save(visit);
                Restart(s);

                s.See("DEPOT");
                Phone.Tap("DEPOT");
                s.See("CountryPicker");
                var screen = s.Screen;
                // The screen text shows each field as #Name followed by its value in quotes.
                Assert.Contains("#CountryPicker \"Spain\"", screen);
                Assert.Contains("#CityEntry \"Madrid\"", screen);
                Assert.Contains("#LocationEntry \"Depot\"", screen);
                Assert.Contains("#SiteTypePicker \"Office\"", screen);
                Assert.Contains("#LineOfBusinessPicker \"Electronics\"", screen);
                // Date and time are both shown in local time.
                Assert.Contains("#VisitDatePicker \"" + Past.ToLocalTime().ToString("yyyy-MM-dd") + "\"", screen);
                Assert.Contains("#VisitTimePicker \"" + Past.ToLocalTime().ToString("HH:mm") + "\"", screen);
                Assert.Contains("\"Busy day\"", screen);
                Assert.Contains("Emergency preparedness...", screen);
                Assert.Equal("Good: exits clear", Notes(1));
                Assert.Contains("Evacuation routes", screen);
                Assert.DoesNotContain("Workstations", screen); // closed by the user (IsDirty), so the site type does not reopen it
            }
        }

        [Fact]
        public void AVisitIsFilledWithAllItsFieldsAndAPastDate()
        {
            // The helper's visit is filled and, as a draft, ready to publish.
            Assert.True(Visit("Site").IsFilled);
            Assert.True(Visit("Site").IsReadyToPublish);

            // Each change empties one required field, or moves the date into the future, and on
            // its own makes the visit unfilled.
            var missing = new Action<VisitModel>[]
            {
                v => v.LocationName = " ",
                v => v.City = null,
                v => v.CountryId = "",
                v => v.LineOfBusinessId = null,
                v => v.SiteTypeId = 0,
                v => v.VisitDate = null,
                v => v.VisitDate = DateTime.UtcNow.AddHours(1),
            };
            foreach (var change in missing)
            {
                var visit = Visit("Site");
                change(visit);
                Assert.False(visit.IsFilled);
                Assert.False(visit.IsReadyToPublish);
            }

            // Notes are not needed; a published visit is filled but no longer ready to publish.
            var published = Visit("Site", status: VisitStatus.Published);
            published.GeneralNotes = null;
            Assert.True(published.IsFilled);
            Assert.False(published.IsReadyToPublish);

            // The form's fields tell when they change IsFilled, the server's state does not mark a change.
            var changed = new System.Collections.Generic.List<string>();
            var draft = Visit("Site");
            draft.PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            draft.City = "Lyon";
            draft.Id = 7;
            draft.IsDirty = false;
            // Only the City change raises events, followed by IsFilled and IsReadyToPublish in
            // that order. Setting Id and IsDirty raises none.
            Assert.Equal(new[] { "City", "IsFilled", "IsReadyToPublish" }, changed);
        }

        [Fact]
        public void VisitRowsAreKeyedByUniqueIdAndDuplicatesOfAServerVisitAreWarned()
        {
            using (var s = SignedIn())
            {
                var visit = Visit("Round trip", status: VisitStatus.Published);
                visit.Id = 41;
                visit.Pictures.Add(new Picture { Id = Guid.NewGuid(), HasContent = true });
                visit.AreasOfInterest = new[] { new AreaOfInterest { Id = 101, Activate = true, Note = "Good: " } }.ToList();

                // A round trip through VisitWrapper keeps the ids, status, name, date, picture and
                // note.
                var back = VisitWrapper.FromVisitModel(visit).GetVisit();
                Assert.Equal((visit.UniqueId, 41, VisitStatus.Published, "Round trip", visit.VisitDate), (back.UniqueId, back.Id, back.StatusId, back.LocationName, back.VisitDate));
                Assert.Equal(visit.Pictures[0].Id, back.Pictures.Single().Id);
                Assert.Equal("Good: ", back.AreasOfInterest.Single().Note);
                // Clone keeps the UniqueId, while each new VisitModel gets its own.
                Assert.Equal(visit.UniqueId, visit.Clone().UniqueId);
                Assert.NotEqual(visit.UniqueId, new VisitModel().UniqueId);

                // Saving again under the same UniqueId replaces the row; another UniqueId for the same server visit is a duplicate.
                var repository = s.Resolve<IVisitsRepository>();
                Save(visit);
                visit.City = "Lyon";
                Save(visit);
                Assert.Single(repository.GetLocalVisits());
                Assert.Equal("Lyon", repository.GetLocalVisits()[0].City);
                // The two saves leave one row holding the later city, and no anomaly is flagged.
                Assert.False(repository.AnomaliesDetected);

                // An archived copy under a new UniqueId, with the same server id, is not flagged.
                var archived = back.Clone();
                archived.UniqueId = Guid.NewGuid().ToString();
                archived.StatusId = VisitStatus.Archived;
                Save(archived);
                Assert.False(repository.AnomaliesDetected);

                // An unarchived copy under a new UniqueId with the same server id is what raises
                // AnomaliesDetected.
                var twin = back.Clone();
                twin.UniqueId = Guid.NewGuid().ToString();
                Save(twin);
                Assert.True(repository.AnomaliesDetected);

                // After the restart the list shows the warning text.
                Restart(s);
                s.See("Some visits were found twice on this device.");
                Assert.Contains("WARNING", s.Screen);
            }
        }

        /// <summary>A signed-in user whose profile is filled (country FR, visit countries DE and ES), on the visits list.</summary>
        private static AppSession SignedIn()
        {
            // Quiet runs before a new session is created, so handlers of an earlier app finish
            // before this test's data is written.
            Quiet();
            var s = new AppSession();
            s.See("SaveProfileButton");
            var profile = s.Resolve<IUserService>().GetProfileModel();
            profile.CountryRegistrationId = "FR";
            profile.RegionId = "EUR";
            profile.LineOfBusinessId = "HC";
            profile.JobTitle = "Manager";
            profile.ManagerEmail = "boss@pelsara.com";
            profile.CountryVisitIds = "DE,ES";
            var profiles = s.Resolve<IProfileRepository>();
            profiles.SaveProfile(profile);
            // The profile is saved on the device, then pushed to the API, and the push must
            // succeed before the restart onto the visits list.
            Assert.True(profiles.UpdateProfileAsync().GetAwaiter().GetResult());
            Restart(s);
            s.See("VisitsList");
            return s;
        }

        /// <summary>
        /// Every required field is set and the date is Past, so a draft from here is filled and
        /// ready to publish.
        /// </summary>
        private static VisitModel Visit(string location, VisitStatus status = VisitStatus.Draft) => new VisitModel
        {
            StatusId = status,
            LocationName = location,
            City = "Madrid",
            CountryId = "ES",
            LineOfBusinessId = "EL",
            SiteTypeId = 3,
            VisitDate = Past,
            CreationDate = Past,
            GeneralNotes = "Notes",
        };

        /// <summary>
        /// Waits until the app's async handlers (list and profile loads) are done: a phone ends them with the process,
        /// here they would run on into the next app and write into its database (the data folder is read at each use).
        /// </summary>
        private static void Quiet()
        {
            // Skipped when no app has started. Otherwise it waits up to fifteen seconds for
            // pending operations to reach zero, and goes on even if they do not.
            if (Phone.Main != null) Phone.WaitFor(() => Phone.Main.PendingOperations == 0, TimeSpan.FromSeconds(15));
        }

        private static void Restart(AppSession s)
        {
            Quiet();
            s.Start();
        }

        /// <summary>Saves the visit as the app does, on the main thread (the list refreshes on the save).</summary>
        private static void Save(VisitModel visit)
        {
            // The lambda returns 0 only to give Invoke a value.
            Phone.Main.Invoke(() => { App.Container.Resolve<IVisitsRepository>().SaveLocalVisit(visit, "test"); return 0; });
            // WaitIdle lets the list's refresh on the save finish before the caller goes on.
            Phone.WaitIdle();
        }

        /// <summary>The text of the n-th open area of interest's note.</summary>
        private static string Notes(int n) => ((Editor)Phone.Find($"NotesEntry[{n}]")).Text;

        /// <summary>
        /// Reads state.json afresh. Single throws unless exactly one server visit has that id.
        /// </summary>
        private static JObject ServerVisit(int id) => JObject.Parse(File.ReadAllText(Path.Combine(Api.DataDir, "state.json")))["Visits"]
            .Select(v => (JObject)v["Visit"]).Single(v => (int)v["Id"] == id);
    }
}
