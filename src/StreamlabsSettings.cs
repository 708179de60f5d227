public class StreamlabsSettings
{
    public bool AutoConnect { get; set; }
    public bool AutoReconnect { get; set; }
}
