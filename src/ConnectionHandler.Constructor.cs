/*
 * Sets up the bot's connection hub. The constructor stores the injected services and builds an
 * OAuth session client, one shared API client, a chat client, a ConnectionKeeper and an EventSub
 * client, then routes each of their events to handler methods on this class. Three public events
 * use lock-free accessors, so subscribers can be added or removed from any thread. Each session
 * raised through SessionReceived reaches OnSessionReceived, which saves the token, passes it to
 * the API client and schedules its renewal. A one-second purge timer is started at construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;

/// <summary>
/// Wires the chat, channel and alert connections to their handlers.
/// </summary>
public partial class ConnectionHandler {
    private readonly HashSet<string> subscriberIds = new HashSet<string>();
    /// <summary>
    /// The same client id and secret feed both the OAuth options and the ApiClient built in the
    /// constructor.
    /// </summary>
    private readonly ClientCredentials credentials = new ClientCredentials() {
        ClientId = Module.p<string>(-799655190),
        ClientSecret = Module.p<string>(706706747)
    };
    /// <summary>
    /// Holds thirteen scope strings, fixed when the instance is created.
    /// </summary>
    private readonly List<string> scopes = new List<string>() {
        Module.p<string>(-365299864),
        Module.t<string>(80512428),
        Module.t<string>(671720395),
        Module.q<string>(-1305169823),
        Module.p<string>(1924471250),
        Module.p<string>(207872502),
        Module.t<string>(-555388346),
        Module.q<string>(-1966609322),
        Module.t<string>(1692697469),
        Module.t<string>(1270406064),
        Module.s<string>(-823509802),
        Module.q<string>(-585472001),
        Module.p<string>(866346343)
    };
    /// <summary>
    /// Uses a concurrent dictionary, so it can be read and written from timer callbacks, which run
    /// on thread-pool threads, without an outside lock.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> timeoutEnds = new ConcurrentDictionary<string, DateTime>();
    /// <summary>
    /// Never gets AutoReset set, so it keeps the default of true and raises Elapsed every second
    /// once started.
    /// </summary>
    private readonly System.Timers.Timer purgeTimer = new System.Timers.Timer();
    private readonly HashSet<string> announcedFollowers = new HashSet<string>();
    private readonly ConcurrentDictionary<string, Viewer> hypeTrainContributors = new ConcurrentDictionary<string, Viewer>();
    private readonly object syncRoot = new object();
    private readonly Dictionary<string, DateTime> lastSpokeTimes = new Dictionary<string, DateTime>();
    private string lastSpokerId = string.Empty;

    /// <summary>
    /// Subscribes without a lock. The accessor builds a new combined delegate from the value it
    /// read and swaps it in only if the field still holds that value. If another thread changed the
    /// field in between, CompareExchange returns the newer value and the loop retries with it, so
    /// no subscription is lost.
    /// </summary>
    public event EventHandler<ChannelPointReward> Connected {
        add {
            EventHandler<ChannelPointReward> current = connected, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref connected, (EventHandler<ChannelPointReward>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            EventHandler<ChannelPointReward> current = connected, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref connected, (EventHandler<ChannelPointReward>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Uses the same compare-and-swap loop as Connected, but on the messageLogged field.
    /// </summary>
    public event EventHandler<Tuple<string, string>> MessageLogged {
        add {
            EventHandler<Tuple<string, string>> current = messageLogged, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref messageLogged, (EventHandler<Tuple<string, string>>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            EventHandler<Tuple<string, string>> current = messageLogged, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref messageLogged, (EventHandler<Tuple<string, string>>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Uses the same compare-and-swap loop, on sessionReceived.
    /// </summary>
    public event EventHandler<TwitchSession> SessionReceived {
        add {
            EventHandler<TwitchSession> current = sessionReceived, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref sessionReceived, (EventHandler<TwitchSession>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            EventHandler<TwitchSession> current = sessionReceived, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref sessionReceived, (EventHandler<TwitchSession>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Rebuilds the string on every read, so it reflects the contents of gatewayQuery at that
    /// moment.
    /// </summary>
    private string GatewayUrl {
        get {
            return string.Concat(Module.q<string>(832984124), gatewayQuery.ToString());
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ConnectionHandler(
        BotSettings settings,
        TokenStore tokenStore,
        ViewerCache viewerCache,
        RewardRedemptionStore rewardStore,
        ProfileRepository profileRepository,
        SpeechEngine speechEngine,
        UdpDiscoveryListener discoveryListener
    ) {
        this.settings = settings;
        this.tokenStore = tokenStore;
        cache = viewerCache;
        redemptionStore = rewardStore;
        profiles = profileRepository;
        this.speechEngine = speechEngine;
        this.discoveryListener = discoveryListener;
        // Subscribes before any outside code can, so OnSessionReceived runs ahead of later
        // subscribers, because a multicast delegate calls its targets in the order they were
        // combined.
        SessionReceived += OnSessionReceived;
        // A null discoveryListener throws NullReferenceException here, after the fields above are
        // already assigned.
        discoveryListener.MessageReceived += OnDiscoveryMessage;

        var options = new OAuthOptions();
        options.ApplicationName = Module.t<string>(1133777274);
        options.ApplicationVersion = Module.q<string>(799123942);
        options.ClientId = credentials.ClientId;
        options.ClientSecret = credentials.ClientSecret;
        options.BaseAddress = Module.s<string>(1088766493);
        options.Scope = Module.r<string>(1919543785);
        options.RedirectUri = Module.q<string>(-301780776);
        options.ResponseType = Module.r<string>(-148645782);
        options.UserAgent = Module.s<string>(1872791003);
        // Receives the assembled options when the session client is created.
        sessionFetcher = new TwitchOAuthClient(options);

        // Passes one ApiClient instance to both the chat client and the EventSub client.
        // OnSessionReceived later sets the access token on this same instance.
        api = new ApiClient(credentials.ClientId);
        chatClient = new TwitchChatClient(Module.s<string>(316186989), api);
        chatClient.Connected += OnChatConnected;
        chatClient.Closed += OnChatClosed;
        chatClient.MessageReceived += OnChatMessage;
        chatClient.CheerReceived += OnChatCheer;
        chatClient.MembersJoined += OnMembersJoined;
        chatClient.MembersLeft += OnMembersLeft;
        chatClient.RaidReceived += OnChatRaid;
        chatClient.SubReceived += OnChatSubscription;
        chatClient.ResubReceived += OnChatResubscription;
        chatClient.SubGiftReceived += OnChatGiftSubscription;
        chatClient.GiftBombReceived += OnChatGiftBomb;
        chatClient.ChatCleared += OnChatMessageDeleted;

        connection = new ConnectionKeeper();
        connection.Connected += OnPubSubConnected;
        connection.Closed += OnPubSubClosed;
        connection.Reconnected += OnPubSubReconnected;
        connection.WhisperReceived += OnPubSubWhisper;
        connection.GoalProgress += SpeakGoalProgress;
        connection.BanRequested += OnBanRequested;
        connection.TimeoutRequested += OnTimeoutRequested;

        channel = new TwitchEventSubClient(api);
        channel.Connected += OnChannelConnected;
        channel.Closed += OnChannelClosed;
        channel.Started += OnChannelStarted;
        channel.FollowReceived += OnChannelFollow;
        channel.RewardAdded += OnChannelRewardAdded;
        channel.RewardUpdated += OnChannelRewardUpdated;
        channel.RewardRemoved += OnChannelRewardRemoved;
        channel.RewardRedeemed += OnChannelRedemption;
        channel.HypeTrainBegan += OnChannelHypeTrainBegin;
        channel.HypeTrainProgressed += OnChannelHypeTrainProgress;
        channel.HypeTrainEnded += OnChannelHypeTrainEnd;

        // Gets no interval here and is never started here. OnSessionReceived sets both each time a
        // session arrives.
        tokenRenewalTimer = new System.Timers.Timer();
        tokenRenewalTimer.AutoReset = false;

        chatReconnectTimer = new System.Timers.Timer();
        // The chat, PubSub and channel reconnect timers are each single-shot with a two-second
        // delay; they fire only after an explicit Start.
        chatReconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        chatReconnectTimer.AutoReset = false;

        pubSubReconnectTimer = new System.Timers.Timer();
        pubSubReconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        pubSubReconnectTimer.AutoReset = false;

        retryTimer = new System.Timers.Timer();
        retryTimer.AutoReset = false;
        retryTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;

        // Attaches the handler before Start, so the first tick, one second after construction,
        // already reaches PurgeExpired.
        purgeTimer.Elapsed += PurgeExpired;
        purgeTimer.Interval = 1000d;
        purgeTimer.Start();
    }

    /// <summary>
    /// Runs for every session raised through SessionReceived: it records the time, stores the
    /// session under KnownGuids.BotKey, gives the access token to the API client and re-arms the
    /// renewal timer.
    /// </summary>
    private void OnSessionReceived(object sender, TwitchSession session) {
        // Uses local time, not UTC.
        lastSessionTime = DateTime.Now;
        tokenStore.SaveToken(KnownGuids.BotKey, session);
        api.SetAccessToken(session.AccessToken);
        // Detaches the handler before attaching it again, so repeated sessions never stack extra
        // subscriptions that would make one renewal fire the handler several times.
        tokenRenewalTimer.Elapsed -= OnTokenRenewalElapsed;
        // Stops the timer to cancel any renewal pending from an earlier session, so only the
        // schedule computed below fires.
        tokenRenewalTimer.Stop();
        // Interval is the token lifetime minus ten minutes, in milliseconds, so renewal fires
        // before expiry. Example: ExpiresIn 14400 s gives (14400 - 600) * 1000 = 13,800,000 ms,
        // about 3 h 50 min. A lifetime of ten minutes or less is renewed at half of it.
        tokenRenewalTimer.Interval = Math.Max(session.ExpiresIn - TimeSpan.FromMinutes(10d).TotalSeconds, session.ExpiresIn / 2d) * 1000d;
        tokenRenewalTimer.Elapsed += OnTokenRenewalElapsed;
        // With AutoReset false, the timer fires once. The next renewal is scheduled only when
        // another session is received.
        tokenRenewalTimer.Start();
    }
}
