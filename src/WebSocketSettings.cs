/// <summary>
/// The local WebSocket control server (BotSettings.websockets). Address "*" listens on every
/// address.
/// </summary>
public class WebSocketSettings
{
    public string Address { get; set; } = "*";
    public int Port { get; set; } = 8080;
    public string Endpoint { get; set; } = "/";
    public bool AutoStart { get; set; }
    public string Token { get; set; }
}
