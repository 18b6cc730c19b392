/*
 * End-to-end tests of browsing the Oz service's albums and assets. Each test signs in from the
 * start page, opens the albums page and reads the grid contents from the lines the app prints for
 * "show". Items counts the entries on one grid's line, Albums reads album names in display order,
 * and Thumbnails counts thumbnail URIs whose file exists in the app's TempState folder. A grid
 * first loads a page of 90 entries, so tests wait for that page and then send scroll to load the
 * rest. Other tests cover an ended session, the share dialog's album list and signing out.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PSExpress.Tests
{
    public class BrowsingTests
    {
        /// <summary>
        /// Returns 0 rather than failing when the line is missing, so a predicate given to Shows
        /// simply retries on its next poll. Each entry starts with its kind and "(", so a line with
        /// 96 "RevelAlbum(" gives 96.
        /// </summary>
        private static int Items(string shown, string grid, string kind)
        {
            // A showing read while it is still printed may not hold the grid's line yet.
            string line = shown.Split('\n').FirstOrDefault(l => l.Contains(grid + ": GridView"));
            return line == null ? 0 : Regex.Matches(line, kind + "\\(").Count;
        }

        /// <summary>Signed in, on the albums page of the seeded catalog (95 albums and its default one).</summary>
        private static AppProcess AlbumsPage()
        {
            // Tapping the tile while signed out opens the sign-in web view, and the notify
            // completes the sign-in.
            var app = new AppProcess();
            app.Send("tap SkipButton");
            app.Send("tap revelTile");
            app.Shows("LoginOptions_WebView: WebView Visible");
            app.Send("notify LoginOptions_WebView AdobeID");
            app.Shows("OZDialog: OZDialog Collapsed");
            // The tile is tapped again on every poll until the albums page is shown.
            app.Shows(shown => { app.Send("tap revelTile"); return shown.Contains("page: RevelAlbumsPage"); }, "the albums page");
            return app;
        }

        /// <summary>The thumbnails shown from a file of the app's temporary folder.</summary>
        private static int Thumbnails(AppProcess app, string shown)
        {
            return Regex.Matches(shown, "ozImage=ms-appdata:///temp/([0-9a-f]+_2xThumbnail.jpg)\\?Cache=\\d+,")
                .Count(m => File.Exists(Path.Combine(app.DataFolder, "TempState", m.Groups[1].Value)));
        }

        private static string[] Albums(string shown)
        {
            // First throws when the grid line is missing, so callers only pass showings that Items
            // has already checked.
            string line = shown.Split('\n').First(l => l.Contains("revelAlbumsGridView: GridView"));
            // Each name is read up to the next comma, and the result keeps the grid's order.
            return Regex.Matches(line, "AlbumName=([^,]*),").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void AlbumsAreListedWithCountsAndThumbnailsAndPagedFurtherInTheSameOrderOnEachVisit()
        {
            using (AppProcess app = AlbumsPage())
            {
                // At least 90 entries means the first page has loaded.
                string shown = app.Shows(s => s.Contains("page: RevelAlbumsPage") && Items(s, "revelAlbumsGridView", "RevelAlbum") >= 90, "the first page of albums");
                Assert.Matches("RevelAlbum\\(AlbumName=PSX's Library, [^)]*AlbumCount=", shown);
                // Album 000 holds 95 assets, and its background is a thumbnail file in the
                // temporary folder.
                app.Shows(s => Regex.IsMatch(s, "AlbumName=Album 000, [^)]*AlbumCount=95, [^)]*BackgroundImage=ms-appdata:///temp/[0-9a-f]+_2xThumbnail.jpg\\?Cache="), "Album 000 with its count and thumbnail");
                app.Send("tap backButton");
                app.Shows("page: MainPage");
                app.Send("tap revelTile");
                // The second visit must list the same first-page names, in the same order, as the
                // first visit.
                Assert.Equal(Albums(shown), Albums(app.Shows(s => s.Contains("page: RevelAlbumsPage") && Items(s, "revelAlbumsGridView", "RevelAlbum") >= 90, "the first page again")));
                app.Send("scroll revelAlbumsGridView");
                string[] all = Albums(app.Shows(s => Items(s, "revelAlbumsGridView", "RevelAlbum") > 90, "the next page"));
                // After the scroll the list holds 96 names: the library album, then Album 000
                // through Album 094, with "D3" giving the three-digit padding.
                Assert.Equal(new[] { "PSX's Library" }.Concat(Enumerable.Range(0, 95).Select(n => "Album " + n.ToString("D3"))), all);
            }
        }

        [Fact]
        public void AlbumsAskedForAfterTheServiceEndedTheSessionAskOnceToSignInAgain()
        {
            using (AppProcess app = AlbumsPage())
            {
                app.Shows(s => Items(s, "revelAlbumsGridView", "RevelAlbum") >= 90, "the first page of albums");
                app.Send("tap backButton");
                app.Shows("page: MainPage");
                // The service forgets every session, as it does when it restarts.
                var client = new HttpClient();
                // Logging out every access token the identity service holds ends all sessions at
                // once, this app's session included.
                foreach (JsonElement token in JsonSerializer.Deserialize<JsonElement>(client.GetStringAsync(TestHost.AppServices + "/ims-state").Result).GetProperty("access_tokens").EnumerateArray())
                    client.GetAsync(TestHost.AppServices + "/ims/Logout/v1?access_token=" + token.GetString()).Result.EnsureSuccessStatusCode();
                app.Send("tap revelTile");
                // The albums kept from the first visit show without the service; the next page asks it.
                app.Shows(s => s.Contains("page: RevelAlbumsPage") && Items(s, "revelAlbumsGridView", "RevelAlbum") >= 90, "the kept albums");
                // Only the next page needs the service, so the scroll is what meets the ended
                // session.
                app.Send("scroll revelAlbumsGridView");
                app.Expect("Please sign in again.");
                // The sleep lets any repeated prompt appear. The checks then require exactly one
                // prompt, no toast that names the access token and no unhandled error.
                Thread.Sleep(2000);
                Assert.Single(Regex.Matches(app.Output, "Please sign in again"));
                Assert.DoesNotContain("toast: access_token", app.Output);
                Assert.DoesNotContain("unhandled:", app.Output);
            }
        }

        [Fact]
        public void TheShareDialogOffersEveryAlbumEachTimeItOpens()
        {
            // The photo only serves to reach the editor, where the share button is.
            string photo = Path.Combine(Path.GetTempPath(), "psexpress-share-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(photo, TestHost.Picture);
            using (var app = new AppProcess())
            {
                app.Send("tap picturesTile");
                // The path is sent as the answer to the file picker that the tile opens.
                app.Send(photo);
                app.Shows("ImageText: TextBlock Visible \"" + Path.GetFileName(photo));
                // The dialog is opened twice, because the list must be complete every time it
                // opens and not only the first time.
                for (int open = 0; open < 2; open++)
                {
                    app.Send("tap ShareToOzButton");
                    string albums = app.Shows(s => s.Contains("OZDialog: OZDialog Visible") && s.Contains("OzAlbumComboBox: ComboBox Visible items=["), "the dialog's albums")
                        .Split('\n').First(l => l.Contains("OzAlbumComboBox:"));
                    // Entries are joined by " | ". 96 distinct parts means the library album plus
                    // the 95 numbered albums, with none repeated by a second load.
                    Assert.Equal(96, albums.Split(new[] { " | " }, StringSplitOptions.None).Distinct().Count());
                    app.Send("tap CancelButton");
                    app.Shows("OZDialog: OZDialog Collapsed");
                }
            }
        }

        [Fact]
        public void AnAlbumsAssetsAreListedWithThumbnailsAndPagedFurther()
        {
            using (AppProcess app = AlbumsPage())
            {
                // Waiting for Album 000's count makes sure the grid is filled before an item is
                // picked.
                app.Shows(s => Regex.IsMatch(s, "AlbumName=Album 000, [^)]*AlbumCount=95"), "Album 000 with its count");
                // Item 1 is Album 000, because item 0 is the library album.
                app.Send("item revelAlbumsGridView 1");
                // One page is 90 assets, and the title confirms that the right album opened.
                app.Shows(s => s.Contains("page: RevelAssetsPage") && s.Contains("pageTitle: TextBlock Visible \"Album 000\"") && Items(s, "revelAssetsGridView", "RevelAsset") == 90, "the first page of assets");
                app.Shows(s => Thumbnails(app, s) == 90, "their thumbnails");
                app.Send("scroll revelAssetsGridView");
                // 95 after the scroll equals Album 000's count.
                app.Shows(s => Items(s, "revelAssetsGridView", "RevelAsset") == 95, "all assets");
                app.Send("tap backButton");
                app.Shows("page: RevelAlbumsPage");
                // Kept from the first visit, the thumbnails show from the temporary folder.
                app.Send("item revelAlbumsGridView 1");
                // On the second visit the thumbnail files already exist. ">= 90" accepts a showing
                // taken before or after the later page loads.
                app.Shows(s => s.Contains("page: RevelAssetsPage") && Thumbnails(app, s) >= 90, "the kept thumbnails");
                app.Send("tap backButton");
                app.Shows("page: RevelAlbumsPage");
                app.Send("tap backButton");
                app.Shows("page: MainPage");
            }
        }

        [Fact]
        public void AnAssetOpensInTheEditorFromItsDownloadedMaster()
        {
            using (AppProcess app = AlbumsPage())
            {
                // Album 001 holds a single asset and sits at grid index 2.
                app.Shows(s => Regex.IsMatch(s, "AlbumName=Album 001, [^)]*AlbumCount=1"), "Album 001 with its count");
                app.Send("item revelAlbumsGridView 2");
                app.Shows(s => Items(s, "revelAssetsGridView", "RevelAsset") == 1, "the album's asset");
                app.Send("item revelAssetsGridView 0");
                app.Shows("page: EditPage");
                // Exactly one *_master.jpg file in TempState shows that the asset was downloaded
                // once to open it.
                Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(app.DataFolder, "TempState"), "*_master.jpg"));
            }
        }

        [Fact]
        public void SigningOutFromTheAlbumsOrAssetsPageGoesBackToTheStartPage()
        {
            using (AppProcess app = AlbumsPage())
            {
                app.Shows("signOutButton: Button Visible");
                app.Send("tap signOutButton");
                app.Shows("page: MainPage");
                // After the sign-out, tapping the tile asks for sign-in again instead of opening
                // the albums.
                app.Send("tap revelTile");
                app.Shows("LoginOptions_WebView: WebView Visible");
            }
            // The second case uses a fresh process and data folder, and signs out from an album's
            // assets page instead.
            using (AppProcess app = AlbumsPage())
            {
                app.Shows(s => Regex.IsMatch(s, "AlbumName=Album 001, [^)]*AlbumCount=1"), "Album 001 with its count");
                app.Send("item revelAlbumsGridView 2");
                app.Shows("page: RevelAssetsPage");
                app.Send("tap signOutButton");
                app.Shows("page: MainPage");
            }
        }
    }
}
