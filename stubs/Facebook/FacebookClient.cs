// Stand-in for the Facebook C# SDK's FacebookClient: builds the login and logout dialog URLs from their
// parameters, reads the token out of the login callback URL, and sends Graph API requests over HTTPS
// (POST as multipart, media as file parts). The host is the LocalSettings value GRAPH_SERVER_URL
// ("host:port"), else the SDK's usual hosts.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace Facebook
{
    /// <summary>
    /// Turns a parameter object into key/value pairs, taken from a string-keyed dictionary or else
    /// from the object's public properties, and drops null values when it builds a query. The
    /// AccessToken, when it is set, is added to the logout URL, to the GET query and to the POST
    /// form, unless the form already has one. All requests share one static HttpClient. Replies are
    /// turned into ExpandoObject, list, string, long, double or bool values.
    /// </summary>
    public class FacebookClient
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>The Graph API version put before each request path, e.g. "v2.3".</summary>
        public static string DefaultVersion { get; set; }

        public string AccessToken { get; set; }

        public Uri GetLoginUrl(object parameters)
        {
            return new Uri("https://" + Host("www.facebook.com") + "/dialog/oauth?" + Query(Parameters(parameters)));
        }

        public Uri GetLogoutUrl(object parameters)
        {
            var all = Parameters(parameters).ToList();
            if (!string.IsNullOrEmpty(AccessToken))
                all.Add(new KeyValuePair<string, object>("access_token", AccessToken));
            return new Uri("https://" + Host("www.facebook.com") + "/logout.php?" + Query(all));
        }

        /// <summary>Reads the callback's fragment and query (access_token, expires_in, ...).</summary>
        public FacebookOAuthResult ParseOAuthCallbackUrl(Uri uri)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return new FacebookOAuthResult(values.TryGetValue("access_token", out string token) ? token : null);
        }

        /// <summary>GET on the Graph path; the answer's JSON as dynamic objects (ExpandoObject, lists, values).</summary>
        public Task<object> GetTaskAsync(string path)
        {
            string query = string.IsNullOrEmpty(AccessToken) ? "" : "?access_token=" + Uri.EscapeDataString(AccessToken);
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, GraphUrl(path) + query));
        }

        /// <summary>POST on the Graph path as multipart form data; FacebookMediaObject values go as file parts.</summary>
        public Task<object> PostTaskAsync(string path, object parameters)
        {
            var form = new MultipartFormDataContent();
            var all = Parameters(parameters).ToList();
            if (!string.IsNullOrEmpty(AccessToken) && !all.Any(p => p.Key == "access_token"))
                all.Add(new KeyValuePair<string, object>("access_token", AccessToken));
            foreach (var parameter in all.Where(p => p.Value != null))
            {
                var media = parameter.Value as FacebookMediaObject;
                if (media == null)
                {
                    form.Add(new StringContent(parameter.Value.ToString()), parameter.Key);
                    continue;
                }
                var file = new ByteArrayContent(media.GetValue());
                file.Headers.ContentType = MediaTypeHeaderValue.Parse(media.ContentType);
                form.Add(file, parameter.Key, media.FileName);
            }
            return SendAsync(new HttpRequestMessage(HttpMethod.Post, GraphUrl(path)) { Content = form });
        }

        private static string Host(string usual)
        {
            return Windows.Storage.ApplicationData.Current.LocalSettings.Values["GRAPH_SERVER_URL"] as string ?? usual;
        }

        private static string GraphUrl(string path)
        {
            return "https://" + Host("graph.facebook.com") + "/" + (string.IsNullOrEmpty(DefaultVersion) ? "" : DefaultVersion + "/") + path.TrimStart('/');
        }

        private static IEnumerable<KeyValuePair<string, object>> Parameters(object parameters)
        {
            if (parameters == null)
                return Enumerable.Empty<KeyValuePair<string, object>>();
            return parameters as IDictionary<string, object>
                ?? parameters.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(parameters)));
        }

        private static string Query(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            return string.Join("&", parameters.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value.ToString())));
        }

        /// <summary>Graph errors come as {"error":{"message","type","code"}}; an OAuthException one is thrown as such.</summary>
        private static async Task<object> SendAsync(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = await client.SendAsync(request))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    JsonElement error, type;
                    if (body.TrimStart().StartsWith("{") && JsonDocument.Parse(body).RootElement.TryGetProperty("error", out error)
                        && error.TryGetProperty("type", out type) && type.GetString() == "OAuthException")
                        throw new FacebookOAuthException(error.GetProperty("message").GetString());
                    // Any non-OAuth error, or an error body that is not JSON, ends in an
                    // HttpRequestException here, where the SDK throws its own
                    // FacebookApiException.
                    throw new HttpRequestException("Graph answered " + (int)response.StatusCode + ": " + body);
                }
                return ToObject(JsonDocument.Parse(body).RootElement);
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    IDictionary<string, object> members = new ExpandoObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                        members[property.Name] = ToObject(property.Value);
                    return members;
                case JsonValueKind.Array: return element.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.TryGetInt64(out long number) ? number : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
