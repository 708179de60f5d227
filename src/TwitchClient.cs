using System;
using System.Threading;
using System.Threading.Tasks;

public partial class ConnectionHandler
{
    private readonly BotSettings settings;
    private readonly TokenStore dispatcher;
    private readonly ViewerCache cache;
    private readonly RewardRedemptionStore retryPolicy;
    private readonly ProfileRepository clock;
    private readonly SpeechEngine heartbeat;
    private readonly TwitchChatClient outgoingQueue;
    private readonly ApiClient requestSink;
    private readonly IWorker connection;
    private readonly TwitchEventSubClient channel;
    /// <summary>
    /// Not readonly, unlike the other timers, so this one can be reassigned after construction.
    /// </summary>
    private System.Timers.Timer keepAliveTimer2;
    private readonly System.Timers.Timer keepAliveTimer;
    private readonly UdpDiscoveryListener dispatcher2;
    private TwitchSession activeSession;
    private readonly TwitchOAuthClient sessionInfo;
    private TwitchAccount lastEnvelope;

    private EventHandler connectedHandler;
    private EventHandler disconnectedHandler;
    private EventHandler reconnectingHandler;
    private EventHandler<ChatMessageArgs> failedHandler;
    private EventHandler<Viewer> statusChangedHandler;
    private EventHandler<Viewer> dataReceivedHandler;
    private EventHandler<ChannelPointReward> messageReceivedHandler;
    private EventHandler<ChannelPointReward> messageSentHandler;
    private EventHandler<ChannelPointReward> acknowledgedHandler;
    private EventHandler<Tuple<string, string>> messageHandler;

    private bool isConnected;

    private EventHandler<TwitchSession> connectionInfoHandler;
    private EventHandler<string> messagePosted;

    /// <summary>
    /// Static, so every TwitchClient instance shares this one timestamp.
    /// </summary>
    private static DateTime lastMessageTime;
    private System.Threading.Tasks.Task<bool> startupTask;
    private const string ApplicationId = "YOUR_CLIENT_ID";
    private const string SharedSecret = "YOUR_CLIENT_SECRET";
    private const string BaseAddress = "http://localhost:8942/";
    private readonly System.Timers.Timer reconnectTimer;
    private readonly System.Timers.Timer pingTimer;
    private readonly System.Timers.Timer retryTimer;

    private bool isBusy;

    private EventHandler<TwitchAccount> itemAdded;
    private EventHandler started;
    private EventHandler stopped;
    private EventHandler<ElapsedArgs> valueChanged;

    private bool isSending;

    private EventHandler flushed;
    private EventHandler refreshed;
    private EventHandler<ElapsedArgs> loaded;

    private bool isLoading;

    private EventHandler closing;
    private EventHandler saved;
    private EventHandler<ElapsedArgs> closedHandler;

    private bool isClosing;

    private readonly System.Timers.Timer watchdogTimer;
    private Task runTask;
    private CancellationTokenSource runCancellation;
    private int attemptCount;
    private double delaySeconds;

    public bool IsRequestActive
    {
        // False rather than throwing when outgoingQueue is null; otherwise IsConnected decides.
        get => outgoingQueue != null && IsConnected(outgoingQueue);
    }

    public bool IsReconnecting
    {
        // False when connection is null; otherwise the value comes from IsEventSourceOpen.
        get => connection != null && IsEventSourceOpen(connection);
    }

    public bool IsHeartbeatAlive
    {
        // True only when channel is set and IsChatSourceClosed reports true for it.
        get => channel != null && IsChatSourceClosed(channel);
    }

    public TwitchAccount LastEnvelope
    {
        get => lastEnvelope;
        // Only this class may replace the last envelope; callers can read it but not set it.
        private set => lastEnvelope = value;
    }

    /// <summary>
    /// These accessors combine into the private delegate fields, so any raising code must read the
    /// field. Removing a handler that was never added leaves the field unchanged. With no
    /// subscribers the field is null.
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

    public event EventHandler<ChatMessageArgs> Failed
    {
        add => failedHandler += value;
        remove => failedHandler -= value;
    }

    public event EventHandler<Viewer> StatusChanged3
    {
        add => statusChangedHandler += value;
        remove => statusChangedHandler -= value;
    }

    public event EventHandler<Viewer> DataReceived
    {
        add => dataReceivedHandler += value;
        remove => dataReceivedHandler -= value;
    }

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
