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

        /// A game as served: its "icon" and "thumbnails", kept in the data as paths under "images", become
        /// addresses on this server.
        private static JsonNode WithImageUrls(HttpRequest req, JsonNode game)
        {
            var copy = game.DeepClone();
            string Url(JsonNode path) => $"{req.Scheme}://{req.Host}/images/{(string)path}";
            if (copy["icon"] != null)
                copy["icon"] = Url(copy["icon"]);
            if (copy["thumbnails"] is JsonArray shots)
                copy["thumbnails"] = new JsonArray(shots.Select(s => (JsonNode)Url(s)).ToArray());
            return copy;
        }

        public static void Map(WebApplication app, DataStore store)
        {
            // Node areas of one package, {"packagename":[pkg]}: the "areas" entry for that package.
            app.MapPost("/pcapi/dradevo_pc/game/op/limited/area", async (HttpRequest req) =>
            {
                var pkg = (string)(await JsonNode.ParseAsync(req.Body))?["packagename"]?[0];
                var areas = pkg == null ? null : store.Read()["areas"]?[pkg];
                return areas == null ? Answer(0, $"no nodes for {pkg}") : Answer(1, "ok", areas.DeepClone());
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

            // The image server: files of the "images" folder beside the data file.
            app.MapGet("/images/{**path}", (string path) =>
            {
                var file = Path.Combine(store.Folder, "images", path);
                if (!File.Exists(file))
                    return Results.NotFound();
                return Results.File(file, new FileExtensionContentTypeProvider().TryGetContentType(file, out var type) ? type : "application/octet-stream");
            });

            // BI events, {"events":[...]}: each kept in the "bilog" list.
            app.MapPost("/pcapi/bi/log", async (HttpRequest req) =>
            {
                var body = await JsonNode.ParseAsync(req.Body);
                if (body?["events"] is not JsonArray)
                    return Results.BadRequest(Answer(0, "events missing"));
                store.Append("bilog", body);
                return Results.Ok(Answer(1, "ok"));
            });
        }
    }
}
