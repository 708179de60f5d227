using Newtonsoft.Json;

/// <summary>
/// Channel update fields; each old_ value sits beside its current counterpart.
/// </summary>
public class ChannelUpdateData : MessageBase
{
    private string channelId;
    private string type;
    private string channel;
    private string oldStatus;

    /// <summary>
    /// A public field rather than a property, yet still bound to the "status" key.
    /// </summary>
    [JsonProperty("status")]
    public string Status;

    private string oldGame;
    private string game;
    private string oldGameId;
    private string gameId;

    [JsonProperty("channel_id")]
    public string ChannelId
    {
        get => this.channelId;
        set => this.channelId = value;
    }

    [JsonProperty("type")]
    public string Type
    {
        get => this.type;
        set => this.type = value;
    }

    [JsonProperty("channel")]
    public string Channel
    {
        get => this.channel;
        set => this.channel = value;
    }

    [JsonProperty("old_status")]
    public string OldStatus
    {
        get => this.oldStatus;
        set => this.oldStatus = value;
    }

    [JsonProperty("old_game")]
    public string OldGame
    {
        get => this.oldGame;
        set => this.oldGame = value;
    }

    [JsonProperty("game")]
    public string Game
    {
        get => this.game;
        set => this.game = value;
    }

    /// <summary>
    /// Ids are bound as strings, so numeric or text JSON values both load.
    /// </summary>
    [JsonProperty("old_game_id")]
    public string OldGameId
    {
        get => this.oldGameId;
        set => this.oldGameId = value;
    }

    [JsonProperty("game_id")]
    public string GameId
    {
        get => this.gameId;
        set => this.gameId = value;
    }
}
