/*
 * Serves catalog album counts, album pages and asset pages from the local database when it can.
 * Otherwise it sends GET requests whose replies go to handler methods, and it also runs the
 * sign-in flow. Each loader reads the database on a background task and decides whether the cached
 * data is complete. It then either notifies listeners at once or gives NetworkManager a URL, a
 * response handler and a parameter dictionary with the context that handler needs, such as
 * catalogId, pageNo and mAccessToken. Pages hold 90 items, and the album and asset loaders use the
 * same page arithmetic. Sign-in gets a code from the web authentication broker and posts it to the
 * token endpoint.
 */
using PSExpressUtilityComponent;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;
using Windows.Storage;
using Windows.Storage.Streams;

namespace OzComponent
{
    #region Public Interface

    public sealed partial class OzConnection
    {
 
        #region Private Methods
        public async void LoadAlbumsCountInCatalog(string catalogId)
        {
            //1. Load catalog from local DB first
            IDictionary<string, OzCatalog> catalogDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAllCatalogs(); });

            OzCatalog catalogItem = null;

            if (catalogDictionary != null && catalogDictionary.Count > 0 && catalogDictionary.ContainsKey(catalogId))
            {
                catalogItem = catalogDictionary[catalogId];
            }

            //2. if catalog Album count has been saved in DB
            LoadAlbumCountInCatalogHandler albumCountEvent = EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumCountTokens).InvocationList;
            // A stored count is used only when it is positive and a listener is registered. A zero
            // count, an unknown catalog or no listener all lead to a server request instead.
            if (catalogItem != null && catalogItem.AlbumCount > 0 && albumCountEvent != null)
            {
                albumCountEvent(catalogItem.CatalogId, catalogItem.AlbumCount);
            }
            else
            {
                //3. load catalog album count from server
                var httpRequestParameters = new Dictionary<string, object>();
                httpRequestParameters.Add("catalogId", catalogId);
                httpRequestParameters.Add("accessToken", mAccessToken);

                // The count endpoint is built on mAPIBaseURL, while album and asset pages below
                // are built on mAPIRootURL.
                string requestUrl = this.mAPIBaseURL + "/catalogs/" + catalogId + "/albums/count";
                NetworkManager.GetInstance().SendGetRequest(requestUrl, HandleLoadAlbumsCountInCatalogOzResponse, httpRequestParameters);
            }
        }

        public async void LoadAlbumsInCatalog(string catalogId, int pageNo)
        {
            //1. Load catalog from local DB first
            IDictionary<string, OzCatalog> catalogDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAllCatalogs(); });

            OzCatalog ozCatalog = null;
            if (catalogDictionary != null && catalogDictionary.Count > 0 && catalogDictionary.ContainsKey(catalogId))
            {
                ozCatalog = catalogDictionary[catalogId];
            }

            //If ozCatalog is empty, notify an empty result
            if (ozCatalog == null)
            {
                // An unknown catalog still completes the request, with an empty dictionary, so
                // listeners waiting on this page are not left hanging.
                DebugHelper.SendDebugNotification("Failed Call: LoadAlbumsInCatalog Catalog Dictionary is empty");

                this.NotifyLoadAlbumsInCatalogCompletion(new Dictionary<string, OzAlbum>(), pageNo);
                return;
            }

            //Total Page
            int totalPage = ozCatalog.AlbumCount / 90;

            //Last Page has remainning items;
            int lastPageSize = 90;
            if (totalPage == pageNo)
            {
                lastPageSize = ozCatalog.AlbumCount % 90;
            }

            if (pageNo > totalPage)
            {
                this.NotifyLoadAlbumsInCatalogCompletion(new Dictionary<string, OzAlbum>(), pageNo);
                return;
            }

            // Reads only the requested page from the database; its size is compared with
            // lastPageSize to decide whether the cache is complete.
            IDictionary<string, OzAlbum> ozAlbumsDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAllAlbumsInCatalog(catalogId, pageNo); });

            // A cached page is only trusted when it has exactly the expected number of items. A
            // partial page is completed from the server's next page, at the catalog's AlbumUrl.
            if (ozAlbumsDictionary != null && ozAlbumsDictionary.Count > 0 && ozAlbumsDictionary.Count == lastPageSize)
            {
                //2.1 If Album Dictionay had Albums, return back
                this.NotifyLoadAlbumsInCatalogCompletion(ozAlbumsDictionary, pageNo);
                return;
            }
            else
            {
                //2.2 else, load Album info from server
                var httpRequestParameters = new Dictionary<string, object>();
                httpRequestParameters.Add("catalogId", catalogId);
                httpRequestParameters.Add("accessToken", mAccessToken);
                httpRequestParameters.Add("pageNo", pageNo);

                string requestUrl = null;
                // An absolute https AlbumUrl is used as given, with a 90-item limit appended. Any
                // other value, including null, is treated as a path and joined to mAPIRootURL
                // without the limit.
                if (ozCatalog.AlbumUrl != null && ozCatalog.AlbumUrl.StartsWith("https"))
                {
                    requestUrl = ozCatalog.AlbumUrl + "?limit=90";
                }
                else
                {
                    requestUrl = this.mAPIRootURL + ozCatalog.AlbumUrl;
                }

                // pageNo and catalogId travel in the parameters so the response handler can tell
                // which page the reply belongs to.
                NetworkManager.GetInstance().SendGetRequest(requestUrl, HandleLoadAlbumsInCatalogOzResponse, httpRequestParameters);
            }
        }

        public async void LoadAssetsInAlbum(string catalogId, string albumId, int pageNo)
        {
            // Loads every stored album in the catalog, without a page number, only to look up this
            // album's CountOfAssets and NextUrl.
            IDictionary<string, OzAlbum> albumDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAllAlbumsInCatalog(catalogId); });
            OzAlbum ozAlbum;
            // An album not stored gives an empty page, as an unknown catalog does for albums.
            if (albumDictionary == null || !albumDictionary.TryGetValue(albumId, out ozAlbum))
            {
                this.NotifyLoadAssetsInAlbumCompletion(new Dictionary<string, OzAsset>(), pageNo);
                return;
            }

            // Uses the same paging as albums, based on the album's asset count. Example: 95 assets
            // give totalPage 1, so page 0 expects 90, page 1 expects 5, and page 2 returns empty.
            int totalPage = ozAlbum.CountOfAssets / 90;

            //Last Page has remainning items;
            int lastPageSize = 90;
            if (totalPage == pageNo)
            {
                lastPageSize = ozAlbum.CountOfAssets % 90;
            }

            if (pageNo > totalPage)
            {
                this.NotifyLoadAssetsInAlbumCompletion(new Dictionary<string, OzAsset>(), pageNo);
                return;
            }
            
            IDictionary<string, OzAsset> assetDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAssetsInAlbum(catalogId, albumId, pageNo); });

            if (assetDictionary != null && assetDictionary.Count > 0 && assetDictionary.Count == lastPageSize)
            {
                this.NotifyLoadAssetsInAlbumCompletion(assetDictionary, pageNo);
                return;
            }
            else
            {
                var httpRequestParameters = new Dictionary<string, object>();
                // The album object itself is passed along so the response handler can use it
                // without another database read.
                httpRequestParameters.Add("albumItem", ozAlbum);
                httpRequestParameters.Add("catalogId", catalogId);
                httpRequestParameters.Add("albumId", albumId);
                httpRequestParameters.Add("accessToken", mAccessToken);
                httpRequestParameters.Add("pageNo", pageNo);

                string requestUrl = null;
                // NextUrl is used unchanged when it is absolute https; otherwise it is joined to
                // mAPIRootURL, as with album pages.
                if (ozAlbum.NextUrl != null && ozAlbum.NextUrl.StartsWith("https"))
                {
                    requestUrl = ozAlbum.NextUrl;
                }
                else
                { 
                    requestUrl = this.mAPIRootURL + ozAlbum.NextUrl;
                }

                NetworkManager.GetInstance().SendGetRequest(requestUrl, HandleLoadAssetsInAlbumOzResponse, httpRequestParameters);
            }
        }

        /// <summary>
        /// Sends the server request only when the database has no catalogs at all. Any stored
        /// catalog, even one, is taken as the full list.
        /// </summary>
        private async void LoadCatalogListFromLocalDB()
        {
            //1. Load catalog list from local DB first
            IDictionary<string, OzCatalog> catalogDictionary = await Task.Run(() => { return DBManager.GetInstance().GetAllCatalogs(); });

            //If the catalog doesn't exist in device db, it needs to load from server
            if (catalogDictionary == null || catalogDictionary.Count == 0)
            {
                var requestParameters = new Dictionary<string, object>();
                requestParameters.Add("accessToken", mAccessToken);
                string apiUrl = this.mAPIBaseURL + "/catalogs?role=any";
                // The role=any query asks for the catalog list regardless of role, and
                // handleGetCatalogListResponse receives the reply.
                NetworkManager.GetInstance().SendGetRequest(apiUrl, handleGetCatalogListResponse, requestParameters);
            }
            else
            {
                // CatalogInfo must be set before the notification, since listeners read the list
                // from it.
                this.CatalogInfo = catalogDictionary;
                this.NotifyGetCatalogListCompletion();
            }
        }

        /// <summary>
        /// Tells the login listeners how the sign-in ended: the user's full name, or null or
        /// empty when it failed.
        /// </summary>
        private void LoggedIn(string fullName)
        {
            // InvocationList is null when no handler is registered, so the check below avoids
            // calling a null delegate.
            LoggedInHandler loggedInEvent = EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList;
            if (loggedInEvent != null)
            {
                loggedInEvent(fullName);
            }
        }

        private async void AuthorizeUser(string scope)
        {
            // A token already held skips the browser step and goes straight to loading the user's
            // info.
            if (mAccessToken != null)
            {
                this.LoadLoggedInUserInfo(null);
                return;
            }

            // The redirect URI is the app's own callback URI, which lets the broker recognise when
            // the sign-in flow has finished.
            Uri callbackUri = WebAuthenticationBroker.GetCurrentApplicationCallbackUri();
            // Any Japanese culture, "ja" or a regional one such as "ja-JP", selects ja_JP; every
            // other culture gets en_US.
            string locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ja") ? "ja_JP" : "en_US";
            string authorizeUrl = this.mIMSBaseURL + "/ims/authorize/v1?";
            // Combines the caller's scope with openid and creative_sdk into one comma-separated
            // scope value; the state value is passed unescaped.
            authorizeUrl = authorizeUrl + "client_id=" + this.ozClientId
                + "&redirect_uri=" + Uri.EscapeUriString(callbackUri.AbsoluteUri)
                + "&scope=" + scope
                + ",openid,creative_sdk&force_marketing_permission=true&locale=" + locale
                + "&state={\"ac\":\"psxmetro\"}";
            Uri authorizeUri = new Uri(authorizeUrl);
            Uri responseUri = null;

            try
            {
                WebAuthenticationResult authResult = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None, authorizeUri);

                if (authResult.ResponseStatus == WebAuthenticationStatus.Success)
                {
                    string code = string.Empty;
                    responseUri = new Uri(authResult.ResponseData);
                    // Uri.Query starts with '?', so splitting on it leaves an empty first element
                    // and the query text in the second. A reply with no query leaves only one
                    // element, and the index below throws into the catch, which reports failure.
                    string[] queryParts = responseUri.Query.Split('?');
                    string[] pairs = queryParts[1].Split('&');
                    if (pairs.Length > 0)
                    {
                        for (int index = 0; index < pairs.Length; index++)
                        {
                            // A pair without '=' has no second element and also throws into the
                            // catch. If no code key is found, code stays empty and the token
                            // request is still sent.
                            string[] keyValue = pairs[index].Split('=');
                            if (keyValue[0].Equals("code"))
                            {
                                code = keyValue[1];
                                break;
                            }
                        }
                    }

                    // The code is checked for access_denied so that a refused consent is reported
                    // as a failed sign-in, with no token request.
                    if (code.Contains("access_denied"))
                    {
                        LoggedIn(null);
                        return;
                    }

                    var requestParameters = new Dictionary<string, object>();
                    requestParameters.Add("accessToken", mAccessToken);
                    requestParameters.Add("scope", scope);

                    var authorizationParameters = new Dictionary<string, string>();
                    // These are the form fields of the token POST: the code, the client id and
                    // secret, and the grant type. HandleLoginOzResponse receives the reply along
                    // with the scope.
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CODE, code);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_ID, this.ozClientId);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_SECRET, this.ozClientSecret);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_GRANT_TYPE, OzConstants.OZ_AUTHORIZATION_TYPE);

                    string tokenUrl = this.mIMSBaseURL + "/ims/token/v1";
                    NetworkManager.GetInstance().SendPostRequest(tokenUrl, authorizationParameters, HandleLoginOzResponse, requestParameters);
                }
                else if (authResult.ResponseStatus == WebAuthenticationStatus.ErrorHttp)
                {
                    // An HTTP error from the broker reports null, while any other non-success
                    // status, such as the user cancelling, reports an empty string, so listeners
                    // can tell the two apart.
                    LoggedIn(null);
                }
                else
                {
                    LoggedIn("");
                }
            }
            catch (Exception)
            {
                // Any exception, whether from the broker, from Uri parsing or from the query
                // indexing above, ends as a failed sign-in rather than escaping the async void
                // method.
                LoggedIn(null);
            }
        }
        #endregion
    }
    #endregion
}
