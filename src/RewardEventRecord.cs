/*
 * Adds no members and only forwards construction to CommunityGoalArgs.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class RewardEventRecord : CommunityGoalArgs
{
  public RewardEventRecord() { }

  public RewardEventRecord( GoalPayload payload ) : base( payload ) { }
}
