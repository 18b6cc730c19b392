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
    public delegate void LoggedInHandler(object sender, LoggedInEventArgs loggedInEventArgs);

    public delegate void ValidateAndRefreshCurrentAccessTokenHandler(object sender, ValidateAndRefreshCurrentAccessTokenEventArgs validateAndRefreshCurrentAccessTokenEventArgs);

    public delegate void CatalogCreatedHandler(object sender, CatalogCreatedEventArgs catalogCreatedEventArgs);

    public delegate void LoggedOutHandler(object sender, LoggedOutEventArgs loggedOutEventArgs);

    public delegate void LoadCatalogListHandler(object sender, LoadCatalogListEventArgs loadCatalogListEventArgs);

    public delegate void LoadAssetListHandler(object sender, LoadAssetListEventArgs loadAssetListEventArgs);

    public delegate void LoadAlbumListHandler(object sender, LoadAlbumListEventArgs loadAlbumListEventArgs);

    public delegate void LoadAlbumCountInCatalogHandler(object sender, LoadAlbumCountInCatalogEventArgs loadAlbumCountEventArgs);

    public delegate void LoadAssetCountInAlbumHandler(object sender, LoadAssetCountInAlbumEventArgs loadAssetCountEventArgs);

    public delegate void LoadAssetHandler(object sender, LoadAssetEventArgs loadAssetEventArgs);

    public delegate void LoadLoggedInUserInfoHandler(object sender, LoadLoggedInUserInfoEventArgs loadLoggedInUserInfoEventArgs);

    public delegate void LoadAssetInfoHandler(object sender, LoadAssetInfoEventArgs loadAssetInfoEventArgs);

    public delegate void LoadAlbumInfoHandler(object sender, LoadAlbumInfoEventArgs loadAlbumInfoEventArgs);

    public delegate void ShareCompletionHandler(object sender, ShareCompletionEventArgs shareCompletionEventArgs);

    public delegate void LogOutHandler(object sender, LogOutEventArgs logOutEventArgs);

    internal sealed partial class OzConnection2 : IOzConnectionClass
    {
        public event LoggedInHandler LoggedInHandlerEvent;

        public event ValidateAndRefreshCurrentAccessTokenHandler ValidateAndRefreshCurrentAccessTokenHandlerEvent;

        public event CatalogCreatedHandler CatalogCreatedHandlerEvent;

        public event LoggedOutHandler LoggedOutHandlerEvent;

        public event LoadCatalogListHandler LoadCatalogListHandlerEvent;

        public event LoadAssetListHandler LoadAssetListHandlerEvent;

        public event LoadAlbumListHandler LoadAlbumListHandlerEvent;

        public event LoadAlbumCountInCatalogHandler LoadAlbumCountHandlerEvent;

        public event LoadAssetCountInAlbumHandler LoadAssetCountInAlbumHandlerEvent;

        public event LoadAssetHandler LoadAssetHandlerEvent;

        public event LoadLoggedInUserInfoHandler LoadLoggedInUserInfoHandlerEvent;

        public event LoadAssetInfoHandler LoadAssetInfoHandlerEvent;

        public event LoadAlbumInfoHandler LoadAlbumInfoHandlerEvent;

        public event ShareCompletionHandler ShareCompletionHandlerEvent;

        public event LogOutHandler LogOutHandlerEvent;

        static OzConnection2 instance = null;
        String ozClientId;
        String ozClientSecret;
        String mAccessToken;
        String mRefreshToken;
        String mUserId;
        String mAPIRootURL;
        String mAPIBaseURL;
        String mIMSBaseURL;
        Boolean isUserloggedOut;
        IDictionary<string, object> backupFailedCall;

        /// <summary>
        /// Restores the session from the secure store. Missing entries come back null, and
        /// IsLoggedIn depends only on the access token being non-null.
        /// </summary>
        OzConnection2()
        {
            mAccessToken = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_PASSWORD_STORE_RESOURCE_NAME, null);
            mRefreshToken = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_REFRESH_STORE_RESOURCE_NAME, null);
            mUserId = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, null);
            UpdateServerUrls();

            CurrentAccountInfo = new OzAccount();
            CurrentAccountInfo.AccountId = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, null);
            CurrentAccountInfo.FullName = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_FULL_NAME, null);
            CurrentAccountInfo.FirstName = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_FIRST_NAME, null);
            CurrentAccountInfo.Email = ApplicationUtils.GetSecurePasswordForUserName(OzConstants.ACCOUNT_INFO_EMAIL, null);
            CurrentAccountInfo.CurrentUploadCount = 0;
            CurrentAccountInfo.MaxUploadLimit = 0;

            // Cached account info is kept only when id, full name and email are all present;
            // otherwise it is discarded so that LoadLoggedInUserInfo fetches it again. A missing
            // first name does not discard it.
            if (CurrentAccountInfo.AccountId == null || CurrentAccountInfo.FullName == null || CurrentAccountInfo.Email == null)
            {
                CurrentAccountInfo = null;
            }
        }

        /// <summary>
        /// The finalizer closes the shared database when this singleton is collected, and it runs
        /// on the finalizer thread.
        /// </summary>
        ~OzConnection2()
        {
            DBManager.GetInstance().CloseDatabase();
        }

        /// <summary>
        /// Lazy singleton with no locking; two threads calling this at the same time for the first
        /// time can each construct an instance.
        /// </summary>
        public static OzConnection2 GetInstance()
        {
            if (instance == null)
            {
                instance = new OzConnection2();
            }

            return instance;
        }

        public IAsyncOperation<bool> ReleaseResources()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CloseDatabase();
                return true;
            });
            return someAsync.AsAsyncOperation();
        }

        public IAsyncOperation<bool> AcquireResources()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CreateOrOpenDatabase();
                return true;
            });

            return someAsync.AsAsyncOperation();
        }

        /// <summary>
        /// Server hosts come from application settings and fall back to the production hosts.
        /// Client credentials follow the API host: the dev host gets development credentials, the
        /// production host gets production credentials, and any other host gets staging
        /// credentials.
        /// </summary>
        public void UpdateServerUrls()
        {
            string strServer = ApplicationSettings.GetApplicationSettingsStringForKey("OZ_SERVER_URL", "api.photocatalog.example");
            
            mAPIRootURL = "https://" + strServer;
            mAPIBaseURL = mAPIRootURL + "/v1.0";
            mIMSBaseURL = "https://" + ApplicationSettings.GetApplicationSettingsStringForKey("IMS_SERVER_URL", "ims.signin.example");

            // The comparison is exact and case-sensitive, so a host that differs only in case or
            // has a trailing slash selects the staging credentials.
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
        /// Reflects only whether a token is held, not whether the token is still valid with the
        /// server.
        /// </summary>
        public bool IsLoggedIn()
        {
            return mAccessToken != null;
        }

        public IAsyncOperation<bool> DumpOzDatabase()
        {
            Task<bool> someAsync = Task.Run(() =>
            {
                DBManager.GetInstance().CleanDatabase();
                return true;
            });

            return someAsync.AsAsyncOperation();
        }

        public void cancelPendingImageDownloadOperations()
        {
            ImageDownloader.GetInstance().clearPendingTasks();
        }

        public void LoadLoggedInUserInfo(String response)
        {
            LoadLoggedInUserInfo(false, response);
        }

        /// <summary>
        /// Cached account info is reported without network use unless forceRefresh is set. A null
        /// response on the refresh path is reported as completion with null.
        /// </summary>
        public void LoadLoggedInUserInfo(Boolean forceRefresh, String response)
        {
            String accountInfo = null;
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
                accountInfo = CurrentAccountInfo.FullName;
                NotifyLoadLoggedInUserInfoCompletion(accountInfo);
            }
        }

        /// <summary>
        /// CurrentAccountInfo must be non-null here. The catalog id is a fresh GUID in 32-digit
        /// form with no hyphens, so each call creates a new catalog and never overwrites one.
        /// </summary>
        public void CreateDefaultCatalog()
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken" as string, mAccessToken);

            String adobeUUID = Guid.NewGuid().ToString("N");
            // The first name is inserted into the JSON without escaping, so a name containing a
            // quote or backslash produces invalid JSON. A null first name yields "'s Library".
            String payload = "{\"name\":\"" + CurrentAccountInfo.FirstName + "'s Library\"}";
            string path = mAPIBaseURL + "/catalogs/" + adobeUUID;
            NetworkManager.GetInstance().SendPutRequest(path, payload, HandleCreateCatalogOzResponse, httpCallbackParam);
        }

        public async void GetCatalogList()
        {
            ImageDownloader.GetInstance().ClearPreviousDownloadOperations();

            // isLoaded decides below whether catalog details are refreshed from the server even
            // when the database already holds catalogs.
            Boolean isLoaded = DBManager.GetInstance().LoadCatalogAndAlbumInfosFromDB();
            ConcurrentDictionary<int, CatalogInfo> filteredCatalogListResponse = DBManager.GetInstance().GetCatalogInfos();
            ConcurrentDictionary<int, AlbumInfo> filteredAlbumListResponse = DBManager.GetInstance().GetAlbumInfos();
            // A non-null catalog collection counts as cached even if it is empty, so an empty
            // collection skips the /home request entirely.
            if (filteredCatalogListResponse != null)
            {
                // The catalog-list event is raised with null even on the cached path; listeners
                // are expected to read the catalogs from the database rather than from the event.
                await DispatchQueue.DispatchAsyncBlock(() =>
                 {
                     NotifyLoadCatalogListCompletion(null);
                 });
                if(filteredAlbumListResponse != null)
                {
                    foreach (KeyValuePair<int, AlbumInfo> albumInfo in filteredAlbumListResponse)
                    {
                        // The album link is made absolute by prefixing GetOzHome() to the stored
                        // relative href.
                        OzAlbum2 albumItem = new OzAlbum2(albumInfo.Value.Name, albumInfo.Value.Type, albumInfo.Value.Id, albumInfo.Value.CatalogId, albumInfo.Value.ParentId, GetOzHome() + albumInfo.Value.Href);
                        albumItem.CatalogId = albumInfo.Value.CatalogId;

                        await DispatchQueue.DispatchAsyncBlock(() =>
                         {
                             NotifyLoadAlbumInformationCompletion(albumItem, null);
                         });

                        // Only these two album types get a count request; any other type is
                        // announced but never counted.
                        if (albumItem.Type == "albumAssets")
                        {
                            LoadAlbumCountInformation(albumItem, albumInfo.Value.CatalogId);
                        }
                        else if (albumItem.Type == "catalogAssets")
                        {
                            LoadCatalogAssetCountInformation(albumItem, albumInfo.Value.CatalogId);
                        }
                    }
                }

                // When the cached catalogs were not fully loaded, albums, album counts and catalog
                // details are fetched for every catalog, the same work done after a fresh /home
                // response.
                if (!isLoaded)
                {
                    Dictionary<string, object> catalogHttpCallbackParam = new Dictionary<string, object>();
                    catalogHttpCallbackParam.Add("accessToken" as string, mAccessToken);

                    foreach (KeyValuePair<int, CatalogInfo> catalogItem in filteredCatalogListResponse)
                    {
                        String baseURL = catalogItem.Value.Href;

                        LoadAlbumsInCatalog(catalogItem.Value.Id, 1);

                        LoadAlbumsCountInCatalog(catalogItem.Value.Id);

                        NetworkManager.GetInstance().SendGetRequest(baseURL, HandleCatalogInfoOzResponse, catalogHttpCallbackParam);
                    }
                }
            }
            else
            {
                Dictionary<string, object> catalogListHttpCallbackParam = new Dictionary<string, object>();
                catalogListHttpCallbackParam.Add("accessToken" as string, mAccessToken);

                String catalogListBaseURL = mAPIBaseURL + "/home";
                HttpResponseMessage catalogListResponse = await GetResourceAsync(catalogListBaseURL);

                if (catalogListResponse == null)
                {
                    await DispatchQueue.DispatchAsyncBlock(() =>
                     {
                         NotifyLoadCatalogListCompletion(null);
                     });
                }
                else
                {
                    // Reading .Result blocks the current thread until the body arrives; the
                    // request itself was already awaited, so only the content read blocks.
                    String catalogListResponseString = catalogListResponse.Content.ReadAsStringAsync().Result;
                    HandleCatalogListOzResponse(catalogListResponseString);

                    // The catalog list is read back from the database, so
                    // HandleCatalogListOzResponse must have stored the parsed catalogs before this
                    // line runs.
                    filteredCatalogListResponse = DBManager.GetInstance().GetCatalogInfos();
                    if (filteredCatalogListResponse != null)
                    {
                        Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
                        httpCallbackParam.Add("accessToken" as string, mAccessToken);

                        foreach (KeyValuePair<int, CatalogInfo> catalogItem in filteredCatalogListResponse)
                        {
                            String baseURL = catalogItem.Value.Href;

                            LoadAlbumsInCatalog(catalogItem.Value.Id, 1);

                            LoadAlbumsCountInCatalog(catalogItem.Value.Id);

                            NetworkManager.GetInstance().SendGetRequest(baseURL, HandleCatalogInfoOzResponse, httpCallbackParam);
                        }
                    }
                }
            }
        }

        public async void LoadAlbumsInCatalog(String catalogId, Int32 pageNo)
        {
            // The cache is consulted first; the network is used only when the database yields no
            // albums for this catalog and page. The returned flag is not used here, only the
            // collection count decides.
            Boolean isLoaded = DBManager.GetInstance().LoadAlbumInfosFromDB(catalogId, pageNo);
            ConcurrentDictionary<int, AlbumInfo> filteredAlbumListResponse = DBManager.GetInstance().GetAlbumInfos();
            // A null or empty album collection both count as a cache miss and send the request to
            // the server.
            if (filteredAlbumListResponse != null && filteredAlbumListResponse.Count > 0)
            {
                foreach (KeyValuePair<int, AlbumInfo> albumInfo in filteredAlbumListResponse)
                {
                    OzAlbum2 albumItem = new OzAlbum2(albumInfo.Value.Name, albumInfo.Value.Type, albumInfo.Value.Id, albumInfo.Value.CatalogId, albumInfo.Value.ParentId, GetOzHome() + albumInfo.Value.Href);
                    albumItem.CatalogId = albumInfo.Value.CatalogId;

                    await DispatchQueue.DispatchAsyncBlock(() =>
                    {
                        NotifyLoadAlbumInformationCompletion(albumItem, null);
                    });

                    if (albumItem.Type == "albumAssets")
                    {
                        LoadAlbumCountInformation(albumItem, albumInfo.Value.CatalogId);
                    }
                    else if (albumItem.Type == "catalogAssets")
                    {
                        LoadCatalogAssetCountInformation(albumItem, albumInfo.Value.CatalogId);
                    }
                }
            }
            else
            {
                Dictionary<string, object> albumListHttpCallbackParam = new Dictionary<string, object>();
                albumListHttpCallbackParam.Add("accessToken" as string, mAccessToken);

                // The first page carries no page parameter; later pages append "&page=N" after the
                // existing query, for example "...?subtype=jpeg&limit=1&page=2".
                String albumListBaseURL = mAPIBaseURL + "/catalogs/" + catalogId + "?subtype=jpeg&limit=1";

                if (pageNo > 1)
                {
                    albumListBaseURL += "&page=" + pageNo;
                }

                HttpResponseMessage albumListResponse = await GetResourceAsync(albumListBaseURL);

                if (albumListResponse == null)
                {
                    await DispatchQueue.DispatchAsyncBlock(() =>
                    {
                       NotifyLoadAlbumInformationCompletion(null, catalogId);
                    });
                }
                else
                {
                    String albumListResponseString = albumListResponse.Content.ReadAsStringAsync().Result;
                    HandleAlbumListOzResponse(albumListResponseString, catalogId, pageNo);

                    // Album infos are re-read from the database after the response is handled, so
                    // the handler has to persist the page before this point.
                    filteredAlbumListResponse = DBManager.GetInstance().GetAlbumInfos();
                    if (filteredAlbumListResponse != null)
                    {
                        Boolean reachedLimit = false;
                        foreach (KeyValuePair<int, AlbumInfo> albumInfo in filteredAlbumListResponse)
                        {
                            OzAlbum2 albumItem = new OzAlbum2(albumInfo.Value.Name, albumInfo.Value.Type, albumInfo.Value.Id, albumInfo.Value.CatalogId, albumInfo.Value.ParentId, GetOzHome() + albumInfo.Value.Href);
                            albumItem.CatalogId = albumInfo.Value.CatalogId;

                            await DispatchQueue.DispatchAsyncBlock(() =>
                             {
                                 NotifyLoadAlbumInformationCompletion(albumItem, null);
                             });

                            if (albumItem.Type == "albumAssets")
                            {
                                LoadAlbumCountInformation(albumItem, albumInfo.Value.CatalogId);
                            }
                            else if (albumItem.Type == "catalogAssets")
                            {
                                LoadCatalogAssetCountInformation(albumItem, albumInfo.Value.CatalogId);
                            }
                        }

                        // Asks for another page only when this page filled the pagination limit
                        // exactly; a short page, including an empty one, ends the recursion. The
                        // page number goes up by one each time, so pages 1, 2, 3 are requested in
                        // turn until one comes back short.
                        if (filteredAlbumListResponse.Count == PaginationLimits.catalogLimit)
                        {
                            reachedLimit = true;
                        }

                        if (reachedLimit)
                        {
                            // The recursive call is not awaited, so each next page is fetched
                            // concurrently with whatever the caller does after this method
                            // returns.
                            LoadAlbumsInCatalog(catalogId, ++pageNo);
                        }
                    }
                }
            }
        }

        public async void LoadAlbumsCountInCatalog(String catalogId)
        {
            Dictionary<string, object> albumListHttpCallbackParam = new Dictionary<string, object>();
            albumListHttpCallbackParam.Add("accessToken" as string, mAccessToken);

            String albumListBaseURL = mAPIBaseURL + "/catalogs/" + catalogId + "/albums/count";
            HttpResponseMessage albumListResponse = await GetResourceAsync(albumListBaseURL);
            if (albumListResponse == null)
            {
                await DispatchQueue.DispatchAsyncBlock(() =>
                   {
                       NotifyLoadAlbumCountInCatalogCompletion(null, catalogId, null, false);
                   });
            }
            else
            {
                String albumListResponseString = albumListResponse.Content.ReadAsStringAsync().Result;
                HandleAlbumCountListOzResponse(albumListResponseString, catalogId);
            }
        }

        /// <summary>
        /// The image file path is added only when given, so the response handler has to treat
        /// "imageFilePath" as an optional key.
        /// </summary>
        public void LoadAssetInformation(String catalogId, String assetId, String imageFilePath)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);
            httpCallbackParam.Add("assetId" as string, assetId);
            if (imageFilePath != null)
            {
                httpCallbackParam.Add("imageFilePath" as string, imageFilePath);
            }

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAssetInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// This overload routes the response to UpdateDBAssetAfterUpload instead of the general
        /// asset-info handler.
        /// </summary>
        public void LoadAssetInformation(String catalogId, String assetId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);
            httpCallbackParam.Add("assetId" as string, assetId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, UpdateDBAssetAfterUpload, httpCallbackParam);
        }

        public void LoadAssetInformation(String catalogId, String assetId, String shareId, IDictionary<String, String> shareProperties)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);
            httpCallbackParam.Add("assetId" as string, assetId);
            httpCallbackParam.Add("shareProperties" as string, shareProperties);
            httpCallbackParam.Add("shareId" as string, shareId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId;
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAssetInformationOzResponse, httpCallbackParam);
        }

        public void LoadAlbumInformation(OzAlbum2 albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem" as string, albumItem);
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);

            // NextUrl is expected to have no query string already, because "?limit=1&subtype=jpeg"
            // is appended directly.
            string path = albumItem.NextUrl + "?limit=1&subtype=jpeg";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumInformationOzResponse, httpCallbackParam);
        }

        public void LoadAlbumCountInformation(OzAlbum2 albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem" as string, albumItem);
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/albums/" + albumItem.AlbumId + "/assets/count";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumCountInformationOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Catalog-wide asset counts go to the same handler as per-album counts; the handler tells
        /// them apart only by the albumItem it is passed.
        /// </summary>
        public void LoadCatalogAssetCountInformation(OzAlbum2 albumItem, String catalogId)
        {
            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("albumItem" as string, albumItem);
            httpCallbackParam.Add("accessToken" as string, mAccessToken);
            httpCallbackParam.Add("catalogId" as string, catalogId);

            string path = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/count";
            NetworkManager.GetInstance().SendGetRequest(path, HandleLoadAlbumCountInformationOzResponse, httpCallbackParam);
        }

        public async void LoadAssetsInAlbum(String catalogId, String albumId, Int32 pageNo)
        {
            Boolean isLoaded = DBManager.GetInstance().LoadAssetInfosFromDB(catalogId, albumId, pageNo);
            ConcurrentDictionary<int, AssetInfo> filteredAssets = DBManager.GetInstance().GetAssetInfos();
            // A cache hit raises the list event with null and the real page number, then refreshes
            // each asset's details from the server.
            if (filteredAssets != null && filteredAssets.Count > 0)
            {
                await DispatchQueue.DispatchAsyncBlock(() =>
                 {
                     NotifyLoadAssetListCompletion(null, albumId, pageNo, -1, -1);
                 });
                if (filteredAssets.Count > 0)
                {
                    foreach (KeyValuePair<int, AssetInfo> albumInfo in filteredAssets)
                    {
                        LoadAssetInformation(catalogId, albumInfo.Value.Id);
                    }
                }
            }
            else
            {
                Dictionary<string, object> assetListHttpCallbackParam = new Dictionary<string, object>();
                assetListHttpCallbackParam.Add("accessToken" as string, mAccessToken);

                String assetListBaseURL = mAPIBaseURL + "/catalogs/" + catalogId + "/albums/" + albumId + "/assets";

                // Page 1 is requested without a query string; from page 2 on, "?page=N" is
                // appended because this URL has no other query parameters.
                if (pageNo > 1)
                {
                    assetListBaseURL += "?page=" + pageNo;
                }

                HttpResponseMessage assetListResponse = await GetResourceAsync(assetListBaseURL);

                if (assetListResponse == null)
                {
                    await DispatchQueue.DispatchAsyncBlock(() =>
                     {
                         // On a failed request the page number is reported as -1, unlike the
                         // cached path, which reports the requested page.
                         NotifyLoadAssetListCompletion(null, albumId, -1, -1, -1);
                     });
                }
                else
                {
                    String assetListResponseString = assetListResponse.Content.ReadAsStringAsync().Result;
                    HandleAssetListOzResponse(assetListResponseString, catalogId, albumId, pageNo);

                    // Asset infos are taken from the database after the handler has stored the
                    // page; each one then gets a detail request whose response goes to
                    // UpdateDBAssetAfterUpload.
                    filteredAssets = DBManager.GetInstance().GetAssetInfos();
                    if (filteredAssets != null && filteredAssets.Count > 0)
                    {
                        foreach (KeyValuePair<int, AssetInfo> albumInfo in filteredAssets)
                        {
                            LoadAssetInformation(catalogId, albumInfo.Value.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cached file name is the asset id joined to the rendition type, for example asset
        /// "a1" with rendition "thumb" becomes "a1_thumb", so each rendition of an asset gets its
        /// own file.
        /// </summary>
        public void LoadAsset(String assetId, String assetRelativeUri, String renditionType)
        {
            String fileName = assetId + "_" + renditionType;

            Dictionary<string, object> httpCallbackParam = new Dictionary<string, object>();
            httpCallbackParam.Add("fileName" as string, fileName);
            httpCallbackParam.Add("assetId" as string, assetId);
            httpCallbackParam.Add("accessToken" as string, mAccessToken);

            // assetRelativeUri is appended to the API root, not the versioned base, so it must
            // start with "/" and carry any version segment itself.
            String completeUri = mAPIRootURL + assetRelativeUri;
            ImageDownloader.GetInstance().AddDownloadRequest(completeUri, HandleLoadAssetOzResponse, httpCallbackParam);
        }

        /// <summary>
        /// Only the exact result "SUCCESS" continues to service login. Any other non-empty text is
        /// passed to listeners as the failure reason, and a null or empty result is reported as
        /// failure with no reason.
        /// </summary>
        public async void Login(String scope)
        {
            String loginResult = await FacebookLogin();
            if (loginResult != null && !loginResult.Equals(""))
            {
                if (loginResult.Equals("SUCCESS"))
                {
                    await LoginWithFacebook(scope);
                }
                else
                {
                    NotifyLoginCompletion(false, loginResult, false);
                }
            }
            else
            {
                NotifyLoginCompletion(false, null, false);
            }
        }

        /// <summary>
        /// Sign-up first performs a logout and continues only on "SUCCESS"; failures are reported
        /// through the login event with the sign-up flag set to true.
        /// </summary>
        public async void SignUp()
        {
            String loginResult = await FacebookLogout();
            if (loginResult != null && !loginResult.Equals(""))
            {
                if (loginResult.Equals("SUCCESS"))
                {
                    await SignupWithFacebook();
                }
                else
                {
                    NotifyLoginCompletion(false, loginResult, true);
                }
            }
            else
            {
                NotifyLoginCompletion(false, null, true);
            }
        }
    }
}
