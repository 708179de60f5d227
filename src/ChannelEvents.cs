using Newtonsoft.Json.Linq;

/// <summary>
/// A subscription the channel client asks EventSub for: its type, version and condition, the
/// broadcaster's user id. The eight kinds below are the events the core hooks on the channel.
/// </summary>
public class MessageItem
{
    public readonly string Type;
    public readonly string Version;
    public readonly JObject Condition;

    public MessageItem(string type, string version, string broadcasterId)
    {
        Type = type;
        Version = version;
        Condition = new JObject { ["broadcaster_user_id"] = broadcasterId };
    }
}

/// <summary>Follows: version 2 also names a moderator of the channel, here the broadcaster.</summary>
public class KeywordItem : MessageItem
{
    public KeywordItem(string broadcasterId) : base("channel.follow", "2", broadcasterId)
    {
        Condition["moderator_user_id"] = broadcasterId;
    }
}

public class PhraseItem : MessageItem
{
    public PhraseItem(string broadcasterId) : base("channel.channel_points_custom_reward.add", "1", broadcasterId) { }
}

public class PrefixItem : MessageItem
{
    public PrefixItem(string broadcasterId) : base("channel.channel_points_custom_reward.update", "1", broadcasterId) { }
}

public class SuffixItem : MessageItem
{
    public SuffixItem(string broadcasterId) : base("channel.channel_points_custom_reward.remove", "1", broadcasterId) { }
}

public class EmoteItem : MessageItem
{
    public EmoteItem(string broadcasterId) : base("channel.channel_points_custom_reward_redemption.add", "1", broadcasterId) { }
}

public class MentionItem : MessageItem
{
    public MentionItem(string broadcasterId) : base("channel.hype_train.begin", "1", broadcasterId) { }
}

public class LinkItem : MessageItem
{
    public LinkItem(string broadcasterId) : base("channel.hype_train.progress", "1", broadcasterId) { }
}

public class CommandItem : MessageItem
{
    public CommandItem(string broadcasterId) : base("channel.hype_train.end", "1", broadcasterId) { }
}

/// <summary>
/// A viewer named in an event by user_id, user_login and user_name (Twitch's display name): a
/// follower, or the last contributor to a hype train.
/// </summary>
public class ViewerInfo
{
    private readonly JToken user;

    public ViewerInfo(JToken user)
    {
        this.user = user;
    }

    public string GetId() => (string)user["user_id"];
    public string GetLogin() => (string)user["user_login"];
    public string GetName() => (string)user["user_name"];
    public string GetDisplayName() => (string)user["user_name"];
}

/// <summary>A custom reward added to the channel.</summary>
public class RewardSelection
{
    public string Id { get; }
    public string Title { get; }
    public int Cost { get; }
    public bool IsUserInputRequired { get; }

    public RewardSelection(JToken reward)
    {
        Id = (string)reward["id"];
        Title = (string)reward["title"];
        Cost = (int)reward["cost"];
        IsUserInputRequired = (bool)reward["is_user_input_required"];
    }
}

/// <summary>A custom reward of the channel as it stands after an update.</summary>
public class RedemptionSource
{
    private readonly JToken reward;

    public RedemptionSource(JToken reward)
    {
        this.reward = reward;
    }

    public string GetId() => (string)reward["id"];
    public string GetName() => (string)reward["title"];
    public int GetCost() => (int)reward["cost"];
    public bool HasUserInput() => (bool)reward["is_user_input_required"];
}

/// <summary>A custom reward removed from the channel.</summary>
public class RewardRemoval
{
    private readonly JToken reward;

    public RewardRemoval(JToken reward)
    {
        this.reward = reward;
    }

    public string GetId() => (string)reward["id"];
}

/// <summary>
/// A viewer's redemption of a custom reward: who (user_id, user_login, user_name), its id, the
/// viewer's input and the reward.
/// </summary>
public class RedemptionContext
{
    private readonly JToken redemption;

    public RedemptionContext(JToken redemption)
    {
        this.redemption = redemption;
    }

    public string GetUserId() => (string)redemption["user_id"];
    public string GetFirstText() => (string)redemption["user_login"];
    public string GetSecondText() => (string)redemption["user_name"];
    public string GetLabel() => (string)redemption["id"];
    public string GetIdentifier() => (string)redemption["user_input"];
    public RedemptionPayload GetPayload() => new RedemptionPayload(redemption["reward"]);
}

/// <summary>The reward a redemption is for: id, title and cost.</summary>
public class RedemptionPayload
{
    private readonly JToken reward;

    public RedemptionPayload(JToken reward)
    {
        this.reward = reward;
    }

    public string GetDetail() => (string)reward["id"];
    public string GetText() => (string)reward["title"];
    public int GetCount() => (int)reward["cost"];
}

/// <summary>A hype train begun: its level, the points toward the next level and the goal.</summary>
public class AlertData
{
    private readonly JToken train;

    public AlertData(JToken train)
    {
        this.train = train;
    }

    public ViewerInfo GetProfile() => new ViewerInfo(train["last_contribution"]);
    public int GetAmount() => (int)train["level"];
    public int GetDuration() => (int)train["progress"];
    public int GetSourceLength() => (int)train["goal"];
}

/// <summary>A hype train's progress: its level, the points toward the next level and the goal.</summary>
public class ChatContext2
{
    private readonly JToken train;

    public ChatContext2(JToken train)
    {
        this.train = train;
    }

    public ViewerInfo GetUser() => new ViewerInfo(train["last_contribution"]);
    public int GetLevel() => (int)train["level"];
    public int GetProgress() => (int)train["progress"];
    public int GetGoal() => (int)train["goal"];
}

/// <summary>A hype train ended; its handler speaks the level and contributors it counted itself.</summary>
public class AlertRequest
{
}
