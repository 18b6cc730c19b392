/*
 * Handles the replies to requests this connection sends to the Oz server. Most handlers read the
 * body, ask checkForOzError whether it is an error reply, and parse the JSON that follows the
 * first 13 characters. They then update the model objects and the database through DBManager and
 * raise the matching event through its EventRegistrationTokenTable. The stateInfo dictionary sent
 * with each request carries the ids and objects a handler reads, such as assetId, albumItem,
 * catalogId and pageNo, so the caller must supply those keys. The paging handlers share ReadOzPage
 * and NextPageUrl, while the sign-in and refresh handlers keep the tokens in fields and in the
 * secure store and replay a held call in backupFailedCall.
 */
using FBComponent;
using PSExpressUtilityComponent;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Data.Json;
using Windows.Storage;
namespace OzComponent
{
	public sealed partial class OzConnection : IOzConnectionClass
	{
		/// <summary>
		/// Chooses between two flows by whether stateInfo holds "imageFilePath". With it, the
		/// load-asset-info listeners get the asset's id, links, payload and that path, or null
		/// links and payload on failure. Without it, the reply continues a share: shareProperties
		/// is filled and either a new asset or a new revision is created.
		/// </summary>
		private void HandleLoadAssetInformationOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			string content = null;
			if (response != null)
			{
				// Result blocks until the body is read; a null response leaves content null, which
				// the failure test below catches.
				content = response.Content.ReadAsStringAsync().Result;
			}
			string errorMessage = null;
			double errorCode = -1.0;
			JsonObject errorObject = null;
			// checkForOzError returns false for null or empty text, so the content == null test on
			// the next line is what turns a missing response into a failure.
			bool hasError = this.checkForOzError(content, out errorMessage, out errorCode, out errorObject);
			bool isFailed = hasError || content == null;
			if (isFailed)
			{
				bool hasImageFilePath = stateInfo.ContainsKey("imageFilePath");
				if (hasImageFilePath)
				{
					// On failure the listeners get the requested asset id from stateInfo, not one
					// from the reply, with null links and payload.
					EventRegistrationTokenTable<LoadAssetInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetInfoRegistrations).InvocationList((string)stateInfo["assetId"], null, null, (string)stateInfo["imageFilePath"]);
				}
				else
				{
					(stateInfo["shareProperties"] as IDictionary<string, string>)["LINK_LATEST_REVISION"] = null;
					(stateInfo["shareProperties"] as IDictionary<string, string>)["OZ_ASSET_ID"] = (stateInfo["assetId"] as string);
					// A failed share loses its images, and the completion listeners get the share
					// id with an empty string and null.
					ShareHelper2.deleteImages(stateInfo["shareId"] as string);
					if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref this.shareCompletionHandlerTokens).InvocationList != null)
					{
						EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref this.shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "", null);
					}
				}
			}
			else
			{
				// checkForOzError already parsed this same substring without throwing, so the text
				// is long enough and is valid JSON here.
				JsonValue jsonValue = JsonValue.Parse(content.Substring(13));
				JsonObject payload = null;
				// The payload is optional and stays null when absent; the links object on the next
				// line is read with no presence check.
				bool hasPayload = jsonValue.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_PAYLOAD);
				if (hasPayload)
				{
					payload = jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_PAYLOAD);
				}
				JsonObject links = jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS);
				string masterAssetId = null;
				string revisionAssetId = null;
				// The revision link counts only when its key is present and its object is
				// non-null; otherwise revisionAssetId stays null and is written as null below.
				bool hasLatestRevision = (jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_LATEST_REVISION) && jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_LATEST_REVISION) != null);
				if (hasLatestRevision)
				{
					revisionAssetId = jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_LATEST_REVISION).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
				}
				// Same rule as the revision link: a missing master link leaves masterAssetId null
				// in shareProperties.
				bool hasMaster = (jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_MASTER) && jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_MASTER) != null);
				if (hasMaster)
				{
					masterAssetId = jsonValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS).GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_MASTER).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
				}
				bool hasImageFilePath = stateInfo.ContainsKey("imageFilePath");
				if (hasImageFilePath)
				{
					// On success the id comes from the reply's "_id" field rather than from
					// stateInfo.
					EventRegistrationTokenTable<LoadAssetInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetInfoRegistrations).InvocationList(jsonValue.GetObject().GetNamedString("_id"), links, payload, (string)stateInfo["imageFilePath"]);
				}
				else
				{
					(stateInfo["shareProperties"] as IDictionary<string, string>)["LINK_MASTER"] = masterAssetId;
					(stateInfo["shareProperties"] as IDictionary<string, string>)["LINK_LATEST_REVISION"] = revisionAssetId;
					(stateInfo["shareProperties"] as IDictionary<string, string>)["OZ_ASSET_ID"] = (stateInfo["assetId"] as string);
					// With "DUPLICATE_MASTER" set, the OZ_ASSET_ID written just above is removed
					// again and a new asset is created. Otherwise a revision is added to the asset
					// whose id was stored.
					bool isDuplicateMaster = (stateInfo["shareProperties"] as IDictionary<string, string>).ContainsKey("DUPLICATE_MASTER");
					if (isDuplicateMaster)
					{
						(stateInfo["shareProperties"] as IDictionary<string, string>).Remove("OZ_ASSET_ID");
						this.UploadImageToRevelCreateNewAsset(stateInfo["shareId"] as string, stateInfo);
					}
					else
					{
						this.CreateNewAssetRevisionOnOz(stateInfo["shareId"] as string, stateInfo);
					}
				}
			}
		}

		/// <summary>
		/// Takes an album's thumbnail from its first asset, saves the album and hands it to the
		/// listeners. A failed reply hands them the album unchanged.
		/// </summary>
		private void HandleLoadAlbumInformationOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			// stateInfo must hold an OzAlbum under "albumItem"; the same object is updated and
			// passed to the listeners.
			OzAlbum albumItemInfo = stateInfo["albumItem"] as OzAlbum;
			string content = null;
			if (response != null)
			{
				content = response.Content.ReadAsStringAsync().Result;
			}
			string errorMessage = null;
			double errorCode = -1.0;
			JsonObject errorObject = null;
			bool hasError = this.checkForOzError(content, out errorMessage, out errorCode, out errorObject);
			bool isFailed = hasError || content == null;
			if (isFailed)
			{
				if (EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumInfoRegistrations).InvocationList != null)
				{
					EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumInfoRegistrations).InvocationList(albumItemInfo);
				}
			}
			else
			{
				try
				{
					JsonValue jsonValue = JsonValue.Parse(content.Substring(13));
					JsonArray assetArray = jsonValue.GetObject().GetNamedArray(OzConstants.ASSET_INFO_ASSET_GROUP);
					Dictionary<string, OzAsset> assets = new Dictionary<string, OzAsset>();
					// ParseForAssetInformation keeps the first asset for a repeated id and puts a
					// placeholder image in place of any missing rendition link.
					this.ParseForAssetInformation(assetArray, assets);
					bool hasAssets = assets != null && assets.Count > 0;
					if (hasAssets)
					{
						// The first entry in the dictionary's enumeration supplies both the
						// thumbnail id and its 2X rendition link.
						albumItemInfo.ThumbAssetId = assets.ElementAt(0).Key;
						albumItemInfo.ThumbAssetOzPath = assets.ElementAt(0).Value.Link2XRendition;
					}
					// The album is stored even when the reply had no assets, keeping whatever
					// thumbnail values it already held.
					DBManager.GetInstance().UpdateAlbumThumbInfoInDatabase(albumItemInfo);
					EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumInfoRegistrations).InvocationList(albumItemInfo);
				}
				catch
				{
					// A reply that cannot be read or stored reaches the listeners as a failure does.
					EventRegistrationTokenTable<LoadAlbumInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumInfoRegistrations).InvocationList?.Invoke(albumItemInfo);
				}
			}
		}

		/// <summary>
		/// Stores an album's asset count from the reply and reports the catalog id, album id and
		/// count. A failed reply reports 0 and leaves the stored count untouched.
		/// </summary>
		private void HandleLoadAlbumCountInformationOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			string content = null;
			if (response != null)
			{
				content = response.Content.ReadAsStringAsync().Result;
			}
			string errorMessage = null;
			double errorCode = -1.0;
			JsonObject errorObject = null;
			bool hasError = this.checkForOzError(content, out errorMessage, out errorCode, out errorObject);
			OzAlbum albumItemInfo = stateInfo["albumItem"] as OzAlbum;
			bool isFailed = hasError || content == null;
			if (isFailed)
			{
				if (EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetCountInAlbumRegistrations).InvocationList != null)
				{
					EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetCountInAlbumRegistrations).InvocationList((string)stateInfo["catalogId"], ((OzAlbum)stateInfo["albumItem"]).AlbumId, 0);
				}
			}
			else
			{
				JsonValue jsonValue = JsonValue.Parse(content.Substring(13));
				// The JSON number is cast to int, so 12.0 becomes 12.
				albumItemInfo.CountOfAssets = (int)jsonValue.GetObject().GetNamedNumber(OzConstants.ALBUM_INFO_ASSET_COUNT);
				DBManager.GetInstance().UpdateAlbumCountInDatabase(albumItemInfo);
				if (EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetCountInAlbumRegistrations).InvocationList != null)
				{
					EventRegistrationTokenTable<LoadAssetCountInAlbumHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetCountInAlbumRegistrations).InvocationList((string)stateInfo["catalogId"], ((OzAlbum)stateInfo["albumItem"]).AlbumId, albumItemInfo.CountOfAssets);
				}
			}
		}

		/// <summary>
		/// Stores a catalog's album count and reports it with the catalog id. A failed reply
		/// reports -1 for the id from stateInfo.
		/// </summary>
		private async void HandleLoadAlbumsCountInCatalogOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			string responseText = null;
			if (response != null)
			{
				responseText = response.Content.ReadAsStringAsync().Result;
			}
			string errorMessage = null;
			double errorCode = -1.0;
			JsonObject errorJsonObject = null;
			bool hasError = this.checkForOzError(responseText, out errorMessage, out errorCode, out errorJsonObject);
			// The catalog list is read from the database off the calling thread. An empty or null
			// result, or one without this catalog, leaves the catalog unset, which the success
			// path reports below.
			IDictionary<string, OzCatalog> catalogDictionary = await Task.Run<IDictionary<string, OzCatalog>>(OzConnection.GetCatalogDictionary);
			OzCatalog catalog = null;
			bool hasCatalogs = catalogDictionary != null && catalogDictionary.Count > 0;
			if (hasCatalogs)
			{
				catalogDictionary.TryGetValue(stateInfo["catalogId"] as string, out catalog);
			}
			// The failure test comes after the catalog lookup, so the database read runs even for
			// a failed reply.
			bool isFailed = hasError || responseText == null;
			if (isFailed)
			{
				if (EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList != null)
				{
					EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList(stateInfo["catalogId"] as string, -1);
				}
			}
			else
			{
				try
				{
					JsonValue jsonValue = JsonValue.Parse(responseText.Substring(13));
					if (catalog == null)
					{
						DebugHelper.SendDebugNotification("HandleLoadAlbumsCountInCatalogOzResponse: catalogDictionary is empty");
						// A missing catalog is reported as an empty id with 0, which listeners can
						// tell apart from the -1 of a failed reply.
						EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList("", 0);
					}
					else
					{
						// With total_count 4 the stored and reported count is 5.
						int totalCount = (int)jsonValue.GetObject().GetNamedNumber("total_count");
						catalog.AlbumCount = totalCount + 1;
						DBManager.GetInstance().UpdateAlbumCountForACatalogInDatabase(catalog);
						if (EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList != null)
						{
							EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList(catalog.CatalogId, catalog.AlbumCount);
						}
					}
				}
				catch (Exception)
				{
					// A reply that cannot be read or stored reaches the listeners as a failure does.
					EventRegistrationTokenTable<LoadAlbumCountInCatalogHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAlbumCountTokens).InvocationList?.Invoke(stateInfo["catalogId"] as string, -1);
				}
			}
		}

		/// <summary>
		/// Parses one page of an album's assets, stores it with the album's link to the next page
		/// and hands it to the listeners; a failed page reaches them empty.
		/// </summary>
		private async void HandleLoadAssetsInAlbumOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			// The same OzAlbum object gets its NextUrl changed and is then written back to the
			// database.
			OzAlbum albumItem = stateInfo["albumItem"] as OzAlbum;
			Dictionary<string, OzAsset> assets = new Dictionary<string, OzAsset>();
			// ReadOzPage gives null for no response or an error reply, and the listeners then get
			// the empty dictionary created above.
			JsonObject page = await this.ReadOzPage(response);
			if (page != null)
			{
				this.ParseForAssetInformation(page.GetNamedArray(OzConstants.ASSET_INFO_ASSET_GROUP), assets);
				// On the last page NextUrl becomes null and is stored that way.
				albumItem.NextUrl = this.NextPageUrl(page);
				// Both database writes run off the calling thread and finish before the listeners
				// are told.
				await Task.Run(() =>
				{
					DBManager.GetInstance().AddAssetListToDatabase(stateInfo["catalogId"] as string, stateInfo["albumId"] as string, assets);
					DBManager.GetInstance().UpdateAlbumNextUrlInDatabase(albumItem);
				});
			}
			// pageNo must be a boxed int in stateInfo; it is passed back unchanged so listeners
			// can match the page to their request.
			this.NotifyLoadAssetsInAlbumCompletion(assets, (int)stateInfo["pageNo"]);
		}

		/// <summary>
		/// Parses a page of a catalog's albums, stores it after the albums stored before with the
		/// catalog's link to the next page, and hands the listeners the asked page as now stored;
		/// a failed page reaches them empty. The catalog's default album, which holds all its
		/// assets and which the stored album count (one more than the server's) counts, is stored
		/// first.
		/// </summary>
		private async void HandleLoadAlbumsInCatalogOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			string catalogId = stateInfo["catalogId"] as string;
			// The page number is read before any await so it is at hand for both the database
			// query and the notification.
			int pageNo = (int)stateInfo["pageNo"];
			IDictionary<string, OzAlbum> albums = new Dictionary<string, OzAlbum>();
			JsonObject page = await this.ReadOzPage(response);
			IDictionary<string, OzCatalog> catalogs = await Task.Run(() => DBManager.GetInstance().GetAllCatalogs());
			// A missing page, an empty catalog table or an unknown catalog id all end with the
			// listeners getting an empty dictionary for this page.
			if (page != null && catalogs != null && catalogs.ContainsKey(catalogId))
			{
				OzCatalog catalog = catalogs[catalogId];
				// The default album is added only while the catalog has no stored albums at all.
				// For catalog "c1" its id is "c1default", and its NextUrl starts from the
				// catalog's asset URL.
				if (await Task.Run(() => DBManager.GetInstance().GetAllAlbumsInCatalog(catalogId)) == null)
				{
					albums.Add(catalogId + "default", new OzAlbum { AlbumId = catalogId + "default", AlbumName = catalog.CatalogName, CatalogId = catalogId, CreatedTime = catalog.CreatedTime, UpdatedTime = catalog.UpdatedTime, NextUrl = catalog.AssetUrl });
				}
				foreach (IJsonValue albumValue in page.GetNamedArray(OzConstants.ALBUM_INFO_ALBUM_GROUP))
				{
					JsonObject album = albumValue.GetObject();
					OzAlbum albumItem = new OzAlbum();
					albumItem.AlbumId = album.GetNamedString(OzConstants.ALBUM_INFO_ALBUM_ID);
					albumItem.AlbumName = album.GetNamedString(OzConstants.ALBUM_INFO_ALBUM_NAME);
					albumItem.CatalogId = catalogId;
					albumItem.CreatedTime = album.GetNamedString(OzConstants.ALBUM_INFO_ALBUM_CREATED_TIME);
					albumItem.UpdatedTime = album.GetNamedString(OzConstants.ALBUM_INFO_ALBUM_UPDATED_TIME);
					// Each album's NextUrl starts at the first page of its assets, the
					// "/rels/assets" href prefixed with mAPIRootURL.
					albumItem.NextUrl = mAPIRootURL + album.GetNamedObject(OzConstants.ALBUM_INFO_ALBUM_LINKS).GetNamedObject("/rels/assets").GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
					// The indexer lets a repeated album id replace the earlier one instead of
					// throwing.
					albums[albumItem.AlbumId] = albumItem;
				}
				// On the last page the catalog keeps its previous AlbumUrl rather than storing
				// null.
				catalog.AlbumUrl = this.NextPageUrl(page) ?? catalog.AlbumUrl;
				await Task.Run(() =>
				{
					DBManager.GetInstance().AddAlbumListToDatabase(catalogId, albums);
					DBManager.GetInstance().UpdateCatalogAlbumUrlInDatabase(catalog);
					// The parsed albums are replaced by the stored rows for pageNo before the
					// listeners see them.
					albums = DBManager.GetInstance().GetAllAlbumsInCatalog(catalogId, pageNo);
				});
			}
			this.NotifyLoadAlbumsInCatalogCompletion(albums, pageNo);
		}

		/// <summary>
		/// The page's JSON, or null for no response or an Oz error.
		/// </summary>
		private async Task<JsonObject> ReadOzPage(HttpResponseMessage response)
		{
			// The body is awaited here rather than read through Result as in the older handlers.
			string content = response == null ? null : await response.Content.ReadAsStringAsync();
			string errorMessage = null;
			double errorCode = -1.0;
			JsonObject errorObject = null;
			// Unlike the handlers above, a null body is tested before checkForOzError, so the
			// failure test is a single condition.
			if (content == null || this.checkForOzError(content, out errorMessage, out errorCode, out errorObject))
			{
				return null;
			}
			// The same first 13 characters are skipped as in checkForOzError, whose parse already
			// succeeded.
			return JsonValue.Parse(content.Substring(13)).GetObject();
		}

		/// <summary>
		/// The absolute URL of the page after this one, null on the last page.
		/// </summary>
		private string NextPageUrl(JsonObject page)
		{
			// Both album and asset pages keep their paging links under the ALBUM_INFO_ALBUM_LINKS
			// key; a page without it, or without "next", is the last.
			if (!page.ContainsKey(OzConstants.ALBUM_INFO_ALBUM_LINKS) || !page.GetNamedObject(OzConstants.ALBUM_INFO_ALBUM_LINKS).ContainsKey("next"))
			{
				return null;
			}
			// The next link's href is prefixed with mAPIRootURL to make the absolute URL.
			return mAPIRootURL + page.GetNamedObject(OzConstants.ALBUM_INFO_ALBUM_LINKS).GetNamedObject("next").GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
		}

		/// <summary>
		/// Raises the asset-list event only when a listener is registered, passing the page number
		/// with the assets.
		/// </summary>
		private void NotifyLoadAssetsInAlbumCompletion(IDictionary<string, OzAsset> assetDictionary, int pageNo)
		{
			if (EventRegistrationTokenTable<LoadAssetListHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetListRegistrations).InvocationList != null)
			{
				EventRegistrationTokenTable<LoadAssetListHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetListRegistrations).InvocationList(assetDictionary, pageNo);
			}
		}

		/// <summary>
		/// Saves a downloaded rendition in the temporary folder as "assetId_rendition" and hands
		/// its path to the listeners, or null when the download failed.
		/// </summary>
		private async void HandleLoadAssetOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			string imageFilePath = null;
			// Anything other than a success status, or no response, leaves imageFilePath null and
			// writes no file.
			if (response != null && response.IsSuccessStatusCode)
			{
				// ReplaceExisting overwrites an earlier download with the same name, so the same
				// rendition can be fetched again.
				StorageFile imageFile = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(stateInfo["fileName"] as string, CreationCollisionOption.ReplaceExisting);
				using (Stream imageStream = await imageFile.OpenStreamForWriteAsync())
				{
					// The using block closes the stream before the path is reported, so the file
					// is fully written when listeners open it.
					await response.Content.CopyToAsync(imageStream);
				}
				imageFilePath = imageFile.Path;
			}
			// The asset id comes from stateInfo, so listeners can match the path to their request
			// even on failure.
			this.NotifyLoadAssetCompletion(stateInfo["assetId"] as string, imageFilePath);
		}

		/// <summary>
		/// Raises the load-asset event only when a listener is registered.
		/// </summary>
		private void NotifyLoadAssetCompletion(string assetId, string imageFilePath)
		{
			if (EventRegistrationTokenTable<LoadAssetHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetRegistrations).InvocationList != null)
			{
				EventRegistrationTokenTable<LoadAssetHandler>.GetOrCreateEventRegistrationTokenTable(ref this.loadAssetRegistrations).InvocationList(assetId, imageFilePath);
			}
		}

		/// <summary>
		/// No reply, or any "error" key in the sign-in reply, reports a null user. On success, the
		/// tokens must be stored before the exchange call, because the exchange sends mAccessToken.
		/// </summary>
		private void HandleLoginOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			if (response == null)
			{
				this.NotifyLoadLoggedInUserInfoCompletion(null);
				return;
			}
			string responseText = response.Content.ReadAsStringAsync().Result;
			// The sign-in reply is parsed whole, without the 13-character skip used for Oz
			// replies.
			JsonValue loggedInUserValue = JsonValue.Parse(responseText);
			bool hasError = loggedInUserValue.GetObject().ContainsKey("error");
			if (hasError)
			{
				this.NotifyLoadLoggedInUserInfoCompletion(null);
			}
			else
			{
				// Clearing isUserloggedOut lets a later failed refresh show the sign-in prompt and
				// log out again.
				this.isUserloggedOut = false;
				this.mAccessToken = loggedInUserValue.GetObject().GetNamedString(OzConstants.AUTHENTICATION_ACCESS_TOKEN);
				this.mRefreshToken = loggedInUserValue.GetObject().GetNamedString(OzConstants.AUTHENTICATION_REFRESH_TOKEN);
				this.IMSExchangeForAccessToken(stateInfo["scope"] as string);
				// The scope is saved as the "SSO_OPTION" application setting.
				ApplicationSettings.SetApplicationSettingsStringForKey("SSO_OPTION", stateInfo["scope"] as string);
				// The raw sign-in reply goes to LoadLoggedInUserInfo, while the refresh path
				// passes null instead.
				this.LoadLoggedInUserInfo(responseText);
			}
		}

		/// <summary>
		/// Only one scope value starts an exchange; any other scope, or null, does nothing. The
		/// current access token and the client id and secret are posted, and the reply goes to
		/// HandleIMSExchangeForAccessTokenResponse.
		/// </summary>
		private void IMSExchangeForAccessToken(string scope)
		{
			bool isFacebookScope = scope != null && scope.Equals("facebook");
			if (isFacebookScope)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("access_token", this.mAccessToken);
				parameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_ID, this.ozClientId);
				parameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_SECRET, this.ozClientSecret);
				string url = this.mIMSBaseURL + "/ims/exchange/access_token";
				NetworkManager.GetInstance().SendPostRequest(url, parameters, this.HandleIMSExchangeForAccessTokenResponse, null);
			}
		}

		/// <summary>
		/// Sends the current access token and client id to the validation endpoint as query
		/// parameters; the reply goes to HandleValidateAndRefreshCurrentAccessTokenOzResponse.
		/// </summary>
		public void ValidateAndRefreshCurrentAccessToken()
		{
			string url = this.mIMSBaseURL + "/ims/validate_token/v1?client_id=" + this.ozClientId + "&token=" + this.mAccessToken;
			NetworkManager.GetInstance().SendGetRequest(url, this.HandleValidateAndRefreshCurrentAccessTokenOzResponse, null);
		}

		private void HandleValidateAndRefreshCurrentAccessTokenOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			// Only a 200 reply is read. No response, any other status, or an "error" key in the
			// body raises no event and starts no refresh.
			bool isSuccess = response != null && response.IsSuccessStatusCode && (int)response.StatusCode == 200;
			if (isSuccess)
			{
				string responseText = response.Content.ReadAsStringAsync().Result;
				JsonValue jsonValue = JsonValue.Parse(responseText);
				bool hasError = jsonValue.GetObject().ContainsKey("error");
				if (!hasError)
				{
					// The body must have a boolean "valid" field.
					bool isValid = jsonValue.GetObject().GetNamedBoolean("valid");
					if (EventRegistrationTokenTable<ValidateAndRefreshCurrentAccessTokenHandler>.GetOrCreateEventRegistrationTokenTable(ref this.validateAccessTokenRegistrations).InvocationList != null)
					{
						EventRegistrationTokenTable<ValidateAndRefreshCurrentAccessTokenHandler>.GetOrCreateEventRegistrationTokenTable(ref this.validateAccessTokenRegistrations).InvocationList(isValid);
					}
					// Listeners hear the result first; an invalid token then starts
					// RefreshAccessToken with null.
					if (!isValid)
					{
						this.RefreshAccessToken(null);
					}
				}
			}
		}

		private void HandleIMSExchangeForAccessTokenResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			// Only a body with "facebook_token" changes anything: existing social-network
			// credentials are deleted before the new token is stored.
			if (response == null)
			{
				return;
			}
			string responseText = response.Content.ReadAsStringAsync().Result;
			JsonValue jsonValue = JsonValue.Parse(responseText);
			if (!jsonValue.GetObject().ContainsKey("facebook_token"))
			{
				return;
			}
			string facebookToken = jsonValue.GetObject().GetNamedString("facebook_token");
			FBConnection.GetInstance().DeleteAllCredentials();
			// The new token is stored with FACEBOOK_ACCESSTOKEN_RESOURCE as both the resource and
			// the user name.
			ApplicationUtils.StoreSecurePassword(OzConstants.FACEBOOK_ACCESSTOKEN_RESOURCE, OzConstants.FACEBOOK_ACCESSTOKEN_RESOURCE, facebookToken);
		}

		private void HandleRefreshAccessTokenOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
		{
			// A refresh that reached no server sends the call waiting for it a nil response, and
			// the user stays signed in.
			if (response == null)
			{
				// The field is cleared before the callback runs, so a call the callback itself
				// holds in backupFailedCall is not wiped out afterwards.
				IDictionary<string, object> failedCall = this.backupFailedCall;
				this.backupFailedCall = null;
				if (failedCall != null)
				{
					(failedCall["callBack"] as Action<HttpResponseMessage, Dictionary<string, object>>)(null, failedCall["stateInfo"] as Dictionary<string, object>);
				}
				return;
			}
			string responseText = response.Content.ReadAsStringAsync().Result;
			JsonValue jsonValue = JsonValue.Parse(responseText);
			bool hasError = jsonValue.GetObject().ContainsKey("error");
			// An error reply logs out only a user not already logged out, so the prompt shows
			// once; the held call is dropped without being answered.
			if (hasError)
			{
				if (!this.isUserloggedOut)
				{
					ApplicationNotifications.ShowSingleStringTextNotification("There was a problem accessing your Adobe Revel account. Please sign in again.");
					this.Logout();
				}
				this.backupFailedCall = null;
			}
			else
			{
				this.mAccessToken = jsonValue.GetObject().GetNamedString(OzConstants.AUTHENTICATION_ACCESS_TOKEN);
				this.mRefreshToken = jsonValue.GetObject().GetNamedString(OzConstants.AUTHENTICATION_REFRESH_TOKEN);
				// A fresh account object replaces the current one, with both upload figures reset
				// to 0.
				this.CurrentAccountInfo = new OzAccount();
				this.CurrentAccountInfo.AccountId = jsonValue.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_ACCOUNT_ID);
				this.CurrentAccountInfo.FullName = jsonValue.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_FULL_NAME);
				this.CurrentAccountInfo.FirstName = jsonValue.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_FIRST_NAME);
				this.CurrentAccountInfo.Email = jsonValue.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_EMAIL);
				this.CurrentAccountInfo.CurrentUploadCount = 0.0;
				this.CurrentAccountInfo.MaxUploadLimit = 0.0;
				// Each value goes to the secure store under its own resource name, with the email
				// as the user name.
				ApplicationUtils.StoreSecurePassword(OzConstants.OZ_PASSWORD_STORE_RESOURCE_NAME, this.CurrentAccountInfo.Email, this.mAccessToken);
				ApplicationUtils.StoreSecurePassword(OzConstants.OZ_REFRESH_STORE_RESOURCE_NAME, this.CurrentAccountInfo.Email, this.mRefreshToken);
				ApplicationUtils.StoreSecurePassword(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, this.CurrentAccountInfo.Email, this.CurrentAccountInfo.AccountId);
				ApplicationUtils.StoreSecurePassword(OzConstants.ACCOUNT_INFO_FULL_NAME, this.CurrentAccountInfo.Email, this.CurrentAccountInfo.FullName);
				ApplicationUtils.StoreSecurePassword(OzConstants.ACCOUNT_INFO_FIRST_NAME, this.CurrentAccountInfo.Email, this.CurrentAccountInfo.FirstName);
				ApplicationUtils.StoreSecurePassword(OzConstants.ACCOUNT_INFO_EMAIL, this.CurrentAccountInfo.Email, this.CurrentAccountInfo.Email);
				// A held call is replayed with the new access token; with none, the user info is
				// reloaded with null text.
				if (this.backupFailedCall != null)
				{
					NetworkManager.GetInstance().MakeHttpCall(this.backupFailedCall, this.mAccessToken);
				}
				else
				{
					this.LoadLoggedInUserInfo(null);
				}
				this.backupFailedCall = null;
			}
		}

		/// <summary>
		/// Joins the pairs as key=value with "&amp;" in the dictionary's key order, so {a:1, b:2}
		/// gives "a=1&amp;b=2". An empty dictionary gives null.
		/// </summary>
		private string CreateSignatureParamString(SortedDictionary<string, string> parameters)
		{
			string text = null;
			bool isFirst = true;
			foreach (KeyValuePair<string, string> keyValuePair in parameters)
			{
				string key = keyValuePair.Key;
				string value = keyValuePair.Value;
				if (isFirst)
				{
					text = key + "=" + value;
					isFirst = false;
				}
				else
				{
					text = text + "&" + key + "=" + value;
				}
			}
			return text;
		}

		/// <summary>
		/// Adds one OzAsset per array entry to assetInfo. When ids repeat, the first occurrence
		/// wins and later ones are parsed but discarded. Every entry must have id, subtype, time,
		/// payload and links fields, or the named lookups throw.
		/// </summary>
		private void ParseForAssetInformation(JsonArray assetsObject, IDictionary<string, OzAsset> assetInfo)
		{
			foreach (IJsonValue jsonValue in assetsObject)
			{
				// Each array entry is cast to JsonValue, so every entry must be a JSON value
				// object.
				JsonValue assetValue = (JsonValue)jsonValue;
				OzAsset ozAssetInfo = new OzAsset();
				string assetId = assetValue.GetObject().GetNamedString(OzConstants.ASSET_INFO_ASSET_ID);
				ozAssetInfo.AssetId = assetId;
				ozAssetInfo.SubType = assetValue.GetObject().GetNamedString(OzConstants.ASSET_INFO_ASSET_SUBTYPE);
				ozAssetInfo.UpdatedTime = assetValue.GetObject().GetNamedString(OzConstants.ASSET_INFO_ASSET_UPDATED_TIME);
				ozAssetInfo.CreatedTime = assetValue.GetObject().GetNamedString(OzConstants.ASSET_INFO_ASSET_CREATED_TIME);
				JsonObject payload = assetValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_PAYLOAD);
				// Height and width are optional inside the payload and keep their defaults when
				// absent.
				if (payload != null)
				{
					bool hasHeight = payload.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_HEIGHT);
					if (hasHeight)
					{
						ozAssetInfo.Height = (int)payload.GetObject().GetNamedNumber(OzConstants.ASSET_INFO_ASSET_HEIGHT);
					}
					bool hasWidth = payload.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_WIDTH);
					if (hasWidth)
					{
						ozAssetInfo.Width = (int)payload.GetObject().GetNamedNumber(OzConstants.ASSET_INFO_ASSET_WIDTH);
					}
				}
				JsonObject links = assetValue.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS);
				if (links != null)
				{
					// A rendition counts only when its key is present and its object is non-null.
					bool has144Rendition = links.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144) && links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144) != null;
					if (has144Rendition)
					{
						ozAssetInfo.Link144Rendition = links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
					}
					bool has2XRendition = links.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X) && links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X) != null;
					if (has2XRendition)
					{
						ozAssetInfo.Link2XRendition = links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
					}
				}
				// Only the first asset with a given id gets placeholders and is added; a later
				// duplicate is dropped with its links.
				bool isNewAsset = !assetInfo.ContainsKey(assetId);
				if (isNewAsset)
				{
					if (ozAssetInfo.Link144Rendition == null)
					{
						// The placeholder is an image inside the app package, used wherever a
						// rendition link is missing.
						ozAssetInfo.Link144Rendition = "ms-appx:///Assets/Preview_thumb.png";
					}
					if (ozAssetInfo.Link2XRendition == null)
					{
						ozAssetInfo.Link2XRendition = "ms-appx:///Assets/Preview_thumb.png";
					}
					assetInfo.Add(assetId, ozAssetInfo);
				}
			}
		}

		/// <summary>
		/// Returns true when the text after its first 13 characters is JSON with an "errors" key,
		/// and fills message, code and errors object from it. It also returns true, with "Unknown"
		/// and -1, when that text is 13 characters or fewer, cannot be parsed, or lacks description
		/// or code. Null or empty text returns false, so callers test for null themselves.
		/// </summary>
		private bool checkForOzError(string responseText, out string message, out double errorCode, out JsonObject errorJsonObject)
		{
			bool result = false;
			message = null;
			errorCode = -1.0;
			errorJsonObject = null;
			bool hasContent = responseText != null && responseText.Length > 0;
			if (hasContent)
			{
				try
				{
					JsonValue jsonValue = JsonValue.Parse(responseText.Substring(13));
					bool hasErrors = jsonValue.GetObject().ContainsKey("errors");
					if (hasErrors)
					{
						message = jsonValue.GetObject().GetNamedString("description");
						errorCode = jsonValue.GetObject().GetNamedNumber("code");
						errorJsonObject = jsonValue.GetObject().GetNamedObject("errors");
						// Codes 4999 and 9999 each show their own notification; any other code is
						// returned without one.
						bool isConnectionError = errorCode == 4999.0;
						if (isConnectionError)
						{
							ApplicationNotifications.ShowSingleStringTextNotificationWithHeader("Adobe Revel", "There was an error connecting to your Adobe Revel account. Please try again.");
						}
						else
						{
							bool isServiceUnavailable = errorCode == 9999.0;
							if (isServiceUnavailable)
							{
								ApplicationNotifications.ShowSingleStringTextNotificationWithHeader("Adobe Revel", "Service is temporarily unavailable");
							}
						}
						result = true;
					}
				}
				catch
				{
					message = "Unknown";
					errorCode = -1.0;
					errorJsonObject = null;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Wraps the database read in a static method so Task.Run can run it as a method group.
		/// </summary>
		private static IDictionary<string, OzCatalog> GetCatalogDictionary()
		{
			return DBManager.GetInstance().GetAllCatalogs();
		}
	}
}
