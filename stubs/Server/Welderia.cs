// Stands in for the Welderia cloud voice service (WelderiaCloudClient), at WELDERIA_URL = http://127.0.0.1:{port}/welderia/.
using System.Text.Json.Nodes;

public static class Welderia
{
    public static void Map(WebApplication app)
    {
        // Sign-in grants any login and password that are present.
        app.MapPost("/welderia/private_api/login", async (HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            if (string.IsNullOrEmpty((string)body?["login"]) || string.IsNullOrEmpty((string)body?["password"]))
                return Results.Json(new JsonObject { ["error"] = "login and password are required" }, statusCode: 401);
            return Results.Json(new JsonObject { ["token"] = Guid.NewGuid().ToString("N") });
        });
        app.MapGet("/welderia/private_api/authenticate", (HttpRequest request) =>
            SignedIn(request) ? Results.Ok() : Results.Json(new JsonObject { ["error"] = "not signed in" }, statusCode: 401));
        app.MapGet("/welderia/resources/voices", () =>
        {
            var voices = new JsonArray();
            foreach (var v in Speech.Voices)
                voices.Add(new JsonObject { ["ident"] = v.Language, ["voice"] = v.Name, ["gender"] = v.Gender == "Female" ? 1 : 0, ["sp_label"] = "espeak-ng", ["lang"] = v.Language });
            return Results.Json(new JsonObject { ["voices"] = voices });
        });
        // req_rate and req_vol are percentages of the normal rate and volume.
        app.MapPost("/welderia/private_api/infovox/createsoundplugin/extern_Neutral", async (HttpRequest request) =>
        {
            if (!SignedIn(request))
                return Results.StatusCode(401);
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            int rate = (int?)body["req_rate"] ?? 100, volume = (int?)body["req_vol"] ?? 100;
            return Results.Bytes(Speech.Pcm((string)body["req_text"], (string)body["req_voice"], 175 * rate / 100, volume), "application/octet-stream");
        });
    }

    private static bool SignedIn(HttpRequest request) => request.Headers.Authorization.ToString().StartsWith("Token ");
}
