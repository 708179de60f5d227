/*
 * Handles reconnects for the PubSub connection and cancels the chat, PubSub and channel retry
 * timers. ChannelDisconnected subscribers are added and removed with a lock-free compare-and-swap
 * loop. When the socket closes, listeners learn whether a retry will follow; unless a stop was
 * requested, the PubSub reconnect timer restarts. A successful reconnect resets that timer to two
 * seconds, and on open the account's topics are registered before SendListen.
 */
using System;
using System.Net.WebSockets;
using System.Threading;

public partial class ConnectionHandler {
    public event EventHandler<ReconnectArgs> ChannelDisconnected {
        add {
            // If another thread replaces the delegate between this read and CompareExchange, the
            // returned value differs from previous and the loop retries against it, so no
            // concurrent subscription is lost.
            EventHandler<ReconnectArgs> current = channelDisconnected;
            EventHandler<ReconnectArgs> previous;
            do {
                previous = current;
                EventHandler<ReconnectArgs> combined = (EventHandler<ReconnectArgs>)CombineHandlers(previous, value);
                current = Interlocked.CompareExchange(ref channelDisconnected, combined, previous);
            } while (current != previous);
        }
        remove {
            EventHandler<ReconnectArgs> current = channelDisconnected;
            EventHandler<ReconnectArgs> previous;
            do {
                previous = current;
                EventHandler<ReconnectArgs> remaining = (EventHandler<ReconnectArgs>)RemoveHandler(previous, value);
                current = Interlocked.CompareExchange(ref channelDisconnected, remaining, previous);
            } while (current != previous);
        }
    }

    /// <summary>
    /// This does nothing when the chat timer is not running; otherwise the elapsed handler is
    /// detached before stopping, so no further retry fires.
    /// </summary>
    public void CancelReconnect() {
        if (IsTimerEnabled(chatReconnectTimer)) {
            RemoveElapsedHandler(chatReconnectTimer, OnReconnectTimerElapsed);
            StopTimer(chatReconnectTimer);
        }
    }

    public void CancelPubSubReconnect() {
        if (IsTimerEnabled(pubSubReconnectTimer)) {
            RemoveElapsedHandler(pubSubReconnectTimer, OnPubSubReconnectTimerElapsed);
            StopTimer(pubSubReconnectTimer);
        }
    }

    private void OnPubSubReconnected(object sender, EventArgs e) {
        LogInformation("Twitch: Chat connection restored");
        // This sets the retry interval back to 2000 ms after a successful reconnect.
        SetInterval(pubSubReconnectTimer, TimeSpan.FromSeconds(2).TotalMilliseconds);
        pubSubReconnected?.Invoke(this, EventArgs.Empty);
    }

    private void OnPubSubClosed(object sender, WebSocketCloseStatus e) {
        // Listeners hear of every drop, even when no retry follows. RetrySeconds is the PubSub
        // reconnect timer interval in whole seconds, truncated: 2000 ms gives 2.
        pubSubDisconnected?.Invoke(this, new ReconnectArgs() {
            WillRetry = !pubSubStopRequested,
            RetrySeconds = (int)TimeSpan.FromMilliseconds(GetTimerInterval(pubSubReconnectTimer)).TotalSeconds
        });
        LogInformation("Twitch: Chat disconnected, reconnecting...");

        // Once either stop flag is set, listeners have already been told of the drop but no retry
        // is scheduled.
        if (stopRequested || pubSubStopRequested) {
            return;
        }

        // A running retry is stopped and its handler detached first, so the restart below begins a
        // fresh interval with a single handler.
        if (IsTimerEnabled(pubSubReconnectTimer)) {
            RemoveElapsedHandler(pubSubReconnectTimer, OnPubSubReconnectTimerElapsed);
            StopTimer(pubSubReconnectTimer);
        }

        AddElapsedHandler(pubSubReconnectTimer, OnPubSubReconnectTimerElapsed);
        StartTimer(pubSubReconnectTimer);
    }

    private void OnPubSubConnected(object sender, EventArgs e) {
        LogDebug("Twitch: Chat opened");
        ListenToWhispers(connection, GetViewerId(Account));
        ListenToModeratorActions(connection, GetViewerId(Account));
        connection.ListenToCreatorGoals(GetViewerId(Account));
        SendListen(connection, GetAccessToken(activeSession));
    }

    public void CancelChannelReconnect() {
        if (IsTimerEnabled(retryTimer)) {
            RemoveElapsedHandler(retryTimer, OnRetryTimerElapsed);
            StopTimer(retryTimer);
        }
    }
}
