/*
 * Holds the state of a Twitch connection handler: service objects, timers, connection flags,
 * session and account data, and the delegate fields behind its events. The three status properties
 * report connected only when the client object exists and IsConnected reports true for it, so a
 * missing client reads as disconnected. Each public event here is backed by its own private
 * delegate field that the rest of the class can invoke to raise it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public partial class ConnectionHandler
{
    /// <summary>
    /// Readonly fields can be assigned only in a constructor or initializer, so these collaborators
    /// stay the same objects for the handler's lifetime.
    /// </summary>
    private readonly BotSettings settings;
    private readonly TokenStore tokenStore;
    private readonly ViewerCache cache;
    private readonly RewardRedemptionStore redemptionStore;
    private readonly ProfileRepository profiles;
    private readonly SpeechEngine speechEngine;
    private readonly TwitchChatClient chatClient;
    private readonly ApiClient api;
    private readonly IPubSubConnection connection;
    private readonly TwitchEventSubClient channel;
    /// <summary>
    /// Unlike the other timers, keepAliveTimer2 is not readonly, so it can be swapped for a new
    /// Timer after construction.
    /// </summary>
    private System.Timers.Timer keepAliveTimer2;
    private readonly System.Timers.Timer tokenRenewalTimer;
    private readonly UdpDiscoveryListener discoveryListener;
    /// <summary>
    /// activeSession and account are writable, so they can change after construction, such as when
    /// a session or sign-in changes.
    /// </summary>
    private TwitchSession activeSession;
    private readonly TwitchOAuthClient sessionFetcher;
    private TwitchAccount account;

    /// <summary>
    /// Each field is null until a handler is added; raising an event means invoking the field,
    /// which must be guarded against null.
    /// </summary>
    private EventHandler connectedHandler;
    private EventHandler disconnectedHandler;
    private EventHandler reconnectingHandler;
    private EventHandler<NoticeArgs> failedHandler;
    private EventHandler<Viewer> viewerChanged;
    private EventHandler<Viewer> dataReceivedHandler;
    private EventHandler<ChannelPointReward> messageReceivedHandler;
    private EventHandler<ChannelPointReward> messageSentHandler;
    private EventHandler<ChannelPointReward> acknowledgedHandler;
    private EventHandler<Tuple<string, string>> messageLogged;

    /// <summary>
    /// This stored flag is separate from the IsChatConnected property, which queries chatClient
    /// directly, so the two can disagree.
    /// </summary>
    private bool isChatConnected;

    private EventHandler<TwitchSession> connectionInfoHandler;
    private EventHandler<string> messagePosted;

    /// <summary>
    /// Static, so every instance shares this one timestamp.
    /// </summary>
    private static DateTime lastSessionTime;
    /// <summary>
    /// Storing the Task lets later code await the same startup result rather than starting the work
    /// again.
    /// </summary>
    private System.Threading.Tasks.Task<bool> startupTask;
    private const string ApplicationId = "YOUR_CLIENT_ID";
    private const string SharedSecret = "YOUR_CLIENT_SECRET";
    private const string BaseAddress = "http://localhost:8942/";
    private readonly System.Timers.Timer chatReconnectTimer;
    private readonly System.Timers.Timer pubSubReconnectTimer;
    private readonly System.Timers.Timer retryTimer;

    private bool isSignedIn;

    private EventHandler<TwitchAccount> signedIn;
    private EventHandler chatConnected;
    private EventHandler chatConnecting;
    private EventHandler<ReconnectArgs> chatDisconnected;

    private bool isSending;

    private EventHandler pubSubReconnected;
    private EventHandler pubSubConnecting;
    private EventHandler<ReconnectArgs> pubSubDisconnected;

    private bool isLoading;

    private EventHandler channelConnected;
    private EventHandler channelConnecting;
    private EventHandler<ReconnectArgs> channelDisconnected;

    private bool isChannelClosing;

    /// <summary>
    /// attemptCount and delaySeconds are plain mutable fields, so their values carry over between
    /// calls on the same instance.
    /// </summary>
    private readonly System.Timers.Timer watchdogTimer;
    private Task runTask;
    private CancellationTokenSource runCancellation;
    private int attemptCount;
    private double delaySeconds;

    public bool IsChatConnected
    {
        // False rather than throwing when chatClient is null; otherwise IsConnected decides.
        get => chatClient != null && IsConnected(chatClient);
    }

    public bool IsPubSubConnected
    {
        // False when connection is null; otherwise the value comes from IsConnected.
        get => connection != null && IsConnected(connection);
    }

    public bool IsChannelConnected
    {
        // True only when channel is set and IsConnected reports true for it.
        get => channel != null && IsConnected(channel);
    }

    public TwitchAccount Account
    {
        get => account;
        // Only this class may replace the account; callers can read it but not set it.
        private set => account = value;
    }

    /// <summary>
    /// The add accessor combines the new handler onto the backing field, so the same handler added
    /// twice runs twice; remove takes out the last matching entry, leaves the field unchanged if
    /// the handler is absent, and sets it to null when the last handler goes.
    /// </summary>
    public event EventHandler Connected2
    {
        add => connectedHandler += value;
        remove => connectedHandler -= value;
    }

    public event EventHandler Disconnected
    {
        add => disconnectedHandler += value;
        remove => disconnectedHandler -= value;
    }

    public event EventHandler Reconnecting2
    {
        add => reconnectingHandler += value;
        remove => reconnectingHandler -= value;
    }

    public event EventHandler<NoticeArgs> Failed
    {
        add => failedHandler += value;
        remove => failedHandler -= value;
    }

    /// <summary>
    /// ViewerChanged and DataReceived both pass a Viewer, but they use separate fields, so
    /// subscribing to one does not subscribe to the other.
    /// </summary>
    public event EventHandler<Viewer> ViewerChanged
    {
        add => viewerChanged += value;
        remove => viewerChanged -= value;
    }

    public event EventHandler<Viewer> DataReceived
    {
        add => dataReceivedHandler += value;
        remove => dataReceivedHandler -= value;
    }

    /// <summary>
    /// Only MessageReceived and MessageSent are exposed for ChannelPointReward; acknowledgedHandler
    /// has no public event declared here.
    /// </summary>
    public event EventHandler<ChannelPointReward> MessageReceived
    {
        add => messageReceivedHandler += value;
        remove => messageReceivedHandler -= value;
    }

    public event EventHandler<ChannelPointReward> MessageSent
    {
        add => messageSentHandler += value;
        remove => messageSentHandler -= value;
    }
}
