/*
 * End-to-end tests that start the app as a separate process through AppProcess, drive it with
 * input lines such as tap, notify, settings, type and toggle, and check either its printed screen
 * state or what the test services at TestHost.AppServices report over HTTP. Several tests run two
 * processes one after the other on the same data folder. The first one's Dispose closes its input,
 * so the app suspends and writes its state, and the second start then reads that state back. One
 * test writes a pending share queue into the folder before the second start. Steps that depend on
 * timing poll through Shows or TestHost.Eventually instead of asserting once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using PSExpress.Pages.SharePagesCollection;
using Xunit;

namespace PSExpress.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Skips the help carousel, opens the sign-in web view and then completes it with the given
        /// provider choice, which is passed through unchanged in the notify line. Waiting for the
        /// dialog to collapse means the sign-in has finished before the caller goes on.
        /// </summary>
        private static void SignIn(AppProcess app, string choice = "AdobeID")
        {
            app.Send("tap SkipButton");
            app.Send("tap AdobeIDSignInButton");
            // Shows keeps sending "show" until the web view is visible, so the notify below
            // reaches a control that is already on screen.
            app.Shows("LoginOptions_WebView: WebView Visible");
            app.Send("notify LoginOptions_WebView " + choice);
            app.Shows("OZDialog: OZDialog Collapsed");
        }

        [Fact]
        public void LaunchShowsTheStartPageWithItsHelpCarouselUntilSkipped()
        {
            using (var app = new AppProcess())
            {
                // Shows polls for up to 20 seconds, so the app's start needs no separate wait.
                app.Shows("page: MainPage");
                app.Shows("HelpCarouselFlipView: Grid Visible");
                app.Send("tap SkipButton");
                app.Shows("HelpCarouselFlipView: Grid Collapsed");
                // Reopening the carousel from the settings charm shows that skipping it once does
                // not remove it for good.
                app.Send("settings Getting Started");
                app.Shows("HelpCarouselFlipView: Grid Visible");
            }
        }

        [Fact]
        public void SignInThroughTheSignInPageShowsTheNameOnTheAccountPageUntilSignedOut()
        {
            using (var app = new AppProcess())
            {
                SignIn(app);
                app.Send("settings Adobe ID");
                app.Shows("ozNameTextBlock: TextBlock Visible \"Signed in as : PSX User\"");
                app.Send("tap ozLogoutButton");
                // The sign-out is checked twice: by the name text and by the logout button
                // collapsing.
                app.Shows("ozNameTextBlock: TextBlock Visible \"Not signed in\"");
                app.Shows("ozLogoutButton: Button Collapsed");
            }
        }

        [Fact]
        public void ASignInCancelledWhileUnderWayLeavesTheStartPageAsItWas()
        {
            using (var app = new AppProcess())
            {
                // There is no SkipButton tap here, so the carousel is still present for the last
                // check to find.
                app.Send("tap AdobeIDSignInButton");
                app.Shows("LoginOptions_WebView: WebView Visible");
                app.Send("notify LoginOptions_WebView AdobeID");
                // The cancel comes right after the notify, while the sign-in is still running.
                app.Send("tap CancelButton");
                // The sign-in still ends in the background; the closed dialog no longer acts on it.
                app.Shows(shown => { app.Send("settings Adobe ID"); return shown.Contains("\"Signed in as : PSX User\""); }, "the signed-in name");
                // The predicate reopens the account page on every poll, because a page shown
                // before the sign-in ended would still hold the old name. The sleep gives the
                // closed dialog time to act, if it wrongly still does, before the start page is
                // checked.
                Thread.Sleep(1000);
                app.Shows("HelpCarouselFlipView: Grid Visible");
            }
        }

        [Fact]
        public void SignInThroughTheSocialNetworkShowsItsNameInSharingOptions()
        {
            using (var app = new AppProcess())
            {
                SignIn(app, "facebook");
                app.Send("settings Sharing options");
                app.Shows("facebookNameTextBlock: TextBlock Visible \"Signed In as : Graph User\"");
            }
        }

        [Fact]
        public void ASignInTheServerCannotAnswerIsReportedAndLeavesTheUserSignedOut()
        {
            // Only the identity service address points at localhost:1, and the other services stay
            // on the test host, so only the sign-in calls fail.
            using (var app = new AppProcess(imsHost: "localhost:1"))
            {
                app.Send("tap AdobeIDSignInButton");
                app.Send("notify LoginOptions_WebView AdobeID");
                // Expect searches all output printed so far. Shows only reads what follows its own
                // "show", which suits screen state but can miss a dialog line printed once.
                app.Expect("dialog: There was an error connecting to your Adobe ID account. Please try again.");
                app.Send("settings Adobe ID");
                app.Shows("\"Not signed in\"");
            }
        }

        [Fact]
        public void WithoutANetworkTheAccountPageShowsTheOfflineNotice()
        {
            // offline runs the app through unshare -n, inside a network namespace of its own that
            // has no network.
            using (var app = new AppProcess(offline: true))
            {
                app.Send("settings Adobe ID");
                app.Expect("dialog: Connection error: No network connection is available. Check your connection and try again.");
            }
        }

        [Fact]
        public void LaunchHitsQueuedOfflineArriveOnceEachWhenTheNetworkIsBack()
        {
            string data;
            // The first launch is offline and cannot send its analytics hits. The sleep gives it
            // time to queue them in the data folder before Dispose ends it.
            using (var app = new AppProcess(offline: true))
            {
                data = app.DataFolder;
                app.Shows("page: MainPage");
                Thread.Sleep(2000);
            }
            // The visitor ID that the app stored in settings.json picks out this run's hits from
            // those of other tests on the same services. The trailing & stops the ID from matching
            // a longer ID that starts with it.
            string visitor = "vid=" + JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "settings.json"))).RootElement
                .GetProperty("values").GetProperty("VALMETRA_AppMeasurement_StoredDefaults_VisitorID").GetProperty("v").GetString() + "&";
            // Each call fetches every hit the services recorded, unescapes its query string and
            // keeps only those that carry this visitor ID.
            Func<string[]> hits = () => JsonSerializer.Deserialize<JsonElement[]>(new HttpClient().GetStringAsync(TestHost.AppServices + "/hits").Result)
                .Select(h => Uri.UnescapeDataString(h.GetProperty("query").GetString())).Where(q => q.Contains(visitor)).ToArray();
            using (var app = new AppProcess(data))
            {
                // Two device-family hits, one for each launch, show that the second launch has
                // sent its own hits and the ones queued offline. The sleep then lets any duplicate
                // resend arrive before the counts below.
                Assert.True(TestHost.Eventually(() => hits().Count(q => q.Contains("pageName=Device Family")) == 2));
                Thread.Sleep(2000);
            }
            // Two launches: Install once; the device family, the screen and the session hit each launch.
            string[] arrived = hits();
            // The leading space and the trailing & limit the match to the Install page name.
            Assert.Single(arrived, q => q.Contains(" Install&"));
            // Seven hits is 1 + 3 × 2. The distinct count and the total count are both 7, so no
            // hit arrived twice.
            Assert.Equal(7, arrived.Distinct().Count());
            Assert.Equal(7, arrived.Length);
        }

        [Fact]
        public void SignUpCreatesTheAccountAndSignsIn()
        {
            using (var app = new AppProcess())
            {
                // No notify is sent for sign-up: the dialog collapses once the account exists.
                app.Send("tap SkipButton");
                app.Send("tap AdobeIDSignUpButton");
                app.Shows("OZDialog: OZDialog Collapsed");
                app.Send("settings Adobe ID");
                app.Shows("\"Signed in as : PSX User\"");
            }
        }

        [Fact]
        public void TheSettingsCharmShowsSharingOptionsAboutAndTheFeedbackSwitchWhichStays()
        {
            string data;
            using (var app = new AppProcess())
            {
                // The data folder is kept so that a second process can check that the switch's new
                // value persists.
                data = app.DataFolder;
                app.Send("settings Sharing options");
                app.Shows("facebookNameTextBlock");
                app.Shows("facebookLogoutButton: Button Collapsed");
                app.Send("settings About");
                app.Shows("Version: TextBlock Visible \"Version : 1.0.0.0\"");
                app.Send("settings Feedback");
                // A fresh data folder starts with feedback switched on.
                app.Shows("omnitureToggleSwitch: ToggleSwitch Visible on=True");
                app.Send("toggle omnitureToggleSwitch");
                app.Shows("on=False");
            }
            // A second process on the same folder reads the value the first one stored before it
            // exited.
            using (var app = new AppProcess(data))
            {
                app.Send("settings Feedback");
                app.Shows("omnitureToggleSwitch: ToggleSwitch Visible on=False");
            }
        }

        [Fact]
        public void TheDebugSettingsShowTheCountersAndStoreWhatIsTyped()
        {
            using (var app = new AppProcess())
            {
                app.Send("settings Debug");
                // A fresh data folder starts the launch counter at 0.
                app.Shows("appLaunchCountTextBox: TextBox Visible \"0\"");
                app.Send("type appLaunchCountTextBox 42");
                // The reset button stores the typed 42, which the reopened Debug page then shows.
                app.Send("tap resetAppLaunchCountButton");
                app.Send("settings Debug");
                app.Shows("appLaunchCountTextBox: TextBox Visible \"42\"");
            }
        }

        [Fact]
        public void OpenWithOnAColdStartGoesToTheEditorWithTheFile()
        {
            // The GUID in the file name keeps runs from sharing a file.
            string photo = Path.Combine(Path.GetTempPath(), "psexpress-open-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(photo, TestHost.Picture);
            // Passing the file as an argument acts as an Open With at a cold start.
            using (var app = new AppProcess(file: photo))
            {
                app.Shows("page: EditPage");
                app.Send("tap backButton");
                app.Shows("page: MainPage");
                // The second check, one second later, shows that the start page is not replaced by
                // the editor again after going back.
                Thread.Sleep(1000);
                app.Shows("page: MainPage");
            }
        }
    
        [Fact]
        public void ASharePendingAtSuspensionIsTakenUpAgainAtTheNextStart()
        {
            string data;
            using (var app = new AppProcess())
            {
                data = app.DataFolder;
                // Signing in leaves the user's session in the data folder, and the second start
                // uses it for the upload.
                SignIn(app);
            }

            // What a suspension left: a queued share to the Oz service and the share's images.
            JsonElement catalog = JsonSerializer.Deserialize<JsonElement>(new HttpClient().GetStringAsync(TestHost.AppServices + "/oz-state").Result)[0];
            // The fourth album of the first catalog. Its current asset count is the baseline that
            // the upload must raise by one.
            JsonElement album = catalog.GetProperty("albums")[3];
            int assetsBefore = album.GetProperty("assets").GetArrayLength();
            // The trailing underscore joins the ID to each image type in the file names, as in
            // shareId + "Original.jpg".
            string shareId = Guid.NewGuid().ToString("N") + "_";
            string images = Directory.CreateDirectory(Path.Combine(data, "LocalState", "Share", "Images")).FullName;
            // There is one file for each original and edited rendition, and every one of them
            // holds the test picture.
            foreach (string type in new[] { "Original", "144h_Original", "1440_Original", "thumbnail2x_Original", "144h_Edited", "1440_Edited", "thumbnail2x_Edited" })
                File.WriteAllBytes(Path.Combine(images, shareId + type + ".jpg"), TestHost.Picture);
            // The dictionary holds the share, catalog, album and user IDs the upload addresses,
            // together with image and crop sizes of 1.
            var task = new TaskObject { mTaskId = shareId, mShareDestination = "SOURCE_OZ", mDictionary = new Dictionary<string, string>
            {
                { "SHARE_ID", shareId }, { "CATALOG_ID", catalog.GetProperty("id").GetString() }, { "ALBUM_ID", album.GetProperty("id").GetString() },
                { "USER_ID", "psx-user" }, { "CAPTURE_TIME", "2026-12-01T10:00:00" }, { "IMAGE_WIDTH", "1" }, { "IMAGE_HEIGHT", "1" },
                { "CHANGED_TIME", "2026-12-13T10:00:00" }, { "CROP_WIDTH", "1" }, { "CROP_HEIGHT", "1" }, { "ORIENTATION", "1" }, { "XMP_LOOK", "" }, { "XMP_BASE", "" },
            } };
            // IncludeFields makes the serializer write public fields as well as properties.
            // Without it, any TaskObject member that is a field would be left out of the queue
            // file.
            File.WriteAllText(Path.Combine(data, "LocalState", "PendingTasks_PSXShare.json"), JsonSerializer.Serialize(new List<TaskObject> { task }, new JsonSerializerOptions { IncludeFields = true }));

            using (var app = new AppProcess(data))
            {
                // The album gaining one asset with no input sent shows the queued share was taken
                // up at start.
                Assert.True(TestHost.Eventually(() => JsonSerializer.Deserialize<JsonElement>(new HttpClient().GetStringAsync(TestHost.AppServices + "/oz-state").Result)[0]
                    .GetProperty("albums")[3].GetProperty("assets").GetArrayLength() == assetsBefore + 1));
                // The share's original image being deleted shows that the app has finished the
                // task.
                Assert.True(TestHost.Eventually(() => !File.Exists(Path.Combine(images, shareId + "Original.jpg"))));
                app.Send("suspend");
                // After a suspend the queue file is rewritten as an empty JSON array, so the
                // finished task is not kept.
                Assert.True(TestHost.Eventually(() => File.ReadAllText(Path.Combine(data, "LocalState", "PendingTasks_PSXShare.json")) == "[]"));
            }
        }
    }
}
