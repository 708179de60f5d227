using System;
using Newtonsoft.Json;

/// <summary>
/// Pairs a redemption with its timestamp; a missing timestamp stays DateTime.MinValue.
/// </summary>
public class RedemptionEvent
{
    private DateTime timestamp;
    private RewardRedemption redemption;

    [JsonProperty("timestamp")]
    public DateTime Timestamp
    {
        get => this.timestamp;
        set => this.timestamp = value;
    }

    [JsonProperty("redemption")]
    public RewardRedemption Redemption
    {
        get => this.redemption;
        set => this.redemption = value;
    }
}
