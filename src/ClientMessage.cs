using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

/// <summary>
/// One control message a WebSocket client sent: its request name and id (read under the keys
/// SpeakerWebSocketServer checks for), its fields, and the socket to answer on.
/// </summary>
public class ClientMessage
{
    public ClientMessage(IWebSocketSession sender, JObject message)
    {
        Socket = sender.Context.WebSocket;
        Request = message.Value<string>(Module.s<string>(1490218798));
        Id = message.Value<string>(Module.q<string>(-1400746950));
        Data = message;
    }

    public WebSocket Socket { get; }

    public string Request { get; }

    public string Id { get; }

    public JObject Data { get; }
}
