/*
 * Exercises FBConnection's sign-in, token vault, expiry check, user-name lookup, photo upload and
 * logout against the local services that TestHost starts and points the app's settings at. Each
 * test drives the one instance from GetInstance and subscribes a handler to one of its events.
 * Where the event fires later, the test polls with TestHost.Eventually. Every handler is removed
 * in a finally block, so no later test sees it. Because the vault and the singleton last for the
 * whole run, Dispose clears the credentials after each test and several tests clear them first as
 * well. Token state is checked through the "FacebookInApp" vault entry that StoredToken reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FBComponent;
using PSExpressUtilityComponent;
using Windows.Storage;
using Xunit;

namespace PSExpress.Tests
{
    /// <summary>The sharing part (001) through FBConnection against the stand-in Graph API.</summary>
    public class SharingTests : IDisposable
    {
        private readonly FBConnection fb;

        public SharingTests()
        {
            // Reading TestHost.Services starts the local services and writes GRAPH_SERVER_URL and
            // the other server settings. Doing it before GetInstance puts those settings in place
            // before the connection is first used.
            Assert.NotNull(TestHost.Services);
            fb = FBConnection.GetInstance();
        }

        // Each test leaves the vault without a Facebook token, as the other tests expect it.
        public void Dispose() { fb.DeleteAllCredentials(); }

        /// <summary>
        /// Uses the one-argument lookup, which returns the token of whichever user is stored under
        /// the service, or null when there is none.
        /// </summary>
        private static string StoredToken() { return ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp"); }

        /// <summary>Signs in afresh through the login dialog; the token the sign-in event carries.</summary>
        private string SignIn()
        {
            string token = null;
            bool done = false;
            LoggedInHandler signedIn = t => { token = t; done = true; };
            // Clearing first means Login cannot reuse an earlier token. The handler is attached
            // before Login because Eventually below only polls the flag, so the event may arrive
            // after Login returns.
            fb.DeleteAllCredentials();
            fb.LoggedInHandlerEvent += signedIn;
            try
            {
                fb.Login();
                // Eventually polls every 50 ms for up to 15 seconds. A timeout fails the test here
                // instead of letting SignIn return a null token.
                Assert.True(TestHost.Eventually(() => done));
            }
            finally { fb.LoggedInHandlerEvent -= signedIn; }
            return token;
        }

        private static string WriteEditedImage(string shareId, byte[] content)
        {
            // getPathForImage builds a backslash-separated path. The replace makes it usable on
            // the host file system, and the share folder is created because a new share id has
            // none yet.
            string path = ShareHelper2.getPathForImage(shareId, "2048_Edited").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public async Task SignInKeepsTheTokenInTheVaultAndTheNextStartRestoresIt()
        {
            string token = SignIn();
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(token, StoredToken());

            // The singleton is built once a process; a next start builds it again from the vault.
            var nextStart = (FBConnection)Activator.CreateInstance(typeof(FBConnection), nonPublic: true);
            // The instance is built through the non-public constructor, so it starts from the
            // vault alone. A false result means the restored token is still accepted and no new
            // sign-in is needed.
            Assert.False(await nextStart.HandleExpiredToken());
        }

        [Fact]
        public void IsLoggedInTakesUpATokenStoredByAnotherPart()
        {
            string token = SignIn();
            // Deleting the credentials leaves the token string in hand. Storing it back by hand
            // below shows that IsLoggedIn reads the vault on each call instead of keeping sign-in
            // state of its own.
            fb.DeleteAllCredentials();
            Assert.False(fb.IsLoggedIn());

            // The Oz sign-in exchange stores a token under the same name (OzConnection2.3.cs).
            ApplicationUtils.StoreSecurePassword("FacebookInApp", "FacebookInApp", token);
            Assert.True(fb.IsLoggedIn());
        }

        [Fact]
        public async Task ExpiredTokenCheckPassesATokenTheGraphAccepts()
        {
            SignIn();
            // False means the Graph accepted the token, and the token is left in place.
            Assert.False(await fb.HandleExpiredToken());
            Assert.True(fb.IsLoggedIn());
        }

        [Fact]
        public void TheUserNameComesFromTheGraph()
        {
            SignIn();
            string name = null;
            LoggedInUserInfoHandler loaded = n => name = n;
            fb.LoggedInUserInfoEvent += loaded;
            try
            {
                fb.LoadLoggedInUserInfo();
                Assert.True(TestHost.Eventually(() => name != null));
            }
            finally { fb.LoggedInUserInfoEvent -= loaded; }
            // The name the local Graph service reports for every signed-in user.
            Assert.Equal("Graph User", name);
        }

        [Fact]
        public async Task TheEditedShareImageIsPostedWithItsCaption()
        {
            SignIn();
            string shareId = ShareHelper2.GetUniqueShareId();
            // The cast wraps, so the bytes run 0 to 255 and start again (i = 256 gives 0). The
            // test then checks the 3000-byte length that the server records.
            WriteEditedImage(shareId, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            var events = new List<string>();
            FBShareCompletionHandler completed = (id, message) => events.Add(id + ": " + message);
            fb.FBShareCompletionHandlerEvent += completed;
            object answer;
            try { answer = await fb.UploadImageToFBCreateAsset(shareId, "At the lake"); }
            finally { fb.FBShareCompletionHandlerEvent -= completed; }

            // Exactly one completion event is raised, carrying the share id and the success text.
            Assert.Equal(new[] { shareId + ": Image is uploaded" }, events);
            // The answer is the parsed Graph response. Its "id" finds the stored photo in the
            // server's /graph-photos list.
            string id = (string)((IDictionary<string, object>)answer)["id"];
            JsonElement photo = TestHost.Get("/graph-photos").Single(p => p.GetProperty("id").GetString() == id);
            Assert.Equal("At the lake", photo.GetProperty("message").GetString());
            Assert.Equal(3000, photo.GetProperty("bytes").GetInt32());
            Assert.Equal("image/jpg", photo.GetProperty("contentType").GetString());
        }

        [Fact]
        public void LogoutWipesTheCredentialsAndTellsItsListeners()
        {
            SignIn();
            bool loggedOut = false;
            LogOutHandler listener = () => loggedOut = true;
            fb.LogOutHandlerEvent += listener;
            try { fb.Logout(); }
            finally { fb.LogOutHandlerEvent -= listener; }

            Assert.True(loggedOut);
            // Logout removes the vault entry as well as raising LogOutHandlerEvent.
            Assert.Null(StoredToken());
            Assert.False(fb.IsLoggedIn());
        }

        [Fact]
        public async Task ARejectedTokenMeansSigningInAgainAndIsWiped()
        {
            fb.DeleteAllCredentials();
            ApplicationUtils.StoreSecurePassword("FacebookInApp", "FacebookInApp", "expired-token");
            // IsLoggedIn only looks for a stored token, so even a token the server will reject
            // counts as logged in.
            Assert.True(fb.IsLoggedIn());

            // True tells the caller to sign in again, and the rejected token is deleted from the
            // vault as part of the check.
            Assert.True(await fb.HandleExpiredToken());
            Assert.Null(StoredToken());
            Assert.False(fb.IsLoggedIn());
        }

        [Fact]
        public async Task APostWithARejectedTokenReportsAFailure()
        {
            fb.DeleteAllCredentials();
            ApplicationUtils.StoreSecurePassword("FacebookInApp", "FacebookInApp", "expired-token");
            Assert.True(fb.IsLoggedIn());
            string shareId = ShareHelper2.GetUniqueShareId();
            WriteEditedImage(shareId, new byte[] { 1, 2, 3 });
            string message = null;
            FBShareCompletionHandler completed = (id, m) => message = m;
            fb.FBShareCompletionHandlerEvent += completed;
            try { Assert.Null(await fb.UploadImageToFBCreateAsset(shareId, "Never posted")); }
            finally { fb.FBShareCompletionHandlerEvent -= completed; }

            // A rejected token turns the upload into null plus UPLOAD_FAILED, and the token is
            // wiped just as HandleExpiredToken wipes it.
            Assert.Equal("UPLOAD_FAILED", message);
            Assert.Null(StoredToken());
            Assert.DoesNotContain(TestHost.Get("/graph-photos"), p => p.GetProperty("message").GetString() == "Never posted");
        }

        [Fact]
        public async Task AShareWithNoEditedImageIsReportedEvenWithNoListener()
        {
            SignIn();
            string shareId = ShareHelper2.GetUniqueShareId();
            // No edited image was written for this id. The first call, made with no listener
            // attached, must still return null without throwing.
            Assert.Null(await fb.UploadImageToFBCreateAsset(shareId, null));

            string message = null;
            FBShareCompletionHandler completed = (id, m) => message = m;
            fb.FBShareCompletionHandlerEvent += completed;
            try { Assert.Null(await fb.UploadImageToFBCreateAsset(shareId, null)); }
            finally { fb.FBShareCompletionHandlerEvent -= completed; }
            // The same missing-file case, now with a listener, reports FILE_NOT_AVAILABLE.
            Assert.Equal("FILE_NOT_AVAILABLE", message);
        }

        [Fact]
        public void ASignInThatCannotReachTheDialogReportsNull()
        {
            // "unset" tells an event that has not fired yet apart from one that delivered a null
            // token.
            string token = "unset";
            LoggedInHandler signedIn = t => token = t;
            fb.LoggedInHandlerEvent += signedIn;
            try
            {
                // Nothing listens on port 1, so the dialog cannot be reached.
                ApplicationData.Current.LocalSettings.Values["GRAPH_SERVER_URL"] = "localhost:1";
                fb.DeleteAllCredentials();
                fb.Login();
                Assert.True(TestHost.Eventually(() => token != "unset"));
            }
            finally
            {
                fb.LoggedInHandlerEvent -= signedIn;
                // Restoring the real authority inside finally keeps a failed assertion from
                // leaving later tests pointed at an unreachable server.
                ApplicationData.Current.LocalSettings.Values["GRAPH_SERVER_URL"] = new Uri(TestHost.Services).Authority;
            }
            // A sign-in that cannot reach the dialog still raises LoggedInHandlerEvent, with null,
            // and stores nothing.
            Assert.Null(token);
            Assert.False(fb.IsLoggedIn());
        }
    }
}
