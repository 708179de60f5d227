using System;

using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class RewardInfoEventArgs : EventArgs
{  
  /// <summary>
  /// Serialized as "dateTime" to match RewardRedemptionEventArgs, so both records share the JSON
  /// key.
  /// </summary>
  [JsonProperty("dateTime")]  
  public DateTime Timestamp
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

  [JsonProperty("backgroundColor")]  
  public string BackgroundColor
  {
    get;
    set;
  }

  [JsonProperty("enabled")]  
  public bool Enabled
  {
    get;
    set;
  }

  [JsonProperty("paused")]  
  public bool Paused
  {
    get;
    set;
  }

  [JsonProperty("subOnly")]  
  public bool SubOnly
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
  /// Needed for Newtonsoft.Json deserialization.
  /// </summary>
  public RewardInfoEventArgs()
  {
  }

  /// <summary>
  /// Reads b.Data.Reward, not b.Data.Redemption, so this only fits payloads carrying reward
  /// settings. A null Reward throws NullReferenceException.
  /// </summary>
  public RewardInfoEventArgs( GoalPayload b )
  {
    Timestamp       = b.Data.Timestamp;
    ChannelId       = b.Data.Reward.ChannelId;
    Cost            = b.Data.Reward.Cost;
    RewardId        = b.Data.Reward.Id;
    Title           = b.Data.Reward.Title;
    Prompt          = b.Data.Reward.Prompt;
    InputRequired   = b.Data.Reward.IsUserInputRequired;
    BackgroundColor = b.Data.Reward.BackgroundColor;
    Enabled         = b.Data.Reward.IsEnabled;
    Paused          = b.Data.Reward.IsPaused;
    SubOnly         = b.Data.Reward.IsSubOnly;
    // An absent cooldown object maps to 0 rather than leaving the value unset.
    GlobalCooldown  = b.Data.Reward.GlobalCooldown?.GlobalCooldownSeconds ?? 0;
  }
}
