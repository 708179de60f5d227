/// <summary>
/// Topic name strings for a publish/subscribe feed, kept as compile-time constants so every caller
/// uses one spelling. The names mix hyphenated forms, some with version suffixes, with one
/// underscore form (chat_moderator_actions), so they cannot be built from the member names by a
/// single rule. Because they are const, their values are copied into calling assemblies when those
/// are compiled, so changing one means recompiling the callers.
/// </summary>
public static class PubSubTopics
{
	public const System.String VideoPlaybackById = "video-playback-by-id";

	public const System.String BroadcastSettingsUpdate = "broadcast-settings-update";

	public const System.String Raid = "raid";

	public const System.String ChannelBitsEventsV2 = "channel-bits-events-v2";

	public const System.String ChannelPointsChannelV1 = "channel-points-channel-v1";

	public const System.String CommunityPointsChannelV1 = "community-points-channel-v1";

	public const System.String ChannelSubscribeEventsV1 = "channel-subscribe-events-v1";

	public const System.String Following = "following";

	public const System.String HypeTrainEventsV1 = "hype-train-events-v1";

	public const System.String Polls = "polls";

	public const System.String PredictionsChannelV1 = "predictions-channel-v1";

	public const System.String Ads = "ads";

	public const System.String CharityCampaignDonationEventsV1 = "charity-campaign-donation-events-v1";

	public const System.String Shoutout = "shoutout";

	public const System.String ChatModeratorActions = "chat_moderator_actions";

	public const System.String CreatorGoalsEventsV1 = "creator-goals-events-v1";

	public const System.String ActivityFeedBroadcasterV2 = "activity-feed-broadcaster-v2";

	public const System.String PinnedChatUpdatesV1 = "pinned-chat-updates-v1";
}
