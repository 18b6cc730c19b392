/*
 * Checks the utility component's helpers: string settings, the password vault, resource strings,
 * network and device checks, file lookups, share image ids and paths, deletion and timed clean-up,
 * console-printed notifications, and the live tile queue. Paths from ShareHelper2 use backslashes
 * and are turned into slashes only when the host file system is touched. Work that finishes in the
 * background, such as deleting images or copying tiles, is awaited by polling with
 * TestHost.Eventually. Settings, vault and data folder persist for the whole run, so most tests
 * work on fresh ids from GetUniqueShareId.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PSExpressUtilityComponent;
using Windows.Storage;
using Xunit;

namespace PSExpress.Tests
{
    public class UtilityComponentTests
    {
        /// <summary>
        /// Creates the share folder but returns the path still in backslash form, because the tests
        /// pass it back to ShareHelper2 and LiveTileUpdater in that form.
        /// </summary>
        private static string SharePath(string shareId, string type)
        {
            string path = ShareHelper2.getPathForImage(shareId, type);
            Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', '/')));
            return path;
        }

        /// <summary>
        /// Write and Exists convert separators on each call, so callers can keep ShareHelper2's
        /// form.
        /// </summary>
        private static void Write(string windowsPath, string text) { File.WriteAllText(windowsPath.Replace('\\', '/'), text); }
        private static bool Exists(string windowsPath) { return File.Exists(windowsPath.Replace('\\', '/')); }

        [Fact]
        public void SettingsAreSetReadWithDefaultAndRemoved()
        {
            // A missing key yields the given default. After removal, the one-argument form yields
            // null.
            Assert.Equal("fallback", ApplicationSettings.GetApplicationSettingsStringForKey("FB_APP_ID", "fallback"));
            ApplicationSettings.SetApplicationSettingsStringForKey("FB_APP_ID", "psx-app");
            Assert.Equal("psx-app", ApplicationSettings.GetApplicationSettingsStringForKey("FB_APP_ID", "fallback"));
            ApplicationSettings.RemoveApplicationSettingsStringUsingKey("FB_APP_ID");
            Assert.Null(ApplicationSettings.GetApplicationSettingsStringForKey("FB_APP_ID"));

            // A stored value that is not a string reads as null, not as the default.
            ApplicationData.Current.LocalSettings.Values["COUNT"] = 3;
            Assert.Null(ApplicationSettings.GetApplicationSettingsStringForKey("COUNT", "fallback"));
        }

        [Fact]
        public void TheSettingsFileHoldsWholeSettingsWhileTheyAreWritten()
        {
            // What a next start reads when the process ends in the middle of a write.
            string file = Path.Combine(Environment.GetEnvironmentVariable("PSEXPRESS_DATA"), "settings.json");
            // There are 300 writes, each of more than 100,000 characters. Meanwhile the loop
            // parses the file whenever it exists, and any parse exception fails the test. This
            // shows that readers never see a half-written file.
            Task writer = Task.Run(() => { for (int i = 0; i < 300; i++) ApplicationSettings.SetApplicationSettingsStringForKey("LARGE", new string('x', 100000 + i)); });
            while (!writer.IsCompleted)
                if (File.Exists(file)) System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file));
            writer.Wait();
            // Removes the large value so later settings writes stay small.
            ApplicationSettings.RemoveApplicationSettingsStringUsingKey("LARGE");
        }

        [Fact]
        public void SecurePasswordsAreStoredFoundAndDeleted()
        {
            ApplicationUtils.StoreSecurePassword("OzService", "alice", "token-a");
            // Two users under one service are kept apart, and deleting one leaves the other
            // readable.
            ApplicationUtils.StoreSecurePassword("OzService", "bob", "token-b");
            Assert.Equal("token-b", ApplicationUtils.GetSecurePasswordForUserName("OzService", "bob"));

            ApplicationUtils.DeleteSecurePassword("OzService", "bob");
            Assert.Null(ApplicationUtils.GetSecurePasswordForUserName("OzService", "bob"));
            Assert.Equal("token-a", ApplicationUtils.GetSecurePasswordForUserName("OzService", "alice"));
            ApplicationUtils.DeleteSecurePassword("OzService", "alice");
            Assert.Null(ApplicationUtils.GetSecurePasswordForUserName("OzService", "alice"));
        }

        [Fact]
        public void OneArgumentFormsTakeAnyUserOfTheService()
        {
            // The one-argument forms read or delete without naming the user.
            Assert.Null(ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp"));
            ApplicationUtils.StoreSecurePassword("FacebookInApp", "FacebookInApp", "fb-token");
            Assert.Equal("fb-token", ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp"));
            ApplicationUtils.DeleteSecurePassword("FacebookInApp");
            Assert.Null(ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp"));
        }

        [Fact]
        public void LocalizedStringsComeFromTheAppResources()
        {
            foreach (string key in new[] { "SHAREING_OPTIONS_LABEL_COPY", "NOT_SIGNED_IN_LABEL", "LOGGED_IN_AS", "GENERIC.NETERR", "CLIENT.RETURN_ERR_TEXT" })
                Assert.False(string.IsNullOrEmpty(ApplicationUtils.GetStringFromResourcesForKey(key)), key);
            Assert.Equal("Not signed in", ApplicationUtils.GetStringFromResourcesForKey("NOT_SIGNED_IN_LABEL"));
            // An unknown key gives an empty string rather than null.
            Assert.Equal("", ApplicationUtils.GetStringFromResourcesForKey("NO_SUCH_KEY"));
        }

        [Fact]
        public void NetworkCheckReportsTheMachineAndShowsNoNoticeWhenUp()
        {
            // The expected state is worked out independently: some interface is up and has a
            // gateway.
            bool up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Any(i =>
                i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && i.GetIPProperties().GatewayAddresses.Count > 0);
            bool connected = false;
            string printed = TestHost.Printed(() => connected = ApplicationUtils.IsNetworkConnected(true));
            Assert.Equal(up, connected);
            // A notice is seen as console output containing "dialog:". It should appear only when
            // the machine is offline.
            Assert.Equal(up, !printed.Contains("dialog:"));
            Assert.True(ApplicationUtils.EnsureUnsnapped());
            Assert.False(string.IsNullOrEmpty(ApplicationDeviceUtils.GetDeviceName()));
        }

        [Fact]
        public async Task FilesAreFoundInAFolderAndByRealPath()
        {
            StorageFolder local = ApplicationData.Current.LocalFolder;
            File.WriteAllText(Path.Combine(local.Path, "lookup.txt"), "x");
            Assert.Equal("lookup.txt", (await ApplicationFileUtils.getStorageFileInStorageFolder(local, "lookup.txt")).Name);
            // A missing file gives null instead of throwing.
            Assert.Null(await ApplicationFileUtils.getStorageFileInStorageFolder(local, "missing.txt"));

            string path = SharePath("lookup_", "Original");
            Write(path, "x");
            // getStorageFileForPath accepts the backslash form returned by getPathForImage.
            Assert.NotNull(await ApplicationFileUtils.getStorageFileForPath(path));
            Assert.Null(await ApplicationFileUtils.getStorageFileForPath(path + ".missing"));
        }

        [Fact]
        public async Task ShareImagesHaveUniqueIdsPathsPerTypeAndHashes()
        {
            string first = ShareHelper2.GetUniqueShareId(), second = ShareHelper2.GetUniqueShareId();
            Assert.NotEqual(first, second);
            // Because the id ends in "_", the type is appended directly, for example id +
            // "2048_Edited.jpg".
            Assert.EndsWith("_", first);
            Assert.EndsWith(@"\Share\Images\" + first + "2048_Edited.jpg", ShareHelper2.getPathForImage(first, "2048_Edited"));
            Assert.EndsWith(first + "thumbnail2x_Original.jpg", ShareHelper2.getPathForImage(first, "thumbnail2x_Original"));
            // An unknown type yields only the Share\Images folder path.
            Assert.EndsWith(@"\Share\Images\", ShareHelper2.getPathForImage(first, "unknown"));
            Assert.StartsWith(first, (await ShareHelper2.getImagePathForUniqueId(first)).Replace('\\', '/').Split('/').Last());

            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ShareHelper2.calculateSHA(Encoding.ASCII.GetBytes("abc")));

            // The older share ids count up past those whose padded image is already there.
            string taken = ShareHelper.GetUniqueShareId();
            File.WriteAllText(ShareHelper.getPathForImage(taken, "300"), "x");
            // If taken is "007" and its "300" image exists, the next id is "008". The id is padded
            // to three digits by D3.
            try { Assert.Equal((int.Parse(taken) + 1).ToString("D3"), ShareHelper.GetUniqueShareId()); }
            finally { File.Delete(ShareHelper.getPathForImage(taken, "300")); }
        }

        [Fact]
        public void DeletingAShareRemovesEachOfItsImages()
        {
            string share = ShareHelper2.GetUniqueShareId(), other = ShareHelper2.GetUniqueShareId();
            // Nine image types belong to one share, and all must go.
            string[] types = { "Original", "144h_Original", "1440_Original", "thumbnail2x_Original", "thumbnail2x_Edited", "144h_Edited", "2048_Edited", "Edited", "Full_Edited" };
            foreach (string type in types) Write(SharePath(share, type), type);
            Write(SharePath(other, "Original"), "other");

            ShareHelper2.deleteImages(share);
            // Deletion finishes in the background, hence the polling. The other share's image must
            // survive.
            Assert.True(TestHost.Eventually(() => types.All(t => !Exists(ShareHelper2.getPathForImage(share, t)))));
            Assert.True(Exists(ShareHelper2.getPathForImage(other, "Original")));
        }

        [Fact]
        public void TimedCleanUpRemovesOnlyOldShareImages()
        {
            string share = ShareHelper2.GetUniqueShareId();
            string oldEdited = SharePath(share, "2048_Edited"), oldOriginal = SharePath(share, "Original");
            string weekOldOriginal = SharePath(share, "144h_Original"), newEdited = SharePath(share, "Full_Edited");
            foreach (string path in new[] { oldEdited, oldOriginal, weekOldOriginal, newEdited }) Write(path, "x");
            // The edited image is already removed at 8 days. For originals, the age limit lies
            // between 8 and 31 days, since the 8-day original stays and the 31-day one goes.
            File.SetCreationTime(oldEdited.Replace('\\', '/'), DateTime.Now.AddDays(-8));
            File.SetCreationTime(oldOriginal.Replace('\\', '/'), DateTime.Now.AddDays(-31));
            File.SetCreationTime(weekOldOriginal.Replace('\\', '/'), DateTime.Now.AddDays(-8));

            ShareHelper2.deleteShareCharmImages();
            // A file with a current creation time is kept whatever its type.
            Assert.True(TestHost.Eventually(() => !Exists(oldEdited) && !Exists(oldOriginal)));
            Assert.True(Exists(weekOldOriginal));
            Assert.True(Exists(newEdited));
        }

        [Fact]
        public void DebugNotificationsAndToastsShowTheirText()
        {
            // Notifications print "toast: " followed by their parts joined with " | ".
            Assert.Contains("toast: OnLaunched", TestHost.Printed(() => DebugHelper.SendDebugNotification("OnLaunched")));
            Assert.Contains("toast: Adobe Revel | Service is temporarily unavailable",
                TestHost.Printed(() => ApplicationNotifications.ShowSingleStringTextNotificationWithHeader("Adobe Revel", "Service is temporarily unavailable")));
            Assert.Contains("toast: A | B | C", TestHost.Printed(() => ApplicationNotifications.ShowDoubleStringTextNotificationWithHeader("A", "B", "C", "ms-appx:///Assets/Logo.png")));
            // Only checks that logging does not throw.
            DebugHelper.LogAMessage("only for the debug log");
        }

        [Fact]
        public void LiveTileImagesAreCopiedWhereTheTileReadsThemAndTheOldestDropsOut()
        {
            string tiles = Path.Combine(ApplicationData.Current.LocalFolder.Path, "LiveTiles");
            string share = ShareHelper2.GetUniqueShareId();
            // Each image is copied into LocalFolder/LiveTiles and recorded in the LiveTilesPath
            // container as an ms-appdata URI.
            for (int i = 1; i <= 6; i++)
            {
                string image = SharePath(share + i, "Edited");
                Write(image, "tile" + i);
                LiveTileUpdater.UpdateLiveTiles(image);
                string copied = Path.Combine(tiles, share + i + "Edited.jpg");
                Assert.True(TestHost.Eventually(() => File.Exists(copied) && ApplicationData.Current.LocalSettings.Containers["LiveTilesPath"].Values.Values.Contains("ms-appdata:///local/LiveTiles/" + share + i + "Edited.jpg")));
            }
            // After the sixth image, the first is dropped from the folder and slot "1" moves to
            // the second image.
            Assert.False(File.Exists(Path.Combine(tiles, share + 1 + "Edited.jpg")));
            Assert.Equal("ms-appdata:///local/LiveTiles/" + share + 2 + "Edited.jpg", ApplicationData.Current.LocalSettings.Containers["LiveTilesPath"].Values["1"]);

            // An oldest image already gone from the folder still drops out of the queue.
            File.Delete(Path.Combine(tiles, share + 2 + "Edited.jpg"));
            string next = SharePath(share + 7, "Edited");
            Write(next, "tile7");
            LiveTileUpdater.UpdateLiveTiles(next);
            // Adding the seventh image moves slot "1" on to the third.
            Assert.True(TestHost.Eventually(() => "ms-appdata:///local/LiveTiles/" + share + 3 + "Edited.jpg" == (string)ApplicationData.Current.LocalSettings.Containers["LiveTilesPath"].Values["1"]));
        }
    }
}
