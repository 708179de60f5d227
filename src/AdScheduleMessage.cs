using Newtonsoft.Json;

/// <summary>
/// Binds the message's "type" string and its "data" object, read as AdScheduleData.
/// </summary>
public class AdScheduleMessage : MessageBase
{
    private string type;
    private AdScheduleData data;

    [JsonProperty("type")]
    public string MessageType
    {
        get => this.type;
        set => this.type = value;
    }
    
    [JsonProperty("data")]
    public AdScheduleData Data
    {
        get => this.data;
        set => this.data = value;
    }
}
