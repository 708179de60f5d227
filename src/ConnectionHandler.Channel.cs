using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// The channel-event and PubSub handlers the constructor hooks, handed to the bodies that speak or
/// apply them, and the parts of those bodies no fragment declares.
/// </summary>
public partial class ConnectionHandler
{
    /// <summary>The hype train's level and the fraction of the next level reached.</summary>
    private int _messagesPlaying;
    private double _queueTime;

    /// <summary>
    /// StartAsync's step (its one call passes true): the channel's events and PubSub are started,
    /// PubSub as its retry starts it (NotifyStateMachine).
    /// </summary>
    private async void SetActive(bool active)
    {
        OnPingTimerElapsed(this, null);
        await StartChannelAsync().ConfigureAwait(false);
    }

    private void OnChannelConnected(object sender, EventArgs e) => OnConnected(sender, e);

    private void OnChannelUpdated(object sender, RewardRemovedEvent removal) => OnRewardRemoved(removal);

    private void OnBanRequested(object sender, BanRequest request) => OnUserBanned(sender, request);

    private void OnTimeoutRequested(object sender, TimeoutRequest request) => OnUserTimedOut(sender, request);

    /// <summary>The viewer's login: speech finds a viewer's messages by it (ShortName).</summary>
    internal static string bfm(ModerationEventData request) => request.TargetUserLogin;
    internal static string bfn(ModerationEventData request) => request.TargetUserLogin;
    internal static long bfo(ModerationEventData request) => request.Duration;
    internal static bool beo(PlaybackFlags voice) => voice.IsPlaying;
    internal static bool bep(PlaybackFlags voice) => voice.IsPaused;
    internal static int ber(PlaybackFlags voice) => voice.LoopCount;
    internal static string bfi(GoalEventArgs goal) => goal.Title;
    internal static int bfj(GoalEventArgs goal) => goal.ContributedAmount;
    internal static int bfl(GoalEventArgs goal) => goal.TargetAmount;

    private partial struct ConfiguredAwaitRunner
    {
        public int State;
        public AsyncVoidMethodBuilder Builder;
        public ConnectionHandler Owner;
        public RedemptionAddedEvent Input;
        private LoadStep context;
        private Viewer result;
        private string key;
        private ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter channelAwaiter;
        private ConfiguredTaskAwaitable<CustomReward>.ConfiguredTaskAwaiter responseAwaiter;
    }

    private sealed class LoadStep
    {
        public ConnectionHandler owner;
        public RedemptionAddedEvent redemption;

        public bool IsSameReward(ChannelPointReward reward) => reward.Id == GetDetail(GetPayload(redemption));

        /// <summary>The redeemed reward as the channel lists it.</summary>
        public async Task<CustomReward> FetchRewardAsync()
        {
            return (await owner.requestSink.GetRewardsAsync(owner.LastEnvelope.Login, false, GetDetail(GetPayload(redemption))).ConfigureAwait(false)).FirstOrDefault();
        }
    }

    private sealed class RedemptionFilter
    {
        public RewardRemovedEvent redemption;

        public bool Matches(ChannelPointReward reward) => reward.Id == redemption.GetId();
    }

    private sealed class RedemptionSourceFilter
    {
        public RewardUpdatedEvent source;

        public bool Matches(ChannelPointReward reward) => reward.Id == source.GetId();
    }

    /// <summary>A timeout's cooldown: a repeat timeout ends at its own duration from now.</summary>
    private sealed class _QEz4kCuIpjLB2o0RHMpmdkYpumM
    {
        public TimeoutRequest _Pst9O3VshrhYwXq8wgTdvlqeeVo;

        public DateTime _5AbYpmgbA8qpf9rIzzBobTMGTTH(string id, DateTime until) => DateTime.Now.AddSeconds(bfo(_Pst9O3VshrhYwXq8wgTdvlqeeVo));
    }
}

/// <summary>Template values: each property is a %name% of the alert texts.</summary>
public class TemplateValue<TUser>
{
    public TUser User { get; }

    public TemplateValue(TUser user)
    {
        User = user;
    }
}

public class IdMessage<TLevel, TProgress>
{
    public TLevel Level { get; }
    public TProgress Progress { get; }

    public IdMessage(TLevel level, TProgress progress)
    {
        Level = level;
        Progress = progress;
    }
}

public class ProgressEvent<TLevel, TContributors, TProgress>
{
    public TLevel Level { get; }
    public TContributors Contributors { get; }
    public TProgress Progress { get; }

    public ProgressEvent(TLevel level, TContributors contributors, TProgress progress)
    {
        Level = level;
        Contributors = contributors;
        Progress = progress;
    }
}

public class PricedItem<TPoints, TUser, TReward, TMessage>
{
    public TPoints Points { get; }
    public TUser User { get; }
    public TReward Reward { get; }
    public TMessage Message { get; }

    public PricedItem(TPoints points, TUser user, TReward reward, TMessage message)
    {
        Points = points;
        User = user;
        Reward = reward;
        Message = message;
    }
}

public class GoalProgress<TTitle, TProgress, TTarget>
{
    public TTitle Title { get; }
    public TProgress Progress { get; }
    public TTarget Target { get; }

    public GoalProgress(TTitle title, TProgress progress, TTarget target)
    {
        Title = title;
        Progress = progress;
        Target = target;
    }
}
