// Stand-in for the measurement (tracking) server: records each hit it gets and shows them.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PSExpress.Services
{
    /// <summary>
    /// Records each /hit request in memory; /hits returns a locked snapshot as JSON.
    /// </summary>
    public static class Tracking
    {
        public static void Map(WebApplication app)
        {
            var hits = new List<object>();
            app.MapGet("/hit/{reportSuites}", (string reportSuites, HttpRequest request) =>
            {
                lock (hits) hits.Add(new { reportSuites, query = request.QueryString.Value.TrimStart('?'), userAgent = request.Headers.UserAgent.ToString() });
                return Results.Text("OK");
            });
            app.MapGet("/hits", () => { lock (hits) return Results.Json(hits.ToList()); });
        }
    }
}
