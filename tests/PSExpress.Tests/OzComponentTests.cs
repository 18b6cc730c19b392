/*
 * Exercises OzConnection.GetInstance against the local test services: sign-in, sign-up, logout,
 * token refresh, catalogs, albums, asset paging, downloads and uploads. Each operation reports
 * through an event. The helpers therefore attach a handler that completes a TaskCompletionSource,
 * start the call, wait up to twenty seconds for the result, and detach the handler. Handlers
 * filter by ID, page or file path wherever other calls could raise the same event. Effects are
 * checked by reading the service state back over HTTP from /oz-state and /ims-state. A sign-in can
 * outlast a test, so SignIn reuses an open session, and tests that need a fresh login sign out
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using OzComponent;
using PSExpressUtilityComponent;
using Windows.Data.Json;
using Windows.Storage;
using Windows.Storage.Streams;
using Xunit;

namespace PSExpress.Tests
{
    public class OzComponentTests
    {
        private static OzConnection Oz { get { return OzConnection.GetInstance(); } }

        public OzComponentTests()
        {
            Assert.NotNull(TestHost.Services);
            // Resources are acquired before every test, and the acquisition must report true.
            Assert.True(Oz.AcquireResources().AsTask().Result);
        }

        private static T Wait<T>(TaskCompletionSource<T> raised)
        {
            // Fails with a message after twenty seconds instead of blocking forever when the event
            // never comes.
            Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(20)), "the event was not raised");
            return raised.Task.Result;
        }

        private static string SignIn()
        {
            // An open session is reused. The stored full name is returned and LoggedIn is not
            // awaited.
            if (Oz.IsLoggedIn())
                return Oz.CurrentAccountInfo.FullName;
            var signedIn = new TaskCompletionSource<string>();
            // TrySetResult ignores later raises of the event, so a second LoggedIn cannot throw on
            // the completed source.
            LoggedInHandler handler = name => signedIn.TrySetResult(name);
            Oz.LoggedInHandlerEvent += handler;
            Oz.Login("AdobeID");
            string fullName = Wait(signedIn);
            // The handler is detached so that later logins, in this test or others, do not reach a
            // finished source.
            Oz.LoggedInHandlerEvent -= handler;
            return fullName;
        }

        private static void SignOut()
        {
            if (Oz.IsLoggedIn())
                Oz.Logout();
        }

        /// <summary>The catalogs the stand-in holds, the seeded one first.</summary>
        private static JsonElement OzState()
        {
            // The service is asked again on every call, so the result reflects every change made
            // so far.
            return JsonSerializer.Deserialize<JsonElement>(new HttpClient().GetStringAsync(TestHost.Services + "/oz-state").Result);
        }

        private static string ImsLocale()
        {
            return JsonSerializer.Deserialize<JsonElement>(new HttpClient().GetStringAsync(TestHost.Services + "/ims-state").Result).GetProperty("locale").GetString();
        }

        private static string SeededCatalog()
        {
            return OzState()[0].GetProperty("id").GetString();
        }

        private static IDictionary<string, OzCatalog> CatalogList()
        {
            var listed = new TaskCompletionSource<IDictionary<string, OzCatalog>>();
            LoadCatalogListHandler handler = catalogs => listed.TrySetResult(catalogs);
            Oz.LoadCatalogListHandlerEvent += handler;
            Oz.GetCatalogList();
            IDictionary<string, OzCatalog> result = Wait(listed);
            Oz.LoadCatalogListHandlerEvent -= handler;
            return result;
        }

        private static IDictionary<string, OzAlbum> AlbumPage(string catalogId, int pageNo)
        {
            var loaded = new TaskCompletionSource<IDictionary<string, OzAlbum>>();
            // Only the requested page completes the source, because loads of other pages raise the
            // same event.
            LoadAlbumListHandler handler = (albums, page) => { if (page == pageNo) loaded.TrySetResult(albums); };
            Oz.LoadAlbumListHandlerEvent += handler;
            Oz.LoadAlbumsInCatalog(catalogId, pageNo);
            IDictionary<string, OzAlbum> result = Wait(loaded);
            Oz.LoadAlbumListHandlerEvent -= handler;
            return result;
        }

        private static int AssetCount(OzAlbum album, string catalogId, bool wholeCatalog)
        {
            var counted = new TaskCompletionSource<int>();
            // Counts for other albums raise the same event and are ignored.
            LoadAssetCountInAlbumHandler handler = (catalog, albumId, count) => { if (albumId == album.AlbumId) counted.TrySetResult(count); };
            Oz.LoadAssetCountInAlbumHandlerEvent += handler;
            // The catalog-wide count is used for the catalog's default album. The album count is
            // used for an ordinary album.
            if (wholeCatalog) Oz.LoadCatalogAssetCountInformation(album, catalogId);
            else Oz.LoadAlbumCountInformation(album, catalogId);
            int result = Wait(counted);
            Oz.LoadAssetCountInAlbumHandlerEvent -= handler;
            return result;
        }

        /// <summary>Signed in, with the catalog listed and its album count known, as the albums page has it.</summary>
        private static string BrowsableCatalog()
        {
            SignIn();
            string catalogId = SeededCatalog();
            // The seeded catalog must appear in the loaded list before its album count is asked
            // for.
            Assert.Contains(catalogId, CatalogList().Keys);
            var counted = new TaskCompletionSource<int>();
            LoadAlbumCountInCatalogHandler handler = (catalog, count) => { if (catalog == catalogId) counted.TrySetResult(count); };
            Oz.LoadAlbumCountHandlerEvent += handler;
            Oz.LoadAlbumsCountInCatalog(catalogId);
            // 96 is 90 albums on page 0, the default album included, plus 6 on page 1, as the
            // paging test expects.
            Assert.Equal(96, Wait(counted));
            Oz.LoadAlbumCountHandlerEvent -= handler;
            return catalogId;
        }

        [Fact]
        public void SignInWithTheChosenScopeGivesTheUserAndKeepsItsTokens()
        {
            // Signing out first makes the full login run instead of reusing a session.
            SignOut();
            Assert.False(Oz.IsLoggedIn());
            Assert.Equal("PSX User", SignIn());
            Assert.True(Oz.IsLoggedIn());
            // The login stores its chosen scope under SSO_OPTION and keeps a secured entry under
            // PSX_OZ.
            Assert.Equal("AdobeID", ApplicationSettings.GetApplicationSettingsStringForKey("SSO_OPTION"));
            Assert.NotNull(ApplicationUtils.GetSecurePasswordForUserName("PSX_OZ"));

            var userInfo = new TaskCompletionSource<string>();
            LoadLoggedInUserInfoHandler handler = name => userInfo.TrySetResult(name);
            Oz.LoadLoggedInUserInfoHandlerEvent += handler;
            Oz.LoadLoggedInUserInfo(null);
            Assert.Equal("PSX User", Wait(userInfo));
            Oz.LoadLoggedInUserInfoHandlerEvent -= handler;
            // The email is read from the account info after the user info has been loaded.
            Assert.Equal("user@psexpress.example", Oz.CurrentAccountInfo.Email);
        }

        [Fact]
        public void AJapaneseCultureGetsTheJapaneseSignInPage()
        {
            SignOut();
            // The login runs under the ja-JP culture. The service must record the locale as ja_JP,
            // with an underscore.
            TestHost.InCulture("ja-JP", () => SignIn());
            Assert.Equal("ja_JP", ImsLocale());
        }

        [Fact]
        public void SignUpCreatesAnAccountAndSignsIn()
        {
            SignOut();
            var signedIn = new TaskCompletionSource<string>();
            LoggedInHandler handler = name => signedIn.TrySetResult(name);
            Oz.LoggedInHandlerEvent += handler;
            // Sign-up runs under ja-JP too, and afterwards SSO_OPTION holds CreateAccount instead
            // of a scope.
            TestHost.InCulture("ja-JP", () => Oz.SignUp());
            Assert.Equal("PSX User", Wait(signedIn));
            Oz.LoggedInHandlerEvent -= handler;
            Assert.Equal("ja_JP", ImsLocale());
            Assert.Equal("CreateAccount", ApplicationSettings.GetApplicationSettingsStringForKey("SSO_OPTION"));
        }

        [Fact]
        public void LogoutTellsItsListenersAndForgetsTheAccount()
        {
            SignIn();
            var loggedOut = new TaskCompletionSource<string>();
            var logOut = new TaskCompletionSource<bool>();
            LoggedOutHandler loggedOutHandler = userId => loggedOut.TrySetResult(userId);
            LogOutHandler logOutHandler = () => logOut.TrySetResult(true);
            Oz.LoggedOutHandlerEvent += loggedOutHandler;
            Oz.LogOutHandlerEvent += logOutHandler;
            Oz.Logout();
            // Logout raises both events: LoggedOut with the user ID psx-user, and LogOut with no
            // arguments.
            Assert.Equal("psx-user", Wait(loggedOut));
            Assert.True(Wait(logOut));
            Oz.LoggedOutHandlerEvent -= loggedOutHandler;
            Oz.LogOutHandlerEvent -= logOutHandler;

            Assert.False(Oz.IsLoggedIn());
            // The account info and the secured PSX_OZ entry are both gone after logout.
            Assert.Null(Oz.CurrentAccountInfo);
            Assert.Null(ApplicationUtils.GetSecurePasswordForUserName("PSX_OZ"));
            // A refresh asked for while logged out, with no call waiting for it, is ignored.
            Oz.RefreshAccessToken(null);
        }

        [Fact]
        public void TokensAreValidatedAndAnExpiredOneIsRefreshedAndTheCallReplayed()
        {
            SignIn();
            var validated = new TaskCompletionSource<bool>();
            ValidateAndRefreshCurrentAccessTokenHandler handler = valid => validated.TrySetResult(valid);
            Oz.ValidateAndRefreshCurrentAccessTokenHandlerEvent += handler;
            Oz.ValidateAndRefreshCurrentAccessToken();
            // A valid token is reported as true.
            Assert.True(Wait(validated));
            Oz.ValidateAndRefreshCurrentAccessTokenHandlerEvent -= handler;

            // The service marks the current access token expired, so the asset call below can only
            // succeed after a refresh and replay.
            new HttpClient().PostAsync(TestHost.Services + "/ims-state/expire", null).Result.EnsureSuccessStatusCode();
            JsonElement catalog = OzState()[0];
            string assetId = catalog.GetProperty("assets")[0].GetProperty("id").GetString();
            var informed = new TaskCompletionSource<JsonObject>();
            // The file path argument comes back in the event, so it tags the result of this call
            // apart from others.
            LoadAssetInfoHandler infoHandler = (id, links, payload, filePath) => { if (filePath == "replayed") informed.TrySetResult(links); };
            Oz.LoadAssetInfoHandlerEvent += infoHandler;
            Oz.LoadAssetInformation(catalog.GetProperty("id").GetString(), assetId, "replayed");
            // Non-null links show that the replayed call got its answer.
            Assert.NotNull(Wait(informed));
            Oz.LoadAssetInfoHandlerEvent -= infoHandler;
            Assert.True(Oz.IsLoggedIn());
        }

        [Fact]
        public void ACallWhoseTokenRefreshReachesNoServerFailsAndTheUserStaysSignedIn()
        {
            string catalogId = SeededCatalog();
            string assetId = OzState()[0].GetProperty("assets")[0].GetProperty("id").GetString();
            SignIn();
            new HttpClient().PostAsync(TestHost.Services + "/ims-state/expire", null).Result.EnsureSuccessStatusCode();
            object ims = ApplicationData.Current.LocalSettings.Values["IMS_SERVER_URL"];
            // Pointing the token service at an unreachable address, and applying it with
            // UpdateServerUrls, makes the refresh fail.
            ApplicationData.Current.LocalSettings.Values["IMS_SERVER_URL"] = "localhost:1";
            Oz.UpdateServerUrls();
            var informed = new TaskCompletionSource<JsonObject>();
            LoadAssetInfoHandler infoHandler = (id, links, payload, filePath) => { if (filePath == "unrefreshed") informed.TrySetResult(links); };
            Oz.LoadAssetInfoHandlerEvent += infoHandler;
            try
            {
                Oz.LoadAssetInformation(catalogId, assetId, "unrefreshed");
                // Even the failed call raises the event, with null links.
                Assert.Null(Wait(informed));
            }
            finally
            {
                Oz.LoadAssetInfoHandlerEvent -= infoHandler;
                // The saved URL is restored and applied even if the wait fails, so later tests
                // reach the service again.
                ApplicationData.Current.LocalSettings.Values["IMS_SERVER_URL"] = ims;
                Oz.UpdateServerUrls();
            }
            // A failed refresh does not sign the user out.
            Assert.True(Oz.IsLoggedIn());
        }

        private static void DumpDatabase()
        {
            Assert.True(Oz.DumpOzDatabase().AsTask().Result);
        }

        [Fact]
        public void ResourcesAreAcquiredAndReleasedAndTheDumpedDatabaseRefillsFromTheService()
        {
            SignIn();
            string catalogId = SeededCatalog();
            // Releasing and acquiring again must both succeed. After the dump, the catalog list
            // must refill from the service with the seeded catalog's name.
            Assert.True(Oz.ReleaseResources().AsTask().Result);
            Assert.True(Oz.AcquireResources().AsTask().Result);
            DumpDatabase();
            Assert.Equal("PSX's Library", CatalogList()[catalogId].CatalogName);
        }

        [Fact]
        public void CatalogsAreListedAndADefaultCatalogIsCreated()
        {
            SignIn();
            // Dumping first makes the list come from the service rather than from stored rows.
            DumpDatabase();
            IDictionary<string, OzCatalog> catalogs = CatalogList();
            OzCatalog seeded = catalogs[SeededCatalog()];
            Assert.Equal("PSX's Library", seeded.CatalogName);
            Assert.EndsWith("/albums", seeded.AlbumUrl);

            int before = OzState().GetArrayLength();
            var created = new TaskCompletionSource<bool>();
            CatalogCreatedHandler handler = () => created.TrySetResult(true);
            Oz.CatalogCreatedHandlerEvent += handler;
            Oz.CreateDefaultCatalog();
            // The default catalog is created on the service and appended at the end of its list,
            // with the same name as the seeded one.
            Assert.True(Wait(created));
            Oz.CatalogCreatedHandlerEvent -= handler;
            JsonElement state = OzState();
            Assert.Equal(before + 1, state.GetArrayLength());
            Assert.Equal("PSX's Library", state[before].GetProperty("name").GetString());

            // The new catalog is not stored yet: its album count reports a missing catalog.
            var counted = new TaskCompletionSource<string>();
            LoadAlbumCountInCatalogHandler countHandler = (catalog, count) => counted.TrySetResult(catalog + ":" + count);
            Oz.LoadAlbumCountHandlerEvent += countHandler;
            Oz.LoadAlbumsCountInCatalog(state[before].GetProperty("id").GetString());
            // The handler receives an empty catalog string and a count of 0, which join to ":0".
            Assert.Equal(":0", Wait(counted));
            Oz.LoadAlbumCountHandlerEvent -= countHandler;
        }

        [Fact]
        public void AlbumsArePagedWithTheCatalogsDefaultAlbumFirst()
        {
            string catalogId = BrowsableCatalog();
            IDictionary<string, OzAlbum> first = AlbumPage(catalogId, 0);
            IDictionary<string, OzAlbum> second = AlbumPage(catalogId, 1);
            // Page 0 holds 90 entries: the default album, keyed by the catalog ID plus "default",
            // then Album 000 to Album 088. Page 1 holds Album 089 to Album 094, and page 2 is
            // empty.
            Assert.Equal(90, first.Count);
            Assert.Equal(catalogId + "default", first.Keys.First());
            Assert.Equal("Album 000", first.Values.ElementAt(1).AlbumName);
            Assert.Equal(new[] { "Album 089", "Album 090", "Album 091", "Album 092", "Album 093", "Album 094" }, second.Values.Select(a => a.AlbumName));
            Assert.Empty(AlbumPage(catalogId, 2));
        }

        [Fact]
        public void AnAlbumsThumbnailAndAssetCountsAreLoaded()
        {
            string catalogId = BrowsableCatalog();
            IDictionary<string, OzAlbum> albums = AlbumPage(catalogId, 0);
            OzAlbum album = albums.Values.First(a => a.AlbumName == "Album 000");

            var informed = new TaskCompletionSource<OzAlbum>();
            LoadAlbumInfoHandler handler = info => { if (info.AlbumId == album.AlbumId) informed.TrySetResult(info); };
            Oz.LoadAlbumInfoHandlerEvent += handler;
            Oz.LoadAlbumInformation(album, catalogId);
            OzAlbum withThumbnail = Wait(informed);
            Oz.LoadAlbumInfoHandlerEvent -= handler;
            // The loaded information adds a thumbnail asset whose path points at a rendition.
            Assert.NotNull(withThumbnail.ThumbAssetId);
            Assert.Contains("/renditions/", withThumbnail.ThumbAssetOzPath);

            Assert.Equal(95, AssetCount(album, catalogId, false));
            // The default album's catalog-wide count must equal the number of assets the service
            // holds for the catalog.
            Assert.Equal(OzState()[0].GetProperty("assets").GetArrayLength(), AssetCount(albums[catalogId + "default"], catalogId, true));
        }

        [Fact]
        public void AssetsArePagedAndAnAssetsInformationAndRenditionAreLoaded()
        {
            string catalogId = BrowsableCatalog();
            OzAlbum album = AlbumPage(catalogId, 0).Values.First(a => a.AlbumName == "Album 000");
            Assert.Equal(95, AssetCount(album, catalogId, false));

            var pages = new Dictionary<int, TaskCompletionSource<IDictionary<string, OzAsset>>> { { 0, new TaskCompletionSource<IDictionary<string, OzAsset>>() }, { 1, new TaskCompletionSource<IDictionary<string, OzAsset>>() } };
            // The handler completes the source for whichever page the event reports, so each page
            // is awaited separately.
            LoadAssetListHandler listHandler = (assets, page) => pages[page].TrySetResult(assets);
            Oz.LoadAssetListHandlerEvent += listHandler;
            Oz.LoadAssetsInAlbum(catalogId, album.AlbumId, 0);
            IDictionary<string, OzAsset> first = Wait(pages[0]);
            Oz.LoadAssetsInAlbum(catalogId, album.AlbumId, 1);
            IDictionary<string, OzAsset> second = Wait(pages[1]);
            Oz.LoadAssetListHandlerEvent -= listHandler;
            // Album 000's 95 assets split into 90 on page 0 and 5 on page 1, with no asset on both
            // pages.
            Assert.Equal(90, first.Count);
            Assert.Equal(5, second.Count);
            Assert.Empty(first.Keys.Intersect(second.Keys));
            var unknown = new TaskCompletionSource<IDictionary<string, OzAsset>>();
            // The first handler was detached above. This one expects an unknown album ID to yield
            // an empty list.
            listHandler = (assets, page) => unknown.TrySetResult(assets);
            Oz.LoadAssetListHandlerEvent += listHandler;
            Oz.LoadAssetsInAlbum(catalogId, "unknown", 0);
            Assert.Empty(Wait(unknown));
            Oz.LoadAssetListHandlerEvent -= listHandler;

            OzAsset asset = second.Values.Last();
            var informed = new TaskCompletionSource<JsonObject>();
            LoadAssetInfoHandler infoHandler = (assetId, links, payload, filePath) => { if (assetId == asset.AssetId && filePath == "chosen") informed.TrySetResult(links); };
            Oz.LoadAssetInfoHandlerEvent += infoHandler;
            Oz.LoadAssetInformation(catalogId, asset.AssetId, "chosen");
            // The asset's links hold the master rendition's URL under /rels/master, in the href
            // field.
            string master = Wait(informed).GetNamedObject("/rels/master").GetNamedString("href");
            Oz.LoadAssetInfoHandlerEvent -= infoHandler;

            var loaded = new TaskCompletionSource<string>();
            LoadAssetHandler assetHandler = (assetId, path) => { if (assetId == asset.AssetId) loaded.TrySetResult(path); };
            Oz.LoadAssetHandlerEvent += assetHandler;
            Oz.LoadAsset(asset.AssetId, master, "master.jpg");
            string file = Wait(loaded);
            Oz.LoadAssetHandlerEvent -= assetHandler;
            // The download lands in the temporary folder, named after the asset ID, an underscore
            // and the given name, for example a1_master.jpg for asset a1.
            Assert.Equal(Path.Combine(ApplicationData.Current.TemporaryFolder.Path, asset.AssetId + "_master.jpg"), file);
            Assert.Equal(TestHost.Picture, File.ReadAllBytes(file));
        }

        [Fact]
        public void CancellingDropsTheDownloadsNotYetStarted()
        {
            string catalogId = BrowsableCatalog();
            OzAlbum album = AlbumPage(catalogId, 0).Values.First(a => a.AlbumName == "Album 000");
            var paged = new TaskCompletionSource<IDictionary<string, OzAsset>>();
            Assert.Equal(95, AssetCount(album, catalogId, false));
            LoadAssetListHandler listHandler = (assets, page) => paged.TrySetResult(assets);
            Oz.LoadAssetListHandlerEvent += listHandler;
            Oz.LoadAssetsInAlbum(catalogId, album.AlbumId, 0);
            // Thirty assets from the first page are downloaded.
            List<OzAsset> assets = Wait(paged).Values.Take(30).ToList();
            Oz.LoadAssetListHandlerEvent -= listHandler;

            int loaded = 0;
            // Interlocked keeps the count exact if handlers run on several threads at once.
            LoadAssetHandler assetHandler = (assetId, path) => System.Threading.Interlocked.Increment(ref loaded);
            Oz.LoadAssetHandlerEvent += assetHandler;
            foreach (OzAsset asset in assets)
                Oz.LoadAsset(asset.AssetId, asset.Link2XRendition, "cancel.jpg");
            Oz.cancelPendingImageDownloadOperations();
            // Cancelling right after queueing thirty downloads must leave exactly 8 completed. The
            // half-second pause then checks that no dropped download arrives late.
            Assert.True(TestHost.Eventually(() => loaded == 8));
            System.Threading.Thread.Sleep(500);
            Oz.LoadAssetHandlerEvent -= assetHandler;
            Assert.Equal(8, loaded);
        }

        /// <summary>Writes the share's images where ShareHelper names them, as the editor does.</summary>
        private static string ShareWithImages(params string[] types)
        {
            string shareId = ShareHelper2.GetUniqueShareId();
            foreach (string type in types)
            {
                // Backslashes in the returned path are turned into slashes before it is used as a
                // path on this host.
                string path = ShareHelper2.getPathForImage(shareId, type).Replace('\\', '/');
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, TestHost.Picture);
            }
            return shareId;
        }

        /// <summary>The edited renditions a share task carries: encoded images with their sizes.</summary>
        private static Dictionary<string, object> EditedRenditions()
        {
            // Each of the three sizes gets pixel data, a 1 by 1 size and a stream holding the
            // picture, under keys suffixed by the size, for example width_144.
            var task = new Dictionary<string, object> { { "fileName", "edited.jpg" } };
            foreach (string size in new[] { "144", "1024", "2xthumb" })
            {
                var stream = new InMemoryRandomAccessStream();
                stream.AsStreamForWrite().Write(TestHost.Picture, 0, TestHost.Picture.Length);
                task["pixelData_" + size] = TestHost.Picture;
                task["width_" + size] = 1;
                task["height_" + size] = 1;
                task["theStream_" + size] = stream;
            }
            return task;
        }

        private static Dictionary<string, string> EditedShareProperties(string catalogId)
        {
            // Values are strings, as share properties carry them. The tests add ALBUM_ID or
            // OZ_ASSET_ID where they need them.
            return new Dictionary<string, string>
            {
                { "CATALOG_ID", catalogId }, { "USER_ID", "psx-user" }, { "CAPTURE_TIME", "2026-12-01T10:00:00" },
                { "IMAGE_WIDTH", "1" }, { "IMAGE_HEIGHT", "1" }, { "CHANGED_TIME", "2026-12-13T10:00:00" },
                { "CROP_WIDTH", "1" }, { "CROP_HEIGHT", "1" }, { "ORIENTATION", "1" }, { "XMP_LOOK", "look" }, { "XMP_BASE", "base" },
            };
        }

        /// <summary>
        /// Runs a share to its end as the app's share queue does: each state change goes back to
        /// the upload with the task's own entries added, until a final message comes.
        /// </summary>
        private static string RunShare(string shareId, Dictionary<string, object> task, Action<IDictionary<string, object>> step)
        {
            var finished = new TaskCompletionSource<string>();
            ShareCompletionHandler handler = (id, message, state) =>
            {
                // Events for other shares are ignored.
                if (id != shareId) return;
                // Any message other than "State change" ends the share and becomes the result.
                if (message != "State change") { finished.TrySetResult(message); return; }
                // Only keys the state lacks are copied, so entries the upload put into the state
                // win over the task's own.
                foreach (var entry in task.Where(e => !state.ContainsKey(e.Key)))
                    state[entry.Key] = entry.Value;
                // The next upload step runs on the thread pool, so it does not start from within
                // the event handler.
                Task.Run(() => Oz.UploadImageToRevelCreateNewAsset(shareId, state));
            };
            Oz.ShareCompletionHandlerEvent += handler;
            // The step starts only after the handler is attached, so the first event cannot be
            // missed.
            step(task);
            string result = Wait(finished);
            Oz.ShareCompletionHandlerEvent -= handler;
            return result;
        }

        private static JsonElement Asset(string catalogId, string assetId)
        {
            JsonElement catalog = OzState().EnumerateArray().First(c => c.GetProperty("id").GetString() == catalogId);
            // When the asset is missing, FirstOrDefault returns a default element.
            return catalog.GetProperty("assets").EnumerateArray().FirstOrDefault(a => a.GetProperty("id").GetString() == assetId);
        }

        [Fact]
        public void ANewAssetIsUploadedIntoItsAlbumWithItsEditAndANewRevisionFollows()
        {
            string catalogId = BrowsableCatalog();
            OzAlbum album = AlbumPage(catalogId, 1).Values.First();
            // All four image types the upload reads are written for this share.
            string shareId = ShareWithImages("Original", "144h_Original", "1440_Original", "thumbnail2x_Original");
            Dictionary<string, string> shareProperties = EditedShareProperties(catalogId);
            shareProperties["ALBUM_ID"] = album.AlbumId;
            Dictionary<string, object> task = EditedRenditions();
            task["shareProperties"] = shareProperties;
            task["shareId"] = shareId;

            Assert.Equal("Image is uploaded", RunShare(shareId, task, state => Oz.UploadImageToRevelCreateNewAsset(shareId, state)));
            // The upload writes the new asset ID into the shareProperties dictionary it was given,
            // and the test reads it back from there.
            string assetId = shareProperties["OZ_ASSET_ID"];
            JsonElement uploaded = Asset(catalogId, assetId);
            Assert.Equal(2, uploaded.GetProperty("revisions").GetArrayLength());
            // The first revision's import timestamp must be recent, less than five minutes before
            // now.
            Assert.True(DateTime.Now - DateTime.Parse(uploaded.GetProperty("revisions")[0].GetProperty("payload").GetProperty("importSource").GetProperty("importTimestamp").GetString()) < TimeSpan.FromMinutes(5));
            Assert.Contains(OzState().EnumerateArray().First(c => c.GetProperty("id").GetString() == catalogId)
                .GetProperty("albums").EnumerateArray().First(a => a.GetProperty("id").GetString() == album.AlbumId)
                .GetProperty("assets").EnumerateArray(), a => a.GetString() == assetId);
            // After a successful upload, the share's Original image file no longer exists.
            Assert.False(File.Exists(ShareHelper2.getPathForImage(shareId, "Original").Replace('\\', '/')));

            // The same photo edited again, from its latest revision, becomes a new revision of that asset.
            string editId = ShareWithImages();
            var edit = EditedRenditions();
            Dictionary<string, string> editProperties = EditedShareProperties(catalogId);
            editProperties["OZ_ASSET_ID"] = assetId;
            // The latest-revision link names the second of the asset's two revisions, at index 1.
            editProperties["LINK_LATEST_REVISION"] = "/v1.0/catalogs/" + catalogId + "/assets/" + assetId + "/revisions/" + uploaded.GetProperty("revisions")[1].GetProperty("id").GetString();
            edit["shareProperties"] = editProperties;
            edit["shareId"] = editId;
            Assert.Equal("Image is uploaded", RunShare(editId, edit, state => Oz.CreateNewAssetRevisionOnOz(editId, state)));
            // The edit adds a third revision to the same asset instead of creating a new one.
            Assert.Equal(3, Asset(catalogId, assetId).GetProperty("revisions").GetArrayLength());
        }

        [Fact]
        public void AShareWhoseImagesAreMissingEndsWithoutUploading()
        {
            string catalogId = BrowsableCatalog();
            // Only the Original image is written and the task carries no renditions, so the share
            // must end with FILE_NOT_AVAILABLE.
            string shareId = ShareWithImages("Original");
            Dictionary<string, string> shareProperties = EditedShareProperties(catalogId);
            var task = new Dictionary<string, object> { { "shareProperties", shareProperties }, { "shareId", shareId } };
            Assert.Equal("FILE_NOT_AVAILABLE", RunShare(shareId, task, state => Oz.UploadImageToRevelCreateNewAsset(shareId, state)));
        }
    }
}
