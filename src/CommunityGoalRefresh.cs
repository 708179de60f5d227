/// <summary>
/// Same fields as the base; a separate type lets handlers tell a refresh apart from an update.
/// </summary>
public class CommunityGoalRefresh : CommunityGoalArgs
{
	/// <summary>
	/// ctor
	/// </summary>
	public CommunityGoalRefresh()
	{
	}

	/// <summary>
	/// ctor
	/// </summary>
	public CommunityGoalRefresh(GoalPayload payload)
		: base(payload)
	{
	}
}
