public class StreamElementsSettings
{
    public bool AutoConnect { get; set; }
}
