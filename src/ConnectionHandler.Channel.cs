using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// The channel-event and PubSub handlers the constructor hooks, handed to the bodies that speak or
/// apply them, and the fields and helpers of those bodies.
/// </summary>
public partial class ConnectionHandler
{
    /// <summary>The hype train's level and the fraction of the next level reached.</summary>
    private int hypeTrainLevel;
    private double hypeTrainProgress;

    /// <summary>
    /// StartAsync's step (its one call passes true): the channel's events and PubSub are started,
    /// PubSub as its retry starts it (ConnectPubSubStateMachine).
    /// </summary>
    private async void StartPubSubAndChannel(bool active)
    {
        OnPubSubReconnectTimerElapsed(this, null);
        await StartChannelAsync().ConfigureAwait(false);
    }

    private void OnChannelConnected(object sender, EventArgs e) => OnConnected(sender, e);

    private void OnChannelRewardRemoved(object sender, RewardRemovedEvent removal) => OnRewardRemoved(removal);

    private void OnBanRequested(object sender, BanRequest request) => OnUserBanned(sender, request);

    private void OnTimeoutRequested(object sender, TimeoutRequest request) => OnUserTimedOut(sender, request);

    /// <summary>The viewer's login: speech finds a viewer's messages by it (ShortName).</summary>
    internal static string GetTargetLogin(ModerationEventData request) => request.TargetUserLogin;
    internal static long GetDuration(ModerationEventData request) => request.Duration;
    internal static bool IsCurrentStopped(PlaybackFlags playback) => playback.CurrentStopped;
    internal static bool IsAnySkipped(PlaybackFlags playback) => playback.AnySkipped;
    internal static int GetSkippedCount(PlaybackFlags playback) => playback.SkippedCount;
    internal static string GetTitle(GoalEventArgs goal) => goal.Title;
    internal static int GetContributedAmount(GoalEventArgs goal) => goal.ContributedAmount;
    internal static int GetTargetAmount(GoalEventArgs goal) => goal.TargetAmount;

    private partial struct RedemptionStateMachine
    {
        public int State;
        public AsyncVoidMethodBuilder Builder;
        public ConnectionHandler Owner;
        public RedemptionAddedEvent Redemption;
        private RedemptionLookup context;
        private Viewer viewer;
        private string spokenName;
        private ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter viewerLookupAwaiter;
        private ConfiguredTaskAwaitable<CustomReward>.ConfiguredTaskAwaiter responseAwaiter;
    }

    private sealed class RedemptionLookup
    {
        public ConnectionHandler owner;
        public RedemptionAddedEvent redemption;

        public bool IsSameReward(ChannelPointReward reward) => reward.Id == GetRewardId(GetReward(redemption));

        /// <summary>The redeemed reward as the channel lists it.</summary>
        public async Task<CustomReward> FetchRewardAsync()
        {
            return (await owner.api.GetRewardsAsync(owner.Account.Login, false, GetRewardId(GetReward(redemption))).ConfigureAwait(false)).FirstOrDefault();
        }
    }

    private sealed class RemovedRewardMatcher
    {
        public RewardRemovedEvent removal;

        public bool Matches(ChannelPointReward reward) => reward.Id == removal.GetId();
    }

    private sealed class UpdatedRewardMatcher
    {
        public RewardUpdatedEvent source;

        public bool Matches(ChannelPointReward reward) => reward.Id == source.GetId();
    }

    /// <summary>A timeout's cooldown: a repeat timeout ends at its own duration from now.</summary>
    private sealed class TimeoutCooldown
    {
        public TimeoutRequest request;

        public DateTime Renew(string id, DateTime until) => DateTime.Now.AddSeconds(GetDuration(request));
    }
}

/// <summary>Template values: each property is a %name% of the alert texts.</summary>
public class FollowPayload<TUser>
{
    public TUser User { get; }

    public FollowPayload(TUser user)
    {
        User = user;
    }
}

public class HypeTrainLevelPayload<TLevel, TProgress>
{
    public TLevel Level { get; }
    public TProgress Progress { get; }

    public HypeTrainLevelPayload(TLevel level, TProgress progress)
    {
        Level = level;
        Progress = progress;
    }
}

public class HypeTrainEndPayload<TLevel, TContributors, TProgress>
{
    public TLevel Level { get; }
    public TContributors Contributors { get; }
    public TProgress Progress { get; }

    public HypeTrainEndPayload(TLevel level, TContributors contributors, TProgress progress)
    {
        Level = level;
        Contributors = contributors;
        Progress = progress;
    }
}

public class RewardRedemptionPayload<TPoints, TUser, TReward, TMessage>
{
    public TPoints Points { get; }
    public TUser User { get; }
    public TReward Reward { get; }
    public TMessage Message { get; }

    public RewardRedemptionPayload(TPoints points, TUser user, TReward reward, TMessage message)
    {
        Points = points;
        User = user;
        Reward = reward;
        Message = message;
    }
}

public class GoalFinishedPayload<TTitle, TProgress, TTarget>
{
    public TTitle Title { get; }
    public TProgress Progress { get; }
    public TTarget Target { get; }

    public GoalFinishedPayload(TTitle title, TProgress progress, TTarget target)
    {
        Title = title;
        Progress = progress;
        Target = target;
    }
}
