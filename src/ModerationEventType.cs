/// <summary>
/// Moderation event categories; an unassigned value reads as Unknown, the zero member.
/// </summary>
public enum ModerationEventType
	:System.Int32
{
	Unknown,
	VipAdded,
	ModeratorAdded,
	ModerationAction,
	ChatChannelModeration,
}
