/*
 * Implements part of OzConnection: browser-based account creation and sign-in, silent sign-out of
 * Google and Facebook web sessions, and upload of two edited thumbnail renditions for a share.
 * Sign-up either reuses a held access token through LoadLoggedInUserInfo, or runs the
 * WebAuthenticationBroker flow, takes the authorization code from the redirect and posts it to the
 * token endpoint with HandleLoginOzResponse as callback. Failures of that flow are reported to the
 * LoggedInHandler subscribers. The thumbnail methods read a locally saved image for the share and
 * PUT it to a new rendition URL through NetworkManager. They carry the share state in the request
 * parameters so the completion callback can continue the upload, and a missing file ends the share
 * with FILE_NOT_AVAILABLE.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using PSExpressUtilityComponent;
using Windows.Security.Authentication.Web;
using Windows.Storage;

namespace OzComponent
{
    /// <summary>
    /// OzConnection class interactions
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(IOzConnectionStatic), 16777216u)]
    public sealed partial class OzConnection : IOzConnectionClass
    {
        /// <summary>
        /// Signs out of the Google web session without showing UI. Any exception is swallowed, and
        /// since the method is async void the caller never waits for it.
        /// </summary>
        private async void GoogleLogout()
        {
            try
            {
                await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.SilentMode, new Uri("https://accounts.google.com/Logout"));
            }
            catch (Exception)
            {
            }
        }

        private async void CreateAccountAndLogin()
        {
            // A held access token means the user is already signed in, so the browser flow is
            // skipped and user info is loaded with a null response.
            if (mAccessToken != null)
            {
                LoadLoggedInUserInfo(null);
                return;
            }
            Uri callbackUri = WebAuthenticationBroker.GetCurrentApplicationCallbackUri();
            // Any Japanese culture, "ja" or a regional one such as "ja-JP", selects ja_JP; every
            // other culture falls back to en_US.
            string locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ja") ? "ja_JP" : "en_US";
            // The redirect_uri is this app's callback URI, which the two-argument
            // AuthenticateAsync overload below waits for to end the flow.
            string authorizeUrl = mIMSBaseURL + "/ims/authorize/v1?" + "client_id=" + ozClientId + "&redirect_uri=" + Uri.EscapeUriString(callbackUri.AbsoluteUri) + "&idp_flow=create_account&scope=AdobeID,openid,creative_sdk&force_marketing_permission=true&locale=" + locale + "&state={\"ac\":\"psxmetro\"}";
            Uri authorizeUri = new Uri(authorizeUrl);
            try
            {
                // WebAuthenticationOptions.None shows the broker's UI, unlike the silent logouts
                // in this class.
                WebAuthenticationResult authResult = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None, authorizeUri);
                if (authResult.ResponseStatus == WebAuthenticationStatus.Success)
                {
                    string code = string.Empty;
                    Uri resultUri = new Uri(authResult.ResponseData);
                    // Uri.Query begins with '?', so the split yields an empty first part and the
                    // query text second. An empty query gives a single part, and indexing [1]
                    // throws, which the catch below turns into a null LoggedIn notification.
                    string[] queryParts = resultUri.Query.Split(new char[] { '?' });
                    string[] pairs = queryParts[1].Split(new char[] { '&' });
                    if (pairs.Length > 0)
                    {
                        for (int i = 0; i < pairs.Length; i++)
                        {
                            // Only the first "code" pair is taken, and the value stops at its
                            // first '='. If no pair matches, code stays empty and is still sent to
                            // the token endpoint.
                            if (pairs[i].Split(new char[] { '=' })[0].Equals("code"))
                            {
                                code = pairs[i].Split(new char[] { '=' })[1];
                                break;
                            }
                        }
                    }
                    // An access_denied value ends the flow with a null notification instead of
                    // requesting a token.
                    if (code.Contains("access_denied"))
                    {
                        EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList.Invoke(null);
                        return;
                    }
                    // These parameters travel with the request to HandleLoginOzResponse. The
                    // accessToken entry is whatever mAccessToken holds after the await, and it was
                    // null when the method began.
                    Dictionary<string, object> requestParameters = new Dictionary<string, object>();
                    requestParameters.Add("accessToken", mAccessToken);
                    requestParameters.Add("scope", "CreateAccount");
                    // Code, client id, client secret and grant type form the token request body;
                    // the client secret is sent along with the code.
                    Dictionary<string, string> authorizationParameters = new Dictionary<string, string>();
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CODE, code);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_ID, ozClientId);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_SECRET, ozClientSecret);
                    authorizationParameters.Add(OzConstants.OZ_AUTHORIZATOIN_PARAMETERS_GRANT_TYPE, OzConstants.OZ_AUTHORIZATION_TYPE);
                    string tokenUrl = mIMSBaseURL + "/ims/token/v1";
                    NetworkManager.GetInstance().SendPostRequest(tokenUrl, authorizationParameters, HandleLoginOzResponse, requestParameters);
                }
                else if (authResult.ResponseStatus == WebAuthenticationStatus.ErrorHttp)
                {
                    // An HTTP error page during authentication is reported the same way as an
                    // exception: a null argument.
                    EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList.Invoke(null);
                }
                else
                {
                    // Any other status, such as the user closing the dialog, passes a fixed URL
                    // string, which differs from the null sent on the other failure paths.
                    EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList.Invoke("http://www.user.com/error.php");
                }
            }
            catch (Exception)
            {
                EventRegistrationTokenTable<LoggedInHandler>.GetOrCreateEventRegistrationTokenTable(ref loggedInTokenTable).InvocationList.Invoke(null);
            }
        }

        /// <summary>
        /// Signs out of the Facebook web session silently, and only when a token is stored in
        /// secure storage under "Facebook". Errors are swallowed.
        /// </summary>
        private async void FacebookLogout()
        {
            try
            {
                string accessToken = ApplicationUtils.GetSecurePasswordForUserName("Facebook", null);
                if (accessToken != null)
                {
                    await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.SilentMode, new Uri("https://facebook.com/logout.php?next=http://www.facebook.com&confirm=1&&access_token=" + accessToken));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uploads the 2x thumbnail rendition for a share as upload step "4". stateInfo must hold
        /// catalog_id, assetId, revisionId, shareId and shareProperties; updateImage is optional.
        /// </summary>
        private async void ShareThumbnail2x(IDictionary<string, object> stateInfo)
        {
            string catalogId = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];
            // The "N" format gives 32 hex digits without hyphens, so each call targets a new
            // rendition id.
            string renditionId = Guid.NewGuid().ToString("N");
            string renditionUrl = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + renditionId;
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams.Add("accessToken", mAccessToken);
            requestParams.Add("catalog_id", catalogId);
            requestParams.Add("assetId", assetId);
            requestParams.Add("revisionId", revisionId);
            requestParams.Add("shareProperties", stateInfo["shareProperties"]);
            requestParams.Add("shareId", stateInfo["shareId"] as string);
            requestParams.Add("uploadStep", "4");
            // updateImage is copied only when present, so the callback can tell the two cases
            // apart by key presence.
            if (stateInfo.ContainsKey("updateImage"))
            {
                requestParams.Add("updateImage", stateInfo["updateImage"] as string);
            }
            Stream imageStream = null;
            try
            {
                // The local file is found from the share id and the "thumbnail2x_Edited" label.
                string imagePath = ShareHelper2.getPathForImage(requestParams["shareId"] as string, "thumbnail2x_Edited");
                StorageFile storageFile = await ApplicationFileUtils.getStorageFileForPath(imagePath);
                imageStream = await storageFile.OpenStreamForReadAsync();
            }
            catch (Exception)
            {
            }
            // A failed path lookup or open leaves imageStream null, because the catch above
            // swallows the exception.
            if (imageStream != null)
            {
                HttpContent content = new StreamContent(imageStream);
                // HandleNewAssetRevisionOnOzUpload2xthumbnailRendition receives requestParams back
                // and continues the share from step "4".
                NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, HandleNewAssetRevisionOnOzUpload2xthumbnailRendition, requestParams);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                // With no file to send, the share ends with FILE_NOT_AVAILABLE. This only happens
                // when at least one handler is registered, because an empty invocation list is
                // null.
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList.Invoke(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }
        }

        /// <summary>
        /// Same flow as ShareThumbnail2x, but for the 144h rendition: upload step "2", the
        /// "144h_Edited" image, and HandleNewAssetRevisionOnOzUpload144HRendition as callback.
        /// </summary>
        private async void ShareThumbnail144h(IDictionary<string, object> stateInfo)
        {
            string catalogId = (string)stateInfo["catalog_id"];
            string assetId = (string)stateInfo["assetId"];
            string revisionId = (string)stateInfo["revisionId"];
            string renditionId = Guid.NewGuid().ToString("N");
            string renditionUrl = mAPIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + renditionId;
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams.Add("accessToken", mAccessToken);
            requestParams.Add("catalog_id", catalogId);
            requestParams.Add("assetId", assetId);
            requestParams.Add("revisionId", revisionId);
            requestParams.Add("shareId", stateInfo["shareId"] as string);
            requestParams.Add("shareProperties", stateInfo["shareProperties"]);
            requestParams.Add("uploadStep", "2");
            if (stateInfo.ContainsKey("updateImage"))
            {
                requestParams.Add("updateImage", stateInfo["updateImage"] as string);
            }
            Stream imageStream = null;
            try
            {
                string imagePath = ShareHelper2.getPathForImage(requestParams["shareId"] as string, "144h_Edited");
                StorageFile storageFile = await ApplicationFileUtils.getStorageFileForPath(imagePath);
                imageStream = await storageFile.OpenStreamForReadAsync();
            }
            catch (Exception)
            {
            }
            // As in the 2x upload, a null stream means the edited 144h file could not be found or
            // opened.
            if (imageStream != null)
            {
                HttpContent content = new StreamContent(imageStream);
                NetworkManager.GetInstance().SendPutRequest(renditionUrl, content, HandleNewAssetRevisionOnOzUpload144HRendition, requestParams);
            }
            else if (EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList != null)
            {
                EventRegistrationTokenTable<ShareCompletionHandler>.GetOrCreateEventRegistrationTokenTable(ref shareCompletionHandlerTokens).InvocationList.Invoke(stateInfo["shareId"] as string, "FILE_NOT_AVAILABLE", null);
            }
        }
    }
}
