/*
 * Keeps the saved list of channel-point rewards in step with reward events and exposes the OAuth
 * scope strings as constants. Small static helpers each read one value from a redemption event, a
 * redeemed or custom reward, or a reward update, or wrap a single string or logging call. The two
 * handlers find the saved reward that matches an incoming event, remove or overwrite it, persist
 * the settings with settings.Save(), and only then raise RewardRemoved or UserInputChanged with
 * the affected reward. Both handlers read and change the shared settings.channelPoints.Rewards
 * list.
 */
using System;
using System.Linq;

public partial class ConnectionHandler
{
    internal static string GetUserLogin(RedemptionAddedEvent context)
    {
        return context.GetUserLogin();
    }

    internal static string GetUserName(RedemptionAddedEvent context)
    {
        return context.GetUserName();
    }

    internal static RedeemedReward GetReward(RedemptionAddedEvent context)
    {
        return context.GetReward();
    }

    internal static string GetRewardTitle(RedeemedReward payload)
    {
        return payload.GetTitle();
    }

    internal static int GetRewardCost(RedeemedReward payload)
    {
        return payload.GetCost();
    }

    /// <summary>
    /// string.Format throws FormatException if the format refers to an index above 2; a null
    /// argument is written as an empty string, so FormatText("{0} redeemed {1} for {2}", "ann",
    /// "Hug", 50) gives "ann redeemed Hug for 50".
    /// </summary>
    internal static string FormatText(string format, object arg0, object arg1, object arg2)
    {
        return string.Format(format, arg0, arg1, arg2);
    }

    internal static string GetRedemptionId(RedemptionAddedEvent context)
    {
        return context.GetId();
    }

    internal static string GetRewardId(RedeemedReward payload)
    {
        return payload.GetId();
    }

    internal static string GetId(CustomReward response)
    {
        return response.Id;
    }

    internal static string GetName(CustomReward response)
    {
        return response.Name;
    }

    internal static int GetCost(CustomReward response)
    {
        return response.Cost;
    }

    internal static bool HasUserInput(CustomReward response)
    {
        return response.UserInput;
    }

    internal static string GetUserInput(RedemptionAddedEvent context)
    {
        return context.GetUserInput();
    }

    /// <summary>
    /// string.Concat joins the array with no separator and treats null entries as empty, so {"a",
    /// null, "b"} gives "ab"; a null array throws ArgumentNullException.
    /// </summary>
    internal static string JoinStrings(string[] values)
    {
        return string.Concat(values);
    }

    internal static void LogDebug(string message)
    {
        global::Serilog.Log.Debug(message);
    }

    /// <summary>
    /// Returns true for both null and "", so callers need no separate null check.
    /// </summary>
    internal static bool IsEmpty(string value)
    {
        return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// C# string addition treats a null operand as empty, so Concatenate(null, "x") returns "x"
    /// rather than throwing.
    /// </summary>
    internal static string Concatenate(string first, string second)
    {
        return first + second;
    }

    /// <summary>
    /// These overloads read an update event with the same names used for CustomReward, so the
    /// update handler can copy fields without knowing the source type; GetName reads the event's
    /// title.
    /// </summary>
    internal static int GetCost(RewardUpdatedEvent record)
    {
        return record.GetCost();
    }

    internal static string GetName(RewardUpdatedEvent record)
    {
        return record.GetTitle();
    }

    internal static bool HasUserInput(RewardUpdatedEvent record)
    {
        return record.HasUserInput();
    }

    /// <summary>
    /// Marked async but has no await, so the whole body runs synchronously on the calling thread.
    /// </summary>
    private async void OnRewardRemoved(RewardRemovedEvent removal)
    {
        // The matcher carries the event so its Matches method can serve as the FirstOrDefault
        // predicate; only the first matching saved reward is taken, and any duplicates stay in the
        // list.
        RemovedRewardMatcher filter = new RemovedRewardMatcher();
        filter.removal = removal;
        ChannelPointReward reward = settings.channelPoints.Rewards.FirstOrDefault(filter.Matches);
        // A reward unknown to the settings is ignored: nothing is saved and no event is raised.
        if (reward == null)
        {
            return;
        }
        // The removal is saved before listeners are told, so anything they read from the settings
        // already reflects it.
        settings.channelPoints.Rewards.Remove(reward);
        settings.Save();
        // Copying the delegate to a local first means a subscriber leaving between the null check
        // and the call cannot cause a NullReferenceException.
        EventHandler<ChannelPointReward> eventHandler = RewardRemoved;
        if (eventHandler != null)
        {
            eventHandler(this, reward);
        }
    }

    private async void OnRewardUpdated(RewardUpdatedEvent source)
    {
        UpdatedRewardMatcher filter = new UpdatedRewardMatcher();
        filter.source = source;
        ChannelPointReward reward = settings.channelPoints.Rewards.FirstOrDefault(filter.Matches);
        if (reward == null)
        {
            return;
        }
        // Cost, name and user-input flag are all overwritten from the event, even when only one of
        // them changed.
        reward.Cost = GetCost(filter.source);
        reward.Name = GetName(filter.source);
        reward.UserInput = HasUserInput(filter.source);
        settings.Save();
        // UserInputChanged is raised after every matched update, including ones that change only
        // the cost or the name.
        EventHandler<ChannelPointReward> eventHandler = UserInputChanged;
        if (eventHandler != null)
        {
            eventHandler(this, reward);
        }
    }
}

/// <summary>
/// OAuth scope names, each sent as the exact string given here when requesting permissions.
/// </summary>
public class TwitchScopes
{
    public const string UserEdit = "user:edit";

