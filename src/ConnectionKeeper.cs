using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;
using WebSocket = WebSocketSharp.WebSocket;

public partial class ConnectionKeeper
{
    /// <summary>URI for Twitch's production PubSub servers.</summary>
    private const string DefaultEndpoint = "wss://pubsub-edge.twitch.tv:443";
    private bool isRunning;
    private int retryCount;
    private EventHandler<object> MessageReceived;
    private EventHandler<object> DataReceived;
    private CancellationTokenSource cancellation;
    private Channel<IEventEnvelope> messageChannel;
    private EventHandler Opened;
    private EventHandler<WebSocketCloseStatus> Closed;
    private EventHandler Disconnected;
    private EventHandler<Exception> ErrorOccurred;
    private EventHandler<UserProfile> messageReceivedHandler;
    private EventHandler<ChannelUpdateEventArgs> responseReceivedHandler;
    private EventHandler<MessageDeletedArgs> pongReceivedHandler;
    private EventHandler<ViewerCountEventArgs> listenResponseHandler;
    private EventHandler<ChangedEventArgs> changedHandler;
    private EventHandler<CheerEventArgs> channelPointsHandler;
    private EventHandler<ClosedEventArgs> closedHandler;
    private EventHandler<ModeratorEventArgs> openedHandler;
    private EventHandler<RewardInfoEventArgs> loadedHandler;
    private EventHandler<HeartbeatSentArgs> heartbeatSentHandler;
    private EventHandler<RewardRedemptionEventArgs> resizedHandler;
    private EventHandler<ProgressEventArgs> resetHandler;
    private EventHandler<OpenedArgs> openedHandler2;
    private EventHandler<CommunityGoalRefresh> closedHandler2;
    private EventHandler<RewardEventRecord> followHandler;
    private EventHandler<BitsEventArgs> bitsHandler;
    private EventHandler<FailedArgs> failedHandler;
    private EventHandler<UserInfoBase> predictionHandler;
    private EventHandler<PollEventVariantB> pollHandler;
    private EventHandler<ConnectedArgs> connectedHandler;
    private EventHandler<ClipArgs> clipHandler;
    private EventHandler<PollEndedEvent> changedHandler2;
    private EventHandler<ChatSentArgs> chatSentHandler;
    private EventHandler<ReconnectRequestedArgs> dataSentHandler;
    private EventHandler<AuthFailedArgs> authFailedHandler;
    private EventHandler<DonationEventArgs> sessionRevokedHandler;
    private EventHandler<DonationEventArgs> sessionExpiredHandler;
    private EventHandler<DonationEventArgs> stateLoadedHandler;
    private EventHandler<ChannelArgs> errorRaisedHandler;
    private EventHandler<ChannelArgs> errorClearedHandler;
    private EventHandler<DonationSummary> resetHandler2;
    private EventHandler<DonationGoal> gameChangedHandler;
    private EventHandler<RewardRedeemedArgs> rewardRedeemedHandler;
    private EventHandler<ModerationEventVariantA> bannedHandler;
    private EventHandler<ModerationEventVariantB> messageHandler;
    private EventHandler<ModerationEventVariantC> errorHandler;
    private EventHandler<ModerationEventVariantD> closedHandler3;
    private EventHandler<JoinArgs> joinHandler;
    private TaskCompletionSource<bool> connectionCompletion;
    private DateTime openedAt;
    private DateTime lastActivityAt;
    private int missedPongs;
    private Member connectionState;
    private int topicCount;
    private int maxRetries;
    private int retryDelaySeconds;
    private int requestCounter;
    /// <summary>
    /// Holds the value exposed as AccessToken.
    /// </summary>
    private string statusText = string.Empty;

    /// <summary>Exposed logger</summary>
    protected static ILogger Logger => CreateLogContext("LOG_SOURCE_PROPERTY", "LOG_SOURCE", false);

    /// <summary>
    /// Always returns the production constant. There is no setter, so pointing at another server
    /// means changing DefaultEndpoint.
    /// </summary>
    public string Endpoint => DefaultEndpoint;

    /// <summary>
    /// The null check runs first so IsSocketAlive is never handed a null socket. With no socket,
    /// the keeper reports not connected.
    /// </summary>
    public bool IsConnected => webSocket != null && IsSocketAlive(webSocket);

    public bool IsRunning
    {
        get
        {
            return isRunning;
        }
        // The setter is protected, so only this class and its subclasses can change the running
        // flag.
        protected set
        {
            isRunning = value;
        }
    }

