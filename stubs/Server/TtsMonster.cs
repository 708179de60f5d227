// Stands in for TTS Monster (TtsClient): voices at TTSMONSTER_URL = http://127.0.0.1:{port}/ttsmonster/,
// generation at TTSMONSTER_GENERATE_URL = http://127.0.0.1:{port}/ttsmonster/generateTTS, then the MP3 it links to.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

/// <summary>
/// Serves a voice list and MP3 generation over HTTP, rejecting requests missing either key; each
/// generate call stores an MP3 under a fresh id and returns its URL, which the audio route serves
/// once, then deletes.
/// </summary>
public static class TtsMonster
{
    private static readonly ConcurrentDictionary<string, byte[]> Files = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/ttsmonster/", async (HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            if (!HasKeys(body))
                return Results.StatusCode(401);
            var voices = new JsonArray();
            foreach (var v in Speech.Voices)
                voices.Add(v.Language);
            return Results.Json(new JsonObject { ["result"] = new JsonObject { ["voices"] = voices } });
        });
        // The voice comes as a prefix of the text: "<voice>: <text>".
        app.MapPost("/ttsmonster/generateTTS", async (HttpRequest request) =>
        {
            var data = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())?["data"];
            if (!HasKeys(data))
                return Results.Json(new JsonObject { ["statusCode"] = 401 });
            var parts = ((string)data["text"] ?? "").Split(": ", 2);
            var id = Guid.NewGuid().ToString("N");
            Files[id] = parts.Length > 1 ? Speech.Mp3(parts[1], parts[0]) : Speech.Mp3(parts[0], null);
            var url = $"{request.Scheme}://{request.Host}/ttsmonster/audio/{id}";
            return Results.Json(new JsonObject { ["statusCode"] = 200, ["result"] = new JsonObject { ["url"] = url } });
        });
        app.MapGet("/ttsmonster/audio/{id}", (string id) =>
            Files.TryRemove(id, out var mp3) ? Results.Bytes(mp3, "audio/mpeg") : Results.NotFound());
    }

    private static bool HasKeys(JsonNode body) =>
        !string.IsNullOrEmpty((string)body?["firebaseKey"]) && !string.IsNullOrEmpty((string)body?["privateToken"]);
}
