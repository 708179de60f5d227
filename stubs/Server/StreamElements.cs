// Stands in for StreamElements realtime (StreamElementsClient under TipSpeakerClient), at
// STREAMELEMENTS_URL = ws://127.0.0.1:{port}/streamelements/socket.io/?EIO=3&transport=websocket.
// Events posted to /control/streamelements go to every authenticated client as 42["event",{posted}].
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public static class StreamElements
{
    private static readonly ConcurrentDictionary<SocketIoClient, bool> Clients = new();

    public static void Map(WebApplication app)
    {
        app.Map("/streamelements/socket.io", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            await SocketIoClient.Serve(context, Clients, false, Authenticate);
            return Results.Empty;
        });
        SocketIoClient.Relay("streamelements", Clients);
    }

    // Sign-in grants any token that is present, by the method the client names.
    private static async Task Authenticate(SocketIoClient client, string name, JsonNode data)
    {
        if (name != "authenticate")
            return;
        client.Relaying = !string.IsNullOrEmpty((string)data?["token"]);
        if (client.Relaying)
            await client.Emit("authenticated", new JsonObject { ["method"] = (string)data["method"] });
        else
            await client.Emit("unauthorized", new JsonObject { ["message"] = "no token" });
    }
}
