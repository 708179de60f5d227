/*
 * Opens the socket connection and provides helpers that pass its life-cycle events and messages on
 * to registered handlers. ConnectAsync holds a semaphore so that only one connect runs at a time.
 * On each fresh connection it replaces the cancellation source, the message channel and the
 * socket, wires the socket's callbacks, marks the keeper running and starts RunAsync as a
 * long-running task. Connect failures are recorded in the last status code and server error
 * fields.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Common;
using Serilog;
using WebSocketSharp;
using CloseEventArgs = WebSocketSharp.CloseEventArgs;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

/// <summary>
/// PubSub Client to allow you to subscribe to various events.
/// </summary>
public partial class ConnectionKeeper
{
    /// <summary>
    /// Pairs a message with the clock time at which the envelope was built.
    /// </summary>
    internal struct MessageEnvelope
    {
        public DateTime Timestamp;
        public JObject Msg;

        public MessageEnvelope(JObject msg)
        {
            this.Timestamp = Clock.UtcNow();
            this.Msg = msg;
        }
    }

    /// <summary>
    /// Topics waiting to be sent; emptied at the start of every fresh connect.
    /// </summary>
    private readonly List<string> pendingTopics = new List<string>();
    /// <summary>
    /// Has an initial count of 1, so it acts as a lock around ConnectAsync.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new(1);

    private HashSet<Member> subscribers = new HashSet<Member>();

    /// <summary>
    /// Creates a new instance of <see cref="ConnectionKeeper"/>.
    /// </summary>
    public ConnectionKeeper()
    {
    }

    public void RaiseServiceReconnected()
    {
        serviceReconnectedHandler?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseClosed(WebSocketCloseStatus why)
    {
        // Cleared before the handler runs, so a handler that reads IsRunning already sees the
        // keeper stopped.
        IsRunning = false;
        serviceClosedHandler?.Invoke(this, why);
    }

    private void RaiseErrorOccurred(Exception ex)
    {
        serviceErrorHandler?.Invoke(this, ex);
    }

    public void RaiseServiceConnected()
    {
        serviceConnectedHandler?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseMessageReceived(JObject obj)
    {
        messageReceivedHandler?.Invoke(this, obj);
    }

    private void RaiseMessageSent(JObject obj)
    {
        messageSentHandler?.Invoke(this, obj);
    }

    /// <summary>
    /// Connect method to open a <see cref="ConnectionKeeper"/> connection with Twitch
    /// </summary>
    public async Task<bool> ConnectAsync()
    {
        string url = Environment.GetEnvironmentVariable("PUBSUB_URL") ?? "wss://pubsub-edge.twitch.tv";

        await _semaphoreSlim.WaitAsync();
        try
        {
            // When already connected, returns true without touching the socket or the status
            // fields.
            if (IsConnected)
            {
                return true;
            }

            Logger.Debug($"Recreating connection and socket for {url}");
            Logger.Debug("Starting all the WaitFor Tasks.");

            // Topics queued for an earlier connection are dropped, so they are not replayed on the
            // new socket.
            pendingTopics.Clear();
            cancellation = new CancellationTokenSource();

            // SingleReader promises the channel only one consumer at a time, which lets it skip
            // multi-reader synchronization.
            var channel = Channel.CreateUnbounded<MessageEnvelope>(
                new UnboundedChannelOptions
                {
                    SingleReader = true
                });
            this.messageChannel = channel;

            webSocket = new WebSocket(url);
            webSocket.OnOpen += OnOpened;
            webSocket.OnClose += OnClosed;
            webSocket.OnError += OnErrored;
            webSocket.OnMessage += OnMessageReceived;
            // Set before the connect starts, so a failed connect's close clears it after.
            IsRunning = true;
            webSocket.ConnectAsync();

            Task.Factory.StartNew<Task>(RunAsync, TaskCreationOptions.LongRunning);
        }
        catch (WebSocketException ex)
        {
            // An HTTP response keeps the server's status code and description. Any other web
            // failure is recorded as 500 with the exception message.
            if (ex.InnerException is WebException webEx)
            {
                if (webEx.Response is HttpWebResponse response)
                {
                    _lastStatusCode = (int)response.StatusCode;
                    _lastServerError = response.StatusDescription;
                }
                else
                {
                    _lastStatusCode = 500;
                    _lastServerError = webEx.Message;
                }
            }

            RaiseErrorOccurred(ex.InnerException);
            return false;
        }
        finally
        {
            // Released on every path, including the early return and the failure return.
            _semaphoreSlim.Release();
        }

        // Reached only when starting the new connection threw nothing here, so the recorded error
        // state is reset to success.
        _lastStatusCode = 200;
        _lastServerError = string.Empty;

        return true;
    }
}
