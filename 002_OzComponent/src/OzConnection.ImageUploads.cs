/*
 * Uploads the locally stored image files for a share and handles the response to a catalog-list
 * request. Each upload method reads ids from a state dictionary and builds a revision URL. It
 * opens one named image file for the share and PUTs it through NetworkManager, passing a userData
 * dictionary with the ids, access token, share properties and an uploadStep marker for the
 * response handler. If the file cannot be opened, no request is sent and any registered share
 * completion handlers get "FILE_NOT_AVAILABLE". The catalog handler checks the response for an
 * error, parses the catalogs and stores them in the database, then sets CatalogInfo from what the
 * database returns and notifies completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Data.Json;

using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;




namespace OzComponent {
    #region "NetworkHandlers"

    #region "ShareHandlers"


    #region "GetCatalogImageFromRevelOzResponse_Handler"

    partial class OzConnection
    {

        /// <summary>
        /// Uploads the "Original" file for the share to the revision's master URL, with uploadStep
        /// "5"; its response goes to HandleUploadMasterImageToRevelOzResponse.
        /// </summary>
        private async void UploadImageToRevelUploadMasterFile(System.Collections.Generic.IDictionary<string, object> stateInfo)
        {
            // stateInfo must hold "catalog_id", "assetId", "revisionId", "album_id",
            // "shareProperties" and "shareId"; the indexer throws on any missing key, and the
            // string casts throw on a non-string value. Because the method is async void, such an
            // exception never reaches the caller as a Task.
            string catalog_id = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];

            // The ids are concatenated without escaping, e.g. catalog "c1", asset "a1", revision
            // "r1" give mAPIBaseURL + "/catalogs/c1/assets/a1/revisions/r1/master".
            String url = mAPIBaseURL + "/catalogs/" + catalog_id + "/assets/" + assetId + "/revisions/" + revisionId + "/master";

            // This dictionary travels with the PUT request and is the only state the response
            // handler gets back for this upload.
            Dictionary<string, object> userData = new Dictionary<string, object>();
            userData.Add("accessToken", this.mAccessToken);
            userData.Add("catalog_id", catalog_id);
            userData.Add("asset_id", assetId);
            userData.Add("album_id", (string)stateInfo["album_id"]);
            userData.Add("revisionId", revisionId);
            userData.Add("shareProperties", stateInfo["shareProperties"]);
            // "as string" stores null rather than throwing when the value is not a string, and
            // that null is then passed to getPathForImage.
            userData.Add("shareId", stateInfo["shareId"] as string);
            // The asset id is stored under "asset_id" here, where the next step reads it.
            userData.Add("uploadStep", "5");

            // The stream stays null if the path lookup, the file lookup or the open fails, and
            // that null alone selects the failure branch below.
            System.IO.Stream stream = null;
            // Every exception from the file lookup is caught and dropped, so a missing file shows
            // up only as a null stream.
            try
            {
                string filePath = PSExpressUtilityComponent.ShareHelper2.getPathForImage(userData["shareId"] as string, "Original");
                Windows.Storage.StorageFile imageFile = await PSExpressUtilityComponent.ApplicationFileUtils.getStorageFileForPath(filePath);

                stream = await imageFile.OpenStreamForReadAsync();
            }
            catch (Exception ex)
            {

            }
            if (stream != null)
            {
                // The open stream is handed to StreamContent and not disposed in this method.
                StreamContent content = new StreamContent(stream);

                NetworkManager.GetInstance().SendPutRequest(url, content, this.HandleUploadMasterImageToRevelOzResponse, userData);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                // GetOrCreateEventRegistrationTokenTable creates the table through the ref field
                // if needed, and the handlers are invoked with the share id, "FILE_NOT_AVAILABLE"
                // and null. When no handler is registered, the failure is not reported at all.
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }

        }


        /// <summary>
        /// Uploads the "144h_Original" file as a new rendition under a freshly generated id, with
        /// uploadStep "2"; its response goes to HandleUpload144HImageToRevelOzResponse.
        /// </summary>
        private async void UploadImageToRevelUpload144Thumb(System.Collections.Generic.IDictionary<string, object> stateInfo)
        {
            string catalog_id = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];

            Guid guid = Guid.NewGuid();
            // The "N" format gives 32 hex digits with no hyphens, so every call PUTs to a new
            // rendition URL rather than overwriting an earlier one.
            string renditionId = guid.ToString("N");
            String renditionUrl = mAPIBaseURL + "/catalogs/" + catalog_id + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + renditionId;

            Dictionary<string, object> userData = new Dictionary<string, object>();
            userData.Add("accessToken", this.mAccessToken);
            userData.Add("catalog_id", catalog_id);
            userData.Add("album_id", (string)stateInfo["album_id"]);
            userData.Add("assetId", assetId);
            userData.Add("revisionId", revisionId);
            userData.Add("shareId", stateInfo["shareId"] as string);
            userData.Add("shareProperties", stateInfo["shareProperties"]);
            // Step "2" marks the 144h rendition for the shared response handling.
            userData.Add("uploadStep", "2");
            // Only the presence of "updateImage" is checked; a non-string value is copied forward
            // as null.
            if (stateInfo.ContainsKey("updateImage"))
                userData.Add("updateImage", stateInfo["updateImage"] as string);


            System.IO.Stream stream = null;
            try
            {
                // Reads the share's "144h_Original" file; the other steps differ only in this
                // name, the step number and the handler.
                string filePath = PSExpressUtilityComponent.ShareHelper2.getPathForImage(userData["shareId"] as string, "144h_Original");
                Windows.Storage.StorageFile imageFile = await PSExpressUtilityComponent.ApplicationFileUtils.getStorageFileForPath(filePath);

                stream = await imageFile.OpenStreamForReadAsync();
            }
            catch (Exception ex)
            {

            }
            if (stream != null)
            {
                StreamContent content = new StreamContent(stream);
                NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, this.HandleUpload144HImageToRevelOzResponse, userData);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }


        }


        /// <summary>
        /// Uploads the share's "1440_Original" file as a new rendition with uploadStep "3". Whether
        /// "updateImage" is present decides which response handler receives the result.
        /// </summary>
        private async void UploadImageToRevelUpload1024Thumb(System.Collections.Generic.IDictionary<string, object> stateInfo)
        {
            string catalog_id = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];

            Guid guid = Guid.NewGuid();
            string renditionId = guid.ToString("N");
            String renditionUrl = mAPIBaseURL + "/catalogs/" + catalog_id + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + renditionId;

            Dictionary<string, object> userData = new Dictionary<string, object>();
            userData.Add("accessToken", this.mAccessToken);
            userData.Add("catalog_id", catalog_id);
            userData.Add("assetId", assetId);
            userData.Add("album_id", (string)stateInfo["album_id"]);
            userData.Add("revisionId", revisionId);
            userData.Add("shareProperties", stateInfo["shareProperties"]);
            userData.Add("shareId", stateInfo["shareId"] as string);
            // Step "3" is sent on both handler paths below.
            userData.Add("uploadStep", "3");
            if (stateInfo.ContainsKey("updateImage"))
                userData.Add("updateImage", stateInfo["updateImage"] as string);

            System.IO.Stream stream = null;
            try
            {
                string filePath = PSExpressUtilityComponent.ShareHelper2.getPathForImage(userData["shareId"] as string, "1440_Original");
                Windows.Storage.StorageFile imageFile = await PSExpressUtilityComponent.ApplicationFileUtils.getStorageFileForPath(filePath);

                stream = await imageFile.OpenStreamForReadAsync();
            }
            catch (Exception ex)
            {

            }
            if (stream != null)
            {
                StreamContent content = new StreamContent(stream);

                // When "updateImage" is present, the response goes to the master-file handler
                // instead of the 1024 handler, with uploadStep "3" in userData. Only the key's
                // presence is tested, not its value.
                if (stateInfo.ContainsKey("updateImage"))
                    NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, this.HandleUploadMasterImageToRevelOzResponse, userData);
                else
                    NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, this.HandleUpload1024ImageToRevelOzResponse, userData);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }

        }
        /// <summary>
        /// Uploads the "thumbnail2x_Original" file as a new rendition with uploadStep "4".
        /// "updateImage" is not copied forward from here, so its branch does not reach later steps
        /// through this step.
        /// </summary>
        private async void UploadImageToRevelUpload2xThumb(System.Collections.Generic.IDictionary<string, object> stateInfo)
        {
            string catalog_id = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];

            Guid guid = Guid.NewGuid();
            string renditionId = guid.ToString("N");
            String renditionUrl = mAPIBaseURL + "/catalogs/" + catalog_id + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + renditionId;

            Dictionary<string, object> userData = new Dictionary<string, object>();
            userData.Add("accessToken", this.mAccessToken);
            userData.Add("catalog_id", catalog_id);
            userData.Add("assetId", assetId);
            userData.Add("album_id", (string)stateInfo["album_id"]);
            userData.Add("revisionId", revisionId);
            userData.Add("shareProperties", stateInfo["shareProperties"]);
            userData.Add("shareId", stateInfo["shareId"] as string);
            // Step "4" sits between the 1440 rendition (step "3") and the master file (step "5").
            userData.Add("uploadStep", "4");


            System.IO.Stream stream = null;
            try
            {
                string filePath = PSExpressUtilityComponent.ShareHelper2.getPathForImage(userData["shareId"] as string, "thumbnail2x_Original");
                Windows.Storage.StorageFile imageFile = await PSExpressUtilityComponent.ApplicationFileUtils.getStorageFileForPath(filePath);

                stream = await imageFile.OpenStreamForReadAsync();
            }
            catch (Exception ex)
            {

            }
            if (stream != null)
            {
                StreamContent content = new StreamContent(stream);
                // The response goes to HandleUpload2xthumbnailImageToRevelOzResponse with this
                // step's userData.
                NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, this.HandleUpload2xthumbnailImageToRevelOzResponse, userData);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }
        }


    }

    #endregion

    #region "Handle_Get_Catalog_List_Response"
    public sealed partial class OzConnection
    {

        /// <summary>
        /// Handles the catalog-list response. Whatever the result, CatalogInfo ends up null or set
        /// to the catalogs read back from the database, and then NotifyGetCatalogListCompletion
        /// runs, unless parsing throws first.
        /// </summary>
        private async void handleGetCatalogListResponse(System.Net.Http.HttpResponseMessage response, System.Collections.Generic.Dictionary<string, object> userData)
        {

             IDictionary<String, OzCatalog> catalogList = null;

             string jsonResponse = null;
             string errorCode = null;
             // These starting values are always replaced, because checkForOzError assigns all
             // three through out parameters.
             Double errorStatusCode = -1;
             JsonObject errorResponseJsonObject = null;

             bool isError = true;
             if (response != null)
             {
                 
                 
              // The body is read synchronously through Result, which blocks this thread until the
              // content has arrived.
              jsonResponse = response.Content.ReadAsStringAsync().Result;
              

             }
           
             
            // When response is null, jsonResponse is still null here and is passed to
            // checkForOzError as is.
            isError = this.checkForOzError(jsonResponse, out errorCode, out errorStatusCode, out errorResponseJsonObject);
           
             // An error or a missing body clears CatalogInfo instead of leaving an earlier list in
             // place.
             if(isError || jsonResponse == null)
             {
               
                this.CatalogInfo = null;
               
             }
             else
             {
                 
                 
                 catalogList = new Dictionary<String, OzCatalog>();
                  // The first 13 characters are cut off before parsing; a body shorter than 13
                  // characters throws ArgumentOutOfRangeException, and a remainder that is not
                  // valid JSON makes JsonValue.Parse throw.
                  JsonValue root = JsonValue.Parse(jsonResponse.Substring(13));
                 
                 
                 // GetNamedArray throws if the catalog group key is absent or is not an array, so
                 // the group is required.
                 JsonArray catalogs = root.GetObject().GetNamedArray(OzConstants.CATALOG_INFO_CATALOG_GROUP);
                
                 foreach (JsonValue catalogValue in catalogs)
                 {
                  
                  OzCatalog catalogItem = new OzCatalog();
                  var objectValue = catalogValue.GetObject();

                  // The id, name, created and updated fields are required: GetNamedString throws
                  // if one is missing or is not a string.
                  string catalog_id = objectValue.GetNamedString(OzConstants.CATALOG_INFO_CATALOG_ID);

                  catalogItem.CatalogId = catalog_id;
                  catalogItem.CatalogName = objectValue.GetNamedString(OzConstants.CATALOG_INFO_CATALOG_NAME);
                  catalogItem.CreatedTime = objectValue.GetNamedString(OzConstants.CATALOG_INFO_CATALOG_CREATED);
                  catalogItem.UpdatedTime = objectValue.GetNamedString(OzConstants.CATALOG_INFO_CATALOG_UPDATED);

                  // The href is appended directly to mAPIRootURL, so an href of "/h" gives
                  // mAPIRootURL + "/h". Both "/rels/assets" and "/rels/albums" links must exist or
                  // the lookup throws.
                  catalogItem.AssetUrl = mAPIRootURL + catalogValue.GetObject().GetNamedObject("links").GetNamedObject("/rels/assets").GetObject().GetNamedString("href");
                  catalogItem.AlbumUrl = mAPIRootURL + catalogValue.GetObject().GetNamedObject("links").GetNamedObject("/rels/albums").GetObject().GetNamedString("href");
                  
                  /* The value -1 indicates that we don't have the count yet */
                  catalogItem.AlbumCount = -1;
                  
                  // SubType is optional and keeps its default when the key is absent.
                  if (objectValue.ContainsKey(OzConstants.CATALOG_INFO_CATALOG_SUBTYPE))
                   catalogItem.SubType = objectValue.GetNamedString(OzConstants.CATALOG_INFO_CATALOG_SUBTYPE);
                 

                  
                  // Dictionary.Add throws ArgumentException if two catalogs share an id, and that
                  // ends the handler before the completion notice.
                  catalogList.Add(catalog_id, catalogItem);
                 }

                 // The parsed list is written to the database on this thread. CatalogInfo is then
                 // taken from GetAllCatalogs, run through Task.Run, rather than from the list just
                 // parsed.
                 DBManager.GetInstance().AddCatalogListToDatabase(catalogList);
                  catalogList = await System.Threading.Tasks.Task.Run<IDictionary<String, OzCatalog>>(() => DBManager.GetInstance().GetAllCatalogs());
                 
              
                 this.CatalogInfo = catalogList;
                 

             }
             
              // Runs on both the error and the success paths, so listeners are told either way and
              // read CatalogInfo to tell which.
              this.NotifyGetCatalogListCompletion();
        }
      
    }
    #endregion


    #endregion //ShareHandlers


    #endregion //NetworkHandlers
}
