// Socket.IO (Engine.IO v3) over a WebSocket, as the Streamlabs and StreamElements clients speak it:
// open packet "0{...}" and connect "40" on accept, pong "3" for each ping "2", events as 42["name",{...}].
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

public class SocketIoClient
{
    private readonly WebSocket _socket;
    private readonly SemaphoreSlim _lock = new(1);

    /// <summary>Whether the service relays posted events to this client.</summary>
    public bool Relaying;

    private SocketIoClient(WebSocket socket) => _socket = socket;

    /// <summary>Accepts the socket, hands each event the client emits to onEvent, and ends when it closes.</summary>
    public static async Task Serve(HttpContext context, ConcurrentDictionary<SocketIoClient, bool> clients, bool relaying, Func<SocketIoClient, string, JsonNode, Task> onEvent)
    {
        var client = new SocketIoClient(await context.WebSockets.AcceptWebSocketAsync()) { Relaying = relaying };
        clients[client] = true;
        try
        {
            await client.Send("0" + new JsonObject { ["sid"] = Guid.NewGuid().ToString("N"), ["upgrades"] = new JsonArray(), ["pingInterval"] = 25000, ["pingTimeout"] = 60000 }.ToJsonString());
            await client.Send("40");
            await foreach (var packet in WebSocketMessages.Read(client._socket))
            {
                if (packet == "2")
                    await client.Send("3");
                else if (packet.StartsWith("42") && JsonNode.Parse(packet.Substring(2)) is JsonArray args && args.Count > 0)
                    await onEvent(client, (string)args[0], args.Count > 1 ? args[1] : null);
            }
        }
        finally
        {
            clients.TryRemove(client, out _);
        }
    }

    /// <summary>Relays what is posted to /control/{name}, as 42["event",{posted}], to every relaying client.</summary>
    public static void Relay(string name, ConcurrentDictionary<SocketIoClient, bool> clients)
    {
        _ = Task.Run(async () =>
        {
            await foreach (var body in Control.Reader(name).ReadAllAsync())
                foreach (var client in clients.Keys.Where(c => c.Relaying))
                    await client.Emit("event", JsonNode.Parse(body));
        });
    }

    public Task Emit(string name, JsonNode data) => Send("42" + new JsonArray(name, data).ToJsonString());

    private async Task Send(string packet)
    {
        await _lock.WaitAsync();
        try { await _socket.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { }
        finally { _lock.Release(); }
    }
}
