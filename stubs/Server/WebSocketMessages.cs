// The text messages a client sends over a stand-in service's WebSocket, shared by the chat, PubSub and Socket.IO stand-ins.
using System.Net.WebSockets;
using System.Text;

public static class WebSocketMessages
{
    /// <summary>Each whole text message, until the client closes; its close is answered.</summary>
    public static async IAsyncEnumerable<string> Read(WebSocket socket)
    {
        var buffer = new byte[8192];
        var text = new StringBuilder();
        while (socket.State == WebSocketState.Open)
        {
            var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                yield break;
            }
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            if (!result.EndOfMessage)
                continue;
            yield return text.ToString();
            text.Clear();
        }
    }
}
