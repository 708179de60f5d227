using Newtonsoft.Json;
using GameInfo = Game;

/// <summary>
/// Event arguments for channel update related events.
/// </summary>
public class ChannelUpdateEventArgs : System.EventArgs
{
    /// <summary>
    /// The id of the channel that was updated.
    /// </summary>
    [JsonProperty(PropertyName = "channelId")]
    public string ChannelId { get; set; }

    /// <summary>
    /// The name of the channel that was updated.
    /// </summary>
    [JsonProperty(PropertyName = "channel")]
    public string Channel { get; set; }

    /// <summary>
    /// The status of the channel.
    /// </summary>
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }

    /// <summary>
    /// The previous status of the channel.
    /// </summary>
    [JsonProperty(PropertyName = "oldStatus")]
    public string OldStatus { get; set; }

    /// <summary>
    /// The previous game that was on stream.
    /// </summary>
    [JsonProperty(PropertyName = "oldGame")]
    public GameInfo OldGame { get; set; }

    /// <summary>
    /// The current game that is on stream.
    /// </summary>
    [JsonProperty(PropertyName = "game")]
    public GameInfo Game { get; set; }

    /// <summary>
    /// Creates a new instance of <see cref="ChannelUpdateEventArgs"/>
    /// </summary>
    public ChannelUpdateEventArgs() { }

    /// <summary>
    /// Creates a new instance of <see cref="ChannelUpdateEventArgs"/>
    /// based on a <see cref="ChannelUpdateData"/> instance.
    /// </summary>
    /// <param name="messageData">The message data to create the event args from.</param>
    public ChannelUpdateEventArgs(ChannelUpdateData messageData)
    {
        this.ChannelId  = messageData.ChannelId;
        this.Channel    = messageData.Channel;
        this.Status     = messageData.Status;
        this.OldStatus  = messageData.OldStatus;
        // Both games are always built, even when the payload has no game ids or names, so OldGame
        // and Game are never null after this constructor and hold null fields instead.
        GameInfo oldGame = CreateGame();
        SetGameIdentifier(oldGame, messageData.OldGameId);
        SetGameTitle(oldGame, messageData.OldGame);
        this.OldGame = oldGame;
        // A separate instance is created for the current game so that later changes to Game never
        // show up in OldGame.
        GameInfo game = CreateGame();
        SetGameIdentifier(game, messageData.GameId);
        SetGameTitle(game, messageData.Game);
        this.Game = game;
    }

    /// <summary>
    /// The helpers below are static and internal, so other code in this assembly can build a
    /// GameInfo the same way.
    /// </summary>
    internal static GameInfo CreateGame()
    {
        return new GameInfo();
    }

    internal static void SetGameIdentifier(GameInfo game, string value)
    {
        // The value is stored without checks, and a null game throws NullReferenceException.
        game.Id = value;
    }

    internal static void SetGameTitle(GameInfo game, string value)
    {
        game.Name = value;
    }
}
