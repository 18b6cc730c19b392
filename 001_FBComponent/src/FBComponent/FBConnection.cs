/*
 * Keeps one shared Facebook Graph session for the app: an access token held by a FacebookClient
 * and mirrored in secure storage under the "FacebookInApp" name, plus a cached user name. Login
 * runs the web authentication broker flow, stores the returned token and reports it through
 * LoggedInHandlerEvent; if a token already exists it loads the user's name instead and raises
 * LoggedInUserInfoEvent. Rejected tokens are dropped through DeleteAllCredentials, so the next
 * IsLoggedIn or Login starts over. UploadImageToFBCreateAsset reads a stored image, posts it to
 * the user's photos and reports the outcome through FBShareCompletionHandlerEvent.
 */
using System;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;
using Facebook;
using Windows.Storage;
using PSExpressUtilityComponent;
using Windows.Storage.Streams;
using System.Dynamic;
using FacebookComponent;


namespace FBComponent
{
    public sealed class FBConnection
    {
        private static FBConnection instance;
        private Facebook.FacebookClient facebookClient = new FacebookClient();
        /// <summary>
        /// Cached display name from the "me" request; DeleteAllCredentials clears it, so the next
        /// LoadLoggedInUserInfo fetches it again.
        /// </summary>
        private string fullName;

        public event LoggedInHandler LoggedInHandlerEvent;

        public event LogOutHandler LogOutHandlerEvent;

        public event FBShareCompletionHandler FBShareCompletionHandlerEvent;

        public event LoggedInUserInfoHandler LoggedInUserInfoEvent;

        private FBConnection()
        {
            // Restores a token saved by an earlier Login, so a new instance starts logged in
            // without the broker.
            string accessToken = ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp");
            if(accessToken != null)
                facebookClient.AccessToken = accessToken;
        }

        public static FBConnection GetInstance()
        {
            if (instance == null)
            {
                // Set before the first instance is built, so the client used by every later call
                // runs against this API version.
                FacebookClient.DefaultVersion = "v2.3";
                instance = new FBConnection();
            }
            return instance;
        }

        public bool IsLoggedIn()
        {
            // When the in-memory token was cleared, storage is read again; an empty stored value
            // is copied in but still reports false.
            if (facebookClient.AccessToken == null)
            {
                string accessToken = ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp");
                if (accessToken != null)
                    facebookClient.AccessToken = accessToken;
                return !string.IsNullOrEmpty(accessToken);
            }
            else
                return !String.IsNullOrEmpty(facebookClient.AccessToken);
        }

        /// <summary>
        /// Returns false only when the "me" probe succeeds; with no token, or with a token the
        /// server rejects, it returns true and the token is gone. Exceptions other than
        /// FacebookOAuthException reach the caller.
        /// </summary>
        public async Task<bool> HandleExpiredToken()
        {
            bool needToPost = true;
            if (!string.IsNullOrEmpty(facebookClient.AccessToken))
            {
                try
                {
                    var result = await facebookClient.GetTaskAsync("me");
                    needToPost = false;
                }
                catch (FacebookOAuthException foe)
                {
                    DeleteAllCredentials();
                }
            }
            return needToPost;
        }

        /// <summary>
        /// Being async void, callers cannot await it; the result arrives only through
        /// LoggedInHandlerEvent or LoggedInUserInfoEvent.
        /// </summary>
        public async void Login()
        {
            
            if (string.IsNullOrEmpty(facebookClient.AccessToken))
            {
                // An empty in-memory token can still leave a stored value, so storage is wiped
                // before a new login.
                DeleteAllCredentials();
                // response_type "token" makes the token come back in the redirect URL, which
                // ParseOAuthCallbackUrl reads below.
                Uri loginUrl = facebookClient.GetLoginUrl(new
                {
                    client_id = FBConstants.FACEBOOKAPPID,
                    redirect_uri = FBConstants.LOGIN_REDIRECT,
                    scope = FBConstants.PERMISSIONS,
                    display = "popup",
                    response_type = "token"
                });

                // The broker ends the flow when navigation reaches this URI and returns that URL
                // as ResponseData.
                Uri callback = new Uri(FBConstants.LOGIN_REDIRECT);
               

                try
                {
                    WebAuthenticationResult webAuthenticationResult = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None, loginUrl, callback);

                    if (webAuthenticationResult.ResponseStatus == WebAuthenticationStatus.Success)
                    {
                        var parsedUri = new Uri(webAuthenticationResult.ResponseData);
                        FacebookOAuthResult facebookOAuthResult = facebookClient.ParseOAuthCallbackUrl(parsedUri);
                        string accessToken = facebookOAuthResult.AccessToken;
                        if (string.IsNullOrEmpty(accessToken))
                        {
                            // Every failure path raises the event with null.
                            LoggedInHandlerEvent?.Invoke(null);
                        }
                        else
                        {
                            // Stored before use so the constructor and IsLoggedIn can restore it
                            // in a later session.
                            ApplicationUtils.StoreSecurePassword("FacebookInApp",
                                "FacebookInApp", accessToken);

                            facebookClient.AccessToken = accessToken;
                            LoggedInHandlerEvent?.Invoke(accessToken);
                        }

                    }
                    else if (webAuthenticationResult.ResponseStatus == WebAuthenticationStatus.UserCancel)
                    {
                        LoggedInHandlerEvent?.Invoke(null);
                    }
                    else
                    {
                        LoggedInHandlerEvent?.Invoke(null);
                    }
                }
                catch (Exception ex)
                {
                    LoggedInHandlerEvent?.Invoke(null);
                }
            }
            else
            {
                // With a token already held, LoggedInHandlerEvent is not raised; subscribers hear
                // LoggedInUserInfoEvent, and only if the name loads.
                LoadLoggedInUserInfo();
            }
        }

