/*
 * UI tests of the side menu and the home info icon, each on a new device signed in with a filled
 * profile so the app opens on the visits list. They check the tips carousel from both entry
 * points, that the menu's links reach the device launcher in tap order, and that sending logs
 * stores a report on the test API for the signed-in account.
 */
using System.IO;
using System.Linq;
using FormsHost;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace LeadershipOIApp.Tests
{
    public class MenuTests
    {
        [Fact]
        public void TipsShowTheirCarouselFromTheListsInfoIconAndFromTheMenu()
        {
            using (var s = ApiProfile.SignedInWithFilledProfile())
            {
                Phone.Tap("HomeInfoIcon");
                s.See("Leadership visits");
                // The tips page's parent is the CarouselPage, which holds three pages here.
                Assert.Equal(3, Phone.Main.Invoke(() => ((CarouselPage)Phone.CurrentPage.Parent).Children.Count));
                Phone.Slide(null);
                s.See("During the visit");
                // Going back from the tips returns to the visits list.
                Phone.Back();
                s.See("CreateVisitButton");

                Phone.Menu();
                Phone.Tap("TipsButton");
                s.See("Leadership visits");
                Assert.Contains("Tips", s.Screen);
            }
        }

        [Fact]
        public void MenuLinksAskTheDeviceToOpenTheirAddresses()
        {
            using (var s = ApiProfile.SignedInWithFilledProfile())
            {
                Phone.Menu();
                foreach (string link in new[] { "lbAboutLink", "lbPrivacyLink", "lbTermsLink", "ContactUsButton" })
                {
                    Phone.Tap(link);
                }

                // launcher.log in the device data folder holds one opened address per line. Blank
                // lines are dropped, and the order must match the order of the taps.
                Assert.Equal(
                    new[] { "http://www.company.example/en/about", "http://www.company.example/en/privacy-policy", "http://www.company.example/en/terms-and-conditions", "mailto:contact@company.example" },
                    File.ReadAllLines(Path.Combine(s.DataDir, "launcher.log")).Where(l => l.Length > 0));
            }
        }

        [Fact]
        public void SendLogsDeliversTheReportToTheApi()
        {
            using (var s = ApiProfile.SignedInWithFilledProfile())
            {
                Phone.Menu();
                Phone.Tap("SendLogsButton");
                // Sending happens asynchronously, so the test polls the report folder for up to
                // ten seconds before reading it.
                Assert.True(Phone.WaitFor(() => Reports(s.Account).Any(), System.TimeSpan.FromSeconds(10)));
                JObject report = (JObject)Reports(s.Account).Single()["Report"];
                Assert.Equal(s.Account, (string)report["UserName"]);
                Assert.Equal("Linux", (string)report["OsType"]);
                Assert.Contains("EntityVersions", (string)report["Logs"]);
            }
        }

        /// <summary>
        /// Each file in the API's logs folder is one JSON report. Only reports whose Account
        /// matches are kept, which separates this test's report from those of earlier tests in the
        /// shared folder.
        /// </summary>
        private static JObject[] Reports(string account) => Directory.GetFiles(Path.Combine(Api.DataDir, "logs"))
            .Select(f => JObject.Parse(File.ReadAllText(f))).Where(r => (string)r["Account"] == account).ToArray();
    }
}
