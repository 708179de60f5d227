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
    private readonly HashSet<string> subscribedChannels = new HashSet<string>();
    private readonly ConnectionSettings credentials = new ConnectionSettings() {
        Endpoint = Module.p<string>(-799655190),
        Token = Module.p<string>(706706747)
    };
    private readonly List<string> eventNames = new List<string>() {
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
    /// Concurrent because purge-timer callbacks and connection events can touch it from different
    /// threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> cooldowns = new ConcurrentDictionary<string, DateTime>();
    private readonly System.Timers.Timer purgeTimer = new System.Timers.Timer();
    private readonly HashSet<string> ignoredEvents = new HashSet<string>();
    private readonly ConcurrentDictionary<string, Viewer> pendingRequests = new ConcurrentDictionary<string, Viewer>();
    /// <summary>
    /// Lock object for the plain collections below, which are not thread-safe on their own.
    /// </summary>
    private readonly object syncRoot = new object();
    private readonly Dictionary<string, DateTime> lastSpokeTimes = new Dictionary<string, DateTime>();
    private string lastSpokerId = string.Empty;

    public event EventHandler<ChannelPointReward> Connected {
        add {
            // Lock-free add: the combined delegate is written only if the field still holds the
            // value read; if another thread changed it in between, the loop retries with the newer
            // value, so concurrent subscribers are not lost.
            EventHandler<ChannelPointReward> current = bbb, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref bbb, (EventHandler<ChannelPointReward>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            // Same compare-and-swap retry as add, so a concurrent subscribe or unsubscribe is not
            // overwritten.
            EventHandler<ChannelPointReward> current = bbb, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref bbb, (EventHandler<ChannelPointReward>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    public event EventHandler<Tuple<string, string>> StatusChanged {
        add {
            EventHandler<Tuple<string, string>> current = messageHandler, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref messageHandler, (EventHandler<Tuple<string, string>>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            EventHandler<Tuple<string, string>> current = messageHandler, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref messageHandler, (EventHandler<Tuple<string, string>>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    public event EventHandler<TwitchSession> SessionReceived {
        add {
            EventHandler<TwitchSession> current = bbd, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref bbd, (EventHandler<TwitchSession>)Delegate.Combine(previous, value), previous);
            } while (current != previous);
        }
        remove {
            EventHandler<TwitchSession> current = bbd, previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref bbd, (EventHandler<TwitchSession>)Delegate.Remove(previous, value), previous);
            } while (current != previous);
        }
    }

    private string GatewayUrl {
        get {
            // Built fresh on each read, so later changes to gatewayQuery show up in the URL.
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
        dispatcher = tokenStore;
        cache = viewerCache;
        retryPolicy = rewardStore;
        clock = profileRepository;
        heartbeat = speechEngine;
        dispatcher2 = discoveryListener;
        // This instance subscribes to its own SessionReceived, so every raised session also saves
        // the token and reschedules renewal.
        SessionReceived += OnMessageReceived;
        dispatcher2.MessageReceived += OnDiscoveryMessage;

        var options = new OAuthOptions();
        options.ApplicationName = Module.t<string>(1133777274);
        options.ApplicationVersion = Module.q<string>(799123942);
        options.ClientId = credentials.Endpoint;
        options.ClientSecret = credentials.Token;
        options.BaseAddress = Module.s<string>(1088766493);
        options.Scope = Module.r<string>(1919543785);
        options.RedirectUri = Module.q<string>(-301780776);
        options.ResponseType = Module.r<string>(-148645782);
        options.UserAgent = Module.s<string>(1872791003);
        sessionInfo = new TwitchOAuthClient(options);

        requestSink = new ApiClient(credentials.Endpoint);
        outgoingQueue = new TwitchChatClient(Module.s<string>(316186989), requestSink);
        outgoingQueue.Connected += OnChatConnected;
        outgoingQueue.Closed += OnChatClosed;
        outgoingQueue.MessageReceived += OnAlertReceived;
        outgoingQueue.CheerReceived += OnGiftReceived;
        outgoingQueue.MembersJoined += OnMembersJoined;
        outgoingQueue.MembersLeft += OnMembersLeft;
        outgoingQueue.RaidReceived += OnChatMessageEvent;
        outgoingQueue.SubReceived += OnChatEventSource;
        outgoingQueue.ResubReceived += OnHostEvent;
        outgoingQueue.SubGiftReceived += OnChatEvent;
        outgoingQueue.GiftBombReceived += OnCheerEvent;
        outgoingQueue.ChatCleared += HandleMessage;

        connection = new ConnectionKeeper();
        connection.Connected += OnOpened;
        connection.Closed += RaiseReconnecting;
        connection.Reconnected += OnConnectionRestored;
        connection.WhisperReceived += HandleWhisperAsync;
        connection.GoalProgress += SpeakGoalProgress;
        connection.BanRequested += OnBanRequested;
        connection.TimeoutRequested += OnTimeoutRequested;

        channel = new TwitchEventSubClient(requestSink);
        channel.Connected += OnChannelConnected;
        channel.Closed += OnClosed;
        channel.Started += OnStartedAsync;
        channel.FollowReceived += OnMessageAsync;
        channel.RewardAdded += HandleSubscriptionAsync;
        channel.RewardUpdated += OnDeletedAsync;
        channel.RewardRemoved += OnChannelUpdated;
        channel.RewardRedeemed += HandleRaidAsync;
        channel.HypeTrainBegan += HandleBitsAsync;
        channel.HypeTrainProgressed += HandleGiftAsync;
        channel.HypeTrainEnded += HandleHostAsync;

        keepAliveTimer = new System.Timers.Timer();
        // Single-shot: it fires once per session and is rearmed only when the next session
        // arrives.
        keepAliveTimer.AutoReset = false;

        reconnectTimer = new System.Timers.Timer();
        // The reconnect, ping and retry timers are each single-shot with a two-second delay; they
        // fire only after an explicit Start.
        reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        reconnectTimer.AutoReset = false;

        pingTimer = new System.Timers.Timer();
        pingTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        pingTimer.AutoReset = false;

        retryTimer = new System.Timers.Timer();
        retryTimer.AutoReset = false;
        retryTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;

        // Runs every second from construction onward; Elapsed fires on a thread-pool thread, so
        // PurgeExpired can run alongside event handlers.
        purgeTimer.Elapsed += PurgeExpired;
        purgeTimer.Interval = 1000d;
        purgeTimer.Start();
    }

    private void OnMessageReceived(object sender, TwitchSession session) {
        lastMessageTime = DateTime.Now;
        // The token is stored and handed to the API client before the renewal timer is rearmed, so
        // later calls use the new session.
        dispatcher.SaveToken(KnownGuids.BotKey, session);
        requestSink.SetAccessToken(session.AccessToken);
        // The handler is detached and the timer stopped before the interval changes, so a new
        // session replaces the pending renewal instead of adding a second Elapsed subscription.
        keepAliveTimer.Elapsed -= OnKeepAliveElapsed;
        keepAliveTimer.Stop();
        // Interval is the token lifetime minus ten minutes, in milliseconds, so renewal fires
        // before expiry. Example: ExpiresIn 14400 s gives (14400 - 600) * 1000 = 13,800,000 ms,
        // about 3 h 50 min. A lifetime of ten minutes or less is renewed at half of it.
        keepAliveTimer.Interval = Math.Max(session.ExpiresIn - TimeSpan.FromMinutes(10d).TotalSeconds, session.ExpiresIn / 2d) * 1000d;
        keepAliveTimer.Elapsed += OnKeepAliveElapsed;
        keepAliveTimer.Start();
    }
}
