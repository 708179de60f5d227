// Stands in for Twitch EventSub over a WebSocket (TwitchEventSubClient) at TWITCH_EVENTSUB_URL = ws://127.0.0.1:{port}/eventsub, with its subscription call POST /helix/eventsub/subscriptions.
// POST /control/twitch-eventsub {"type": "channel.follow", "event": {...}} (Twitch's field names) notifies each session subscribed to that type; {"type": "session_reconnect"} moves every session to a new connection.
// GET /helix/eventsub/subscriptions lists the subscriptions of the sessions connected.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

public static class TwitchEventSub
{
    private class Session
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string Address;
        public WebSocket Socket;
        public SemaphoreSlim Lock = new(1);
        public DateTime LastSent = DateTime.UtcNow;
        public List<JsonObject> Subscriptions = new();
    }

    private static readonly ConcurrentDictionary<string, Session> Sessions = new();

    public static void Map(WebApplication app)
    {
        app.Map("/eventsub", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            var session = new Session { Socket = await context.WebSockets.AcceptWebSocketAsync(), Address = "ws://" + context.Request.Host + "/eventsub" };
            int keepalive = int.TryParse(context.Request.Query["keepalive_timeout_seconds"], out var k) ? Math.Clamp(k, 10, 600) : 10;
            // A reconnect URL names the session whose subscriptions move to this connection.
            Sessions.TryGetValue(context.Request.Query["from"].ToString(), out var old);
            if (old != null)
                session.Subscriptions = old.Subscriptions;
            Sessions[session.Id] = session;
            try
            {
                await Send(session, "session_welcome", new JsonObject { ["session"] = Info(session, "connected", keepalive, null) });
                if (old != null)
                    await old.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                _ = KeepAlive(session, keepalive);
                await Receive(session);
            }
            catch (WebSocketException) { }
            finally { Sessions.TryRemove(session.Id, out _); }
            return Results.Empty;
        });
        app.MapPost("/helix/eventsub/subscriptions", async (HttpRequest request) =>
        {
            if (!TwitchAuth.Valid(request.Headers.Authorization.ToString().Replace("Bearer ", "")))
                return Results.Json(new JsonObject { ["error"] = "Unauthorized", ["status"] = 401, ["message"] = "Invalid OAuth token" }, statusCode: 401);
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()).AsObject();
            if (!Sessions.TryGetValue((string)body["transport"]?["session_id"] ?? "", out var session))
                return Results.Json(new JsonObject { ["error"] = "Bad Request", ["status"] = 400, ["message"] = "websocket transport session does not exist or has already disconnected" }, statusCode: 400);
            var subscription = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["status"] = "enabled", ["type"] = body["type"]?.DeepClone(), ["version"] = body["version"]?.DeepClone(),
                ["condition"] = body["condition"]?.DeepClone(), ["created_at"] = DateTime.UtcNow.ToString("o"), ["cost"] = 0,
                ["transport"] = new JsonObject { ["method"] = "websocket", ["session_id"] = session.Id, ["connected_at"] = DateTime.UtcNow.ToString("o") },
            };
            lock (session.Subscriptions)
                session.Subscriptions.Add(subscription);
            return Results.Json(new JsonObject { ["data"] = new JsonArray(subscription.DeepClone()), ["total"] = 1, ["total_cost"] = 0, ["max_total_cost"] = 10 }, statusCode: 202);
        });
        app.MapGet("/helix/eventsub/subscriptions", () =>
        {
            var data = Sessions.Values.SelectMany(s => { lock (s.Subscriptions) return s.Subscriptions.Select(r => (JsonNode)r.DeepClone()).ToList(); }).ToArray();
            return Results.Json(new JsonObject { ["data"] = new JsonArray(data), ["total"] = data.Length, ["total_cost"] = 0, ["max_total_cost"] = 10 });
        });
        _ = Task.Run(async () =>
        {
            await foreach (var posted in Control.Reader("twitch-eventsub").ReadAllAsync())
                await Relay(JsonNode.Parse(posted).AsObject());
        });
    }

    private static async Task Relay(JsonObject posted)
    {
        string type = (string)posted["type"];
        foreach (var session in Sessions.Values.ToList())
        {
            if (type == "session_reconnect")
            {
                // The new address is this service's own, naming the session to move.
                await Send(session, type, new JsonObject { ["session"] = Info(session, "reconnecting", null, session.Address + "?from=" + session.Id) });
                continue;
            }
            JsonObject subscription;
            lock (session.Subscriptions)
                subscription = session.Subscriptions.FirstOrDefault(s => (string)s["type"] == type);
            if (subscription != null)
                await Send(session, "notification", new JsonObject { ["subscription"] = subscription.DeepClone(), ["event"] = posted["event"]?.DeepClone() },
                    new JsonObject { ["subscription_type"] = type, ["subscription_version"] = subscription["version"]?.DeepClone() });
        }
    }

    private static JsonObject Info(Session session, string status, int? keepalive, string reconnectUrl) => new JsonObject
    {
        ["id"] = session.Id, ["status"] = status, ["connected_at"] = DateTime.UtcNow.ToString("o"),
        ["keepalive_timeout_seconds"] = keepalive, ["reconnect_url"] = reconnectUrl,
    };

    /// <summary>A keepalive whenever nothing else went out for most of the keepalive time.</summary>
    private static async Task KeepAlive(Session session, int seconds)
    {
        while (session.Socket.State == WebSocketState.Open)
        {
            await Task.Delay(1000);
            if (DateTime.UtcNow - session.LastSent > TimeSpan.FromSeconds(seconds * 0.75))
                await Send(session, "session_keepalive", new JsonObject());
        }
    }

    /// <summary>The client may send nothing: anything it sends closes the connection with 4001, as Twitch does.</summary>
    private static async Task Receive(Session session)
    {
        var buffer = new byte[4096];
        while (session.Socket.State == WebSocketState.Open)
        {
            var result = await session.Socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType != WebSocketMessageType.Close)
            {
                await session.Socket.CloseAsync((WebSocketCloseStatus)4001, "client sent inbound traffic", CancellationToken.None);
                return;
            }
            if (session.Socket.State == WebSocketState.CloseReceived)
                await session.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
    }

    private static async Task Send(Session session, string messageType, JsonObject payload, JsonObject metadata = null)
    {
        metadata ??= new JsonObject();
        metadata["message_id"] = Guid.NewGuid().ToString();
        metadata["message_type"] = messageType;
        metadata["message_timestamp"] = DateTime.UtcNow.ToString("o");
        var message = new JsonObject { ["metadata"] = metadata, ["payload"] = payload };
        await session.Lock.WaitAsync();
        try
        {
            if (session.Socket.State == WebSocketState.Open)
                await session.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
            session.LastSent = DateTime.UtcNow;
        }
        finally { session.Lock.Release(); }
    }
}
