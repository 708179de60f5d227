using Newtonsoft.Json;

/// <summary>
/// Wraps a cheer, read from the message's "data" object.
/// </summary>
public class CheerEnvelope : MessageBase
{
    private CheerData data;
    
    [JsonProperty("data")]
    public CheerData Data
    {
        get => this.data;
        set => this.data = value;
    }
}
