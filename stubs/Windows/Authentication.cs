// Stand-in for the Windows Runtime host: the web authentication broker without a window. It requests
// the start URI and follows redirects until one starts with the callback URI, which it hands back.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Security.Authentication.Web
{
    public enum WebAuthenticationOptions { None = 0, SilentMode = 1, UseTitle = 2, UseHttpPost = 4, UseCorporateNetwork = 8 }
    public enum WebAuthenticationStatus { Success, UserCancel, ErrorHttp }

    public sealed class WebAuthenticationResult
    {
        internal WebAuthenticationResult(WebAuthenticationStatus status, string data, uint errorDetail)
        {
            ResponseStatus = status;
            ResponseData = data;
            ResponseErrorDetail = errorDetail;
        }

        public string ResponseData { get; private set; }
        public WebAuthenticationStatus ResponseStatus { get; private set; }
        public uint ResponseErrorDetail { get; private set; }
    }

    public static class WebAuthenticationBroker
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static Uri GetCurrentApplicationCallbackUri() { return new Uri("ms-app://psexpress/"); }

        public static IAsyncOperation<WebAuthenticationResult> AuthenticateAsync(WebAuthenticationOptions options, Uri requestUri)
        {
            return AuthenticateAsync(options, requestUri, GetCurrentApplicationCallbackUri());
        }

        /// <summary>
        /// Options are ignored and no window is ever shown, unlike the host, which shows a sign-in
        /// window unless SilentMode is set.
        /// </summary>
        public static IAsyncOperation<WebAuthenticationResult> AuthenticateAsync(WebAuthenticationOptions options, Uri requestUri, Uri callbackUri)
        {
            return Follow(requestUri, callbackUri).AsAsyncOperation();
        }

        private static async Task<WebAuthenticationResult> Follow(Uri uri, Uri callbackUri)
        {
            for (int redirects = 0; redirects < 20; redirects++)
            {
                if (uri.AbsoluteUri.StartsWith(callbackUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                    return new WebAuthenticationResult(WebAuthenticationStatus.Success, uri.OriginalString, 0);
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    if (response.Headers.Location == null)
                        return new WebAuthenticationResult(WebAuthenticationStatus.ErrorHttp, null, (uint)response.StatusCode);
                    uri = new Uri(uri, response.Headers.Location);
                }
            }
            return new WebAuthenticationResult(WebAuthenticationStatus.ErrorHttp, null, 310);
        }
    }
}
