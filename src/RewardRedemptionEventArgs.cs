using System;

using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class RewardRedemptionEventArgs : EventArgs
{  
  [JsonProperty("dateTime")]  
  public DateTime RedeemedAt
  {
    get;
    set;
  }

  [JsonProperty("channelId")]  
  public string ChannelId
  {
    get;
    set;
  }

  [JsonProperty("cost")]  
  public int Cost
  {
    get;
    set;
  }

  [JsonProperty("rewardId")]  
  public string RewardId
  {
    get;
    set;
  }

  [JsonProperty("title")]  
  public string Title
  {
    get;
    set;
  }

  [JsonProperty("prompt")]  
  public string Prompt
  {
    get;
    set;
  }

  [JsonProperty("inputRequired")]  
  public bool InputRequired
  {
    get;
    set;
  }

  [JsonProperty("globalCooldown")]  
  public int GlobalCooldown
  {
    get;
    set;
  }

  /// <summary>
  /// Parameterless constructor lets Newtonsoft.Json build the record when reading it back from
  /// JSON.
  /// </summary>
  public RewardRedemptionEventArgs()
  {
  }

  /// <summary>
  /// Expects b.Data.Redemption to be set; it is dereferenced without a check, so a payload without
  /// it throws NullReferenceException.
  /// </summary>
  public RewardRedemptionEventArgs( GoalPayload b )
  {
    RedeemedAt     = b.Data.Timestamp;
    ChannelId      = b.Data.Redemption.ChannelId;
    Cost           = b.Data.Redemption.Cost;
    RewardId       = b.Data.Redemption.Id;
    Title          = b.Data.Redemption.Title;
    Prompt         = b.Data.Redemption.Prompt;
    InputRequired  = b.Data.Redemption.IsUserInputRequired;
    // A missing cooldown object becomes 0, so 0 means both "no cooldown" and "not sent".
    GlobalCooldown = b.Data.Redemption.GlobalCooldown?.GlobalCooldownSeconds ?? 0;
  }
}
