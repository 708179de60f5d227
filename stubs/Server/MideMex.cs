// Stands in for the MideMex voice service (MidemexClient), at MIDEMEX_URL = http://127.0.0.1:{port}/midemex/.
// The client's JSON keys are blanked ("") in its source, so each entry holds the one key "" the client reads.
using System.Text.Json.Nodes;

public static class MideMex
{
    public static void Map(WebApplication app)
    {
        // The client asks for its voice list at its base address and for votes and speech at the root.
        app.MapGet("/midemex/", () => Results.Json(new JsonArray { new JsonObject { [""] = true } }));
        app.MapGet("/voices", () => Results.Json(new JsonArray { new JsonObject { [""] = true } }));
        app.MapPost("/texttospeech", async (HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            return Results.Bytes(Speech.Pcm((string)body["speech"], (string)body["voice"]), "application/octet-stream");
        });
    }
}
