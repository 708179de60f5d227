using System;
using Newtonsoft.Json;

/// <summary>
/// Fields of one cheer, bound by their snake_case JSON names.
/// </summary>
public class CheerData
{
    private string userName;
    private string userId;
    private string channelId;
    private string channelName;
    private DateTime time;
    private string chatMessage;
    private int bitsUsed;
    private int totalBitsUsed;
    private bool isAnonymous;
    private string context;

    [JsonProperty("user_name")]
    public string UserName
    {
        get => this.userName;
        set => this.userName = value;
    }

    [JsonProperty("user_id")]
    public string UserId
    {
        get => this.userId;
        set => this.userId = value;
    }

    [JsonProperty("channel_id")]
    public string ChannelId
    {
        get => this.channelId;
        set => this.channelId = value;
    }

    [JsonProperty("channel_name")]
    public string ChannelName
    {
        get => this.channelName;
        set => this.channelName = value;
    }

    /// <summary>
    /// A missing time leaves DateTime.MinValue instead of failing deserialization.
    /// </summary>
    [JsonProperty("time")]
    public DateTime Time
    {
        get => this.time;
        set => this.time = value;
    }

    [JsonProperty("chat_message")]
    public string ChatMessage
    {
        get => this.chatMessage;
        set => this.chatMessage = value;
    }

    /// <summary>
    /// A missing count stays 0, so 0 can mean absent as well as none.
    /// </summary>
    [JsonProperty("bits_used")]
    public int BitsUsed
    {
        get => this.bitsUsed;
        set => this.bitsUsed = value;
    }

    /// <summary>
    /// Read as sent and separate from BitsUsed; nothing here adds the two.
    /// </summary>
    [JsonProperty("total_bits_used")]
    public int TotalBitsUsed
    {
        get => this.totalBitsUsed;
        set => this.totalBitsUsed = value;
    }

    /// <summary>
    /// Defaults to false when the key is absent.
    /// </summary>
    [JsonProperty("is_anonymous")]
    public bool IsAnonymous
    {
        get => this.isAnonymous;
        set => this.isAnonymous = value;
    }

    [JsonProperty("context")]
    public string Context
    {
        get => this.context;
        set => this.context = value;
    }
}
