// Stands in for Twitch PubSub (ConnectionKeeper) at PUBSUB_URL = ws://127.0.0.1:{port}/pubsub: LISTEN, PING, and the messages of the topics listened to.
// POST /control/twitch-pubsub {"topic": "whispers.44", "message": {...}} sends a MESSAGE frame to each client listening to that topic; {"type": "RECONNECT"} goes to every client.
// GET /pubsub/topics reads back the topics the connected clients listen to.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

public static class TwitchPubSub
{
    private class Client
    {
        public WebSocket Socket;
        public SemaphoreSlim Lock = new(1);
        public ConcurrentDictionary<string, bool> Topics = new();
    }

    private static readonly ConcurrentDictionary<Client, bool> Clients = new();

    public static void Map(WebApplication app)
    {
        app.Map("/pubsub", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            var client = new Client { Socket = await context.WebSockets.AcceptWebSocketAsync() };
            Clients[client] = true;
            try { await Receive(client); }
            catch (WebSocketException) { }
            finally { Clients.TryRemove(client, out _); }
            return Results.Empty;
        });
        app.MapGet("/pubsub/topics", () => string.Join("\n", Clients.Keys.SelectMany(c => c.Topics.Keys)));
        _ = Task.Run(async () =>
        {
            await foreach (var posted in Control.Reader("twitch-pubsub").ReadAllAsync())
            {
                var frame = JsonNode.Parse(posted).AsObject();
                string topic = (string)frame["topic"];
                if (topic != null)
                    frame = new JsonObject { ["type"] = "MESSAGE", ["data"] = new JsonObject { ["topic"] = topic, ["message"] = frame["message"]?.ToJsonString() } };
                foreach (var client in Clients.Keys.Where(c => topic == null || c.Topics.ContainsKey(topic)))
                    await Send(client, frame);
            }
        });
    }

    private static async Task Receive(Client client)
    {
        await foreach (var text in WebSocketMessages.Read(client.Socket))
        {
            var frame = JsonNode.Parse(text).AsObject();
            switch ((string)frame["type"])
            {
                case "PING":
                    await Send(client, new JsonObject { ["type"] = "PONG" });
                    break;
                case "LISTEN":
                    // A token the sign-in stand-in issued may listen; the answer carries the request's nonce.
                    bool valid = TwitchAuth.Valid((string)frame["data"]?["auth_token"]);
                    if (valid)
                        foreach (var topic in frame["data"]["topics"].AsArray().Select(t => (string)t))
                            client.Topics[topic] = true;
                    await Send(client, new JsonObject { ["type"] = "RESPONSE", ["nonce"] = (string)(frame["nonce"] ?? frame["client_nonce"]), ["error"] = valid ? "" : "ERR_BADAUTH" });
                    break;
            }
        }
    }

    private static async Task Send(Client client, JsonObject frame)
    {
        await client.Lock.WaitAsync();
        try
        {
            if (client.Socket.State == WebSocketState.Open)
                await client.Socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally { client.Lock.Release(); }
    }
}
