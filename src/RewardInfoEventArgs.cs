/*
 * Flattens a reward's settings from a GoalPayload into event arguments that Json.NET writes under
 * camelCase keys. The timestamp comes from the payload data, and every other field is read from
 * its Reward object.
 */
using System;

using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class RewardInfoEventArgs : EventArgs
{  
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
  /// Lets the type be built by Json.NET during deserialization or filled in by hand.
  /// </summary>
  public RewardInfoEventArgs()
  {
  }

  /// <summary>
  /// Reads payload.Data.Reward, not payload.Data.Redemption, so this only fits payloads carrying
  /// reward settings. A null Reward throws NullReferenceException.
  /// </summary>
  public RewardInfoEventArgs( GoalPayload payload )
  {
    // Taken from payload.Data rather than the local clock, unlike GoalEventRecord.
    Timestamp       = payload.Data.Timestamp;
    ChannelId       = payload.Data.Reward.ChannelId;
    Cost            = payload.Data.Reward.Cost;
    RewardId        = payload.Data.Reward.Id;
    Title           = payload.Data.Reward.Title;
    Prompt          = payload.Data.Reward.Prompt;
    // The payload uses Is-prefixed names that the JSON keys drop; for example, IsUserInputRequired
    // is written as inputRequired.
    InputRequired   = payload.Data.Reward.IsUserInputRequired;
    BackgroundColor = payload.Data.Reward.BackgroundColor;
    Enabled         = payload.Data.Reward.IsEnabled;
    Paused          = payload.Data.Reward.IsPaused;
    SubOnly         = payload.Data.Reward.IsSubOnly;
    // A missing GlobalCooldown object yields 0 instead of throwing, so a reward with no cooldown
    // settings is written with globalCooldown set to 0.
    GlobalCooldown  = payload.Data.Reward.GlobalCooldown?.GlobalCooldownSeconds ?? 0;
  }
}