    public const string UserReadFollows = "user:read:follows";

    public const string UserReadEmail = "user:read:email";

    public const string ChannelReadStreamKey = "channel:read:stream_key";

    public const string ChannelReadRedemptions = "channel:read:redemptions";

    public const string ChannelReadSubscriptions = "channel:read:subscriptions";

    public const string ChatEdit = "chat:edit";

    public const string ChatRead = "chat:read";

    public const string ChannelModerate = "channel:moderate";

    public const string ModerationRead = "moderation:read";

    public const string BitsRead = "bits:read";

    public const string ChannelEditCommercial = "channel:edit:commercial";

    public const string ChannelManageBroadcast = "channel:manage:broadcast";

    public const string WhispersEdit = "whispers:edit";

    public const string WhispersRead = "whispers:read";

    public const string ChannelReadHypeTrain = "channel:read:hype_train";

    /// <summary>
    /// Holds the same string as ChannelReadRedemptions, so requesting either one asks for the same
    /// scope.
    /// </summary>
    public const string ChannelReadRedemptionsAlt = "channel:read:redemptions";

    public const string ChannelManageRedemptions = "channel:manage:redemptions";

    public const string ChannelReadEditors = "channel:read:editors";

    public const string ChannelReadPolls = "channel:read:polls";

    public const string ChannelManagePolls = "channel:manage:polls";

    public const string ChannelReadPredictions = "channel:read:predictions";

    public const string ChannelManagePredictions = "channel:manage:predictions";

    public const string ClipsEdit = "clips:edit";

    public const string ModeratorManageBannedUsers = "moderator:manage:banned_users";

    public const string ModeratorReadBlockedTerms = "moderator:read:blocked_terms";

    public const string ModeratorManageBlockedTerms = "moderator:manage:blocked_terms";

    public const string ModeratorManageAutomod = "moderator:manage:automod";

    public const string ModeratorReadAutomodSettings = "moderator:read:automod_settings";

    public const string ModeratorManageAutomodSettings = "moderator:manage:automod_settings";

    public const string ModeratorReadChatSettings = "moderator:read:chat_settings";

    public const string ModeratorManageChatSettings = "moderator:manage:chat_settings";

    public const string ModeratorManageAnnouncements = "moderator:manage:announcements";

    public const string ModeratorReadChatters = "moderator:read:chatters";

    public const string ModeratorManageChatMessages = "moderator:manage:chat_messages";

    public const string UserManageChatColor = "user:manage:chat_color";

    public const string ChannelManageModerators = "channel:manage:moderators";

    public const string ChannelReadVips = "channel:read:vips";

    public const string ChannelManageVips = "channel:manage:vips";

    public const string UserManageWhispers = "user:manage:whispers";

    public const string ChannelReadCharity = "channel:read:charity";
}
