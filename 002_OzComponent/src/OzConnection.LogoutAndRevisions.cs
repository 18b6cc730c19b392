/*
 * Handles sign-out, access-token refresh and the step-by-step upload of a shared image, either as
 * a new asset or as a new edit revision of an existing asset. Upload progress lives in a shared
 * stateInfo dictionary whose SHARE_STATE string names the last finished step, and
 * UploadImageToRevelCreateNewAsset and CreateNewAssetRevisionOnOz read it to call the step that
 * follows. Network calls go through the NetworkManager singleton and answer through response
 * handlers. These handlers run checkForOzError, count retries in RETRY_COUNT, and report through
 * the ShareCompletionHandler event, passing stateInfo back with the status "State change". The
 * edit-revision rendition uploads instead chain straight from one upload callback to the next.
 * Logout clears the session even when the server call fails, and from then on refresh requests are
 * answered with a null response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Windows.Foundation.Metadata;
using FacebookComponent;
using Windows.Data.Json;
using System.Net.Http;
using Windows.System.Threading;
using Windows.UI.ViewManagement;
using Windows.Storage;
using Windows.UI;
using Windows.Foundation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Authentication.Web;
using Windows.Security.Credentials;
using Windows.Storage.Streams;


namespace OzComponent
{
    public sealed partial class OzConnection
    {

        /// <summary>
        /// Signs the user out once. The first call sends the server logout request, clears the
        /// session, signs out of the social sign-in service and raises both logout events. Later
        /// calls return at once while isUserloggedOut is true.
        /// </summary>
        public void Logout()
        {
            if (isUserloggedOut == true)
            {
                return;
            }

            // Set before any work, so a second Logout or a RefreshAccessToken arriving meanwhile
            // already sees the session as ended, even though the server request has not finished.
            isUserloggedOut = true;

            // There is no catch here. An exception from building or sending the request still runs
            // the cleanup in finally and then leaves Logout, so the SSO sign-out and the LogOut
            // event further down are not reached.
            try
            {
                //Signout from OZ
                Uri redirect = WebAuthenticationBroker.GetCurrentApplicationCallbackUri();
                Dictionary<string, object> stateInfo = new Dictionary<string, object>();
                stateInfo.Add("accessToken", mAccessToken);
                // The app's callback URI is itself a URL, so it is escaped before it goes into the
                // redirect_uri query value.
                string url = (this.mIMSBaseURL + "/ims/Logout/v1?redirect_uri=" + Uri.EscapeUriString(redirect.AbsoluteUri) + "&access_token=" + mAccessToken + "&client_id=" + ozClientId);
                NetworkManager.GetInstance().SendGetRequest(url, null, stateInfo);
            }
            finally
            {
                //Trigger OZ logout event
                if (EventRegistrationTokenTable<LoggedOutHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedOutHandlerTokens).InvocationList != null)
                {
                    // LoggedOut subscribers receive mUserId, so this event must be raised before
                    // the fields below are cleared; moving it after the cleanup would hand them
                    // null.
                    EventRegistrationTokenTable<LoggedOutHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedOutHandlerTokens).InvocationList(mUserId);
                }

                //Eventhough OZ server is down. Signout from the App
                this.mAccessToken = null;
                this.mRefreshToken = null;
                this.mUserId = null;
                this.CurrentAccountInfo = null;
                this.CatalogInfo = null;
                this.CurrentCatalog = null;

                // Removes the stored token, refresh token, user id and the three profile entries
                // from secure storage, so none of them outlive the in-memory values cleared just
                // above.
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.OZ_PASSWORD_STORE_RESOURCE_NAME, null);
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.OZ_REFRESH_STORE_RESOURCE_NAME, null);
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.OZ_USER_ID_STORE_RESOURCE_NAME, null);
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.ACCOUNT_INFO_FULL_NAME, null);
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.ACCOUNT_INFO_FIRST_NAME, null);
                PSExpressUtilityComponent.ApplicationUtils.DeleteSecurePassword(OzConstants.ACCOUNT_INFO_EMAIL, null);
            }

            //Determine SSO type is used.

            string SSOOption = PSExpressUtilityComponent.ApplicationSettings.GetApplicationSettingsStringForKey("SSO_OPTION", null);

            // The comparisons are exact and case-sensitive. "Google" and "facebook" each select
            // one service, a missing option signs out of both, and any other stored value signs
            // out of neither.
            if (SSOOption != null && SSOOption.Equals("Google"))
            {
                SignOutFromGoogle();
            }
            else if (SSOOption != null && SSOOption.Equals("facebook"))
            {
                SignOutFromFacebook();
            }
            else if (SSOOption == null)
            {
                // SignOutFromFacebook is async void, so it returns at its first pending await. Its
                // remaining work may finish after Logout has already raised the LogOut event
                // below.
                SignOutFromFacebook();
                SignOutFromGoogle();
            }

            //Trigger user logged out event
            if (EventRegistrationTokenTable<LogOutHandler>.GetOrCreateEventRegistrationTokenTable(ref logOutHandlerTokens).InvocationList != null)
            {
                // Unlike LoggedOut, this event carries no arguments and is raised only after the
                // session has been cleared and the SSO sign-out has started.
                EventRegistrationTokenTable<LogOutHandler>.GetOrCreateEventRegistrationTokenTable(ref logOutHandlerTokens).InvocationList();
            }
        }

        private void SignOutFromGoogle()
        {
            GoogleLogout();
        }

        /// <summary>
        /// Signs out of the Facebook session, then removes the profile and Facebook token
        /// credentials from the local PasswordVault. Any exception, including one from a single
        /// removal, ends the method quietly and skips every removal after it.
        /// </summary>
        private async void SignOutFromFacebook()
        {
            try
            {
                Facebook.Session.ActiveSession.CurrentAppId = PSExpressUtilityComponent.ApplicationSettings.GetApplicationSettingsStringForKey("FB_APP_ID", null);
                await Facebook.Session.ActiveSession.LogoutAsync();
                PasswordVault localVault = new PasswordVault();

                // These removals run only after LogoutAsync has completed without throwing. Each
                // entry is addressed by a credential whose resource, user name and password are
                // all the same constant.
                localVault.Remove(new PasswordCredential(OzConstants.ACCOUNT_INFO_FULL_NAME,
                                                            OzConstants.ACCOUNT_INFO_FULL_NAME,
                                                            OzConstants.ACCOUNT_INFO_FULL_NAME));

                localVault.Remove(new PasswordCredential(OzConstants.ACCOUNT_INFO_FIRST_NAME,
                                                            OzConstants.ACCOUNT_INFO_FIRST_NAME,
                                                            OzConstants.ACCOUNT_INFO_FIRST_NAME));

                localVault.Remove(new PasswordCredential(OzConstants.ACCOUNT_INFO_EMAIL,
                                                            OzConstants.ACCOUNT_INFO_EMAIL,
                                                            OzConstants.ACCOUNT_INFO_EMAIL));

                localVault.Remove(new PasswordCredential(OzConstants.FACEBOOK_ACCESSTOKEN_RESOURCE,
                                                            OzConstants.FACEBOOK_ACCESSTOKEN_RESOURCE,
                                                            OzConstants.FACEBOOK_ACCESSTOKEN_RESOURCE));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Requests a new access token with the stored refresh token. failedCallData describes the
        /// call that prompted the refresh. When it is given, it must hold a "callBack" entry of
        /// type Action&lt;HttpResponseMessage, Dictionary&lt;string, object&gt;&gt; and a
        /// "stateInfo" dictionary.
        /// </summary>
        public void RefreshAccessToken(IDictionary<string, object> failedCallData)
        {


            if (isUserloggedOut == true)
            {
                //Ignore refresh token request

                //Send a nil response to indicate failure, when there is a call waiting for it
                if (failedCallData != null)
                {
                    // After logout no refresh is attempted. The waiting caller gets a null
                    // response together with its own stateInfo, and its callback must treat that
                    // as failure.
                    Action<HttpResponseMessage, Dictionary<string, object>> callBackHandler = failedCallData["callBack"] as Action<HttpResponseMessage, Dictionary<string, object>>;
                    callBackHandler(null, failedCallData["stateInfo"] as Dictionary<string, object>);
                }

                return;
            }

            // Kept in a field because the request below carries an empty stateInfo. A second
            // refresh that starts before the first answer arrives replaces the stored call.
            backupFailedCall = failedCallData;

            Dictionary<string, object> stateInfo = new Dictionary<string, object>();
            string refreshTokenURL = mIMSBaseURL + "/ims/token/v1";


            Dictionary<string, string> queryParameters = new Dictionary<string, string>();
            // The POST parameters follow the refresh_token grant form: grant type, refresh token,
            // client id and client secret.
            queryParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_GRANT_TYPE, "refresh_token");
            queryParameters.Add("refresh_token", mRefreshToken);
            queryParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_ID, ozClientId);
            queryParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_SECRET, ozClientSecret);


            // The answer goes to HandleRefreshAccessTokenOzResponse together with the empty
            // stateInfo built above.
            NetworkManager.GetInstance().SendPostRequest(refreshTokenURL, queryParameters, HandleRefreshAccessTokenOzResponse, stateInfo);


        }

        /// <summary>
        /// Sends a PUT that sets the revision's master to the existing file at linkMaster.
        /// UploadImageToRevelCreateNewAsset calls it when shareProperties carry DUPLICATE_MASTER.
        /// stateInfo must hold shareProperties (with CATALOG_ID and ALBUM_ID), assetId, revisionId
        /// and shareId.
        /// </summary>
        public void CopyMasterAndContinueUpload(string linkMaster, IDictionary<string, object> stateInfo)
        {
            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
            string catalogId = shareProperties["CATALOG_ID"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];

            // The target is the master of one revision:
            // /catalogs/{catalog}/assets/{asset}/revisions/{revision}/master under mAPIBaseURL.
            string url = this.mAPIBaseURL + "/catalogs/" + catalogId + "/assets/"
        + assetId + "/revisions/" + revisionId + "/master";

            // linkMaster is placed between quotes without escaping, so it must not contain a
            // double quote or a backslash.
            string payload = "{\"file_href\":\"" + linkMaster + "\"}";
            // A fresh dictionary is sent, so keys not listed here, such as RETRY_COUNT and
            // SHARE_STATE, do not reach the response handler, and each copy attempt counts retries
            // from MAXSHARERETRYCOUNT. The asset is stored as asset_id here, not assetId.
            // shareProperties is the same object, so the handler's changes to it are also seen
            // through the caller's stateInfo.
            Dictionary<string, object> stateInfoCopy = new Dictionary<string, object>();
            stateInfoCopy.Add("accessToken", mAccessToken);
            stateInfoCopy.Add("catalog_id", catalogId);
            stateInfoCopy.Add("asset_id", assetId);
            stateInfoCopy.Add("album_id", shareProperties["ALBUM_ID"]);
            stateInfoCopy.Add("revisionId", revisionId);
            stateInfoCopy.Add("shareId", stateInfo["shareId"] as string);
            stateInfoCopy.Add("shareProperties", shareProperties);

            NetworkManager.GetInstance().SendPutRequest(url, payload, HandleCopyMasterAndContinueUploadOnOzResponse, stateInfoCopy);
        }

        /// <summary>
        /// Handles the copy-master answer. On error it counts a retry and reports through
        /// ShareCompletionHandler. On success it clears DUPLICATE_MASTER and records
        /// CREATE_NEW_ASSET_STATE_MASTER_CREATED.
        /// </summary>
        void HandleCopyMasterAndContinueUploadOnOzResponse(HttpResponseMessage response, Dictionary<string, object> stateInfo)
        {

            // Starts from the text loadEmptyErrorResponse returns and uses the body only when a
            // response exists, so a null response still goes through checkForOzError. Reading
            // .Result blocks this thread until the whole body has been read.
            string Ozresponse = loadEmptyErrorResponse();

            if (response != null)
            {
                Ozresponse = response.Content.ReadAsStringAsync().Result;
            }

            string ozerrortype = null;
            double ozerrorcode = -1;
            JsonObject ozerrordetail = null;

            bool hasError = checkForOzError(Ozresponse, out ozerrortype, out ozerrorcode, out ozerrordetail);
            if (hasError == true)
            {
                //Need to handle OZ error
                int retryCount = MAXSHARERETRYCOUNT;

                // A missing RETRY_COUNT marks the first error, which stores MAXSHARERETRYCOUNT
                // unchanged; each later error decrements the stored value. If MAXSHARERETRYCOUNT
                // were 3, successive errors would store 3, 2, 1 and 0, and only the fourth would
                // give up. The value must be stored as a string, because it is read through an as
                // string cast and parsed with Int32.Parse.
                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = Int32.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = retryCount + "";
                // Out of retries: subscribers get the server's error type as the status and a null
                // stateInfo, so they have no state to continue with.
                if (retryCount <= 0)
                {
                    //Notify about OZ error
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, ozerrortype, null);
                    }
                    return;
                }
                else
                {
                    // Retries remain: stateInfo, now carrying the count, goes back to subscribers
                    // under "State change". With no subscribers, the error ends here without any
                    // notification.
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
                        return;
                    }
                }
                return;
            }

            //Remove retry count
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfo.Remove("RETRY_COUNT");
            }

            // Removing the marker matters. UploadImageToRevelCreateNewAsset tests DUPLICATE_MASTER
            // before SHARE_STATE, so leaving it in place would send the share back to
            // CopyMasterAndContinueUpload instead of the step after MASTER_CREATED.
            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;

            //Remove the duplicate image state
            shareProperties.Remove("DUPLICATE_MASTER");

            //Set the ShareState
            stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_MASTER_CREATED";

            //Begin BackgroundUploading
            EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);

        }

        /// <summary>
        /// Starts or resumes an edit of an already uploaded asset. If OZ_ASSET_ID is null it takes
        /// the full new-asset path instead. Otherwise it checks the owning user, then runs the
        /// edit-revision step after the one named by SHARE_STATE, or creates a new revision when no
        /// state is stored.
        /// </summary>
        public void CreateNewAssetRevisionOnOz(string shareId, IDictionary<string, object> stateInfo)
        {


            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;

            // The key must be present in shareProperties; only a null value means no asset has
            // been created yet.
            string assetId = shareProperties["OZ_ASSET_ID"];

            if (assetId == null)
            {
                //Create the asset
                UploadImageToRevelCreateNewAsset(shareId, stateInfo);
            }
            else
            {
                //Adjust image experiemnt? If the user Ids are different, then restart the upload
                string createOnUserId = shareProperties["USER_ID"];
                if (createOnUserId != null)
                {

                    // A share recorded under a different user is abandoned while someone is signed
                    // in: its local images are deleted and subscribers get an empty status with a
                    // null state. When mUserId is null or no USER_ID was recorded, the check is
                    // skipped.
                    if (mUserId != null && !(createOnUserId.Equals(mUserId)))
                    {
                        //Only remove the thumbnails / Final JPEG not required as it is not saved yet to isolated store
                        //in this case
                        PSExpressUtilityComponent.ShareHelper2.deleteImages(stateInfo["shareId"] as string);
                        //Share notification callback
                        if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                        {
                            EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "", null);
                        }
                        return;
                    }

                }

                //New Asset present

                string ShareState = null;
                // A missing SHARE_STATE means no edit step has finished yet, which leads to the
                // else branch below.
                if (stateInfo.ContainsKey("SHARE_STATE"))
                {
                    ShareState = stateInfo["SHARE_STATE"] as string;
                }

                // Only the four edit-revision states are handled here. Any other SHARE_STATE
                // value, such as a new-asset state, makes this call do nothing.
                if (ShareState != null)
                {
                    //Check for ShareState
                    if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_CREATED"))
                    {
                        //Continue with Thumbnail
                        CreateNewAssetRevisionUpload144Thumb(stateInfo);
                    }
                    else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_144_THUMB_CREATED"))
                    {
                        //Continue 1024 thumb
                        CreateNewAssetRevisionUpload1024Thumb(stateInfo);
                    }
                    else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_1024_THUMB_CREATED"))
                    {
                        //Continue 2xthumb
                        CreateNewAssetRevisionUpload2xThumb(stateInfo);
                    }
                    else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_2xthumbnail_THUMB_CREATED"))
                    {
                        //Notify Completion
                        CreateNewAssetRevisionNotifyCompletion(stateInfo);

                    }
                }
                else
                {

                    //Create new revision
                    CreateNewAssetRevisionUploadJSON(shareId, stateInfo);
                }


            }
        }
        /// <summary>
        /// Dispatcher for uploading a share as a new asset. After the same user check as
        /// CreateNewAssetRevisionOnOz, it reads SHARE_STATE, the name of the last finished step,
        /// and calls the step that follows. The order is the 144, 1024 and 2x renditions, then the
        /// master, then the edit-revision sequence. Without a state it starts by creating the asset
        /// JSON; a state it does not recognise does nothing.
        /// </summary>
        public void UploadImageToRevelCreateNewAsset(string shareId, IDictionary<string, object> stateInfo)
        {


            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;

            //Adjust image experiemnt? If the user Ids are different, then restart the upload
            string createOnUserId = shareProperties["USER_ID"];
            if (createOnUserId != null)
            {

                // Same rule as in CreateNewAssetRevisionOnOz: with a signed-in user other than the
                // recorded USER_ID, the local images are deleted and the share is reported with an
                // empty status and a null state.
                if (mUserId != null && !(createOnUserId.Equals(mUserId)))
                {
                    //Only remove the thumbnails / Final JPEG not required as it is not saved yet to isolated store
                    //in this case
                    PSExpressUtilityComponent.ShareHelper2.deleteImages(stateInfo["shareId"] as string);
                    //Share notification callback
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "", null);
                    }
                    return;
                }

            }

            //New Asset present

            string ShareState = null;
            if (stateInfo.ContainsKey("SHARE_STATE"))
            {
                ShareState = stateInfo["SHARE_STATE"] as string;
            }

            if (ShareState != null)
            {

                // DUPLICATE_MASTER takes priority over every state, so once
                // HandleCreateNewAssetRevisionOnOzResponse sets it, the next pass copies the
                // existing master. The marker is only consulted when SHARE_STATE is present, and
                // the copy handler removes it on success.
                if (shareProperties.ContainsKey("DUPLICATE_MASTER"))
                {
                    //There is a duplicate LINK_MASTER. Call Copy Master API. If the copy fails again, then again create a new asset for fresh image
                    CopyMasterAndContinueUpload(shareProperties["LINK_MASTER"], stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_REVISION_CREATED"))
                {
                    //Continue with Thumbnail
                    UploadImageToRevelUpload144Thumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_144_THUMB_CREATED"))
                {
                    //Continue 1024 thumb
                    UploadImageToRevelUpload1024Thumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_1024_THUMB_CREATED"))
                {
                    //Continue 2xthumb
                    UploadImageToRevelUpload2xThumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_2xthumbnail_THUMB_CREATED"))
                {
                    //Upload master file
                    UploadImageToRevelUploadMasterFile(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_MASTER_CREATED"))
                {
                    //Continue Upload JPEG
                    UploadImageToRevelBeforeCreateNewRevision(stateInfo);

                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_BEFORE_NEW_REVISION"))
                {
                    //Save new revision JSON
                    CreateNewAssetRevisionUploadJSON(shareId, stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_CREATED"))
                {
                    //Continue with Thumbnail
                    CreateNewAssetRevisionUpload144Thumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_144_THUMB_CREATED"))
                {
                    //Continue 1024 thumb
                    CreateNewAssetRevisionUpload1024Thumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_1024_THUMB_CREATED"))
                {
                    //Continue 2xthumb
                    CreateNewAssetRevisionUpload2xThumb(stateInfo);
                }
                else if (ShareState.Equals("CREATE_NEW_ASSET_STATE_EDIT_REVISION_2xthumbnail_THUMB_CREATED"))
                {
                    //Notify Completion
                    CreateNewAssetRevisionNotifyCompletion(stateInfo);

                }

            }
            else
            {

                //Create new asset
                UploadImageToRevelUploadJSON(shareId, stateInfo);
            }

        }


        /// <summary>
        /// Handles the answer to the child revision created by CreateNewAssetRevisionUploadJSON. An
        /// error whose detail names parent_revision_id is handled apart from ordinary errors. Other
        /// errors use the RETRY_COUNT scheme, and success records
        /// CREATE_NEW_ASSET_STATE_EDIT_REVISION_CREATED.
        /// </summary>
        private void HandleCreateNewAssetRevisionOnOzResponse(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {

            string Ozresponse = loadEmptyErrorResponse();

            if (response != null)
            {
                Ozresponse = response.Content.ReadAsStringAsync().Result;
            }

            string ozerrortype = null;
            double ozerrorcode = -1;
            JsonObject ozerrordetail = null;

            bool hasError = checkForOzError(Ozresponse, out ozerrortype, out ozerrorcode, out ozerrordetail);
            if (hasError == true)
            {
                //Need to handle OZ error




                if (ozerrordetail != null && ozerrordetail.GetObject().ContainsKey("parent_revision_id"))
                {
                    // Sets the DUPLICATE_MASTER marker and passes catalog, asset, share id and
                    // shareProperties to LoadAssetInformation, skipping the retry count entirely.
                    // When UploadImageToRevelCreateNewAsset later sees this share with a
                    // SHARE_STATE, the marker routes it to CopyMasterAndContinueUpload.
                    IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
                    shareProperties["DUPLICATE_MASTER"] = "DUPLICATE_MASTER";

                    GetInstance().LoadAssetInformation(shareProperties["CATALOG_ID"], shareProperties["OZ_ASSET_ID"], stateInfo["shareId"] as String, stateInfo["shareProperties"] as IDictionary<string, string>);
                    return;
                }



                // Here stateInfo is the copy built by CreateNewAssetRevisionUploadJSON, which
                // carries RETRY_COUNT forward. The count therefore keeps falling across repeated
                // attempts of this step, following the same 3, 2, 1, 0 pattern as the copy-master
                // handler.
                int retryCount = MAXSHARERETRYCOUNT;

                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = Int32.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = retryCount + "";
                if (retryCount <= 0)
                {
                    //Notify about OZ error
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, ozerrortype, null);
                    }
                    return;
                }
                else
                {
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
                        return;
                    }
                }
                return;
            }

            //Remove retry count
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfo.Remove("RETRY_COUNT");
            }



            //Set the ShareState
            if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                // The new state is written only when there is a subscriber to announce it to;
                // otherwise stateInfo keeps its earlier SHARE_STATE.
                stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_EDIT_REVISION_CREATED";


                //Begin BackgroundUploading
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
            }

        }

        /// <summary>
        /// Same error and retry handling as HandleCreateNewAssetRevisionOnOzResponse, without the
        /// duplicate check. Success records the 144 rendition step as done, which leads the
        /// dispatchers to the 1024 step.
        /// </summary>
        private void HandleNewAssetRevisionOnOzUpload144HRendition(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {

            string Ozresponse = loadEmptyErrorResponse();

            if (response != null)
            {
                Ozresponse = response.Content.ReadAsStringAsync().Result;
            }

            string ozerrortype = null;
            double ozerrorcode = -1;
            JsonObject ozerrordetail = null;

            bool hasError = checkForOzError(Ozresponse, out ozerrortype, out ozerrorcode, out ozerrordetail);
            if (hasError == true)
            {
                //Need to handle OZ error
                int retryCount = MAXSHARERETRYCOUNT;

                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = Int32.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = retryCount + "";
                if (retryCount <= 0)
                {
                    //Notify about OZ error
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, ozerrortype, null);
                    }
                    return;
                }
                else
                {
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
                        return;
                    }
                }
                return;
            }

            //Remove retry count
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfo.Remove("RETRY_COUNT");
            }


            //Set the ShareState
            if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_EDIT_REVISION_144_THUMB_CREATED";


                //Begin BackgroundUploading
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
            }

        }

        /// <summary>
        /// Same pattern for the 1024 rendition. Success records
        /// CREATE_NEW_ASSET_STATE_EDIT_REVISION_1024_THUMB_CREATED, which leads the dispatchers to
        /// the 2x step.
        /// </summary>
        private void HandleNewAssetRevisionOnOzUpload1024Rendition(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {

            string Ozresponse = loadEmptyErrorResponse();

            if (response != null)
            {
                Ozresponse = response.Content.ReadAsStringAsync().Result;
            }

            string ozerrortype = null;
            double ozerrorcode = -1;
            JsonObject ozerrordetail = null;

            bool hasError = checkForOzError(Ozresponse, out ozerrortype, out ozerrorcode, out ozerrordetail);
            if (hasError == true)
            {
                //Need to handle OZ error
                int retryCount = MAXSHARERETRYCOUNT;

                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = Int32.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = retryCount + "";
                if (retryCount <= 0)
                {
                    //Notify about OZ error
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, ozerrortype, null);
                    }
                    return;
                }
                else
                {
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
                        return;
                    }
                }
                return;
            }

            //Remove retry count
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfo.Remove("RETRY_COUNT");
            }


            //Set the ShareState
            if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_EDIT_REVISION_1024_THUMB_CREATED";


                //Begin BackgroundUploading
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
            }

        }

        /// <summary>
        /// Same pattern for the 2x rendition. Its recorded state leads both dispatchers to
        /// CreateNewAssetRevisionNotifyCompletion.
        /// </summary>
        private void HandleNewAssetRevisionOnOzUpload2xthumbnailRendition(HttpResponseMessage response, IDictionary<string, object> stateInfo)
        {

            string Ozresponse = loadEmptyErrorResponse();

            if (response != null)
            {
                Ozresponse = response.Content.ReadAsStringAsync().Result;
            }

            string ozerrortype = null;
            double ozerrorcode = -1;
            JsonObject ozerrordetail = null;

            bool hasError = checkForOzError(Ozresponse, out ozerrortype, out ozerrorcode, out ozerrordetail);
            if (hasError == true)
            {
                //Need to handle OZ error
                int retryCount = MAXSHARERETRYCOUNT;

                if (stateInfo.ContainsKey("RETRY_COUNT"))
                {
                    retryCount = Int32.Parse(stateInfo["RETRY_COUNT"] as string);
                    retryCount--;
                }

                stateInfo["RETRY_COUNT"] = retryCount + "";
                if (retryCount <= 0)
                {
                    //Notify about OZ error
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, ozerrortype, null);
                    }
                    return;
                }
                else
                {
                    if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                    {
                        EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
                        return;
                    }
                }
                return;
            }

            //Remove retry count
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfo.Remove("RETRY_COUNT");
            }


            //Set the ShareState
            if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                stateInfo["SHARE_STATE"] = "CREATE_NEW_ASSET_STATE_EDIT_REVISION_2xthumbnail_THUMB_CREATED";


                //Begin BackgroundUploading
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "State change", stateInfo);
            }

        }

        /// <summary>
        /// Creates the edit as a child of the latest revision. It sends a PUT to
        /// .../revisions/{latest}/children/{new id} with a JSON body holding the parent id, change
        /// time, device name, crop size, orientation, the two XMP strings and the user id.
        /// </summary>
        private void CreateNewAssetRevisionUploadJSON(string shareId, IDictionary<string, object> stateInfo)
        {

            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
            string assetId = shareProperties["OZ_ASSET_ID"];
            string catalogId = shareProperties["CATALOG_ID"];
            string userId = shareProperties["USER_ID"];
            string latestRevisionUrl = shareProperties["LINK_LATEST_REVISION"];
            string[] parts = latestRevisionUrl.Split('/');
            // The parent id is the last path segment of LINK_LATEST_REVISION: a link ending in
            // /revisions/abc123 gives abc123, and a link ending in a slash gives an empty id.
            string latestRevisionId = parts[parts.Length - 1];

            //Create a revision URL
            System.Guid uuid = System.Guid.NewGuid();
            // Format "N" gives 32 hexadecimal digits with no hyphens. This value becomes the new
            // revision's id in the URL and is later used by the rendition steps.
            string revisionId = uuid.ToString("N");

            string url = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/"
                           + assetId + "/revisions/" + latestRevisionId + "/children/" + revisionId;




            //Other image parameters
            string changedAtTime = shareProperties["CHANGED_TIME"];
            string cropHeight = shareProperties["CROP_HEIGHT"];
            string cropWidth = shareProperties["CROP_WIDTH"];
            string orientation = shareProperties["ORIENTATION"];
            string xmpLook = shareProperties["XMP_LOOK"];
            string xmpBase = shareProperties["XMP_BASE"];

            // The XMP texts go inside JSON string literals, so each double quote gets a backslash
            // and each CRLF, LF or CR becomes one space. CRLF is replaced first so it yields one
            // space rather than two: for example, a"b CRLF c becomes a\"b c.
            xmpBase = xmpBase.Replace("\"", "\\\"");
            xmpBase = xmpBase.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

            xmpLook = xmpLook.Replace("\"", "\\\"");
            xmpLook = xmpLook.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

            string changedOnDevice = PSExpressUtilityComponent.ApplicationDeviceUtils.GetDeviceName();


            // Crop width, crop height and orientation are inserted without quotes, so those
            // properties must hold JSON number text; every other value is written as a string.
            string payload = "{\"parent_revision_id\":\"" + latestRevisionId + "\",\"payload\":{\"changedAtTime\":\"" + changedAtTime
                                                    + "\",\"changedOnDevice\":\"" + changedOnDevice
                + "\",\"develop\":{\"croppedWidth\":" + cropWidth + ",\"croppedHeight\":" + cropHeight
                + ",\"xmpBase\":\"" + xmpBase + "\",\"xmpLook\":\"" + xmpLook
                 + "\",\"userOrientation\":" + orientation
                 + "}},\"user_id\":\"" + userId + "\"}";

            // Later steps read catalog_id, assetId and revisionId from the stateInfo they receive:
            // the rendition uploads and CreateNewAssetRevisionNotifyCompletion. RETRY_COUNT is
            // carried over so repeated failures of this step keep counting down.
            Dictionary<string, object> stateInfoCopy = new Dictionary<string, object>();
            stateInfoCopy.Add("accessToken", mAccessToken);
            stateInfoCopy.Add("catalog_id", catalogId);
            stateInfoCopy.Add("assetId", assetId);
            stateInfoCopy.Add("revisionId", revisionId);
            stateInfoCopy.Add("shareId", shareId);
            stateInfoCopy.Add("shareProperties", shareProperties);
            stateInfoCopy.Add("uploadStep", "1");
            stateInfoCopy.Add("updateImage", "1");
            if (stateInfo.ContainsKey("RETRY_COUNT"))
            {
                stateInfoCopy.Add("RETRY_COUNT", stateInfo["RETRY_COUNT"] as string);
            }

            NetworkManager.GetInstance().SendPutRequest(url, payload, HandleCreateNewAssetRevisionOnOzResponse, stateInfoCopy);
        }

        /// <summary>
        /// Uploads the 144px rendition of the new revision. On success it goes straight on to the
        /// 1024 step, then 2x, then completion, without writing SHARE_STATE between them. stateInfo
        /// must hold fileName, pixelData_144, width_144, height_144 and theStream_144, and the
        /// sizes are unboxed with (int), so they must be stored as int. Being async void, it cannot
        /// be awaited by callers.
        /// </summary>
        async private void CreateNewAssetRevisionUpload144Thumb(IDictionary<string, object> stateInfo)
        {

            //Upload 144 PX Rendition

            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
            string assetId = shareProperties["OZ_ASSET_ID"];
            string catalogId = shareProperties["CATALOG_ID"];
            // The revision is the one CreateNewAssetRevisionUploadJSON generated.
            string revisionId = stateInfo["revisionId"] as string;
            string fileName = stateInfo["fileName"] as string;
            byte[] pixelData = stateInfo["pixelData_144"] as byte[];
            int imageWidth = (int)stateInfo["width_144"];
            int imageHeight = (int)stateInfo["height_144"];
            InMemoryRandomAccessStream theStream = stateInfo["theStream_144"] as InMemoryRandomAccessStream;

            await NetworkManager.GetInstance().SaveToAssetRevisionRendition(
                (result, sender) =>
                 {
                     // A failed upload is not retried: subscribers get the status "Renditition
                     // upload failed" with a null state.
                     if (result == true)
                     {
                         //Resume image upload
                         CreateNewAssetRevisionUpload1024Thumb(stateInfo);
                     }
                     else
                     {
                         //Notify about failure
                         if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                         {
                             EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "Renditition upload failed", null);

                         }
                     }
                 },
                    catalogId, assetId, revisionId, "144px", fileName, mAccessToken, OzConstants.IMAGE_MIME_TYPE_JPG_DESC, pixelData, "LOCAL_FILE_NO_DELETE", imageWidth, imageHeight, theStream);



            //Upload Rendition File

        }

        /// <summary>
        /// Second rendition step, identical to the 144 step but using the _1024 entries and the
        /// "1024px" rendition name. Success moves on to the 2x step, and failure is reported the
        /// same way.
        /// </summary>
        async private void CreateNewAssetRevisionUpload1024Thumb(IDictionary<string, object> stateInfo)
        {


            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
            string assetId = shareProperties["OZ_ASSET_ID"];
            string catalogId = shareProperties["CATALOG_ID"];
            string revisionId = stateInfo["revisionId"] as string;
            string fileName = stateInfo["fileName"] as string;
            byte[] pixelData = stateInfo["pixelData_1024"] as byte[];
            int imageWidth = (int)stateInfo["width_1024"];
            int imageHeight = (int)stateInfo["height_1024"];
            InMemoryRandomAccessStream theStream = stateInfo["theStream_1024"] as InMemoryRandomAccessStream;

            await NetworkManager.GetInstance().SaveToAssetRevisionRendition(
                 (result, sender) =>
                 {
                     if (result == true)
                     {
                         //Resume image upload
                         CreateNewAssetRevisionUpload2xThumb(stateInfo);
                     }
                     else
                     {
                         //Notify about failure
                         if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                         {
                             EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "Renditition upload failed", null);

                         }
                     }
                 },
                    catalogId, assetId, revisionId, "1024px", fileName, mAccessToken, OzConstants.IMAGE_MIME_TYPE_JPG_DESC, pixelData, "LOCAL_FILE_NO_DELETE", imageWidth, imageHeight, theStream);



            //Upload Rendition File

        }

        /// <summary>
        /// Last rendition step, using the _2xthumb entries under the rendition name "2x".
        /// </summary>
        async private void CreateNewAssetRevisionUpload2xThumb(IDictionary<string, object> stateInfo)
        {

            IDictionary<string, string> shareProperties = stateInfo["shareProperties"] as IDictionary<string, string>;
            string assetId = shareProperties["OZ_ASSET_ID"];
            string catalogId = shareProperties["CATALOG_ID"];
            string revisionId = stateInfo["revisionId"] as string;
            string fileName = stateInfo["fileName"] as string;
            byte[] pixelData = stateInfo["pixelData_2xthumb"] as byte[];
            int imageWidth = (int)stateInfo["width_2xthumb"];
            int imageHeight = (int)stateInfo["height_2xthumb"];
            InMemoryRandomAccessStream theStream = stateInfo["theStream_2xthumb"] as InMemoryRandomAccessStream;

            await NetworkManager.GetInstance().SaveToAssetRevisionRendition(
                 (result, sender) =>
                 {
                     // Success here finishes the edit through
                     // CreateNewAssetRevisionNotifyCompletion; failure is reported like the other
                     // rendition steps.
                     if (result == true)
                     {
                         //Resume image upload
                         CreateNewAssetRevisionNotifyCompletion(stateInfo);
                     }
                     else
                     {
                         //Notify about failure
                         if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
                         {
                             EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "Renditition upload failed", null);

                         }
                     }
                 },
                    catalogId, assetId, revisionId, "2x", fileName, mAccessToken, OzConstants.IMAGE_MIME_TYPE_JPG_DESC, pixelData, "LOCAL_FILE_NO_DELETE", imageWidth, imageHeight, theStream);



            //Upload Rendition File

        }

        /// <summary>
        /// Finishes an edit. It deletes the share's local images, passes catalog_id and assetId to
        /// LoadAssetInformation, then tells subscribers "Image is uploaded" with a null state. It
        /// reads the key names written by CreateNewAssetRevisionUploadJSON, so stateInfo must carry
        /// those entries.
        /// </summary>
        private void CreateNewAssetRevisionNotifyCompletion(IDictionary<string, object> stateInfo)
        {
            PSExpressUtilityComponent.ShareHelper2.deleteImages(stateInfo["shareId"] as String);

            //Notify Refreshing latest asset
            GetInstance().LoadAssetInformation(stateInfo["catalog_id"] as String, stateInfo["assetId"] as String);

            //Share notification callback
            if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList(stateInfo["shareId"] as string, "Image is uploaded", null);
            }
        }
    }
}
