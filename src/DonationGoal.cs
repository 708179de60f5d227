/*
 * Copies a donation goal's type, currency, running total and target from a GoalEventPayload into a
 * record that Json.NET writes under snake_case keys, alongside the id and timestamp set by the
 * base record.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class DonationGoal : GoalEventRecord
{
  [JsonProperty("type")]  
  public DonationType Kind
  {
    get;
    set;
  }

  [JsonProperty("campaign_currency")]
  public string CampaignCurrency
  {
    get;
    set;
  }

  [JsonProperty("donation_total")]
  public int DonationTotal
  {
    get;
    set;
  }

  [JsonProperty("goal_target")]
  public int GoalTarget
  {
    get;
    set;
  }

  public DonationGoal() { }

  public DonationGoal( GoalEventPayload payload ) : base( payload )
  {
    Kind = payload.Type;
    CampaignCurrency = payload.CampaignCurrency;
    DonationTotal = payload.DonationTotal;
    GoalTarget = payload.GoalTarget;
  }
}
