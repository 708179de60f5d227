// Stands in for the update feed (NotificationService) at UPDATE_URL = http://127.0.0.1:{port}/updates/: the latest
// release of each channel (releases.json, or the feed last posted to /control/updates), a release's download address,
// and the download itself: a zip holding the release's notes.
using System.IO.Compression;
using System.Text.Json.Nodes;

public static class Updates
{
    private static string posted;

    public static void Map(WebApplication app)
    {
        app.MapGet("/updates/releases", () => Results.Text(Releases(), "application/json"));
        app.MapGet("/updates/assets/{id}", (string id, HttpRequest request) =>
            Results.Text($"{request.Scheme}://{request.Host}/updates/download/{Uri.EscapeDataString(id)}"));
        app.MapGet("/updates/download/{id}", (string id) =>
        {
            var release = JsonNode.Parse(Releases()).AsObject().Select(r => r.Value).FirstOrDefault(r => (string)r["assetId"] == id);
            if (release == null)
                return Results.NotFound();
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("CHANGELOG.md").Open()))
                writer.Write((string)release["body"]);
            return Results.Bytes(zip.ToArray(), "application/zip", (string)release["fileName"]);
        });
    }

    private static string Releases()
    {
        while (Control.Reader("updates").TryRead(out var json))
            posted = json;
        return posted ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "releases.json"));
    }
}
