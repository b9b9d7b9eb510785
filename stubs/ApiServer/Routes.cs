// Stand-in for the product's API server: its paths. A later part adds its own with one more Map call here.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace ApiServer
{
    public static class Routes
    {
        /// The envelope every answer has: code 1 is success.
        public static JsonObject Answer(int code, string msg, JsonNode data = null)
            => new() { ["code"] = code, ["msg"] = msg, ["data"] = data };

        /// A game as served: its "icon" and "thumbnails", kept in the data as paths under "images", and its
        /// "downloadAddress", a path under "downloads", become addresses on this server.
        private static JsonNode WithImageUrls(HttpRequest req, JsonNode game)
        {
            var copy = game.DeepClone();
            string Url(JsonNode path) => $"{req.Scheme}://{req.Host}/images/{(string)path}";
            if (copy["icon"] != null)
                copy["icon"] = Url(copy["icon"]);
            if (copy["thumbnails"] is JsonArray shots)
                copy["thumbnails"] = new JsonArray(shots.Select(s => (JsonNode)Url(s)).ToArray());
            if (copy["downloadAddress"] != null)
                copy["downloadAddress"] = $"{req.Scheme}://{req.Host}/downloads/{(string)copy["downloadAddress"]}";
            return copy;
        }

        /// Nodes as served: a node (an object with an "ip") that the data gives no "port" is answered at this server's own
        /// port, so the client's reachability check (a TCP connect) reaches it whatever port the stand-in listens on; its
        /// "detectUrl", kept as a path under "images", becomes an address on this server.
        private static JsonNode AtOwnPort(HttpRequest req, JsonNode node)
        {
            if (node is JsonArray items)
                foreach (var item in items)
                    AtOwnPort(req, item);
            else if (node is JsonObject obj)
            {
                if (obj.ContainsKey("ip") && obj["port"] == null)
                    obj["port"] = req.Host.Port ?? 80;
                if (obj["detectUrl"] != null)
                    obj["detectUrl"] = $"{req.Scheme}://{req.Host}/images/{(string)obj["detectUrl"]}";
                foreach (var child in obj.Select(x => x.Value).ToList())
                    AtOwnPort(req, child);
            }
            return node;
        }

        public static void Map(WebApplication app, DataStore store)
        {
            // Node areas of one package, {"packagename":[pkg]}: the "areas" entry for that package, portless nodes at this server's port.
            app.MapPost("/pcapi/dradevo_pc/game/op/limited/area", async (HttpRequest req) =>
            {
                var pkg = (string)(await JsonNode.ParseAsync(req.Body))?["packagename"]?[0];
                var areas = pkg == null ? null : store.Read()["areas"]?[pkg];
                return areas == null ? Answer(0, $"no nodes for {pkg}") : Answer(1, "ok", AtOwnPort(req, areas.DeepClone()));
            });

            // Nodes of one area of a PC game, {"id", "area"}: the "pcnodes" entry of that game id and area
            // ({"dlNode", "cfNode", "siNode", "nodes"}), portless nodes at this server's port.
            app.MapPost("/pcapi/dradevo_pc/game/pc/area/node", async (HttpRequest req) =>
            {
                var body = await JsonNode.ParseAsync(req.Body);
                var nodes = store.Read()["pcnodes"]?[$"{(int?)body?["id"]}"]?[(string)body?["area"] ?? ""];
                return nodes == null ? Answer(0, $"no nodes for game {body?["id"]} in {body?["area"]}") : Answer(1, "ok", AtOwnPort(req, nodes.DeepClone()));
            });

            // Local games, form fields shortcut ("a,b") and platforms: the "games" whose shortcut was sent.
            app.MapPost("/pcapi/game/game/list/local", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var shortcuts = form["shortcut"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                var games = store.Read()["games"]?.AsArray() ?? new JsonArray();
                var list = new JsonArray(games.Where(g => shortcuts.Contains((string)g["shortcut"])).Select(g => g.DeepClone()).ToArray());
                return Answer(1, "ok", new JsonObject { ["list"] = list });
            });

            // Node delay reports, {"packagename", "node_id", "node", "ip", "delay", "center_delay", "alternatives"}:
            // each kept in the "delays" list; a package without "areas" is refused.
            app.MapPost("/pcapi/dradevo_pc/game/op/allocation/delay", async (HttpRequest req) =>
            {
                var body = await JsonNode.ParseAsync(req.Body);
                var pkg = (string)body?["packagename"];
                if (pkg == null || store.Read()["areas"]?[pkg] == null)
                    return Answer(0, $"no nodes for {pkg}");
                store.Append("delays", body);
                return Answer(1, "ok");
            });

            // Game library, {"gameDevice": n or null}: the "games" of that device (all when null).
            app.MapPost("/pcapi/game/game/list", async (HttpRequest req) =>
            {
                var device = (int?)(await JsonNode.ParseAsync(req.Body))?["gameDevice"];
                var games = store.Read()["games"]?.AsArray() ?? new JsonArray();
                var list = games.Where(g => device == null || (int?)g["gameDevice"] == device).Select(g => WithImageUrls(req, g)).ToArray();
                return Answer(1, "ok", new JsonObject { ["list"] = new JsonArray(list) });
            });

            // One game, {"id": n}: the entry of "games" with that id.
            app.MapPost("/pcapi/game/game/detail", async (HttpRequest req) =>
            {
                var id = (int?)(await JsonNode.ParseAsync(req.Body))?["id"];
                var game = (store.Read()["games"]?.AsArray() ?? new JsonArray()).FirstOrDefault(g => (int?)g["id"] == id);
                return game == null ? Answer(0, $"no game {id}") : Answer(1, "ok", WithImageUrls(req, game));
            });

            // The image server and the download server: files of the "images" and "downloads" folders beside the data
            // file, in ranges when asked (a resumed download); HEAD gives a download's size.
            IResult ServeFile(string folder, string path)
            {
                var file = Path.Combine(store.Folder, folder, path);
                if (!File.Exists(file))
                    return Results.NotFound();
                return Results.File(file, new FileExtensionContentTypeProvider().TryGetContentType(file, out var type) ? type : "application/octet-stream",
                    enableRangeProcessing: true);
            }
            app.MapGet("/images/{**path}", (string path) => ServeFile("images", path));
            app.MapMethods("/downloads/{**path}", ["GET", "HEAD"], (string path) => ServeFile("downloads", path));

            // BI events, {"events":[...]}: each kept in the "bilog" list.
            app.MapPost("/pcapi/bi/log", async (HttpRequest req) =>
            {
                var body = await JsonNode.ParseAsync(req.Body);
                if (body?["events"] is not JsonArray)
                    return Results.BadRequest(Answer(0, "events missing"));
                store.Append("bilog", body);
                return Results.Ok(Answer(1, "ok"));
            });

            // A user's feedback (the uninstaller's reasons, description, contact and log address): kept in "feedback".
            app.MapPost("/pcapi/feedback/add", async (HttpRequest req) =>
            {
                var body = await JsonNode.ParseAsync(req.Body);
                if (body?["type"] == null)
                    return Answer(0, "type missing");
                store.Append("feedback", body);
                return Answer(1, "ok");
            });

            // An upload token for the file store below, kept in "upload_tokens", and the address files are read from.
            app.MapPost("/pcapi/upload/qiniu/token", (HttpRequest req) =>
            {
                var token = Guid.NewGuid().ToString("N");
                store.Append("upload_tokens", token);
                return Answer(1, "ok", new JsonObject { ["token"] = token, ["domain"] = $"{req.Scheme}://{req.Host}/qiniu/files/" });
            });

            // The file store's form upload (fields token, key, file): the file is kept under uploads/<key> beside the
            // data file and listed in "uploads"; an unknown token is refused with 401.
            app.MapPost("/qiniu/upload", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                string token = form["token"], key = form["key"];
                var file = form.Files["file"];
                if (store.Read()["upload_tokens"]?.AsArray().All(t => (string)t != token) != false)
                    return Results.Json(new JsonObject { ["error"] = "bad token" }, statusCode: 401);
                if (file == null || string.IsNullOrEmpty(key))
                    return Results.Json(new JsonObject { ["error"] = "file or key missing" }, statusCode: 400);
                var path = Path.Combine(store.Folder, "uploads", key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var to = File.Create(path))
                    await file.CopyToAsync(to);
                store.Append("uploads", new JsonObject { ["key"] = key, ["size"] = file.Length });
                return Results.Json(new JsonObject { ["key"] = key });
            });
        }
    }
}
