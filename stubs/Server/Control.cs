// The control route: POST /control/{name} queues what a person or a test sends, for the service
// that relays channel {name} (chat lines, events, tips); GET /control answers once the server is up.
using System.Collections.Concurrent;
using System.Threading.Channels;

public static class Control
{
    private static readonly ConcurrentDictionary<string, Channel<string>> Channels = new();

    /// <summary>What was posted to /control/{name}, in order, for the service that relays it.</summary>
    public static ChannelReader<string> Reader(string name) => Get(name).Reader;

    private static Channel<string> Get(string name) => Channels.GetOrAdd(name, _ => Channel.CreateUnbounded<string>());

    public static void Map(WebApplication app)
    {
        app.MapGet("/control", () => "ok");
        app.MapPost("/control/{name}", async (string name, HttpRequest request) =>
        {
            Get(name).Writer.TryWrite(await new StreamReader(request.Body).ReadToEndAsync());
            return Results.Accepted();
        });
    }
}
