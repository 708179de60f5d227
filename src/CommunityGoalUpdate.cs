/// <summary>
/// Same fields as the base; a separate type lets handlers tell an update apart from a refresh.
/// </summary>
public class CommunityGoalUpdate : CommunityGoalArgs
{
	/// <summary>
	/// ctor
	/// </summary>
	public CommunityGoalUpdate()
	{
	}

	/// <summary>
	/// ctor
	/// </summary>
	public CommunityGoalUpdate(GoalPayload payload)
		: base(payload)
	{
	}
}
