/*
 * Wraps the remote catalog API as one shared connection object, and sends results back to callers
 * through events. The constructor restores the saved tokens, user id and account details from the
 * secure store, then builds the server URLs and chooses client credentials from the app settings.
 * Request methods pack the access token and ids into a context dictionary. They pass it, with a
 * callback, to NetworkManager or ImageDownloader, and that callback gets the same dictionary back
 * with the response. AcquireResources, ReleaseResources and DumpOzDatabase manage the local
 * database through DBManager. GetCatalogList reads that database and does not call the network.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;
using System.Runtime.Serialization.Json;
using PSExpressUtilityComponent;
using Facebook;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Concurrent;

namespace OzComponent
{
    public sealed partial class OzConnection : IOzConnectionClass
    {
        /// <summary>
        /// Every event in this class uses the same pattern: a private table field that starts null,
        /// plus custom add and remove accessors. GetOrCreateEventRegistrationTokenTable creates the
        /// table on the first add or remove and stores it in the field. Raising an event means
        /// reading the table's InvocationList, which is null when no handler is registered.
        /// </summary>
        private EventRegistrationTokenTable<LoggedInHandler> loggedInTokenTable;
        public event LoggedInHandler LoggedInHandlerEvent
        {
            // The field is passed by ref so the helper can create the table and write it back into
            // the field. Without the ref, the first subscriber would be lost.
            add { EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<ValidateAndRefreshCurrentAccessTokenHandler> validateAccessTokenRegistrations;
        public event ValidateAndRefreshCurrentAccessTokenHandler ValidateAndRefreshCurrentAccessTokenHandlerEvent
        {
            add { EventRegistrationTokenTable<ValidateAndRefreshCurrentAccessTokenHandler>.GetOrCreateEventRegistrationTokenTable(ref validateAccessTokenRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<ValidateAndRefreshCurrentAccessTokenHandler>.GetOrCreateEventRegistrationTokenTable(ref validateAccessTokenRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<CatalogCreatedHandler> catalogCreatedTokenTable;
        public event CatalogCreatedHandler CatalogCreatedHandlerEvent
        {
            add { EventRegistrationTokenTable<CatalogCreatedHandler>.GetOrCreateEventRegistrationTokenTable(ref catalogCreatedTokenTable).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<CatalogCreatedHandler>.GetOrCreateEventRegistrationTokenTable(ref catalogCreatedTokenTable).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoggedOutHandler> loggedOutHandlerTokens;
        public event LoggedOutHandler LoggedOutHandlerEvent
        {
            add { EventRegistrationTokenTable<LoggedOutHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedOutHandlerTokens).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoggedOutHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedOutHandlerTokens).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadCatalogListHandler> loadCatalogListTokenTable;
        public event LoadCatalogListHandler LoadCatalogListHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadCatalogListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadCatalogListTokenTable).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadCatalogListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadCatalogListTokenTable).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAssetListHandler> loadAssetListRegistrations;
        public event LoadAssetListHandler LoadAssetListHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAssetListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetListRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAssetListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetListRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAlbumListHandler> loadAlbumListTokenTable;
        public event LoadAlbumListHandler LoadAlbumListHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAlbumListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumListTokenTable).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAlbumListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumListTokenTable).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler> loadAlbumCountTokens;
        public event LoadAlbumCountInCatalogHandler LoadAlbumCountHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumCountTokens).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumCountTokens).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAssetCountInAlbumHandler> loadAssetCountInAlbumRegistrations;
        public event LoadAssetCountInAlbumHandler LoadAssetCountInAlbumHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetCountInAlbumRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetCountInAlbumRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAssetHandler> loadAssetRegistrations;
        public event LoadAssetHandler LoadAssetHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAssetHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAssetHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadLoggedInUserInfoHandler> loadLoggedInUserInfoTokenTable;
        public event LoadLoggedInUserInfoHandler LoadLoggedInUserInfoHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadLoggedInUserInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadLoggedInUserInfoTokenTable).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadLoggedInUserInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadLoggedInUserInfoTokenTable).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAssetInfoHandler> loadAssetInfoRegistrations;
        public event LoadAssetInfoHandler LoadAssetInfoHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAssetInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetInfoRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAssetInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetInfoRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LoadAlbumInfoHandler> loadAlbumInfoRegistrations;
        public event LoadAlbumInfoHandler LoadAlbumInfoHandlerEvent
        {
            add { EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumInfoRegistrations).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumInfoRegistrations).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<ShareCompletionHandler> shareCompletionHandlerTokens;
        public event ShareCompletionHandler ShareCompletionHandlerEvent
        {
            add { EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).RemoveEventHandler(value); }
        }

        private EventRegistrationTokenTable<LogOutHandler> logOutHandlerTokens;
        public event LogOutHandler LogOutHandlerEvent
        {
            add { EventRegistrationTokenTable<LogOutHandler>.GetOrCreateEventRegistrationTokenTable(ref logOutHandlerTokens).AddEventHandler(value); }
            remove { EventRegistrationTokenTable<LogOutHandler>.GetOrCreateEventRegistrationTokenTable(ref logOutHandlerTokens).RemoveEventHandler(value); }
        }

        /// <summary>
        /// The signed-in account, null until its details are known.
        /// </summary>
        public OzAccount CurrentAccountInfo { get; private set; }

        /// <summary>
        /// The catalogs of the last catalog list, by id.
        /// </summary>
        public IDictionary<string, OzCatalog> CatalogInfo { get; private set; }

        /// <summary>
        /// The catalog the user works in.
        /// </summary>
        public OzCatalog CurrentCatalog { get; set; }

        /// <summary>
        /// The root of the Oz API calls, with its version.
        /// </summary>
        internal String APIBaseURL
        {
            // Holds the root URL plus "/v1.0". It is filled by UpdateServerUrls, which the
            // constructor calls, so it is set before any request path is built.
            get { return mAPIBaseURL; }
        }

        /// <summary>
        /// Created on the first GetInstance call. The static field then keeps the same object alive
        /// for the whole process.
        /// </summary>
        static OzConnection instance = null;
        String ozClientId;
        String ozClientSecret;
        /// <summary>
        /// Whether this token is null is the only thing IsLoggedIn checks. The token is read from
        /// the secure store when the object is built.
        /// </summary>
        String mAccessToken;
        String mRefreshToken;
        String mUserId;
        /// <summary>
        /// The unversioned root. LoadAsset appends relative asset URIs to it, while API paths are
        /// built on mAPIBaseURL.
        /// </summary>
        String mAPIRootURL;
        String mAPIBaseURL;
        /// <summary>
        /// Root of the sign-in server, taken from its own setting, so it can point to a different
        /// host from the API.
        /// </summary>
        String mIMSBaseURL;
        Boolean isUserloggedOut;
        IDictionary<string, object> backupFailedCall;

        /// <summary>
        /// Private, so the only way to get an instance is GetInstance. Saved values are restored
        /// here, so the login state survives restarts.
        /// </summary>
        OzConnection()
        {
            // The constructor and IsLoggedIn treat a null result as "not stored".
            mAccessToken = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_PASSWORD_STORE_RESOURCE_NAME, null);
            mRefreshToken = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_REFRESH_STORE_RESOURCE_NAME, null);
            mUserId = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, null);
            // Must run before any request method, because the URL fields and client credentials
            // stay null until it runs.
            UpdateServerUrls();

            CurrentAccountInfo = new OzAccount();
            // Read from the same store entry as mUserId, so the cached account id and the
            // connection's user id match.
            CurrentAccountInfo.AccountId = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, null);
            CurrentAccountInfo.FullName = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_FULL_NAME, null);
            CurrentAccountInfo.FirstName = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_FIRST_NAME, null);
            CurrentAccountInfo.Email = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_EMAIL, null);
            // The upload counters are not restored from the store, so they start at zero for each
            // new instance.
            CurrentAccountInfo.CurrentUploadCount = 0;
            CurrentAccountInfo.MaxUploadLimit = 0;

            // The first name is optional, but a missing id, full name or email discards the whole
            // cached account. LoadLoggedInUserInfo then sees null and parses a server response
            // instead of using stale details.
            if (CurrentAccountInfo.AccountId == null || CurrentAccountInfo.FullName == null || CurrentAccountInfo.Email == null)
            {
                CurrentAccountInfo = null;
            }
        }

        /// <summary>
        /// This only runs if the instance is ever collected. The static field keeps it reachable,
        /// so ReleaseResources is the explicit way to close the database.
        /// </summary>
        ~OzConnection()
        {
            DBManager.GetInstance().CloseDatabase();
        }

        public static OzConnection GetInstance()
        {
            if (instance == null)
            {
                instance = new OzConnection();
            }

            return instance;
        }

        /// <summary>
        /// Runs the close on the thread pool and wraps the Task as an IAsyncOperation for WinRT
        /// callers. The result is always true, and an exception from DBManager faults the operation
        /// instead.
        /// </summary>
        public IAsyncOperation<bool> ReleaseResources()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CloseDatabase();
                return true;
            });
            return someAsync.AsAsyncOperation();
        }

        /// <summary>
        /// Opens the database, or creates it, on the thread pool. GetCatalogList reads the local
        /// database, so it depends on this having completed.
        /// </summary>
        public IAsyncOperation<bool> AcquireResources()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CreateOrOpenDatabase();
                return true;
            });

            return someAsync.AsAsyncOperation();
        }

        public void UpdateServerUrls()
        {
            // The fallback is used when no server setting is stored, so a fresh install talks to
            // the default API host.
            string strServer = ApplicationSettings.GetApplicationSettingsStringForKey(OzConstants.SETTINGOZSERVERURL, "api.photocatalog.example");
            
            mAPIRootURL = "https://" + strServer;
            mAPIBaseURL = mAPIRootURL + "/v1.0";
            mIMSBaseURL = "https://" + ApplicationSettings.GetApplicationSettingsStringForKey(OzConstants.SETTINGIMSSERVERURL, "ims.signin.example");

            // The host match is exact and case-sensitive. The development host gets development
            // credentials, the default host gets production credentials, and any other value, such
            // as a custom host or one with different casing, gets staging credentials.
            if (strServer != null && strServer.Equals("api.photocatalog-dev.example"))
            {
                ozClientId = OzConstants.OZ_DEVELOPMENT_CLIENT_ID;
                ozClientSecret = OzConstants.OZ_DEVELOPMENT_CLIENT_SECRET;
            }
            else if (strServer != null && strServer.Equals("api.photocatalog.example"))
            {
                ozClientId = OzConstants.OZ_PROD_CLIENT_ID;
                ozClientSecret = OzConstants.OZ_PROD_CLIENT_SECRET;
            }
            else
            {
                ozClientId = OzConstants.OZ_STG_CLIENT_ID;
                ozClientSecret = OzConstants.OZ_STG_CLIENT_SECRET;
            }
        }

        /// <summary>
        /// Only checks that a token is present. An expired token still counts as logged in until a
        /// request fails.
        /// </summary>
        public bool IsLoggedIn()
        {
            return mAccessToken != null;
        }

        /// <summary>
        /// Empties the local database on the thread pool. The result is always true unless
        /// DBManager throws.
        /// </summary>
        public IAsyncOperation<bool> DumpOzDatabase()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CleanDatabase();
                return true;
            });

            return someAsync.AsAsyncOperation();
        }

        /// <summary>
        /// Drops queued downloads, including those queued by LoadAsset, so their callbacks are not
        /// run for views that are gone.
        /// </summary>
        public void cancelPendingImageDownloadOperations()
        {
            ImageDownloader.GetInstance().clearPendingTasks();
        }

        /// <summary>
        /// Same as passing forceRefresh false: cached account details win over the response.
        /// </summary>
        public void LoadLoggedInUserInfo(String response)
        {
            LoadLoggedInUserInfo(false, response);
        }

        /// <summary>
        /// There are three outcomes. If an account is cached and no refresh is forced, its full
        /// name is reported and the response is ignored. If a refresh is needed and the response is
        /// null, null is reported as the error signal. Otherwise the response is parsed.
        /// </summary>
        public void LoadLoggedInUserInfo(Boolean forceRefresh, String response)
        {
            if (CurrentAccountInfo == null || forceRefresh)
            {
                if (response == null)
                {
                    // Raise error event
                    NotifyLoadLoggedInUserInfoCompletion(null);
                }
                else
                {
                    HandleLoggedInUserInfoOzResponse(response);
                }
            }
            else
            {
                // The constructor keeps CurrentAccountInfo only when FullName is non-null, so a
                // restored account reports a real name here.
                NotifyLoadLoggedInUserInfoCompletion(CurrentAccountInfo.FullName);
            }
        }

        /// <summary>
        /// The catalog id is a fresh GUID in 32-digit form with no hyphens, so each call creates a
        /// new catalog and never overwrites one.
        /// </summary>
        public void CreateDefaultCatalog()
        {
            // This context dictionary goes to NetworkManager and comes back to
            // HandleCreateCatalogOzResponse with the reply. It carries the token that was current
            // when the request was made.
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken", mAccessToken);

            String adobeUUID = Guid.NewGuid().ToString("N");
            // The name is written as a JSON string, so a first name with a quote or backslash
            // stays valid JSON. A null first name, or no cached account info, yields "'s Library".
            String payload = "{\"name\":" + System.Text.Json.JsonSerializer.Serialize(CurrentAccountInfo?.FirstName + "'s Library") + "}";
            // Sent as a PUT to base + "/catalogs/" + the new id. Because the client picks the id,
            // a retry with the same path targets the same catalog.
            string path = mAPIBaseURL + "/catalogs/" + adobeUUID;
            NetworkManager.GetInstance().SendPutRequest(path, payload, HandleCreateCatalogOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Clears pending image downloads before listing, so thumbnails for the previous listing
        /// stop competing with the new one. The list itself comes from the local database, not the
        /// server.
        /// </summary>
        public void GetCatalogList()
        {
            ImageDownloader.GetInstance().clearPendingTasks();
            LoadCatalogListFromLocalDB();
        }

        /// <summary>
        /// The three LoadAssetInformation overloads send the same GET and differ only in their
        /// callback and context keys. In this one, "imageFilePath" is added only when non-null, so
        /// the handler must check whether the key exists rather than read a null value.
        /// </summary>
        public void LoadAssetInformation(String catalogId, String assetId, String imageFilePath)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);
            httpCallbackParam.Add("assetId", assetId);
            if (imageFilePath != null)
            {
                httpCallbackParam.Add("imageFilePath", imageFilePath);
            }

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAssetInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Same request, but the reply goes to UpdateDBAssetAfterUpload instead of the general
        /// handler.
        /// </summary>
        public void LoadAssetInformation(String catalogId, String assetId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);
            httpCallbackParam.Add("assetId", assetId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, UpdateDBAssetAfterUpload, httpCallbackParam);
        }

        /// <summary>
        /// Uses the same handler as the first overload. It adds "shareId" and "shareProperties",
        /// which lets that handler tell a share request apart from a plain load.
        /// </summary>
        public void LoadAssetInformation(String catalogId, String assetId, String shareId, IDictionary<String, String> shareProperties)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);
            httpCallbackParam.Add("assetId", assetId);
            httpCallbackParam.Add("shareProperties", shareProperties);
            httpCallbackParam.Add("shareId", shareId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAssetInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// albumItem must not be null, because its NextUrl is read below. The path comes from that
        /// absolute URL, not from mAPIBaseURL, so it can point wherever the server's paging link
        /// leads.
        /// </summary>
        public void LoadAlbumInformation(OzAlbum albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem", albumItem);
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);

            // Asks for at most one asset of subtype jpeg, which is enough to describe the album.
            // For example, a NextUrl ending in "/assets" becomes
            // ".../assets?limit=1&subtype=jpeg".
            string path = albumItem.NextUrl + "?limit=1&subtype=jpeg";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Counts the assets in one album. The album object travels in the context so the shared
        /// handler knows where the count belongs.
        /// </summary>
        public void LoadAlbumCountInformation(OzAlbum albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem", albumItem);
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/albums/" + albumItem.AlbumId + "/assets/count";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumCountInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Uses the same handler and context keys as LoadAlbumCountInformation, but the path counts
        /// every asset in the catalog. The handler therefore cannot tell the two requests apart by
        /// their keys.
        /// </summary>
        public void LoadCatalogAssetCountInformation(OzAlbum albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem", albumItem);
            httpCallbackParam.Add("accessToken", mAccessToken);
            httpCallbackParam.Add("catalogId", catalogId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/count";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumCountInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// The file name joins the id and the rendition, so each rendition of an asset gets its own
        /// name. For example, id "a1" with rendition "thumb" gives "a1_thumb".
        /// </summary>
        public void LoadAsset(String assetId, String assetRelativeUri, String renditionType)
        {
            String fileName = assetId + "_" + renditionType;

            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("fileName", fileName);
            httpCallbackParam.Add("assetId", assetId);
            httpCallbackParam.Add("accessToken", mAccessToken);

            // mAPIRootURL has no trailing slash, so assetRelativeUri must start with "/". The
            // request goes through ImageDownloader's queue, which GetCatalogList and
            // cancelPendingImageDownloadOperations can clear.
            String completeUri = mAPIRootURL + assetRelativeUri;
            ImageDownloader.GetInstance().AddDownloadRequest(completeUri, HandleLoadAssetOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Signs in through the sign-in server with the scope the sign-in page chose; the outcome
        /// arrives through LoggedInHandlerEvent.
        /// </summary>
        public void Login(String scope)
        {
            AuthorizeUser(scope);
        }

        /// <summary>
        /// Creates an account on the sign-in server and signs in with it; the outcome arrives
        /// through LoggedInHandlerEvent.
        /// </summary>
        public void SignUp()
        {
            CreateAccountAndLogin();
        }
    }
}
