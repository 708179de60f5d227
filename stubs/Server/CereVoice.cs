// Stands in for the CereVoice cloud voice service (AllaVelClient), at CEREVOICE_URL = http://127.0.0.1:{port}/cerevoice/.
// The client's routes and JSON keys are hidden in its source: this serves the placeholders it sends and reads.
using System.Net;
using System.Text.Json.Nodes;

public static class CereVoice
{
    public static void Map(WebApplication app)
    {
        // Sign-in grants at once: the credentials' header name is hidden, so none arrive.
        app.MapGet("/cerevoice/[-1408438915]", () => Results.Json(new JsonObject
        {
            ["[186062259]"] = Guid.NewGuid().ToString("N"),
            ["[2031699433]"] = Guid.NewGuid().ToString("N"),
            ["[2059184383]"] = Guid.NewGuid().ToString("N"),
        }));
        app.MapGet("/cerevoice/[1193315157]", () => Results.Ok());
        app.MapGet("/cerevoice/[-1628460967]", () =>
        {
            var voices = new JsonArray();
            foreach (var v in Speech.Voices)
            {
                var voice = new JsonObject { ["[1980563643]"] = v.Language, ["[-147018049]"] = v.Gender, ["[77100466]"] = v.Name, ["[-804899142]"] = 22050 };
                foreach (var key in new[] { "[999352043]", "[-194415431]", "[-627692612]", "[1245429512]", "[1302167757]", "[1727188800]", "[-541348078]" })
                    voice[key] = v.Language;
                voices.Add(voice);
            }
            return Results.Json(new JsonObject { ["[-749965074]"] = true, ["[-192446054]"] = voices });
        });
        // Synthesis: the path is the hidden prefix and the voice's query; the body is the text, whose speech markup (prosody) is read as markup.
        app.MapPost("/cerevoice/{**query}", async (string query, HttpRequest request) =>
        {
            if (!query.StartsWith("[1976172617]"))
                return Results.NotFound();
            var parameters = query.Substring("[1976172617]".Length).Split('&').Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return Results.Bytes(Speech.Pcm(text, parameters.GetValueOrDefault("[1373225592]"), markup: true), "application/octet-stream");
        });
    }
}
