using Newtonsoft.Json;

/// <summary>
/// A message sent to one WebSocket client.
/// </summary>
public class SocketMessage
{
    public string Serialize() => JsonConvert.SerializeObject(this);
}
