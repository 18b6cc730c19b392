/*
 * Sends HTTP GET, POST and PUT calls, each try on a new HttpClient, and reports each outcome to a
 * callback with the response and a per-call state dictionary. Two shared lists track the work:
 * currentActiveCalls holds the URLs of GETs in flight, both to drop duplicates and to cap
 * ImageDownloader, and httpClientLists holds live clients so StopAllNetwork can cancel them. After
 * every try the client and URL are removed and ImageDownloader is asked to start queued downloads.
 * A 401 saves the call and passes it to OzConnection, and the public MakeHttpCall overload replays
 * such a saved call with a given token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage.Streams;
using System.IO;

namespace OzComponent
{
    class NetworkManager
    {
        private static NetworkManager instance;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Holds the URLs registered by SendGetRequest; ImageDownloader caps itself by its Count.
        /// Every change to it happens under a lock on the list itself.
        /// </summary>
        public List<string> currentActiveCalls;
        /// <summary>
        /// Holds clients made by GetHTTPClient and not yet released by MakeHttpCall's finally.
        /// Guarded by locking the list.
        /// </summary>
        public List<HttpClient> httpClientLists;

        private NetworkManager()
        {
            currentActiveCalls = new List<string>();
            httpClientLists = new List<HttpClient>();
        }

        public static NetworkManager GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new NetworkManager();
                }
                return instance;
            }
        }

        public void SendGetRequest(string url, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            // Registers the URL as a side effect. A URL already in flight returns here with no
            // request and no callback.
            if (IsThisURLBeingChecked(url))
            {
                return;
            }
            MakeHttpCall(url, HttpMethod.Get, null, callBack, stateInfo);
        }

        public void SendPutRequest(string url, string requestBody, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            HttpContent requestBodyContent = null;
            if (requestBody != null)
            {
                requestBodyContent = new StringContent(requestBody, Encoding.UTF8, "application/json");
            }

            MakeHttpCall(url, HttpMethod.Put, requestBodyContent, callBack, stateInfo);
        }
        public void SendPutRequest(string url, HttpContent requestBodyContent, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            MakeHttpCall(url, HttpMethod.Put, requestBodyContent, callBack, stateInfo);
        }

        public void SendPostRequest(string url, Dictionary<string, string> postParameters, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            HttpContent requestBodyContent = null;

            // The pairs are form-url-encoded, so a=1 and b=x y becomes a=1&b=x+y. A null
            // dictionary posts no body.
            if (postParameters != null)
            {
                requestBodyContent = new FormUrlEncodedContent(postParameters);
            }
            MakeHttpCall(url, HttpMethod.Post, requestBodyContent, callBack, stateInfo);
        }

        public void MakeHttpCall(IDictionary<string, object> backupFailedCall, string accessToken)
        {
            // Replays a call saved by the 401 branch below, so the keys read here must match the
            // ones written there. A null argument does nothing.
            if (backupFailedCall != null)
            {
                Dictionary<string, object> stateInfo = backupFailedCall["stateInfo"] as Dictionary<string, object>;
                // Writing the token into stateInfo is how it reaches the private overload, which
                // reads "accessToken" before trying. The replay skips SendGetRequest, so the URL
                // is not registered again.
                stateInfo["accessToken"] = accessToken;
                MakeHttpCall(backupFailedCall["url"] as string,
                backupFailedCall["httpMethod"] as HttpMethod,
                backupFailedCall["postHttpContent"] as HttpContent,
                backupFailedCall["callBack"] as Action<HttpResponseMessage, Dictionary<string, object>>,
                backupFailedCall["stateInfo"] as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// Tries GET and POST up to 3 times and PUT once. A success or 412 response stops the loop,
        /// as does a timeout or cancellation, reported at once; a later failure is reported only
        /// on the last try.
        /// </summary>
        private async void MakeHttpCall(string url, HttpMethod httpMethod, HttpContent httpContent, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            HttpResponseMessage response = null;

            string uploadStep = null;
            string accessToken = null;
            // A call without an "accessToken" entry, or with a non-string one, goes out without an
            // Authorization header.
            if (stateInfo != null && stateInfo.ContainsKey("accessToken"))
            {
                accessToken = stateInfo["accessToken"] as string;
            }

            // Decremented at the top of each pass, and the loop runs while it stays above zero.
            // The passes see 2, 1 and 0, giving three tries, and the last-try checks test for 0.
            int backupIndex = 3;
            do
            {
                backupIndex--;
                HttpClient httpClient = null;
                try
                {

                    httpClient = GetHTTPClient(accessToken);
                    // Set on each fresh client before its first request. When it expires, the call
                    // fails with TaskCanceledException and is reported without a retry.
                    httpClient.Timeout = TimeSpan.FromMinutes(20);
                    // A method other than GET, POST or PUT sends nothing and leaves response null,
                    // so callBack is never reached.
                    if (httpMethod == HttpMethod.Get)
                    {
                        response = await httpClient.GetAsync(url);
                    }
                    else if (httpMethod == HttpMethod.Post)
                    {
                        response = await httpClient.PostAsync(url, httpContent);
                    }
                    else if (httpMethod == HttpMethod.Put)
                    {
                        // PUT is tried once: zeroing the counter ends the loop and makes any
                        // failure status other than 401 and 412 report at once.
                        backupIndex = 0;
                        // PUT needs a non-null stateInfo. Step "1", or no step at all, asks for
                        // JSON through Accept on the client. Steps "2" to "5" set headers on the
                        // body instead.
                        if (stateInfo.ContainsKey("uploadStep"))
                        {
                            uploadStep = stateInfo["uploadStep"] as string;
                            if (uploadStep.Equals("1"))
                            {
                                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            } else if (uploadStep.Equals("2"))//thumbnail
                            {
                                // These headers go on the content, so a body is needed. Add throws
                                // if the content already has a Content-Type, as StringContent
                                // does, so these steps fit a StreamContent body like
                                // SaveToAssetRevisionRendition's.
                                httpContent.Headers.Add("Content-Type", OzConstants.IMAGE_MIME_TYPE_JPG_DESC);
                                httpContent.Headers.Add("X-Rendition-Type", "144h");
                            } else if (uploadStep.Equals("3"))//medium(1024)
                            {
                                httpContent.Headers.Add("Content-Type", OzConstants.IMAGE_MIME_TYPE_JPG_DESC);
                                httpContent.Headers.Add("X-Rendition-Type", "1024");
                            } else if (uploadStep.Equals("4"))//thumbnail2x
                            {
                                httpContent.Headers.Add("Content-Type", OzConstants.IMAGE_MIME_TYPE_JPG_DESC);
                                httpContent.Headers.Add("X-Rendition-Type", "thumbnail2x");
                            }
                            else if (uploadStep.Equals("5"))//master
                            {
                                httpContent.Headers.Add("Content-Type", OzConstants.IMAGE_MIME_TYPE_JPG_DESC);
                            }

                        }
                        else
                        {
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        }                            
                            response = await httpClient.PutAsync(url, httpContent);                    
                    }

                    if (response != null)
                    {
                        // Success is any 2xx status: the callback gets the live response and the
                        // loop stops.
                        if (response.IsSuccessStatusCode)
                        {
                            if (callBack != null)
                            {
                                callBack(response, stateInfo);
                            }
                            break;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Saves everything the public MakeHttpCall overload needs to replay
                            // this call. callBack is not run here.
                            Dictionary<string, object> backupFailedObject = new Dictionary<string, object>();
                            backupFailedObject.Add("url", url);
                            backupFailedObject.Add("httpMethod", httpMethod);
                            backupFailedObject.Add("postHttpContent", httpContent);
                            backupFailedObject.Add("callBack", callBack);
                            backupFailedObject.Add("stateInfo", stateInfo);

                            OzConnection.GetInstance().RefreshAccessToken(backupFailedObject);
                            // The call is replayed with the new token, so it is not tried again here.
                            break;

                        }
                        else if (response.StatusCode == HttpStatusCode.PreconditionFailed)
                        {
                            // A 412 reports a null response with "ERROR_MESSAGE" set in stateInfo,
                            // so a callBack here needs a non-null stateInfo.
                            if (callBack != null)
                            {
                                stateInfo["ERROR_MESSAGE"] = "SHA256 Error has occured";
                                callBack(null, stateInfo);
                            }
                            break;
                        }
                        else if (backupIndex <= 0 && callBack != null)
                        {
                            callBack(response, stateInfo);
                            break;
                        }
                    }
                }
                catch (TaskCanceledException e)
                {
                    // Raised on timeout and when StopAllNetwork cancels the client. response may
                    // be null, or may still hold an earlier try's failed response.
                    PSExpressUtilityComponent.DebugHelper.SendDebugNotification("No Retry: " + e.Message);
                    if (callBack != null)
                    {
                        callBack(response, stateInfo);
                    }
                    break;
                }
                catch (Exception e)
                {
                    PSExpressUtilityComponent.DebugHelper.SendDebugNotification(e.Message);
                    // Other errors, such as network faults, are retried. Only the last try
                    // reports, and it carries the same response caveat as above.
                    if (backupIndex <= 0 && callBack != null)
                    {
                        callBack(response, stateInfo);
                    }
                }
                finally
                {
                    // Runs after every try, breaks included, so a retry goes out on a new client
                    // with its URL already gone from currentActiveCalls.
                    lock (httpClientLists) httpClientLists.Remove(httpClient);
                    RemoveFromTheCurrentActiveCalls(url);
                    // A freed call lets image downloads that waited for room start.
                    ImageDownloader.GetInstance().CheckForPendingTask();
                }
            } while (backupIndex > 0);
        }

        /// <summary>
        /// Uploads one rendition of a revision (a PUT to a new rendition id) from the encoded
        /// image in imageStream, labelled by renditionType ("144px", "1024px" or "2x"), and tells
        /// callBack whether the service stored it.
        /// </summary>
        public Task SaveToAssetRevisionRendition(Action<bool, object> callBack, string catalogId, string assetId, string revisionId, string renditionType, string fileName, string accessToken, string mimeType, byte[] pixelData, string fileOption, int width, int height, InMemoryRandomAccessStream imageStream)
        {
            // Each call targets a new rendition id: the Guid "N" format gives 32 hex digits with
            // no hyphens.
            string url = OzConnection.GetInstance().APIBaseURL + "/catalogs/" + catalogId + "/assets/" + assetId + "/revisions/" + revisionId + "/renditions/" + Guid.NewGuid().ToString("N");
            Dictionary<string, object> stateInfo = new Dictionary<string, object>();
            stateInfo.Add("accessToken", accessToken);
            // Maps the label to a PUT step: "144px" gives "2" (144h) and "1024px" gives "3"
            // (1024). Any other label, "2x" included, gives "4" (thumbnail2x).
            stateInfo.Add("uploadStep", renditionType.Equals("144px") ? "2" : renditionType.Equals("1024px") ? "3" : "4");

            TaskCompletionSource<bool> uploaded = new TaskCompletionSource<bool>();
            // A StreamContent body starts with no Content-Type, which lets the step headers add
            // image/jpeg.
            SendPutRequest(url, new StreamContent(imageStream.AsStreamForRead()), (response, state) =>
            {
                // A 412 or an exception arrives here with a null response and counts as not
                // stored. callBack gets this NetworkManager as its object.
                bool result = response != null && response.IsSuccessStatusCode;
                callBack(result, this);
                // TrySetResult tolerates the lambda running twice. The task completes only when
                // the lambda runs, so after a 401 it stays pending until the saved call is
                // replayed.
                uploaded.TrySetResult(result);
            }, stateInfo);
            return uploaded.Task;
        }

        /// <summary>
        /// Cancels every HttpClient still in the list. Iterating a ToList copy, taken under the
        /// list's lock, stops a client added or removed meanwhile from breaking the loop.
        /// </summary>
        public IAsyncOperation<bool> StopAllNetwork()
        {
            // Runs on the thread pool and is wrapped as an IAsyncOperation so Windows Runtime
            // callers can await it. It returns true once every client is cancelled.
            return Task.Run<bool>(() =>
            {

                if (httpClientLists != null && httpClientLists.Count > 0)
                {
                    List<HttpClient> clients;
                    lock (httpClientLists) clients = httpClientLists.ToList();
                    foreach (var anHttpCLient in clients)
                    {
                        // A call awaiting on a cancelled client then ends with
                        // TaskCanceledException, which MakeHttpCall reports without retrying.
                        anHttpCLient.CancelPendingRequests();
                    }
                }
                return true;
            }).AsAsyncOperation();
        }


        private HttpClient GetHTTPClient(string accessToken)
        {
            HttpClient httpClient = null;
            try
            {
                // A new client for every try, so the Accept header added for a PUT never leaks
                // into another call.
                httpClient = new HttpClient();
                var packageVersion = Package.Current.Id.Version;
                string appVersion = String.Format("{0}.{1}.{2}.{3}", packageVersion.Major, packageVersion.Minor, packageVersion.Build, packageVersion.Revision);
                String userAgentString = "PSExpress(" + appVersion + ";NA;NA;" + "Windows;8.0)";

                httpClient.DefaultRequestHeaders.Add("user-agent", "PSExpress%28" + appVersion + "%3BNA%3BNA%3BWindows%3B8.0%29");

                // The encoded value added above is removed, so the header ends up holding the
                // unencoded string, added without format validation.
                httpClient.DefaultRequestHeaders.Remove("user-agent");
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("user-agent", userAgentString);
            }
            catch (Exception e)
            {
                // If reading the package version throws, the client is still returned, with no
                // user-agent header.
                PSExpressUtilityComponent.DebugHelper.SendDebugNotification(e.Message);
            }

            if (accessToken != null)
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(OzConstants.HTTP_HEADER_AUTHORIZATOIN_BEARER, accessToken);
            }
            // Registered so StopAllNetwork can cancel it; MakeHttpCall's finally removes it.
            lock (httpClientLists) httpClientLists.Add(httpClient);
            return httpClient;
        }

        private bool IsThisURLBeingChecked(string url)
        {
            // Calls start and end on many threads at once, so the list is changed under its lock.
            lock (currentActiveCalls)
            {
                // The check and the add happen under one lock, so two calls for the same URL
                // cannot both find it absent.
                bool isBeingChecked = currentActiveCalls.Contains(url);
                if (!isBeingChecked) { currentActiveCalls.Add(url); }
                return isBeingChecked;
            }
        }

        private void RemoveFromTheCurrentActiveCalls(string url)
        {
            lock (currentActiveCalls)
            {
                // List.Remove drops only the first match. An absent URL, as for POST and PUT,
                // which never register, is left alone.
                if (currentActiveCalls != null && currentActiveCalls.Count > 0 && currentActiveCalls.Contains(url))
                {
                    currentActiveCalls.Remove(url);
                }
            }
        }
    }
}
