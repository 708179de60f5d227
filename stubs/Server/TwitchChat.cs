// Stands in for Twitch chat (TwitchChatClient): IRC with tags over a WebSocket at TWITCH_CHAT_URL = ws://127.0.0.1:{port}/twitch-chat/.
// Lines posted to /control/twitchchat (raw IRC, as Twitch sends them) go to every joined client; GET /twitch-chat/sent reads back what clients sent.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

public static class TwitchChat
{
    private class Client
    {
        public WebSocket Socket;
        public SemaphoreSlim Lock = new(1);
        public string Pass, Nick;
        public bool Joined;
    }

    private static readonly ConcurrentDictionary<Client, bool> Clients = new();
    private static readonly ConcurrentQueue<string> Sent = new();

    public static void Map(WebApplication app)
    {
        app.Map("/twitch-chat", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            var client = new Client { Socket = await context.WebSockets.AcceptWebSocketAsync() };
            Clients[client] = true;
            try { await Receive(client); }
            finally { Clients.TryRemove(client, out _); }
            return Results.Empty;
        });
        app.MapGet("/twitch-chat/sent", () => string.Join("\n", Sent));
        _ = Task.Run(async () =>
        {
            await foreach (var lines in Control.Reader("twitchchat").ReadAllAsync())
                foreach (var client in Clients.Keys.Where(c => c.Joined))
                    await Send(client, lines.Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToArray());
        });
    }

    private static async Task Receive(Client client)
    {
        await foreach (var text in WebSocketMessages.Read(client.Socket))
            foreach (var line in text.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
                await Handle(client, line);
    }

    private static async Task Handle(Client client, string line)
    {
        Sent.Enqueue(line);
        var parts = line.Split(' ', 2);
        var arg = parts.Length > 1 ? parts[1] : "";
        string nick = client.Nick, user = $":{nick}!{nick}@{nick}.tmi.twitch.tv";
        switch (parts[0])
        {
            case "CAP":
                await Send(client, ":tmi.twitch.tv CAP * ACK " + arg.Substring(arg.IndexOf(':')));
                break;
            case "PASS":
                client.Pass = arg;
                break;
            case "NICK":
                // A token the sign-in stand-in issued, as oauth:<token>, signs in the login the client names.
                client.Nick = nick = arg.ToLowerInvariant();
                if (client.Pass == null || !client.Pass.StartsWith("oauth:") || !TwitchAuth.Valid(client.Pass.Substring(6)))
                {
                    await Send(client, ":tmi.twitch.tv NOTICE * :Login authentication failed");
                    await client.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return;
                }
                await Send(client, $":tmi.twitch.tv 001 {nick} :Welcome, GLHF!", $":tmi.twitch.tv 376 {nick} :>");
                break;
            case "JOIN":
                client.Joined = true;
                await Send(client, $"{user} JOIN {arg}", $":{nick}.tmi.twitch.tv 353 {nick} = {arg} :{nick}", $":{nick}.tmi.twitch.tv 366 {nick} {arg} :End of /NAMES list");
                break;
            case "PART":
                client.Joined = false;
                await Send(client, $"{user} PART {arg}");
                break;
            case "PING":
                await Send(client, ":tmi.twitch.tv PONG tmi.twitch.tv " + arg);
                break;
        }
    }

    private static async Task Send(Client client, params string[] lines)
    {
        await client.Lock.WaitAsync();
        try
        {
            if (client.Socket.State == WebSocketState.Open)
                await client.Socket.SendAsync(Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n"), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally { client.Lock.Release(); }
    }
}
