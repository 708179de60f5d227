public class StreamElementsSettings
{
    public bool AutoConnect { get; set; }
    public bool AutoReconnect { get; set; }
}
