// Stand-in for the Oz photo service API (/v1.0): catalogs, albums and assets of the signed-in user, with
// asset revisions, their renditions and masters. It stores what the client sends (revision payloads,
// JPEG renditions and masters, album links, new catalogs) and answers with what it stores. Every Oz
// body starts with a 13-character guard, which the client strips (Substring(13)) before parsing. Every
// /v1.0 request needs a Bearer access token that the IMS stand-in issued, else 401. The service can be
// filled from a folder of images: one catalog, one album per subfolder, one asset per image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace PSExpress.Services
{
    /// <summary>
    /// Keeps one list of catalogs for each Map call and locks that list around every read and
    /// write. Handlers find a catalog by its id and by the caller's user, which the /v1.0 filter
    /// stores in HttpContext.Items. Lookups fail with OzError, which the same filter turns into a
    /// guarded error body keyed by field. Revisions chain to their parents, so a payload reads as
    /// merged fields, and a master or rendition comes from the nearest revision in the chain that
    /// has one. Lists are paged by limit and page, and /oz-state dumps every catalog without auth.
    /// </summary>
    public static class Oz
    {
        /// <summary>Prefixed to every JSON body; exactly the 13 characters the client cuts off.</summary>
        public const string Guard = "while (1) {} ";
        private const int DefaultLimit = 90;

        private sealed record Blob(byte[] Bytes, string Type);

        private sealed class Revision
        {
            public string Id, Created;
            public Revision Parent;
            public JsonObject Payload;                                    // as sent for this revision
            public Blob Master;
            public Dictionary<string, (string Id, Blob Blob)> Renditions = new Dictionary<string, (string, Blob)>();   // by X-Rendition-Type

            /// <summary>The payload seen through the chain: a child's fields over its parent's.</summary>
            public JsonObject Merged()
            {
                JsonObject merged = Parent?.Merged() ?? new JsonObject();
                foreach (KeyValuePair<string, JsonNode> field in Payload) merged[field.Key] = field.Value?.DeepClone();
                return merged;
            }

            /// <summary>Edits keep their parent's master and renditions until they get their own.</summary>
            public Revision With(Func<Revision, bool> has) { return has(this) ? this : Parent?.With(has); }
        }

        private sealed class Asset
        {
            public string Id, Subtype, Created, Updated;
            public List<Revision> Revisions = new List<Revision>();
            public Revision Latest { get { return Revisions.Last(); } }
        }

        private sealed class Album
        {
            public string Id, Name, Created, Updated;
            public List<string> AssetIds = new List<string>();
        }

        private sealed class Catalog
        {
            public string Id, Name, Owner, Created, Updated;
            public List<Album> Albums = new List<Album>();
            public List<Asset> Assets = new List<Asset>();
        }

        /// <summary>Thrown by the handlers; answered as the error body the client reads.</summary>
        private sealed class OzError : Exception
        {
            public readonly int Status;
            public readonly string Field;
            public OzError(int status, string field, string description) : base(description) { Status = status; Field = field; }
        }

        private static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); }
        private static string Fresh() { return Guid.NewGuid().ToString("N"); }

        private static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static IResult Answer(JsonNode body, int status = 200)
        {
            return Results.Text(Guard + body.ToJsonString(plain), "application/json", null, status);
        }

        private static IResult Error(int status, string field, string description)
        {
            return Answer(new JsonObject { ["errors"] = new JsonObject { [field] = description }, ["description"] = description, ["code"] = status }, status);
        }

        private static JsonObject Link(string href) { return new JsonObject { ["href"] = href }; }

        /// <summary>A query number, read up to its first non-digit: a client that appends "?limit=1..." to a
        /// next link that already has a query still gets its page.</summary>
        private static int Number(string text, int fallback)
        {
            string digits = new string((text ?? "").TakeWhile(char.IsDigit).ToArray());
            return digits.Length > 0 && int.TryParse(digits, out int value) ? value : fallback;
        }

        public static void Map(WebApplication app, string imagesFolder = null)
        {
            var catalogs = new List<Catalog>();
            if (imagesFolder != null) catalogs.Add(Seed(imagesFolder));
            Ims.Sessions sessions = Ims.For(app);

            // ---- JSON views of what is stored ----
            string CatalogPath(Catalog c) => "/v1.0/catalogs/" + c.Id;
            string AssetPath(Catalog c, Asset a) => CatalogPath(c) + "/assets/" + a.Id;
            string RevisionPath(Catalog c, Asset a, Revision r) => AssetPath(c, a) + "/revisions/" + r.Id;

            JsonObject CatalogJson(Catalog c) => new JsonObject
            {
                ["_id"] = c.Id, ["type"] = "catalog", ["subtype"] = "library", ["name"] = c.Name, ["created"] = c.Created, ["updated"] = c.Updated,
                ["links"] = new JsonObject
                {
                    ["self"] = Link(CatalogPath(c)), ["/rels/assets"] = Link(CatalogPath(c) + "/assets"), ["/rels/albums"] = Link(CatalogPath(c) + "/albums"),
                },
            };

            JsonObject AlbumJson(Catalog c, Album al) => new JsonObject
            {
                ["_id"] = al.Id, ["type"] = "album", ["subtype"] = "collection", ["name"] = al.Name, ["created"] = al.Created, ["updated"] = al.Updated,
                ["links"] = new JsonObject
                {
                    ["self"] = Link(CatalogPath(c) + "/albums/" + al.Id), ["/rels/assets"] = Link(CatalogPath(c) + "/albums/" + al.Id + "/assets"),
                    ["/rels/catalog"] = Link(CatalogPath(c)),
                },
            };

            JsonObject AssetJson(Catalog c, Asset a)
            {
                var links = new JsonObject
                {
                    ["self"] = Link(AssetPath(c, a)), ["/rels/catalog"] = Link(CatalogPath(c)),
                    ["/rels/first_revision"] = Link(RevisionPath(c, a, a.Revisions[0])), ["/rels/latest_revision"] = Link(RevisionPath(c, a, a.Latest)),
                };
                Revision withMaster = a.Latest.With(r => r.Master != null);
                if (withMaster != null) links["/rels/master"] = Link(RevisionPath(c, a, withMaster) + "/master");
                foreach (string type in a.Revisions.SelectMany(r => r.Renditions.Keys).Distinct())
                {
                    Revision owner = a.Latest.With(r => r.Renditions.ContainsKey(type));
                    if (owner != null) links["/rels/rendition_type/" + type] = Link(RevisionPath(c, a, owner) + "/renditions/" + owner.Renditions[type].Id);
                }
                return new JsonObject
                {
                    ["_id"] = a.Id, ["type"] = "asset", ["subtype"] = a.Subtype, ["created"] = a.Created, ["updated"] = a.Updated,
                    ["payload"] = a.Latest.Merged(), ["links"] = links,
                };
            }

            JsonObject RevisionJson(Catalog c, Asset a, Revision r) => new JsonObject
            {
                ["_id"] = r.Id, ["type"] = "revision", ["parent_revision_id"] = r.Parent?.Id, ["created"] = r.Created, ["payload"] = r.Payload.DeepClone(),
                ["links"] = new JsonObject { ["self"] = Link(RevisionPath(c, a, r)), ["/rels/asset"] = Link(AssetPath(c, a)) },
            };

            // One page of a list: ?limit=N (default 90) and ?page=P (from 1); "links.next" names the next
            // page while there is one, and "total_count" counts the whole list.
            IResult Page<T>(HttpRequest request, string path, string group, IList<T> items, Func<T, JsonNode> view)
            {
                int limit = Math.Max(1, Number(request.Query["limit"], DefaultLimit)), page = Math.Max(1, Number(request.Query["page"], 1));
                var body = new JsonObject
                {
                    [group] = new JsonArray(items.Skip((page - 1) * limit).Take(limit).Select(view).ToArray()),
                    ["total_count"] = items.Count,
                    ["links"] = new JsonObject { ["self"] = Link(path + "?limit=" + limit + "&page=" + page) },
                };
                if (page * limit < items.Count) body["links"]["next"] = Link(path + "?limit=" + limit + "&page=" + (page + 1));
                return Answer(body);
            }

            IList<Asset> Filtered(HttpRequest request, IEnumerable<Asset> assets)
            {
                string subtype = ((string)request.Query["subtype"] ?? "").Split('?')[0];
                return assets.Where(a => subtype == "" || a.Subtype == subtype).ToList();
            }

            // ---- lookups; the catalog must belong to the caller ----
            Catalog FindCatalog(HttpContext context, string id)
            {
                return catalogs.FirstOrDefault(c => c.Id == id && c.Owner == (string)context.Items["user"])
                    ?? throw new OzError(404, "catalog_id", "no catalog " + id);
            }
            Album FindAlbum(Catalog c, string id) { return c.Albums.FirstOrDefault(al => al.Id == id) ?? throw new OzError(404, "album_id", "no album " + id); }
            Asset FindAsset(Catalog c, string id) { return c.Assets.FirstOrDefault(a => a.Id == id) ?? throw new OzError(404, "asset_id", "no asset " + id); }
            Revision FindRevision(Asset a, string id) { return a.Revisions.FirstOrDefault(r => r.Id == id) ?? throw new OzError(404, "revision_id", "no revision " + id); }

            async Task<JsonObject> ReadJson(HttpRequest request)
            {
                string text = await new StreamReader(request.Body).ReadToEndAsync();
                try { return JsonNode.Parse(text) as JsonObject ?? throw new OzError(400, "body", "a JSON object is expected"); }
                catch (JsonException e) { throw new OzError(400, "body", "invalid JSON: " + e.Message); }
            }

            async Task<Blob> ReadImage(HttpRequest request)
            {
                var bytes = new MemoryStream();
                await request.Body.CopyToAsync(bytes);
                if (bytes.Length == 0) throw new OzError(400, "body", "an image body is expected");
                return new Blob(bytes.ToArray(), request.ContentType ?? "image/jpeg");
            }

            RouteGroupBuilder v1 = app.MapGroup("/v1.0");
            v1.AddEndpointFilter(async (context, next) =>
            {
                string header = context.HttpContext.Request.Headers.Authorization.ToString();
                string user = header.StartsWith("Bearer ") ? sessions.UserOf(header.Substring(7).Trim()) : null;
                if (user == null) return Error(401, "authorization", "a valid Bearer access token is required");
                context.HttpContext.Items["user"] = user;
                try { return await next(context); }
                catch (OzError e) { return Error(e.Status, e.Field, e.Message); }
            });

            v1.MapGet("/home", (HttpContext context) =>
            {
                lock (catalogs) return Answer(new JsonObject
                {
                    ["user"] = new JsonObject { ["userId"] = Ims.UserId, ["name"] = Ims.Name, ["first_name"] = Ims.FirstName, ["email"] = Ims.Email },
                    ["catalogs"] = new JsonArray(catalogs.Where(c => c.Owner == (string)context.Items["user"]).Select(c => (JsonNode)CatalogJson(c)).ToArray()),
                    ["links"] = new JsonObject { ["self"] = Link("/v1.0/home"), ["/rels/catalogs"] = Link("/v1.0/catalogs?role=any") },
                });
            });

            // role=any (the client's) or owner: the caller owns every catalog it can see here.
            v1.MapGet("/catalogs", (HttpContext context) =>
            {
                lock (catalogs) return Answer(new JsonObject
                {
                    ["catalogs"] = new JsonArray(catalogs.Where(c => c.Owner == (string)context.Items["user"]).Select(c => (JsonNode)CatalogJson(c)).ToArray()),
                });
            });

            v1.MapGet("/catalogs/{c}", (HttpContext context, string c) => { lock (catalogs) return Answer(CatalogJson(FindCatalog(context, c))); });

            // Creates the catalog under the client's id, or renames it if it is already there.
            v1.MapPut("/catalogs/{c}", async (HttpContext context, string c) =>
            {
                JsonObject body = await ReadJson(context.Request);
                string name = (string)body["name"] ?? throw new OzError(400, "name", "name is required");
                lock (catalogs)
                {
                    Catalog catalog = catalogs.FirstOrDefault(x => x.Id == c);
                    if (catalog != null && catalog.Owner != (string)context.Items["user"]) throw new OzError(409, "catalog_id", "catalog id taken");
                    bool created = catalog == null;
                    if (created) catalogs.Add(catalog = new Catalog { Id = c, Owner = (string)context.Items["user"], Created = Now() });
                    catalog.Name = name;
                    catalog.Updated = Now();
                    return Answer(CatalogJson(catalog), created ? 201 : 200);
                }
            });

            v1.MapGet("/catalogs/{c}/albums", (HttpContext context, string c) =>
            {
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    return Page(context.Request, CatalogPath(catalog) + "/albums", "albums", catalog.Albums, al => AlbumJson(catalog, al));
                }
            });

            v1.MapGet("/catalogs/{c}/albums/count", (HttpContext context, string c) =>
            {
                lock (catalogs) return Answer(new JsonObject { ["total_count"] = FindCatalog(context, c).Albums.Count });
            });

            v1.MapGet("/catalogs/{c}/albums/{al}", (HttpContext context, string c, string al) =>
            {
                lock (catalogs) { Catalog catalog = FindCatalog(context, c); return Answer(AlbumJson(catalog, FindAlbum(catalog, al))); }
            });

            // Not called by the client (its albums come from the service), but lets a test make one.
            v1.MapPut("/catalogs/{c}/albums/{al}", async (HttpContext context, string c, string al) =>
            {
                JsonObject body = await ReadJson(context.Request);
                string name = (string)body["name"] ?? throw new OzError(400, "name", "name is required");
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Album album = catalog.Albums.FirstOrDefault(x => x.Id == al);
                    bool created = album == null;
                    if (created) catalog.Albums.Add(album = new Album { Id = al, Created = Now() });
                    album.Name = name;
                    album.Updated = Now();
                    return Answer(AlbumJson(catalog, album), created ? 201 : 200);
                }
            });

            v1.MapGet("/catalogs/{c}/albums/{al}/assets", (HttpContext context, string c, string al) =>
            {
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Album album = FindAlbum(catalog, al);
                    return Page(context.Request, CatalogPath(catalog) + "/albums/" + al + "/assets", "assets",
                        Filtered(context.Request, album.AssetIds.Select(id => FindAsset(catalog, id))), a => AssetJson(catalog, a));
                }
            });

            v1.MapGet("/catalogs/{c}/albums/{al}/assets/count", (HttpContext context, string c, string al) =>
            {
                lock (catalogs) return Answer(new JsonObject { ["total_count"] = FindAlbum(FindCatalog(context, c), al).AssetIds.Count });
            });

            // Puts an asset in an album (empty body); putting it there twice changes nothing.
            v1.MapPut("/catalogs/{c}/albums/{al}/assets/{a}", (HttpContext context, string c, string al, string a) =>
            {
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Album album = FindAlbum(catalog, al);
                    Asset asset = FindAsset(catalog, a);
                    bool added = !album.AssetIds.Contains(a);
                    if (added) { album.AssetIds.Add(a); album.Updated = Now(); }
                    return Answer(AssetJson(catalog, asset), added ? 201 : 200);
                }
            });

            v1.MapGet("/catalogs/{c}/assets", (HttpContext context, string c) =>
            {
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    return Page(context.Request, CatalogPath(catalog) + "/assets", "assets", Filtered(context.Request, catalog.Assets), a => AssetJson(catalog, a));
                }
            });

            v1.MapGet("/catalogs/{c}/assets/count", (HttpContext context, string c) =>
            {
                lock (catalogs) return Answer(new JsonObject { ["total_count"] = FindCatalog(context, c).Assets.Count });
            });

            v1.MapGet("/catalogs/{c}/assets/{a}", (HttpContext context, string c, string a) =>
            {
                lock (catalogs) { Catalog catalog = FindCatalog(context, c); return Answer(AssetJson(catalog, FindAsset(catalog, a))); }
            });

            // A new asset: its first revision, with {"payload":{...}} (upload step 1).
            v1.MapPut("/catalogs/{c}/assets/{a}/revisions/{r}", async (HttpContext context, string c, string a, string r) =>
            {
                JsonObject payload = (await ReadJson(context.Request))["payload"] as JsonObject ?? throw new OzError(400, "payload", "payload object is required");
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    if (catalog.Assets.Any(x => x.Id == a)) throw new OzError(409, "asset_id", "asset " + a + " exists; add revisions as children of its latest one");
                    var asset = new Asset { Id = a, Subtype = "jpeg", Created = Now(), Updated = Now() };
                    asset.Revisions.Add(new Revision { Id = r, Created = asset.Created, Payload = (JsonObject)payload.DeepClone() });
                    catalog.Assets.Add(asset);
                    return Answer(AssetJson(catalog, asset), 201);
                }
            });

            v1.MapGet("/catalogs/{c}/assets/{a}/revisions/{r}", (HttpContext context, string c, string a, string r) =>
            {
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Asset asset = FindAsset(catalog, a);
                    return Answer(RevisionJson(catalog, asset, FindRevision(asset, r)));
                }
            });

            // An edit: a child of the latest revision, {parent_revision_id, payload, user_id}. A parent that
            // is not the latest revision is refused with errors.parent_revision_id, as the client expects.
            v1.MapPut("/catalogs/{c}/assets/{a}/revisions/{r}/children/{n}", async (HttpContext context, string c, string a, string r, string n) =>
            {
                JsonObject body = await ReadJson(context.Request);
                JsonObject payload = body["payload"] as JsonObject ?? throw new OzError(400, "payload", "payload object is required");
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Asset asset = FindAsset(catalog, a);
                    Revision parent = FindRevision(asset, r);
                    string named = (string)body["parent_revision_id"];
                    if (parent != asset.Latest || (named != null && named != r))
                        throw new OzError(409, "parent_revision_id", "revision " + (named ?? r) + " is not the latest revision of asset " + a);
                    if (asset.Revisions.Any(x => x.Id == n)) throw new OzError(409, "revision_id", "revision " + n + " exists");
                    asset.Revisions.Add(new Revision { Id = n, Parent = parent, Created = Now(), Payload = (JsonObject)payload.DeepClone() });
                    asset.Updated = Now();
                    return Answer(AssetJson(catalog, asset), 201);
                }
            });

            // A rendition of a revision: the JPEG body, its kind in X-Rendition-Type (144h, 1024, thumbnail2x).
            v1.MapPut("/catalogs/{c}/assets/{a}/revisions/{r}/renditions/{id}", async (HttpContext context, string c, string a, string r, string id) =>
            {
                string type = context.Request.Headers["X-Rendition-Type"].ToString();
                if (type == "") throw new OzError(400, "X-Rendition-Type", "the X-Rendition-Type header is required");
                Blob image = await ReadImage(context.Request);
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Asset asset = FindAsset(catalog, a);
                    FindRevision(asset, r).Renditions[type] = (id, image);
                    asset.Updated = Now();
                    return Answer(new JsonObject { ["_id"] = id, ["type"] = "rendition", ["rendition_type"] = type, ["size"] = image.Bytes.Length }, 201);
                }
            });

            v1.MapGet("/catalogs/{c}/assets/{a}/revisions/{r}/renditions/{id}", (HttpContext context, string c, string a, string r, string id) =>
            {
                lock (catalogs)
                {
                    Revision revision = FindRevision(FindAsset(FindCatalog(context, c), a), r);
                    Blob image = revision.Renditions.Values.Where(x => x.Id == id).Select(x => x.Blob).FirstOrDefault()
                        ?? throw new OzError(404, "rendition_id", "no rendition " + id);
                    return Results.Bytes(image.Bytes, image.Type);
                }
            });

            // The master: the image body, or {"file_href": "<master href>"} to copy an existing master.
            v1.MapPut("/catalogs/{c}/assets/{a}/revisions/{r}/master", async (HttpContext context, string c, string a, string r) =>
            {
                bool copy = (context.Request.ContentType ?? "").StartsWith("application/json");
                string href = copy ? (string)(await ReadJson(context.Request))["file_href"] ?? throw new OzError(400, "file_href", "file_href is required") : null;
                Blob image = copy ? null : await ReadImage(context.Request);
                lock (catalogs)
                {
                    Catalog catalog = FindCatalog(context, c);
                    Asset asset = FindAsset(catalog, a);
                    Revision revision = FindRevision(asset, r);
                    if (copy)
                    {
                        // ".../catalogs/{c}/assets/{a}/revisions/{r}/master", as a path or a whole URL
                        string[] parts = (Uri.TryCreate(href, UriKind.Absolute, out Uri url) ? url.AbsolutePath : href).Split('/');
                        int at = Array.IndexOf(parts, "catalogs");
                        if (at < 0 || parts.Length < at + 7 || parts[at + 2] != "assets" || parts[at + 4] != "revisions" || parts[at + 6] != "master")
                            throw new OzError(400, "file_href", "not a master href: " + href);
                        Catalog from = catalogs.FirstOrDefault(x => x.Id == parts[at + 1] && x.Owner == (string)context.Items["user"]);
                        Revision source = from?.Assets.FirstOrDefault(x => x.Id == parts[at + 3])?.Revisions.FirstOrDefault(x => x.Id == parts[at + 5]);
                        image = source?.With(x => x.Master != null)?.Master ?? throw new OzError(404, "file_href", "no master at " + href);
                    }
                    revision.Master = image;
                    asset.Updated = Now();
                    return Answer(new JsonObject { ["type"] = "master", ["size"] = image.Bytes.Length, ["links"] = new JsonObject { ["self"] = Link(RevisionPath(catalog, asset, revision) + "/master") } }, 201);
                }
            });

            v1.MapGet("/catalogs/{c}/assets/{a}/revisions/{r}/master", (HttpContext context, string c, string a, string r) =>
            {
                lock (catalogs)
                {
                    Blob image = FindRevision(FindAsset(FindCatalog(context, c), a), r).With(x => x.Master != null)?.Master
                        ?? throw new OzError(404, "master", "no master yet");
                    return Results.Bytes(image.Bytes, image.Type);
                }
            });

            // For tests: everything stored, without auth.
            app.MapGet("/oz-state", () =>
            {
                lock (catalogs) return Results.Text(new JsonArray(catalogs.Select(c => (JsonNode)new JsonObject
                {
                    ["id"] = c.Id, ["name"] = c.Name, ["owner"] = c.Owner,
                    ["albums"] = new JsonArray(c.Albums.Select(al => (JsonNode)new JsonObject
                    {
                        ["id"] = al.Id, ["name"] = al.Name, ["assets"] = new JsonArray(al.AssetIds.Select(id => (JsonNode)id).ToArray()),
                    }).ToArray()),
                    ["assets"] = new JsonArray(c.Assets.Select(a => (JsonNode)new JsonObject
                    {
                        ["id"] = a.Id, ["subtype"] = a.Subtype, ["updated"] = a.Updated,
                        ["revisions"] = new JsonArray(a.Revisions.Select(r => (JsonNode)new JsonObject
                        {
                            ["id"] = r.Id, ["parent"] = r.Parent?.Id, ["payload"] = r.Payload.DeepClone(), ["master"] = r.Master?.Bytes.Length,
                            ["renditions"] = new JsonObject(r.Renditions.Select(x => KeyValuePair.Create(x.Key, (JsonNode)x.Value.Blob.Bytes.Length))),
                        }).ToArray()),
                    }).ToArray()),
                }).ToArray()).ToJsonString(plain), "application/json");
            });
        }

        /// <summary>One catalog of the stand-in user: the images in the folder's root are only in the
        /// catalog, each subfolder is an album of its images. Each image serves as master and as every
        /// rendition.</summary>
        private static Catalog Seed(string folder)
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("images folder not found: " + folder);
            string now = Now();
            var catalog = new Catalog { Id = Fresh(), Name = Ims.FirstName + "'s Library", Owner = Ims.UserId, Created = now, Updated = now };
            IEnumerable<Asset> AssetsIn(string directory) => Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal).Select(SeedAsset).Where(a => a != null).ToList();
            catalog.Assets.AddRange(AssetsIn(folder));
            foreach (string directory in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                List<Asset> assets = AssetsIn(directory).ToList();
                catalog.Assets.AddRange(assets);
                catalog.Albums.Add(new Album { Id = Fresh(), Name = Path.GetFileName(directory), Created = now, Updated = now, AssetIds = assets.Select(a => a.Id).ToList() });
            }
            return catalog;
        }

        private static Asset SeedAsset(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string subtype = extension == ".jpg" || extension == ".jpeg" ? "jpeg" : extension == ".png" ? "png" : null;
            if (subtype == null) return null;
            byte[] bytes = File.ReadAllBytes(file);
            (int width, int height) = Size(bytes);
            string now = Now();
            var image = new Blob(bytes, "image/" + subtype);
            var revision = new Revision
            {
                Id = Fresh(), Created = now, Master = image,
                Payload = new JsonObject
                {
                    ["version"] = 1, ["captureDate"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss"), ["width"] = width, ["height"] = height,
                    ["importSource"] = new JsonObject
                    {
                        ["importedOnDevice"] = "stand-in seed", ["importTimestamp"] = now, ["importedBy"] = Ims.UserId,
                        ["sha256"] = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(),
                    },
                },
            };
            foreach (string type in new[] { "144h", "1024", "thumbnail2x" }) revision.Renditions[type] = (Fresh(), image);
            var asset = new Asset { Id = Fresh(), Subtype = subtype, Created = now, Updated = now };
            asset.Revisions.Add(revision);
            return asset;
        }

        /// <summary>Width and height from a PNG's IHDR or a JPEG's first SOF segment; 0 x 0 if neither.</summary>
        private static (int, int) Size(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length;)
            {
                if (b[i] != 0xFF) { i++; continue; }
                byte marker = b[i + 1];
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += marker == 0xFF ? 1 : 2; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                i += 2 + ((b[i + 2] << 8) | b[i + 3]);
            }
            return (0, 0);
        }
    }
}
