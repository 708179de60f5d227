/*
 * Base for goal records, holding an id and a timestamp.
 */
using System;

using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class GoalEventRecord
{
  [JsonProperty("dateTime")]
  public DateTime Timestamp
  {
    get;
    set;
  }

  [JsonProperty("id")]
  public string Id
  {
    get;
    set;
  }

  public GoalEventRecord() { }

  public GoalEventRecord( GoalEventPayload payload )
  {
    // The time is local machine time when the record is built, not a time taken from the payload.
    Timestamp = DateTime.Now;
    Id = payload.Id;
  }
}
