// Stands in for the Streamlabs socket API (SocketManager under EventSocketClient), at STREAMLABS_URL = ws://127.0.0.1:{port}/streamlabs/socket.io/,
// to which the client appends its token. Events posted to /control/streamlabs go to every connected client as 42["event",{posted}].
using System.Collections.Concurrent;

public static class Streamlabs
{
    private static readonly ConcurrentDictionary<SocketIoClient, bool> Clients = new();

    public static void Map(WebApplication app)
    {
        // Any token the client puts in its address is taken.
        app.Map("/streamlabs/socket.io/{token}", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            await SocketIoClient.Serve(context, Clients, true, (client, name, data) => Task.CompletedTask);
            return Results.Empty;
        });
        SocketIoClient.Relay("streamlabs", Clients);
    }
}
