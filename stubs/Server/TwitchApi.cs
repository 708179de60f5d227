// Stands in for the Twitch API (Helix at api.twitch.tv/helix, client ApiClient), at TWITCH_API_URL = http://127.0.0.1:{port}/helix/.
// Answers from what a person or a test posts: POST /control/twitch-api {"users": [...], "chat/chatters": [...], ...}
// adds records, in Helix's field names, under each route; the first user posted is the account that signs in.
using System.Text.Json.Nodes;

public static class TwitchApi
{
    private static readonly Dictionary<string, List<JsonObject>> Records = Saved.Load<Dictionary<string, List<JsonObject>>>("twitch-api");

    /// <summary>The account the sign-in stand-in grants tokens for: the first user posted.</summary>
    public static JsonObject Account() => Find("users").FirstOrDefault();

    private static List<JsonObject> Find(string route)
    {
        lock (Records)
        {
            while (Control.Reader("twitch-api").TryRead(out var posted))
            {
                foreach (var (name, list) in JsonNode.Parse(posted).AsObject())
                    (Records.TryGetValue(name, out var records) ? records : Records[name] = new()).AddRange(list.AsArray().Select(r => r.DeepClone().AsObject()));
                Saved.Store("twitch-api", Records);
            }
            return Records.TryGetValue(route, out var found) ? found.ToList() : new();
        }
    }

    public static void Map(WebApplication app)
    {
        app.MapGet("/helix/{**route}", (string route, HttpRequest request) =>
        {
            if (!TwitchAuth.Valid(request.Headers.Authorization.ToString().Replace("Bearer ", "")))
                return Results.Json(new JsonObject { ["error"] = "Unauthorized", ["status"] = 401, ["message"] = "Invalid OAuth token" }, statusCode: 401);
            // A query naming a field of the records keeps those whose field holds one of the values
            // asked (users?id=1&id=2); users with neither id nor login is the signed-in account.
            IEnumerable<JsonObject> found = Find(route);
            if (route == "users" && !request.Query.ContainsKey("id") && !request.Query.ContainsKey("login"))
                found = found.Take(1);
            foreach (var (name, values) in request.Query)
                found = found.Where(r => !r.ContainsKey(name) || values.Contains(r[name]?.ToString())).ToList();
            // Pages of "first" records from the cursor "after" (the index of the next record).
            int all = found.Count(), after = int.TryParse(request.Query["after"], out var a) ? a : 0, first = int.TryParse(request.Query["first"], out var f) ? f : all;
            var pagination = new JsonObject();
            if (after + first < all)
                pagination["cursor"] = (after + first).ToString();
            var data = new JsonArray(found.Skip(after).Take(first).Select(r => (JsonNode)r.DeepClone()).ToArray());
            return Results.Json(new JsonObject { ["data"] = data, ["pagination"] = pagination, ["total"] = all });
        });
    }
}
