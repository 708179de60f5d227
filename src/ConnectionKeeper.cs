/*
 * Holds the connection state and subscriber lists for a PubSub WebSocket client, and exposes them
 * through properties and events. The endpoint is fixed to one constant, and the running flag,
 * retry counter and access token are plain fields behind their properties. Each event has its own
 * private delegate field, and its add and remove accessors swap that field in a compare-and-swap
 * loop, so subscribing and unsubscribing from several threads at once needs no lock. The alias
 * makes WebSocket mean the WebSocketSharp type, while WebSocketCloseStatus still comes from
 * System.Net.WebSockets.
 */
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
    /// <summary>
    /// Backs IsRunning. Outside code can read it, but only this class and its subclasses can set
    /// it.
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// Backs ReconnectionCounter, which reads and writes it with no bounds.
    /// </summary>
    private int retryCount;
    /// <summary>
    /// Null until the first MessageReceived subscriber is added. The accessors replace the whole
    /// delegate with CompareExchange and never change it in place, so a copy read earlier stays a
    /// consistent snapshot.
    /// </summary>
    private EventHandler<object> messageReceivedHandler;
    private EventHandler<object> messageSentHandler;
    private CancellationTokenSource cancellation;
    private Channel<MessageEnvelope> messageChannel;
    private EventHandler serviceReconnectedHandler;
    private EventHandler<WebSocketCloseStatus> serviceClosedHandler;
    private EventHandler serviceConnectedHandler;
    private EventHandler<Exception> serviceErrorHandler;
    private EventHandler<UserProfile> userProfileHandler;
    private EventHandler<ChannelUpdateEventArgs> channelUpdatedHandler;
    private EventHandler<MessageDeletedArgs> messageDeletedHandler;
    private EventHandler<ViewerCountEventArgs> viewerCountHandler;
    private EventHandler<ChangedEventArgs> changedHandler;
    private EventHandler<CheerEventArgs> cheerHandler;
    private EventHandler<ClosedEventArgs> closedHandler;
    private EventHandler<ModeratorEventArgs> moderatorEventHandler;
    private EventHandler<RewardInfoEventArgs> rewardInfoHandler;
    private EventHandler<HeartbeatSentArgs> heartbeatSentHandler;
    private EventHandler<RewardRedemptionEventArgs> rewardRedemptionHandler;
    private EventHandler<ProgressEventArgs> progressHandler;
    private EventHandler<OpenedArgs> openedHandler;
    private EventHandler<CommunityGoalRefresh> communityGoalRefreshHandler;
    private EventHandler<RewardEventRecord> rewardEventHandler;
    private EventHandler<BitsEventArgs> bitsHandler;
    private EventHandler<FailedArgs> failedHandler;
    private EventHandler<UserInfoBase> userInfoHandler;
    private EventHandler<PollEventVariantB> pollHandler;
    private EventHandler<ConnectedArgs> connectedHandler;
    private EventHandler<ClipArgs> clipHandler;
    private EventHandler<PollEndedEvent> pollEndedHandler;
    private EventHandler<ChatSentArgs> chatSentHandler;
    private EventHandler<ReconnectRequestedArgs> reconnectRequestedHandler;
    private EventHandler<AuthFailedArgs> authFailedHandler;
    private EventHandler<DonationEventArgs> stateChangedHandler;
    private EventHandler<DonationEventArgs> stateSavedHandler;
    private EventHandler<DonationEventArgs> stateLoadedHandler;
    private EventHandler<ChannelArgs> errorRaisedHandler;
    private EventHandler<ChannelArgs> errorClearedHandler;
    private EventHandler<DonationSummary> resetHandler;
    private EventHandler<DonationGoal> pausedHandler;
    private EventHandler<RewardRedeemedArgs> rewardRedeemedHandler;
    private EventHandler<ModerationEventVariantA> moderationVariantAHandler;
    private EventHandler<ModerationEventVariantB> moderationVariantBHandler;
    private EventHandler<ModerationEventVariantC> moderationVariantCHandler;
    private EventHandler<ModerationEventVariantD> moderationVariantDHandler;
    private EventHandler<JoinArgs> joinHandler;
    /// <summary>
    /// Holds a bool-typed TaskCompletionSource, which lets a task be completed by hand.
    /// </summary>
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
    /// Starts as an empty string, so AccessToken returns a non-null value until a caller assigns
    /// null.
    /// </summary>
    private string accessToken = string.Empty;

    /// <summary>Exposed logger</summary>
    protected static ILogger Logger => CreateLogContext("LOG_SOURCE_PROPERTY", "LOG_SOURCE", false);

    /// <summary>
    /// Has no setter, so every instance reports the same DefaultEndpoint value.
    /// </summary>
    public string Endpoint => DefaultEndpoint;

    /// <summary>
    /// The null check runs first and &amp;&amp; short-circuits, so IsSocketAlive is never called
    /// with a null socket. Before a socket exists this returns false.
    /// </summary>
    public bool IsConnected => webSocket != null && IsSocketAlive(webSocket);

    public bool IsRunning
    {
        get
        {
            return isRunning;
        }
        // Because this setter is protected, outside callers cannot mark the keeper as running or
        // stopped.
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
        // Public and unchecked: a caller can reset the counter to zero or store a negative value.
        set
        {
            retryCount = value;
        }
    }

    /// <summary>
    /// Reads and writes go straight to the accessToken field. The token is stored without
    /// validation.
    /// </summary>
    public string AccessToken
    {
        get
        {
            return accessToken;
        }
        // Null is also stored as given, replacing the empty-string default.
        set
        {
            accessToken = value;
        }
    }

    /// <summary>
    /// Subscribers are stored in the messageReceivedHandler field, which RaiseMessageReceived raises
    /// for each message read.
    /// </summary>
    public event EventHandler<object> MessageReceived
    {
        add
        {
            // Takes a snapshot of the current delegate list. Each pass of the loop builds a new
            // list from that snapshot.
            EventHandler<object> current = messageReceivedHandler;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<object>)CombineDelegates(previous, value);
                // CompareExchange writes the combined delegate only if the field still holds
                // previous, and it always returns what the field held. Example: thread A reads H1,
                // then thread B installs H1+H2 first. A's exchange sees H1+H2, which is not H1, so
                // nothing is written and A loops, combining its handler onto H1+H2. Neither
                // subscription is lost.
                current = Interlocked.CompareExchange(ref messageReceivedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            // Removal uses the same retry rule. A removal that races with an add recomputes from
            // the fresh list, so it cannot write back a stale list that would drop the other
            // thread's change.
            EventHandler<object> current = messageReceivedHandler;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<object>)RemoveDelegate(previous, value);
                // The loop ends only when the exchange matched, meaning the reduced list was built
                // from the value it replaced.
                current = Interlocked.CompareExchange(ref messageReceivedHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the messageSentHandler field and uses the same lock-free add and remove loop as
    /// MessageReceived.
    /// </summary>
    public event EventHandler<object> MessageSent
    {
        add
        {
            // Same pattern as MessageReceived, applied to the separate messageSentHandler field.
            // Subscribing to one event never affects the other.
            EventHandler<object> current = messageSentHandler;
            EventHandler<object> previous;
            do
            {
                previous = current;
                // The cast turns CombineDelegates' result back into the field's exact delegate
                // type, which the generic CompareExchange needs.
                var combined = (EventHandler<object>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref messageSentHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<object> current = messageSentHandler;
            EventHandler<object> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<object>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref messageSentHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the serviceReconnectedHandler field, so RaiseServiceReconnected reaches these handlers.
    /// </summary>
    public event EventHandler ServiceReconnected
    {
        add
        {
            // Uses the non-generic EventHandler, so handlers get only sender and EventArgs, with
            // no payload.
            EventHandler current = serviceReconnectedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref serviceReconnectedHandler, combined, previous);
            } while (current != previous);
        }
        // If the field is already null when removing, the loop still runs and ends once the
        // exchange confirms that the field is unchanged.
        remove
        {
            EventHandler current = serviceReconnectedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                var reduced = (EventHandler)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref serviceReconnectedHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the serviceClosedHandler field. Handlers receive a WebSocketCloseStatus, and the
    /// loop matches MessageReceived.
    /// </summary>
    public event EventHandler<WebSocketCloseStatus> ServiceClosed
    {
        add
        {
            // The payload type is the System.Net.WebSockets close status enum, not a
            // WebSocketSharp type, despite the WebSocket alias above.
            EventHandler<WebSocketCloseStatus> current = serviceClosedHandler;
            EventHandler<WebSocketCloseStatus> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<WebSocketCloseStatus>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref serviceClosedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<WebSocketCloseStatus> current = serviceClosedHandler;
            EventHandler<WebSocketCloseStatus> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<WebSocketCloseStatus>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref serviceClosedHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the serviceConnectedHandler field, so RaiseServiceConnected reaches these handlers.
    /// </summary>
    public event EventHandler ServiceConnected
    {
        add
        {
            // Kept in its own field, apart from serviceReconnectedHandler. A subscriber to
            // ServiceConnected does not get ServiceReconnected unless it subscribes to that event
            // too.
            EventHandler current = serviceConnectedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref serviceConnectedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler current = serviceConnectedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                var reduced = (EventHandler)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref serviceConnectedHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by the serviceErrorHandler field, with the same compare-and-swap loop.
    /// </summary>
    public event EventHandler<Exception> ServiceError
    {
        add
        {
            // Exceptions are passed as the event payload. A handler added here receives the
            // Exception object rather than having it thrown to it.
            EventHandler<Exception> current = serviceErrorHandler;
            EventHandler<Exception> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<Exception>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref serviceErrorHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<Exception> current = serviceErrorHandler;
            EventHandler<Exception> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<Exception>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref serviceErrorHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by userProfileHandler. Handlers receive a UserProfile.
    /// </summary>
    public event EventHandler<UserProfile> UserProfileReceived
    {
        add
        {
            // The loop reads the userProfileHandler field again only when an exchange fails, so a
            // single uncontended subscription makes one exchange.
            EventHandler<UserProfile> current = userProfileHandler;
            EventHandler<UserProfile> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<UserProfile>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref userProfileHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<UserProfile> current = userProfileHandler;
            EventHandler<UserProfile> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<UserProfile>)RemoveDelegate(previous, value);
                current = Interlocked.CompareExchange(ref userProfileHandler, reduced, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// Backed by channelUpdatedHandler. Handlers receive ChannelUpdateEventArgs.
    /// </summary>
    public event EventHandler<ChannelUpdateEventArgs> ChannelUpdated
    {
        add
        {
            // Last of the events with public accessors. Like the others, it keeps its subscriber
            // list in the channelUpdatedHandler field.
            EventHandler<ChannelUpdateEventArgs> current = channelUpdatedHandler;
            EventHandler<ChannelUpdateEventArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<ChannelUpdateEventArgs>)CombineDelegates(previous, value);
                current = Interlocked.CompareExchange(ref channelUpdatedHandler, combined, previous);
            } while (current != previous);
        }
        remove
        {
            EventHandler<ChannelUpdateEventArgs> current = channelUpdatedHandler;
            EventHandler<ChannelUpdateEventArgs> previous;
            do
            {
                previous = current;
                var reduced = (EventHandler<ChannelUpdateEventArgs>)RemoveDelegate(previous, value);
                // The result is compared by reference, so a list rebuilt with the same handlers by
                // another thread still counts as a change and forces another pass.
                current = Interlocked.CompareExchange(ref channelUpdatedHandler, reduced, previous);
            } while (current != previous);
        }
    }
}
