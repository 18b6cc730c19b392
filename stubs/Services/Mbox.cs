// Stand-in for the mbox (targeting) server: gives each new visitor an mboxPC cookie, records each
// request with the cookies it carried, and answers the content set for the mbox's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PSExpress.Services
{
    /// <summary>
    /// Content for a name is set by PUT /mbox/{name}, and an unknown or missing name answers empty
    /// text; /mbox-requests lists every recorded request in order.
    /// </summary>
    public static class Mbox
    {
        public static void Map(WebApplication app)
        {
            var contents = new Dictionary<string, string>();
            var requests = new List<object>();
            app.MapGet("/m2/{clientCode}/ubox/raw", (string clientCode, HttpContext context) =>
            {
                string name = context.Request.Query["mbox"];
                lock (requests) requests.Add(new { clientCode, mbox = name, cookie = context.Request.Headers.Cookie.ToString() });
                if (!context.Request.Cookies.ContainsKey("mboxPC"))
                    context.Response.Cookies.Append("mboxPC", Guid.NewGuid().ToString("N"), new CookieOptions { Expires = DateTimeOffset.UtcNow.AddDays(14) });
                lock (contents) return Results.Text(contents.TryGetValue(name ?? "", out string content) ? content : "");
            });
            app.MapPut("/mbox/{name}", async (string name, HttpRequest request) =>
            {
                string content = await new StreamReader(request.Body).ReadToEndAsync();
                lock (contents) contents[name] = content;
                return Results.NoContent();
            });
            app.MapGet("/mbox-requests", () => { lock (requests) return Results.Json(requests.ToList()); });
        }
    }
}
