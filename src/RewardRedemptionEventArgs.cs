/*
 * Builds event arguments for a reward redemption from a GoalPayload, taking the timestamp from its
 * data and the reward fields from its Redemption object. Its JSON keys are a subset of those in
 * RewardInfoEventArgs, without the color, enabled, paused or sub-only fields.
 */
using System;

using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class RewardRedemptionEventArgs : EventArgs
{  
  /// <summary>
  /// Written under the dateTime key like the other records, even though the property is named
  /// RedeemedAt.
  /// </summary>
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

  public RewardRedemptionEventArgs()
  {
  }

  /// <summary>
  /// Expects payload.Data.Redemption to be set; it is dereferenced without a check, so a payload
  /// without it throws NullReferenceException.
  /// </summary>
  public RewardRedemptionEventArgs( GoalPayload payload )
  {
    RedeemedAt     = payload.Data.Timestamp;
    ChannelId      = payload.Data.Redemption.ChannelId;
    Cost           = payload.Data.Redemption.Cost;
    // The reward id is read from the Redemption's Id property.
    RewardId       = payload.Data.Redemption.Id;
    Title          = payload.Data.Redemption.Title;
    Prompt         = payload.Data.Redemption.Prompt;
    InputRequired  = payload.Data.Redemption.IsUserInputRequired;
    // A null GlobalCooldown maps to 0 seconds.
    GlobalCooldown = payload.Data.Redemption.GlobalCooldown?.GlobalCooldownSeconds ?? 0;
  }
}