    public int ReconnectionCounter
    {
        get
        {
            return retryCount;
        }
        // The value is stored as given, with no range check, so callers can reset or seed the
        // retry count directly.
        set
        {
            retryCount = value;
        }
    }

    /// <summary>
    /// Reads and writes go straight to the statusText field. The token has no separate field and is
    /// stored without validation.
    /// </summary>
    public string AccessToken
    {
        get
        {
            return statusText;
        }
        set
        {
            statusText = value;
        }
    }

    /// <summary>
    /// Subscribers are stored in the MessageReceived field, not a field named after this event, so
    /// raising MessageReceived reaches Connecting handlers.
    /// </summary>
    public event EventHandler<object> Connecting
    {
        add
        {
            // Take a snapshot of the current list. Delegates are immutable, so combining builds a
            // new list and leaves the snapshot unchanged for any thread invoking it.
            EventHandler<object> current = MessageReceived;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<object>)CombineDelegates(previous, value);
                // CompareExchange publishes the new list only if the field still holds the
                // snapshot, and returns whatever it found. If another thread added or removed a
                // handler in between, that value differs from previous and the loop retries with
                // it, so concurrent subscriptions are never lost.
                current = Interlocked.CompareExchange(ref MessageReceived, combined, previous);
            } while (current != previous);
        }
        remove
        {
            // Removal mirrors add: rebuild from the snapshot and retry until no other thread has
            // changed the field in between.
            EventHandler<object> current = MessageReceived;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<object>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref MessageReceived, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the DataReceived field and uses the same lock-free add and remove loop as
    /// Connecting.
    /// </summary>
    public event EventHandler<object> Connected2
    {
        add
        {
            EventHandler<object> current = DataReceived;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<object>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref DataReceived, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<object> current = DataReceived;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<object>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref DataReceived, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the Opened field, so raising Opened reaches Disconnected2 handlers.
    /// </summary>
    public event EventHandler Disconnected2
    {
        add
        {
            EventHandler current = Opened;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref Opened, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler current = Opened;
            EventHandler previous;
            do
            {
                previous = current;
                var reduced = (EventHandler)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref Opened, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the Closed field. Handlers receive a WebSocketCloseStatus, and the loop matches
    /// Connecting.
    /// </summary>
    public event EventHandler<WebSocketCloseStatus> CloseReceived
    {
        add
        {
            EventHandler<WebSocketCloseStatus> current = Closed;
            EventHandler<WebSocketCloseStatus> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<WebSocketCloseStatus>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref Closed, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<WebSocketCloseStatus> current = Closed;
            EventHandler<WebSocketCloseStatus> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<WebSocketCloseStatus>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref Closed, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the Disconnected field, so raising Disconnected reaches Reconnecting handlers.
    /// </summary>
    public event EventHandler Reconnecting
    {
        add
        {
            EventHandler current = Disconnected;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref Disconnected, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler current = Disconnected;
            EventHandler previous;
            do
            {
                previous = current;
                var reduced = (EventHandler)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref Disconnected, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the ErrorOccurred field, with the same compare-and-swap loop.
    /// </summary>
    public event EventHandler<Exception> ErrorOccurred2
    {
        add
        {
            EventHandler<Exception> current = ErrorOccurred;
            EventHandler<Exception> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<Exception>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref ErrorOccurred, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<Exception> current = ErrorOccurred;
            EventHandler<Exception> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<Exception>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref ErrorOccurred, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by messageReceivedHandler. Handlers receive a UserProfile.
    /// </summary>
    public event EventHandler<UserProfile> MessageReceived2
    {
        add
        {
            EventHandler<UserProfile> current = messageReceivedHandler;
            EventHandler<UserProfile> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<UserProfile>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref messageReceivedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<UserProfile> current = messageReceivedHandler;
            EventHandler<UserProfile> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<UserProfile>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref messageReceivedHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by responseReceivedHandler. Handlers receive ChannelUpdateEventArgs.
    /// </summary>
    public event EventHandler<ChannelUpdateEventArgs> ResponseReceived
    {
        add
        {
            EventHandler<ChannelUpdateEventArgs> current = responseReceivedHandler;
            EventHandler<ChannelUpdateEventArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<ChannelUpdateEventArgs>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref responseReceivedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<ChannelUpdateEventArgs> current = responseReceivedHandler;
            EventHandler<ChannelUpdateEventArgs> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<ChannelUpdateEventArgs>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref responseReceivedHandler, reduced, previous);
            } while (current != previous);
        }
    }
}