        public async void LoadLoggedInUserInfo()
        {
            
            // The name is fetched once per session; later calls raise the event from the cache.
            if (fullName == null)
            {
                string accessToken = ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp");
                if (accessToken != null)
                    facebookClient.AccessToken = accessToken;
                try
                {
                    dynamic user = await facebookClient.GetTaskAsync("me");
                    fullName = user.name;
                }
                catch
                {
                    // Any failure of the request is treated as a bad token; fullName stays null,
                    // so no event follows.
                    DeleteAllCredentials();
                }
            }

            if (LoggedInUserInfoEvent != null && !string.IsNullOrEmpty(fullName))
            {
                LoggedInUserInfoEvent(fullName);
            }
        }

        public void Logout()
        {
            var callbackUri = WebAuthenticationBroker.GetCurrentApplicationCallbackUri();
            var logoutEndUri = facebookClient.GetLogoutUrl(new { 
                 client_id = FBConstants.FACEBOOKAPPID, 
                 next = FBConstants.LOGOUT_REDIRECT, 
                 scope = FBConstants.PERMISSIONS,
                 display = "popup",
                 response_type = "token"
            });
            // Only local credentials are cleared before LogOutHandlerEvent is raised.
            DeleteAllCredentials();
            if (LogOutHandlerEvent != null)
            {
                LogOutHandlerEvent();
            }
        }

        /// <summary>
        /// Returns the Graph response, or null when the image file cannot be opened or the post
        /// fails.
        /// </summary>
        public async Task<object> UploadImageToFBCreateAsset(string shareID, string caption)
        {
            dynamic parameters = new ExpandoObject();
            parameters.AccessToken = facebookClient.AccessToken;
            string imagePath = ShareHelper2.getPathForImage(shareID, "2048_Edited");           
            StorageFile imageFile = null;

            try
            {
                imageFile = await StorageFile.GetFileFromPathAsync(imagePath);
            }
            catch (Exception ex)
            {
                // A missing file is reported here and the method returns null at once, without the
                // later completion event.
                FBShareCompletionHandlerEvent?.Invoke(shareID, "FILE_NOT_AVAILABLE");
            }          

            if (imageFile == null)
                return null;

            using var inputStream = await imageFile.OpenAsync(FileAccessMode.Read);
            using var dataReader = new DataReader(inputStream.GetInputStreamAt(0));
            // The whole file is loaded into memory so it can be attached as one byte array.
            await dataReader.LoadAsync((uint)inputStream.Size);

            byte[] buffer = new byte[inputStream.Size];
            dataReader.ReadBytes(buffer);

            parameters.picture = new FacebookMediaObject
            {
                ContentType = "image/jpg",
                FileName = "image.jpg"
            }.SetValue(buffer);

            // Null or whitespace-only captions are left out, so the photo posts with no message.
            if(caption != null && caption.Trim().Length > 0)
                parameters.message = caption;
            
            object ret = null;
            try
            {
                ret = await facebookClient.PostTaskAsync("me/photos", parameters);
            }
            catch (FacebookOAuthException faex)
            {
                // An OAuth error drops the token; ret stays null, so UPLOAD_FAILED is reported
                // below. Other exceptions leave the method without any event.
                DeleteAllCredentials();
            }

            // Raised after every attempt; the message (and the returned value, null on failure)
            // tells a post from a failure.
            FBShareCompletionHandlerEvent?.Invoke(shareID, ret != null ? "Image is uploaded" : "UPLOAD_FAILED");
            return ret;
        }

        public void DeleteAllCredentials()
        {
            facebookClient.AccessToken = null;
            fullName = null;
            // Storage is deleted only when it holds a non-empty value; memory is cleared in every
            // case.
            if (!string.IsNullOrEmpty(ApplicationUtils.GetSecurePasswordForUserName("FacebookInApp")))
                ApplicationUtils.DeleteSecurePassword("FacebookInApp");
        }

    }
}
