// Stand-in for IMS, the sign-in server of the Oz photo service: OAuth authorize (approves at once for
// one plain stand-in account), token and refresh-token grants, token validation, logout and the
// Facebook token exchange. It remembers the codes and tokens it issues; the Oz stand-in asks it (Sessions)
// whether a Bearer token is valid. IMS replies are plain JSON (no guard prefix, unlike Oz).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PSExpress.Services
{
    public static class Ims
    {
        /// <summary>The one signed-in user, with the fields the client reads from the token reply.</summary>
        public const string UserId = "psx-user", Name = "PSX User", FirstName = "PSX", Email = "user@psexpress.example";

        /// <summary>The codes and tokens one app has issued; Oz checks its Bearer tokens here.</summary>
        public sealed class Sessions
        {
            internal readonly Dictionary<string, string> Codes = new Dictionary<string, string>();          // code -> client_id
            internal readonly Dictionary<string, string> AccessTokens = new Dictionary<string, string>();   // access token -> refresh token
            internal readonly HashSet<string> RefreshTokens = new HashSet<string>();
            internal string Locale;                                                                     // of the last sign-in page asked for

            /// <summary>The user a valid access token belongs to, or null.</summary>
            public string UserOf(string accessToken)
            {
                lock (this) return accessToken != null && AccessTokens.ContainsKey(accessToken) ? UserId : null;
            }
        }

        private static readonly ConditionalWeakTable<WebApplication, Sessions> sessions = new ConditionalWeakTable<WebApplication, Sessions>();
        public static Sessions For(WebApplication app) { return sessions.GetValue(app, _ => new Sessions()); }

        private static string Fresh() { return Guid.NewGuid().ToString("N"); }

        private static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static IResult Json(object value, int status = 200)
        {
            return Results.Text(JsonSerializer.Serialize(value, plain), "application/json", null, status);
        }

        private static IResult Error(string error, string description)
        {
            return Json(new { error, error_description = description }, 400);
        }

        public static void Map(WebApplication app)
        {
            Sessions store = For(app);

            // Sign-in and sign-up (idp_flow=create_account) both approve at once: straight back to the
            // app's callback with a fresh one-time code, which the client reads from "code=".
            app.MapGet("/ims/authorize/v1", (HttpRequest request) =>
            {
                string clientId = request.Query["client_id"], redirect = request.Query["redirect_uri"];
                if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirect))
                    return Error("invalid_request", "client_id and redirect_uri are required");
                string code = Fresh();
                lock (store) { store.Codes[code] = clientId; store.Locale = request.Query["locale"]; }
                string state = request.Query["state"];
                return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code
                    + (string.IsNullOrEmpty(state) ? "" : "&state=" + Uri.EscapeDataString(state)));
            });

            // grant_type=authorization_code trades a code once; grant_type=refresh_token gives a new access
            // token for a refresh token, which stays the same (the client may send several refreshes at once).
            // The reply carries the user's fields too: the client reads them from this same reply.
            app.MapPost("/ims/token/v1", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType) return Error("invalid_request", "form body expected");
                IFormCollection form = await request.ReadFormAsync();
                string grant = form["grant_type"], clientId = form["client_id"], refresh;
                if (string.IsNullOrEmpty(clientId)) return Error("invalid_client", "client_id is required");
                lock (store)
                {
                    if (grant == "authorization_code")
                    {
                        string code = form["code"];
                        if (code == null || !store.Codes.TryGetValue(code, out string issuedTo) || issuedTo != clientId)
                            return Error("invalid_grant", "unknown or used authorization code");
                        store.Codes.Remove(code);
                        refresh = Fresh();
                        store.RefreshTokens.Add(refresh);
                    }
                    else if (grant == "refresh_token")
                    {
                        refresh = form["refresh_token"];
                        if (refresh == null || !store.RefreshTokens.Contains(refresh))
                            return Error("invalid_grant", "unknown refresh token");
                    }
                    else return Error("unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
                    string access = Fresh();
                    store.AccessTokens[access] = refresh;
                    return Json(new Dictionary<string, object>
                    {
                        ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "bearer", ["expires_in"] = 86400000,
                        ["userId"] = UserId, ["name"] = Name, ["first_name"] = FirstName, ["email"] = Email,
                    });
                }
            });

            app.MapGet("/ims/validate_token/v1", (HttpRequest request) =>
            {
                string clientId = request.Query["client_id"], token = request.Query["token"];
                if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(token))
                    return Error("invalid_request", "client_id and token are required");
                return Json(new { valid = store.UserOf(token) != null });
            });

            // Ends the session of the access token (the token and its refresh token). Answers 200: the
            // client ignores the reply, and a redirect to its ms-app: callback would mean nothing to HttpClient.
            app.MapGet("/ims/Logout/v1", (HttpRequest request) =>
            {
                string token = request.Query["access_token"];
                if (string.IsNullOrEmpty(token)) token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
                lock (store)
                {
                    if (!string.IsNullOrEmpty(token) && store.AccessTokens.TryGetValue(token, out string refresh))
                    {
                        store.RefreshTokens.Remove(refresh);
                        foreach (string access in store.AccessTokens.Where(pair => pair.Value == refresh).Select(pair => pair.Key).ToList())
                            store.AccessTokens.Remove(access);
                    }
                }
                return Json(new { signed_out = true });
            });

            // The social network sign-in: gives a token that the Graph stand-in accepts for a valid IMS access token.
            app.MapPost("/ims/exchange/access_token", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType) return Error("invalid_request", "form body expected");
                IFormCollection form = await request.ReadFormAsync();
                if (store.UserOf(form["access_token"]) == null) return Error("invalid_token", "unknown access token");
                return Json(new { facebook_token = Graph.Issue(app) });
            });

            // For tests: what is issued and the last sign-in page's locale, and a way to expire every access
            // token (refresh tokens stay), so the client's 401 -> refresh path can be driven.
            app.MapGet("/ims-state", () =>
            {
                lock (store) return Json(new { codes = store.Codes.Count, access_tokens = store.AccessTokens.Keys.ToList(), refresh_tokens = store.RefreshTokens.ToList(), locale = store.Locale });
            });
            app.MapPost("/ims-state/expire", () =>
            {
                lock (store) store.AccessTokens.Clear();
                return Results.NoContent();
            });
        }
    }
}
