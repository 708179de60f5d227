using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Types the PubSub message and event-args classes use, with only the members those read.

public class MessageBase { }

public class Member
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string Display { get; set; }
}

public class GoalPayload
{
	[JsonProperty("data")]
	public GoalData Data { get; set; }
}

public class GoalData
{
	public DateTime Timestamp { get; set; }
	public RewardRedemption Redemption { get; set; }
	public RewardRedemption Reward { get; set; }
	public CommunityGoal CommunityGoal { get; set; }
}

public class RewardRedemption
{
	public string ChannelId { get; set; }
	public int Cost { get; set; }
	public string Id { get; set; }
	public string Title { get; set; }
	public string Prompt { get; set; }
	public bool IsUserInputRequired { get; set; }
	public string BackgroundColor { get; set; }
	public bool IsEnabled { get; set; }
	public bool IsPaused { get; set; }
	public bool IsSubOnly { get; set; }
	public GlobalCooldown GlobalCooldown { get; set; }
}

public class GlobalCooldown
{
	public int GlobalCooldownSeconds { get; set; }
}

public class CommunityGoal
{
	public string ChannelId;
	public string Id;
	public string Title;
	public string Description;
	public bool InStock;
	public int TargetAmount;
	public int ContributedAmount;
	public int Duration;
}

public class ChatUserPayload
{
	public string UserId;
	public string UserName;
	public string DisplayName;
	public bool IsTest;
}

/// <summary>
/// A chat_moderator_actions message: its "data" object carries the keys ModerationEventData is
/// serialized under.
/// </summary>
public class ModerationPayload
{
	[JsonProperty("data")]
	public ModerationData DataObject { get; set; }
}

public class ModerationData
{
	[JsonProperty("channel_id")] public string ChannelId { get; set; }
	[JsonProperty("target_user_id")] public string TargetUserId { get; set; }
	[JsonProperty("target_user_login")] public string TargetUserLogin { get; set; }
	[JsonProperty("created_at")] public DateTime? CreatedAt { get; set; }
	[JsonProperty("created_by_user_id")] public string CreatedByUserId { get; set; }
	[JsonProperty("created_by")] public string CreatedBy { get; set; }
	[JsonProperty("moderation_action")] public string ModerationAction { get; set; }
	[JsonProperty("type")] public string Type { get; set; }
	[JsonProperty("args")] public List<string> Args { get; set; }
}

public class PollPayload
{
	public PollData DataObject { get; set; }
}

public class PollData
{
	public DateTime? EndedAt { get; set; }
	public IEnumerable<PollChoice> Choices { get; set; }
}

public class PollChoice
{
	public int Votes { get; set; }
}

public class PollEventArgs : EventArgs
{
	public PollEventArgs() { }

	public PollEventArgs(PollPayload b) { }
}

public class GoalEventPayload
{
	public string Id { get; set; }
	public DonationType Type { get; set; }
	public string CampaignCurrency { get; set; }
	public int DonationTotal { get; set; }
	public int GoalTarget { get; set; }
}

public class ViewerCountData
{
	public int Viewers { get; set; }
}

// Event types the keeper declares events for; nothing reads a member of them.
public class UserInfoBase : EventArgs { }
public class MessageDeletedArgs : EventArgs { }
public class ChangedEventArgs : EventArgs { }
public class ClosedEventArgs : EventArgs { }
public class ModeratorEventArgs : EventArgs { }
public class HeartbeatSentArgs : EventArgs { }
public class OpenedArgs : EventArgs { }
public class BitsEventArgs : EventArgs { }
public class FailedArgs : EventArgs { }
public class ConnectedArgs : EventArgs { }
public class ClipArgs : EventArgs { }
public class ChatSentArgs : EventArgs { }
public class ReconnectRequestedArgs : EventArgs { }
public class AuthFailedArgs : EventArgs { }
public class DonationEventArgs : EventArgs { }
public class ChannelArgs : EventArgs { }
public class RewardRedeemedArgs : EventArgs { }
public class JoinArgs : EventArgs { }
