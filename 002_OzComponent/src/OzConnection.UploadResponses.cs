/*
 * Turns the replies to an image share's HTTP calls to the Oz service into events and local
 * records. A share runs as a series of stages. For each stage, a handler reads the reply and asks
 * checkForOzError whether it failed. It then either sends the same state dictionary back to
 * ShareCompletionHandler listeners for a retry, reports the final error, or writes a new
 * SHARE_STATE and passes the dictionary on. That dictionary travels with each request through
 * NetworkManager and carries shareId, shareProperties, ids and RETRY_COUNT between calls. Other
 * methods build the revision PUT, put a new asset into an album before loading its info, save
 * upload results through DBManager, store the logged-in account and raise the login, catalog and
 * album events.
 */
using PSExpressUtilityStore = PSExpressUtilityComponent.ApplicationUtils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Foundation;
using Windows.Storage;
using Windows.Data.Json;

using System.Net.Http;

namespace OzComponent
{
    public sealed partial class OzConnection : IOzConnectionClass
    {
        #region Class Methods
        /// <summary>
        /// Ends an upload in one of two ways. On error it either raises the asset-info event, when
        /// stateInfo holds imageFilePath, or points shareProperties at the existing asset and
        /// starts a new revision through CreateNewAssetRevisionOnOz. On success it reads the
        /// optional 2x and 144 rendition hrefs and the required updated time from the reply and
        /// passes them to DBManager for stateInfo["assetId"].
        /// </summary>
        private void UpdateDBAssetAfterUpload(HttpResponseMessage response, IDictionary<string,object> stateInfo)
        {
            // Unlike the stage handlers below, a missing response leaves responseString null
            // rather than the canned logged-out body, and that null is what checkForOzError
            // receives.
            string responseString = null;
            if (response != null)
            {
                // Result blocks the calling thread until the whole body has been read.
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string  errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            // The boolean alone picks the branch below; errorCode and jsonErrorObject are filled
            // but not read in this method.
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode,out jsonErrorObject);
                
            if (hasErrorOccured)
            {
                if (stateInfo.ContainsKey("imageFilePath"))
                {
                    // GetOrCreateEventRegistrationTokenTable creates the table behind the ref
                    // field on first use, and InvocationList is null when no handler is
                    // registered, which is why every raise in this file is guarded by a null
                    // check.
                    LoadAssetInfoHandler tempLoadAssetInfoEvent = EventRegistrationTokenTable<LoadAssetInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAssetInfoRegistrations).InvocationList;
                    // The two middle arguments are null on this failure path; the asset id and the
                    // image path go to the listener.
                    if (tempLoadAssetInfoEvent != null)
                        tempLoadAssetInfoEvent(
                            (String)stateInfo["assetId"],
                            null,
                            null,
                            (String)stateInfo["imageFilePath"]
                            );
                    // Returning here keeps an image-file request out of the new-revision path
                    // below.
                    return;
                }

                // The value under shareProperties must be a string-to-string dictionary; any other
                // type makes the as cast yield null, and the next line then throws.
                var sharePropertiesState = stateInfo["shareProperties"] as IDictionary<string, string>;
                // These writes change the dictionary that stateInfo shares by reference, so
                // CreateNewAssetRevisionOnOz sees the cleared link and the asset id through the
                // stateInfo it receives.
                sharePropertiesState["LINK_LATEST_REVISION"] = null;
                sharePropertiesState["OZ_ASSET_ID"] = stateInfo["assetId"] as string;

                CreateNewAssetRevisionOnOz(stateInfo["shareId"] as string, stateInfo);
            }
            else
            {
                
                // Skips the first 13 characters, the length of the "while (1) {} " prefix that the
                // canned body in loadEmptyErrorResponse starts with; the JSON parse needs the rest
                // to start at the opening brace.
                var jsonResponse = JsonValue.Parse(responseString.Substring(13));
                if (jsonResponse.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_PAYLOAD))
                {
                    var jsonPayload = jsonResponse.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_PAYLOAD);
                }
                // The links object is required: GetNamedObject throws when the key is absent, and
                // nothing here catches that.
                JsonObject links = jsonResponse.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS);

                string rendition2XLink = null;
                string rendition144Link = null;
                    
                // Each rendition link is optional; when its key is missing the matching variable
                // stays null and DBManager receives null for it.
                if ( links.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X) &&
                    links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X) != null)
                {
                    rendition2XLink = links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_2X).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
                }

                if (links.GetObject().ContainsKey(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144) &&
                    links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144) != null)
                {
                    rendition144Link = links.GetObject().GetNamedObject(OzConstants.ASSET_INFO_ASSET_LINKS_RENDITION_144).GetNamedString(OzConstants.ASSET_INFO_ASSET_LINKS_HREF);
                }
                
                // The updated time must be present as a JSON string, or GetNamedString throws
                // before the database is touched.
                string updatedTime = jsonResponse.GetObject().GetNamedString(OzConstants.ASSET_INFO_ASSET_UPDATED_TIME);


                DBManager.GetInstance().UpdateAssetLastUpdateTime(stateInfo["assetId"] as string, updatedTime, rendition2XLink, rendition144Link);
            }

        }

        /// <summary>
        /// Retry budget per stage. Trace: the first failure finds no RETRY_COUNT and stores 3
        /// without decrementing, the next failures store 2 and then 1, and the fourth straight
        /// failure reaches 0 and reports the error. That gives three retries before giving up.
        /// </summary>
        const int MAXSHARERETRYCOUNT = 3;

        
        /// <summary>
        /// Handles the reply to the revision PUT sent by UploadImageToRevelUploadJSON, whose
        /// stateInfoLocal comes back here as stateInfo. On error it retries or gives up under the
        /// RETRY_COUNT budget. On success it moves SHARE_STATE to
        /// CREATE_NEW_ASSET_STATE_REVISION_CREATED and notifies listeners.
        /// </summary>
        private void HandleUploadImageToRevelCreateAssetOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {
            // The canned logged-out body is the default, so a null response with no ERROR_MESSAGE
            // still goes through checkForOzError as an error reply.
            string responseString = loadEmptyErrorResponse();
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = false;
            
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            else if (stateInfo.ContainsKey("ERROR_MESSAGE"))
            {
                // A supplied ERROR_MESSAGE is used only when there is no response; it skips
                // checkForOzError, so errorCode stays -1 and the message is what the final failure
                // reports.
                errorMessage = stateInfo["ERROR_MESSAGE"] as string;
            }

            if (errorMessage == null)
            {
                hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);
            }
            else
            {
                hasErrorOccured = true;
            }

                
            if (hasErrorOccured)
            {
                // Lets try the 0x state once again
                int retryCount = MAXSHARERETRYCOUNT;
                // The count is stored as a string; int.Parse throws on a value that is not
                // numeric, and the as cast gives null for a non-string value, on which int.Parse
                // also throws.
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = int.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                // Written back as a string so that UploadImageToRevelUploadJSON can copy it with
                // an as string cast when it builds the next request's state.
                stateInfo["RETRY_COUNT"] = "" + retryCount;

                // Budget spent: the error message goes to listeners with a null state, which ends
                // this share's state chain.
                if (retryCount <= 0)
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            errorMessage, null);

                }
                else 
                {
                    // Retry: "State change" is raised with SHARE_STATE left unchanged, so
                    // listeners get the same stage back, along with the updated RETRY_COUNT.
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "State change", stateInfo);
                }
            }
            else
            {
                // The full type name of the content object is compared with the text
                // "application/json"; on a match, with a listener present, a SHA256 error is
                // reported and the stage does not advance. Without a listener it falls through to
                // the success path.
                if (response.Content.GetType().FullName.Equals("application/json"))
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                    {
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "SHA256 Error has occured", null);

                        return;
                    }
                }
                
                // At the retry function success will reset the retry count
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    // Clearing the count gives the next stage the full budget of
                    // MAXSHARERETRYCOUNT.
                    stateInfo.Remove("RETRY_COUNT");
                }


                ShareCompletionHandler tempShareCompletionEvent2 = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                if (tempShareCompletionEvent2 != null)
                {
                    // SHARE_STATE is written only when a listener exists, so with no subscribers
                    // stateInfo keeps its old state.
                    stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_REVISION_CREATED";
                    tempShareCompletionEvent2(stateInfo["shareId"] as string,
                        "State change",
                        stateInfo);
                }
            }
            
        }

        
        
        /// <summary>
        /// Same retry-or-advance logic as the create-asset handler, applied to the 144 thumbnail
        /// upload. A null response is not checked for ERROR_MESSAGE here; it is judged only from
        /// the canned logged-out body.
        /// </summary>
        private void HandleUpload144HImageToRevelOzResponse(HttpResponseMessage response, IDictionary<string,object> stateInfo)
        {
            string responseString = loadEmptyErrorResponse();
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);
                
            if (hasErrorOccured)
            {
                // Lets try the 144 state once again
                int retryCount = MAXSHARERETRYCOUNT;
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = int.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                // The stored count is shared by all stage handlers through the same key, which is
                // why each success path removes it before moving on.
                stateInfo["RETRY_COUNT"] = "" + retryCount;

                if (retryCount <= 0)
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                        if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            errorMessage, null);
                }
                else
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "State change", stateInfo);
                }
            }
            else
            {
                // At the retry function success will reset the retry count
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    stateInfo.Remove("RETRY_COUNT");
                }

                ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                if (tempShareCompletionEvent != null)
                {
                    // This value tells listeners the 144 thumbnail stage succeeded.
                    stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_144_THUMB_CREATED";
                    tempShareCompletionEvent(stateInfo["shareId"] as string,
                        "State change",
                        stateInfo);
                }
            }

        }

        
        
        /// <summary>
        /// Retry-or-advance handler for the 1024 image upload, with the same RETRY_COUNT trace as
        /// described for MAXSHARERETRYCOUNT. Success moves SHARE_STATE to
        /// CREATE_NEW_ASSET_STATE_1024_THUMB_CREATED.
        /// </summary>
        private void HandleUpload1024ImageToRevelOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {
            string responseString = loadEmptyErrorResponse();
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);

            if (hasErrorOccured)
            {
                // Lets try the 1024 state once again
                int retryCount = MAXSHARERETRYCOUNT;
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = int.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = "" + retryCount;

                // At zero, listeners get errorMessage as filled by checkForOzError, and null in
                // place of the state.
                if (retryCount <= 0)
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            errorMessage, null);
                }
                else
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "State change", stateInfo);
                }
            }
            else
            {
                // At the retry function success will reset the retry count
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    stateInfo.Remove("RETRY_COUNT");
                }

                ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                if (tempShareCompletionEvent != null)
                {
                    stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_1024_THUMB_CREATED";
                    tempShareCompletionEvent(stateInfo["shareId"] as string,
                        "State change",
                        stateInfo);
                }
            }
        }

        
        
        /// <summary>
        /// Retry-or-advance handler for the 2x thumbnail upload. Success moves SHARE_STATE to
        /// CREATE_NEW_ASSET_STATE_2xthumbnail_THUMB_CREATED; failures re-emit the unchanged state
        /// until RETRY_COUNT reaches 0.
        /// </summary>
        private void HandleUpload2xthumbnailImageToRevelOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {
            string responseString = loadEmptyErrorResponse();
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);

            if (hasErrorOccured)
            {
                // Lets try the 2x thumbnail state once again
                int retryCount = MAXSHARERETRYCOUNT;
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = int.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = "" + retryCount;

                if (retryCount <= 0)
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            errorMessage, null);
                }
                else
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "State change", stateInfo);
                }
            }
            else
            {
                // At the retry function success will reset the retry count
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    stateInfo.Remove("RETRY_COUNT");
                }

                ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                if (tempShareCompletionEvent != null)
                {
                    stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_2xthumbnail_THUMB_CREATED";
                    tempShareCompletionEvent(stateInfo["shareId"] as string,
                        "State change",
                        stateInfo);
                }
            }
        }
        
        /// <summary>
        /// Returns a fixed logged-out error body with the same 13-character prefix that
        /// UpdateDBAssetAfterUpload strips, so a missing HTTP response can take the same
        /// checkForOzError path as a real server reply.
        /// </summary>
        private string loadEmptyErrorResponse()
        {
            return "while (1) {} {\"errors\":{\"psx\":[\"user has logged out\"]},\"code\":-1,\"description\":\"User has Logged out\"}";
        }

        /// <summary>
        /// Retry-or-advance handler for the master image upload. Success moves SHARE_STATE to
        /// CREATE_NEW_ASSET_STATE_MASTER_CREATED, and stateInfo goes to listeners as the same
        /// dictionary object.
        /// </summary>
        private void HandleUploadMasterImageToRevelOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {
            string responseString = loadEmptyErrorResponse();
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);

            if (hasErrorOccured)
            {
                // Lets try the master state once again
                int retryCount = MAXSHARERETRYCOUNT;
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = int.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = "" + retryCount;

                if (retryCount <= 0)
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            errorMessage, null);
                }
                else
                {
                    ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                    if (tempShareCompletionEvent != null)
                        tempShareCompletionEvent(stateInfo["shareId"] as string,
                            "State change", stateInfo);
                }
            }
            else
            {
                // At the retry function success will reset the retry count
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    stateInfo.Remove("RETRY_COUNT");
                }

                ShareCompletionHandler tempShareCompletionEvent = EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList;
                if (tempShareCompletionEvent != null)
                {
                    stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_MASTER_CREATED";
                    tempShareCompletionEvent(stateInfo["shareId"] as string,
                        "State change",
                        stateInfo);
                }
            }
        }

        /// <summary>
        /// Starts a share by PUTting the base revision JSON for a brand-new asset and revision.
        /// Every call makes fresh ids, so a retry that comes back through here creates new ids
        /// rather than reusing the last ones. Only RETRY_COUNT is carried over from the incoming
        /// stateInfo.
        /// </summary>
        private void UploadImageToRevelUploadJSON(String shareId, IDictionary<string, object> stateInfo)
        {
            IDictionary<string, string> sharePropertyInfo = stateInfo["shareProperties"] as IDictionary<string, string>;

            // CATALOG_ID, USER_ID, CAPTURE_TIME, IMAGE_WIDTH and IMAGE_HEIGHT are read by direct
            // index and must be present; ALBUM_ID and SHA256 are optional.
            string catalogId = sharePropertyInfo["CATALOG_ID"];
            string albumId = "default";
            if( sharePropertyInfo.ContainsKey("ALBUM_ID") )
            {
                // Without ALBUM_ID the album stays "default", the value that
                // UploadImageToRevelBeforeCreateNewRevision checks for with EndsWith.
                albumId = sharePropertyInfo["ALBUM_ID"];
            }

            string userId = sharePropertyInfo["USER_ID"];
            
            Guid assetId = Guid.NewGuid();
            // Format "N" gives 32 hex digits with no hyphens, the form used in the URL path and in
            // stateInfoLocal.
            string assetIdStr = assetId.ToString("N");
            Guid revisionId = Guid.NewGuid();
            string revisionIdStr = revisionId.ToString("N");

            // Submit BaseJSON to Oz via a PUT call. 
            string apiUrl = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetIdStr + "/revisions/" + revisionIdStr;


            string captureDateStr = sharePropertyInfo["CAPTURE_TIME"];
            string imageWidthStr = sharePropertyInfo["IMAGE_WIDTH"];
            string imageHeightStr = sharePropertyInfo["IMAGE_HEIGHT"];
            string jsonSha256Value = null;
            if (sharePropertyInfo.ContainsKey("SHA256"))
            {
                // When SHA256 is absent the null is concatenated as an empty string, so the JSON
                // carries "sha256":"".
                jsonSha256Value = sharePropertyInfo["SHA256"];
            }

            DateTimeOffset serverTimeOffset = DateTimeOffset.Now;
            // Format "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss in local time, with no
            // offset.
            string importTimeStampStr = serverTimeOffset.ToString("s");
            string deviceModelStr = PSExpressUtilityComponent.ApplicationDeviceUtils.GetDeviceName();

            // Width and height are inserted without quotes, so they must already be numeric text
            // for the body to be valid JSON; the other values are placed inside quotes without
            // escaping.
            string baseJsonContent = "{\"payload\":{\"version\":1,\"captureDate\":\"" + captureDateStr +
                "\",\"width\":" + imageWidthStr + ",\"height\":" + imageHeightStr + ",\"importSource\":{\"importedOnDevice\":\""
            + deviceModelStr + "\",\"importTimestamp\":\"" + importTimeStampStr + "\",\"importedBy\":\"" + userId + "\",\"sha256\":\""
            + jsonSha256Value + "\"}}}";

            // A new dictionary is built rather than reusing stateInfo, so only these keys plus
            // RETRY_COUNT reach HandleUploadImageToRevelCreateAssetOzResponse.
            Dictionary<string, object> stateInfoLocal = new Dictionary<string, object>();
            stateInfoLocal.Add("accessToken", mAccessToken);
            stateInfoLocal.Add("catalog_id", catalogId);
            stateInfoLocal.Add("album_id", albumId);
            stateInfoLocal.Add("assetId", assetIdStr);
            stateInfoLocal.Add("revisionId", revisionIdStr);
            stateInfoLocal.Add("shareId", shareId);
            // shareProperties is stored by reference, so later handlers that write into it change
            // the same dictionary the caller holds.
            stateInfoLocal.Add("shareProperties", sharePropertyInfo);
            stateInfoLocal.Add("uploadStep", "1");

            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfoLocal.Add("RETRY_COUNT", stateInfo["RETRY_COUNT"] as string);
            }

            // The reply is passed to HandleUploadImageToRevelCreateAssetOzResponse along with
            // stateInfoLocal.
            NetworkManager.GetInstance().SendPutRequest(apiUrl, baseJsonContent, HandleUploadImageToRevelCreateAssetOzResponse, stateInfoLocal);
            
        }

        /// <summary>
        /// Writes the catalog id into shareProperties, then loads the asset's information, first
        /// putting it into its album when there is a real album id. Both branches end in
        /// LoadAssetInformation: directly here, or from HandleAssignOzAssetToOzAlbumResponse.
        /// </summary>
        private void UploadImageToRevelBeforeCreateNewRevision(IDictionary<string, object> stateInfo)
        {
            string albumId = (string) stateInfo["album_id"];
            // The keys read here are album_id, asset_id, revisionId and catalog_id; the direct
            // casts throw if a value is not a string.
            string assetIdToAssign = (string)stateInfo["asset_id"];
            string revisionId = (string)stateInfo["revisionId"];
            string catId = (string)stateInfo["catalog_id"];
            (stateInfo["shareProperties"] as IDictionary<string, string>)["CATALOG_ID"] = catId;
            // A null album or one ending in "default" (for example the "default" set by
            // UploadImageToRevelUploadJSON) needs no album assignment.
            if (albumId == null || albumId.EndsWith("default") )
            {
                GetInstance().LoadAssetInformation(catId, assetIdToAssign, (String)stateInfo["shareId"],
                        stateInfo["shareProperties"] as IDictionary<string, string>);

                return;
            }


            // The album path finishes asynchronously; LoadAssetInformation runs only once the PUT
            // reply comes back.
            AssignOzAssetToOzAlbum(catId, assetIdToAssign, albumId, (String)stateInfo["shareId"],
                    stateInfo["shareProperties"] as IDictionary<string, string>); 
        }


        /// <summary>
        /// Fills CurrentAccountInfo from the account JSON, saves the tokens and account fields in
        /// the secure store under the email, and raises the login events. Any exception from
        /// parsing or storing is caught and reported as a null name.
        /// </summary>
        private void HandleLoggedInUserInfoOzResponse(string response)
        {
            // Set before parsing, so the flag is cleared even when the reply turns out to be
            // unusable.
            isUserloggedOut = false;
            
            try
            {
                var jsonResponse = JsonValue.Parse(response);
            
                // The new object is assigned before its fields are read, so a parse failure
                // partway leaves CurrentAccountInfo partly filled.
                CurrentAccountInfo = new OzAccount();
                CurrentAccountInfo.AccountId    = jsonResponse.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_ACCOUNT_ID);
                CurrentAccountInfo.FullName     = jsonResponse.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_FULL_NAME);
                CurrentAccountInfo.FirstName    = jsonResponse.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_FIRST_NAME);
                CurrentAccountInfo.Email        = jsonResponse.GetObject().GetNamedString(OzConstants.ACCOUNT_INFO_EMAIL);
                // Upload count and limit always start at 0 here.
                CurrentAccountInfo.CurrentUploadCount = 0;
                CurrentAccountInfo.MaxUploadLimit = 0;
                // mUserId mirrors the account id that was just parsed.
                mUserId = CurrentAccountInfo.AccountId;

                // Each entry uses the account email as the user name, with the resource name
                // separating access token, refresh token, id, names and email.
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.OZ_PASSWORD_STORE_RESOURCE_NAME, CurrentAccountInfo.Email, mAccessToken);
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.OZ_REFRESH_STORE_RESOURCE_NAME, CurrentAccountInfo.Email, mRefreshToken);
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, CurrentAccountInfo.Email, CurrentAccountInfo.AccountId);
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.ACCOUNT_INFO_FULL_NAME, CurrentAccountInfo.Email, CurrentAccountInfo.FullName);
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.ACCOUNT_INFO_FIRST_NAME, CurrentAccountInfo.Email, CurrentAccountInfo.FirstName);
                PSExpressUtilityStore.StoreSecurePassword(OzConstants.ACCOUNT_INFO_EMAIL, CurrentAccountInfo.Email, CurrentAccountInfo.Email);

                // A non-null full name signals success to both events.
                NotifyLoadLoggedInUserInfoCompletion(CurrentAccountInfo.FullName);
            }
            catch(Exception)
            {
                NotifyLoadLoggedInUserInfoCompletion(null);
            }
        }
        /// <summary>
        /// Raises LoggedIn and then LoadLoggedInUserInfo with the same name; each is skipped when
        /// it has no handlers.
        /// </summary>
        private void NotifyLoadLoggedInUserInfoCompletion(String fullName)
        {
            LoggedInHandler tempLoggedIndEvent = EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList;
            if (tempLoggedIndEvent != null)
                tempLoggedIndEvent(fullName);

            LoadLoggedInUserInfoHandler tempLoadLoggedInUserInfoEvent = EventRegistrationTokenTable<LoadLoggedInUserInfoHandler>.GetOrCreateEventRegistrationTokenTable(ref loadLoggedInUserInfoTokenTable).InvocationList;
            if (tempLoadLoggedInUserInfoEvent != null)
                tempLoadLoggedInUserInfoEvent(fullName);
            
        }
        
        /// <summary>
        /// Raises CatalogCreated only when checkForOzError reports no error; a failed or missing
        /// response raises nothing.
        /// </summary>
        private void HandleCreateCatalogOzResponse(HttpResponseMessage response, IDictionary<string,object> stateInfo)
        {
            string responseString = null;
            if (response != null)
            {
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            string errorMessage = null;
            double errorCode = -1;
            JsonObject jsonErrorObject = null;
            bool hasErrorOccured = checkForOzError(responseString, out errorMessage, out errorCode, out jsonErrorObject);
                
            if (!hasErrorOccured)
            {
                CatalogCreatedHandler tempCatalogCreatedEvent = EventRegistrationTokenTable<CatalogCreatedHandler>.GetOrCreateEventRegistrationTokenTable(ref catalogCreatedTokenTable).InvocationList;
                if (tempCatalogCreatedEvent != null)
                    tempCatalogCreatedEvent();

            }
        }

        /// <summary>
        /// PUTs an empty body to the album-asset URL to add the asset to the album, passing along
        /// the ids HandleAssignOzAssetToOzAlbumResponse needs. Its state uses the key catalogId,
        /// unlike the catalog_id used in the upload state.
        /// </summary>
        private void AssignOzAssetToOzAlbum(string catalogId, string assetIdToAssign,
            string albumIdToBeAssignedTo, String shareId, IDictionary<string, string> shareProperties)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state.Add("accessToken", mAccessToken);
            state.Add("catalogId", catalogId );
            state.Add("shareId", shareId);
            state.Add("assetId",assetIdToAssign);
            state.Add("shareProperties", shareProperties);
            
            String apiUrl = mAPIBaseURL + "/catalogs/" + catalogId + "/albums/" + albumIdToBeAssignedTo + "/assets/" + assetIdToAssign;

            NetworkManager.GetInstance().SendPutRequest(apiUrl, "", HandleAssignOzAssetToOzAlbumResponse, state);
                
        }


        /// <summary>
        /// Ignores the reply and its status and goes on to load the asset's information with the
        /// ids saved in AssignOzAssetToOzAlbum.
        /// </summary>
        private void HandleAssignOzAssetToOzAlbumResponse(HttpResponseMessage response,
            Dictionary<string, object> stateInfo)
        {
            GetInstance().LoadAssetInformation((String)stateInfo["catalogId"], (String)stateInfo["assetId"], (String)stateInfo["shareId"],
                   stateInfo["shareProperties"] as IDictionary<string, string>);
            
            
        }
                
        
        #endregion

        #region Class Properties and Events

        /// <summary>
        /// Passes the current CatalogInfo property to LoadCatalogList handlers, if any are
        /// registered.
        /// </summary>
        private void NotifyGetCatalogListCompletion()
        {
            LoadCatalogListHandler tempLoadCatalogList = EventRegistrationTokenTable<LoadCatalogListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadCatalogListTokenTable).InvocationList;
            if (tempLoadCatalogList != null)
                tempLoadCatalogList(CatalogInfo);
        }


        /// <summary>
        /// Sends one page of albums, keyed by string, together with its page number to
        /// LoadAlbumList handlers, if any are registered.
        /// </summary>
        private void NotifyLoadAlbumsInCatalogCompletion(IDictionary<string, OzAlbum> albumDictionary, int pageNo)
        {
            LoadAlbumListHandler tempLoadAlbumsEvent = EventRegistrationTokenTable<LoadAlbumListHandler>.GetOrCreateEventRegistrationTokenTable(ref loadAlbumListTokenTable).InvocationList;
            if (tempLoadAlbumsEvent != null)
                tempLoadAlbumsEvent(albumDictionary, pageNo);
        }

        #endregion

    }
}
