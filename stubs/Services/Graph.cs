// Stand-in for the Facebook Graph API and its login dialog: the dialog signs the one stand-in user in
// at once, issuing a fresh token to the redirect_uri; "me" answers that user for a token it issued;
// "me/photos" stores the posted photo and answers its id. Other tokens get Graph's OAuth error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PSExpress.Services
{
    public static class Graph
    {
        private static readonly ConditionalWeakTable<WebApplication, HashSet<string>> issued = new ConditionalWeakTable<WebApplication, HashSet<string>>();

        /// <summary>A fresh token that this program's Graph accepts: its login dialog's, or the one IMS's
        /// token exchange hands out.</summary>
        public static string Issue(WebApplication app)
        {
            HashSet<string> tokens = issued.GetValue(app, _ => new HashSet<string>());
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            return token;
        }

        public static void Map(WebApplication app)
        {
            HashSet<string> tokens = issued.GetValue(app, _ => new HashSet<string>());
            var photos = new List<object>();
            var user = new { id = "100000000000001", name = "Graph User" };
            Func<string, bool> valid = token => { lock (tokens) return token != null && tokens.Contains(token); };
            IResult oauthError = Results.Json(new { error = new { message = "Invalid OAuth access token.", type = "OAuthException", code = 190 } }, statusCode: 400);

            app.MapGet("/dialog/oauth", (HttpRequest request) =>
            {
                string redirect = request.Query["redirect_uri"];
                if (string.IsNullOrEmpty(request.Query["client_id"]) || string.IsNullOrEmpty(redirect) || request.Query["response_type"] != "token")
                    return Results.BadRequest("client_id, redirect_uri and response_type=token are needed");
                return Results.Redirect(redirect + "#access_token=" + Issue(app) + "&expires_in=5183999");
            });
            app.MapGet("/{version}/me", (HttpRequest request) =>
                valid(request.Query["access_token"]) ? Results.Json(user) : oauthError);
            app.MapPost("/{version}/me/photos", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                if (!valid(form["access_token"].FirstOrDefault() ?? request.Query["access_token"]))
                    return oauthError;
                IFormFile file = form.Files.FirstOrDefault();
                if (file == null)
                    return Results.Json(new { error = new { message = "(#324) Requires upload file", type = "GraphMethodException", code = 324 } }, statusCode: 400);
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                string id = Guid.NewGuid().ToString("N");
                lock (photos) photos.Add(new { id, message = form["message"].FirstOrDefault(), field = file.Name, contentType = file.ContentType, bytes = bytes.Length });
                return Results.Json(new { id, post_id = user.id + "_" + id });
            });
            app.MapGet("/graph-photos", () => { lock (photos) return Results.Json(photos.ToList()); });
        }
    }
}
