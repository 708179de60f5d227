/*
 * Holds the same fields as DonationGoal except the type. The total is kept in DonationAmount but
 * still written under the donation_total key, so the two records use the same JSON keys for the
 * fields they share.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class DonationSummary : GoalEventRecord
{  
  [JsonProperty("campaign_currency")]  
  public string CampaignCurrency
  {
    get;
    set;
  }

  [JsonProperty("donation_total")]  
  public int DonationAmount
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

  public DonationSummary() { }

  public DonationSummary( GoalEventPayload payload ) : base( payload )
  {
    CampaignCurrency = payload.CampaignCurrency;
    DonationAmount = payload.DonationTotal;
    GoalTarget = payload.GoalTarget;
  }
}
