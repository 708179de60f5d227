using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Ad schedule fields bound by their snake_case JSON names; absent integers stay 0.
/// </summary>
public class AdScheduleData
{
    private int jitterBuckets;
    private int jitterTime;
    private int warmupTime;
    private string commercialId;
    private List<int> weightedBuckets;

    [JsonProperty("jitter_buckets")]
    public int JitterBuckets
    {
        get => this.jitterBuckets;
        set => this.jitterBuckets = value;
    }

    [JsonProperty("jitter_time")]
    public int JitterTime
    {
        get => this.jitterTime;
        set => this.jitterTime = value;
    }

    [JsonProperty("warmup_time")]
    public int WarmupTime
    {
        get => this.warmupTime;
        set => this.warmupTime = value;
    }

    [JsonProperty("commercial_id")]
    public string CommercialId
    {
        get => this.commercialId;
        set => this.commercialId = value;
    }

    /// <summary>
    /// Stays null when the message has no weighted_buckets, so check before iterating.
    /// </summary>
    [JsonProperty("weighted_buckets")]
    public List<int> WeightedBuckets
    {
        get => this.weightedBuckets;
        set => this.weightedBuckets = value;
    }
}
