using Newtonsoft.Json.Linq;

/// <summary>
/// A subscription the channel client asks EventSub for: its type, version and condition, the
/// broadcaster's user id. The eight kinds below are the events the core hooks on the channel.
/// </summary>
public class EventSubSubscription
{
    public readonly string Type;
    public readonly string Version;
    public readonly JObject Condition;

    public EventSubSubscription(string type, string version, string broadcasterId)
    {
        Type = type;
        Version = version;
        Condition = new JObject { ["broadcaster_user_id"] = broadcasterId };
    }
}

/// <summary>Follows: version 2 also names a moderator of the channel, here the broadcaster.</summary>
public class FollowSubscription : EventSubSubscription
{
    public FollowSubscription(string broadcasterId) : base("channel.follow", "2", broadcasterId)
    {
        Condition["moderator_user_id"] = broadcasterId;
    }
}

public class RewardAddSubscription : EventSubSubscription
{
    public RewardAddSubscription(string broadcasterId) : base("channel.channel_points_custom_reward.add", "1", broadcasterId) { }
}

public class RewardUpdateSubscription : EventSubSubscription
{
    public RewardUpdateSubscription(string broadcasterId) : base("channel.channel_points_custom_reward.update", "1", broadcasterId) { }
}

public class RewardRemoveSubscription : EventSubSubscription
{
    public RewardRemoveSubscription(string broadcasterId) : base("channel.channel_points_custom_reward.remove", "1", broadcasterId) { }
}

public class RedemptionAddSubscription : EventSubSubscription
{
    public RedemptionAddSubscription(string broadcasterId) : base("channel.channel_points_custom_reward_redemption.add", "1", broadcasterId) { }
}

public class HypeTrainBeginSubscription : EventSubSubscription
{
    public HypeTrainBeginSubscription(string broadcasterId) : base("channel.hype_train.begin", "1", broadcasterId) { }
}

public class HypeTrainProgressSubscription : EventSubSubscription
{
    public HypeTrainProgressSubscription(string broadcasterId) : base("channel.hype_train.progress", "1", broadcasterId) { }
}

public class HypeTrainEndSubscription : EventSubSubscription
{
    public HypeTrainEndSubscription(string broadcasterId) : base("channel.hype_train.end", "1", broadcasterId) { }
}

/// <summary>
/// A viewer named in an event by user_id, user_login and user_name (Twitch's display name): a
/// follower, or the last contributor to a hype train.
/// </summary>
public class EventSubUser
{
    private readonly JToken user;

    public EventSubUser(JToken user)
    {
        this.user = user;
    }

    public string GetId() => (string)user["user_id"];
    public string GetLogin() => (string)user["user_login"];
    public string GetName() => (string)user["user_name"];
    public string GetDisplayName() => (string)user["user_name"];
}

/// <summary>A custom reward added to the channel.</summary>
public class RewardAddedEvent
{
    public string Id { get; }
    public string Title { get; }
    public int Cost { get; }
    public bool IsUserInputRequired { get; }

    public RewardAddedEvent(JToken reward)
    {
        Id = (string)reward["id"];
        Title = (string)reward["title"];
        Cost = (int)reward["cost"];
        IsUserInputRequired = (bool)reward["is_user_input_required"];
    }
}

/// <summary>A custom reward of the channel as it stands after an update.</summary>
public class RewardUpdatedEvent
{
    private readonly JToken reward;

    public RewardUpdatedEvent(JToken reward)
    {
        this.reward = reward;
    }

    public string GetId() => (string)reward["id"];
    public string GetTitle() => (string)reward["title"];
    public int GetCost() => (int)reward["cost"];
    public bool HasUserInput() => (bool)reward["is_user_input_required"];
}

/// <summary>A custom reward removed from the channel.</summary>
public class RewardRemovedEvent
{
    private readonly JToken reward;

    public RewardRemovedEvent(JToken reward)
    {
        this.reward = reward;
    }

    public string GetId() => (string)reward["id"];
}

/// <summary>
/// A viewer's redemption of a custom reward: who (user_id, user_login, user_name), its id, the
/// viewer's input and the reward.
/// </summary>
public class RedemptionAddedEvent
{
    private readonly JToken redemption;

    public RedemptionAddedEvent(JToken redemption)
    {
        this.redemption = redemption;
    }

    public string GetUserId() => (string)redemption["user_id"];
    public string GetUserLogin() => (string)redemption["user_login"];
    public string GetUserName() => (string)redemption["user_name"];
    public string GetId() => (string)redemption["id"];
    public string GetUserInput() => (string)redemption["user_input"];
    public RedeemedReward GetReward() => new RedeemedReward(redemption["reward"]);
}

/// <summary>The reward a redemption is for: id, title and cost.</summary>
public class RedeemedReward
{
    private readonly JToken reward;

    public RedeemedReward(JToken reward)
    {
        this.reward = reward;
    }

    public string GetId() => (string)reward["id"];
    public string GetTitle() => (string)reward["title"];
    public int GetCost() => (int)reward["cost"];
}

/// <summary>A hype train begun: its level, the points toward the next level and the goal.</summary>
public class HypeTrainBeginEvent
{
    private readonly JToken train;

    public HypeTrainBeginEvent(JToken train)
    {
        this.train = train;
    }

    public EventSubUser GetLastContributor() => new EventSubUser(train["last_contribution"]);
    public int GetLevel() => (int)train["level"];
    public int GetProgress() => (int)train["progress"];
    public int GetGoal() => (int)train["goal"];
}

/// <summary>A hype train's progress: its level, the points toward the next level and the goal.</summary>
public class HypeTrainProgressEvent
{
    private readonly JToken train;

    public HypeTrainProgressEvent(JToken train)
    {
        this.train = train;
    }

    public EventSubUser GetLastContributor() => new EventSubUser(train["last_contribution"]);
    public int GetLevel() => (int)train["level"];
    public int GetProgress() => (int)train["progress"];
    public int GetGoal() => (int)train["goal"];
}

/// <summary>A hype train ended; its handler speaks the level and contributors it counted itself.</summary>
public class HypeTrainEndEvent
{
}
