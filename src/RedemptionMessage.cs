using Newtonsoft.Json;

/// <summary>
/// Holds the "type" string and a "data" object read as RedemptionEvent.
/// </summary>
public class RedemptionMessage : MessageBase
{
    private string type;
    private RedemptionEvent data;

    [JsonProperty("type")]
    public string MessageType
    {
        get => this.type;
        set => this.type = value;
    }

    [JsonProperty("data")]
    public RedemptionEvent Data
    {
        get => this.data;
        set => this.data = value;
    }
}
