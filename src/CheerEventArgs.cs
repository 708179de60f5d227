using System;
using Newtonsoft.Json;

/// <summary>
/// Event arguments for Bits related events.
/// </summary>
public class CheerEventArgs : EventArgs
{
    /// <summary>
    /// The time the event happened.
    /// </summary>
    [JsonProperty(PropertyName = "dataTime")]
    public DateTime Time { get; set; }

    /// <summary>
    /// The user id that send the Bits.
    /// </summary>
    [JsonProperty(PropertyName = "userId")]
    public string UserId { get; set; }

    /// <summary>
    /// The user name that send the Bits.
    /// </summary>
    [JsonProperty(PropertyName = "userName")]
    public string UserName { get; set; }

    /// <summary>
    /// Whether or not the user was anonymous.
    /// </summary>
    [JsonProperty(PropertyName = "anonymous")]
    public bool IsAnonymous { get; set; }

    /// <summary>
    /// The channel id the Bits where sent to.
    /// </summary>
    [JsonProperty(PropertyName = "channelId")]
    public string ChannelId { get; set; }

    /// <summary>
    /// The channel name the Bits where sent to.
    /// </summary>
    [JsonProperty(PropertyName = "channelName")]
    public string ChannelName { get; set; }

    /// <summary>
    /// The context of the Bits event.
    /// </summary>
    [JsonProperty(PropertyName = "context")]
    public string Context { get; set; }

    /// <summary>
    /// The bits the user spend on this event.
    /// </summary>
    [JsonProperty(PropertyName = "bits")]
    public int Bits { get; set; }

    /// <summary>
    /// The total bits the user spent on this event.
    /// </summary>
    [JsonProperty(PropertyName = "totalBits")]
    public int TotalBits { get; set; }

    /// <summary>
    /// The message that was send with the Bits.
    /// </summary>
    [JsonProperty(PropertyName = "message")]
    public string Message { get; set; }

    /// <summary>
    /// Creates a new instance of <see cref="CheerEventArgs"/>
    /// </summary>
    public CheerEventArgs() { }

    /// <summary>
    /// Creates a new instance of <see cref="CheerEventArgs"/> based on a <see cref="CheerEnvelope"/> object.
    /// </summary>
    /// <param name="messageData">The message data to create the event args from.</param>
    public CheerEventArgs(CheerEnvelope messageData)
    {
        // Every field is read from Data alone, so a null envelope or a null Data throws
        // NullReferenceException before any property is set, and no partly filled instance is
        // returned.
        CheerData bits = messageData.Data;
        // Each property is a straight copy with no conversion, so Time keeps whatever Kind the
        // deserializer gave Time, and Bits and TotalBits are taken as given, with no check
        // that Bits is within TotalBits.
        this.Time           = bits.Time;
        this.UserId         = bits.UserId;
        this.UserName       = bits.UserName;
        this.IsAnonymous    = bits.IsAnonymous;
        this.ChannelId      = bits.ChannelId;
        this.ChannelName    = bits.ChannelName;
        this.Context        = bits.Context;
        this.Bits           = bits.BitsUsed;
        this.TotalBits      = bits.TotalBitsUsed;
        // Message is copied as is and may be null or empty, for example when the Bits were sent
        // with no text.
        this.Message        = bits.ChatMessage;
    }
}
