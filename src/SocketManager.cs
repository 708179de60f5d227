/*
 * Keeps a WebSocket connection to a Socket.IO endpoint and turns its text into .NET events.
 * ConnectAsync builds the socket and a single-reader channel, then starts a background loop. The
 * message handler splits each frame into lines and queues them, and the loop hands each one in
 * order to ProcessPacketAsync. An engine Open packet starts a timer that sends pings through
 * SendMessageAsync, while event packets are parsed as JSON and routed by their "for" field. The
 * close handler stops the timer, completes the channel and detaches the handlers, so the next
 * ConnectAsync starts with a new socket and channel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocketSharp;
using Common.Serialization;
using Common.Serialization.Json;
using Timer = System.Timers.Timer;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

public class SocketManager
{
    public const string SocketIoUrl = "wss://sockets.streamlabs.com/socket.io/";

    /// <summary>
    /// Lets only one Send run at a time, so pings fired from timer threads can't interleave with
    /// other sends.
    /// </summary>
    private readonly SemaphoreSlim _sendOperationSlim = new SemaphoreSlim(1);
    /// <summary>
    /// Stops two ConnectAsync callers from both building a socket and channel.
    /// </summary>
    private readonly SemaphoreSlim _connectOperationSlim = new SemaphoreSlim(1);
    private readonly object _writeLock = new object();
    
    private string _endpoint;
    /// <summary>
    /// An unset STREAMLABS_URL falls back to the constant, and the path is appended with no
    /// separator: with a path of "?token=x" the URL becomes the constant followed by "?token=x".
    /// </summary>
    private string Endpoint => (Environment.GetEnvironmentVariable("STREAMLABS_URL") ?? SocketIoUrl) + _endpoint;

    private Timer _pingTimer;

    private WebSocket _socket;
    public bool IsConnected => _socket?.IsAlive == true;

    private Channel<string> _incomingChannel;
    
    public event EventHandler<string> RawDataReceived;
    public event EventHandler<object> MessageSent;
    public event EventHandler<string> MessageReceived;
    public event EventHandler<WebSocketCloseStatus> Closed;
    public event EventHandler Opened;
    public event EventHandler Errored;
    public event EventHandler<SocketEventArgs> EventReceived;
    public event EventHandler<BinaryEventArgs> BinaryEventReceived;
    public event EventHandler<AckEventArgs> AckReceived;
    public event EventHandler<StreamlabsDonationEventArgs> DonationReceived;
    public event EventHandler<MerchandiseEventArgs> MerchandiseReceived;

    /// <summary>
    /// Must be called before ConnectAsync, because Endpoint is read only when the socket is
    /// constructed.
    /// </summary>
    public void SetEndpointPath(string token)
    {
        _endpoint = token;
    }
    
    public async Task<bool> ConnectAsync()
    {
        await _connectOperationSlim.WaitAsync();

        try
        {
            // An already live socket returns true without replacing the channel or the reader
            // loop.
            if (IsConnected)
                return true;

            Log.Debug("Initialising Socket");

            // A new channel is needed on each connect because closing completes the old one;
            // SingleReader matches the single reader loop started below.
            _incomingChannel = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
            {
                SingleReader = true
            });

            _socket = new WebSocket(Endpoint, Array.Empty<string>());
            _socket.OnOpen += OnConnectedHandler;
            _socket.OnClose += OnCloseHandler;
            _socket.OnError += OnErrorHandler;
            _socket.OnMessage += OnMessageHandler;

            // The handlers are attached before this blocking call, so Opened and the first
            // messages are not missed.
            _socket.Connect();

            if (!IsConnected)
            {
                ((IDisposable)_socket)?.Dispose();
                _socket = null;
                return false;
            }
            
            // Not awaited; the loop runs until the close handler completes this channel.
            Task.Run(ProcessIncomingMessagesAsync);
        }
        catch (WebSocketException e)
        {
            // An inner exception that is not a WebException tears down the socket, timer and
            // channel, then rethrows; a WebException only raises Errored and returns false.
            if (!(e.InnerException is WebException webException))
            {
                ((IDisposable)_socket)?.Dispose();
                _socket = null;

                if (_pingTimer != null)
                {
                    _pingTimer.Elapsed -= SendPingHandler;
                    _pingTimer.Stop();
                }

                _pingTimer = null;

                _incomingChannel.Writer.Complete();

                throw;
            }

            HttpWebResponse resp = (HttpWebResponse) webException.Response;

            Errored?.Invoke(this, EventArgs.Empty);

            return false;
        }
        finally
        {
            // Runs on every path, including the rethrow, so a failed attempt doesn't block later
            // connects.
            _connectOperationSlim.Release();
        }

        return true;
    }
    
    /// <summary>
    /// Exceptions from closing are swallowed; clearing the fields and raising Closed are left to
    /// OnCloseHandler.
    /// </summary>
    public void Disconnect()
    {
        if (_socket == null) return;
        
        try
        {
            _socket.Close(CloseStatusCode.Normal, "Closing as desired.");
            ((IDisposable)_socket)?.Dispose();
        }
        catch
        {
        }
    }
    
    //Socket.IO event handlers
    
    private void OnConnectedHandler(object sender, EventArgs e)
    {
        Opened?.Invoke(this, EventArgs.Empty);
    }

    private void OnCloseHandler(object sender, CloseEventArgs e)
    {
        if (_pingTimer != null)
        {
            _pingTimer.Elapsed -= SendPingHandler;
            _pingTimer.Stop();
        }

        _pingTimer = null;

        // Once the queued packets are drained, completion ends the reader loop, and any later
        // TryWrite on this channel fails.
        _incomingChannel.Writer.Complete();

        _socket.OnOpen -= OnConnectedHandler;
        _socket.OnClose -= OnCloseHandler;
        _socket.OnError -= OnErrorHandler;
        _socket.OnMessage -= OnMessageHandler;

        // Clearing the field makes IsConnected false, and SendMessageAsync then refuses to send.
        _socket = null;

        Log.Debug("Socket closed");

        // A clean close is reported as NormalClosure and any other close as InternalServerError.
        RaiseClosed(e.WasClean ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
    }

    private void OnErrorHandler(object sender, ErrorEventArgs e)
    {
        Log.Debug("Oh no! Streamlabs has encountered an error..." + e.Message + " - Full exception print: ");
        
        Errored?.Invoke(this, EventArgs.Empty);
    }

    
    private void OnMessageHandler(object sender, MessageEventArgs e)
    {
        // Text frames are used as they are, binary frames are decoded as UTF-8, and any other
        // frame is dropped.
        string msgData = string.Empty;

        if (e.IsText)
        {
            msgData = e.Data;
        }
        else if (e.IsBinary)
        {
            msgData = Encoding.UTF8.GetString(e.RawData);
        }
        else
        {
            return;
        }

        // The separator depends on the platform: on Linux, "2\n40" yields "2" and "40", while on
        // Windows only "\r\n" splits.
        string[] segments = msgData.Split(new [] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string segment in segments)
        {
            if (segment.Length > 0)
            {
                _incomingChannel.Writer.TryWrite(segment);
            }
        }
    }
    
    //End Socket.IO event handlers

    #region Socket.IO packet routing and handlers
    
    public void EnqueueIncoming(string msg)
    {
        // Needs a prior ConnectAsync, since the channel field is null until then.
        _incomingChannel.Writer.TryWrite(msg);
    }

    /// <summary>
    /// Contains no await, so it runs to completion on the calling thread; any exception reaches the
    /// caller, which in the reader loop is logged.
    /// </summary>
    public async Task ProcessPacketAsync(string packet)
    {
        // The first character is the engine packet type, so a one-digit type is assumed; an empty
        // packet throws here, as does a non-digit character.
        var engineType = (EnginePacketType) Convert.ToInt32(packet.Substring(0, 1));

        switch (engineType)
        {
            case EnginePacketType.Open:
                // The rest of the packet is the handshake JSON; if it has no pingInterval, pings
                // go every 25000 ms.
                JObject handshake = JObject.Parse(packet.Substring(1));

                _pingTimer = new Timer();
                _pingTimer.Elapsed += SendPingHandler;
                _pingTimer.Interval = handshake?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
                _pingTimer.Start();
                break;
            case EnginePacketType.Message:
                // The second character picks the Socket.IO packet type, and an event's JSON
                // payload starts at index 2.
                var packetType = (PacketType) Convert.ToInt32(packet.Substring(1, 1));

                switch (packetType)
                {
                    case PacketType.Connected:
                        MessageReceived?.Invoke(this, "connected");
                        break;
                    case PacketType.Disconnected:
                        // A disconnect packet from the server closes this side too.
                        Disconnect();
                        break;
                    case PacketType.Event:
                        string payload = packet.Substring(2);

                        RawDataReceived?.Invoke(this, payload);

                        // The payload is expected to be a JSON array of a name followed by a body
                        // object.
                        JArray items = JArray.Parse(payload);

                        JToken nameToken = items[0];
                        if (JTokenExtensions.IsNullOrEmpty(nameToken))
                            return;

                        // Only the name "event" goes further; any other name is written to the
                        // console and dropped.
                        string eventName = nameToken.Value<string>().ToLowerInvariant();
                        if (eventName != "event")
                        {
                            Console.WriteLine("Unhandled socket event: " + eventName);
                            return;
                        }

                        JToken body = items[1];
                        if (JTokenExtensions.IsNullOrEmpty(body))
                            return;

                        JToken typeToken = body["type"];
                        JToken data = body["message"];
                        if (JTokenExtensions.IsNullOrEmpty(typeToken))
                            return;

                        JToken sourceToken = body["for"];
                        // A missing "for" token and one holding JSON null both default to
                        // "alerts".
                        string source = (sourceToken != null ? sourceToken.Value<string>().ToLowerInvariant() : null) ?? "alerts";
                        string type = typeToken.Value<string>().ToLowerInvariant();

                        if (source == "alerts")
                            HandleEvent(type, data);
                        else if (source == "acks")
                            HandleAckEvent(type, data);
                        else if (source == "other")
                            HandleIgnoredEvent(type, data);
                        else
                            Log.Debug(string.Format("Unhandled event source for {0}: {1}", type, data));
                        break;
                }
                break;
        }
    }

    private void HandleEvent(string name, JToken data)
    {
        if (name == "event")
        {
            // A missing "message" token makes this call throw; the reader loop logs the packet and
            // moves on.
            Log.Debug("Received event " + name + ": " + data.ToString(Formatting.None) + ".");

            // The message is deserialized as a list, and each entry raises EventReceived before
            // any donation or merch event.
            List<SocketEvent> socketEvents = JsonConvert.DeserializeObject<List<SocketEvent>>(data.ToString());

            foreach (SocketEvent socketEvent in socketEvents)
            {
                EventReceived?.Invoke(this, new SocketEventArgs(socketEvent));

                // This comparison is case-sensitive on the deserialized Type, unlike the
                // lower-cased names above.
                if (socketEvent.Type == "donation")
                    DonationReceived?.Invoke(this, new StreamlabsDonationEventArgs { User = socketEvent.User, Message = socketEvent.Message, Id = socketEvent.Id, Amount = socketEvent.Amount, Currency = socketEvent.Currency });
                else if (socketEvent.Type == "merch")
                    MerchandiseReceived?.Invoke(this, new MerchandiseEventArgs { User = socketEvent.User, Message = socketEvent.Message, Item = socketEvent.Item });
            }
        }
        else if (name == "binary_event")
        {
            Log.Debug("Received event " + name + ": " + data.ToString(Formatting.None) + ".");

            // Each binary entry raises BinaryEventReceived; no other events are raised for it.
            List<BinaryEvent> binaryEvents = JsonConvert.DeserializeObject<List<BinaryEvent>>(data.ToString());

            foreach (BinaryEvent binaryEvent in binaryEvents)
            {
                BinaryEventReceived?.Invoke(this, new BinaryEventArgs(binaryEvent));
            }
        }
        else
        {
            Log.Debug("Unhandled event " + name + " with payload " + data.ToString(Formatting.None) + ".");
        }
    }

    private void HandleAckEvent(string name, JToken data)
    {
        if (name == "ack")
        {
            Log.Debug("Received ack " + name + ": " + data.ToString(Formatting.None) + ".");

            // Each ack in the list raises its own AckReceived.
            List<SocketAck> acks = JsonConvert.DeserializeObject<List<SocketAck>>(data.ToString());

            foreach (SocketAck ack in acks)
            {
                AckReceived?.Invoke(this, new AckEventArgs(ack));
            }

            return;
        }

        Log.Debug("Unhandled ack " + name + " with payload " + data.ToString(Formatting.None) + ".");
    }

    private void HandleIgnoredEvent(string name, JToken data)
    {
        Log.Debug("Ignored event " + name + " with payload " + data.ToString(Formatting.None) + ".");
    }

    /// <summary>
    /// Lets outside code raise MessageReceived with its own text, the same way the "connected"
    /// packet does.
    /// </summary>
    public void RaiseMessageReceived(string message)
    {
        MessageReceived?.Invoke(this, message);
    }

    private void RaiseClosed(WebSocketCloseStatus? status)
    {
        // A null status is raised as the enum's default value; OnCloseHandler always passes a
        // value.
        Closed?.Invoke(this, status.GetValueOrDefault());
    }

    #endregion

    #region Socket.IO packet emitters

    private async Task ProcessIncomingMessagesAsync()
    {
        // The outer wait ends only when the channel is completed and empty; the inner loop drains
        // everything queued so far.
        while (await _incomingChannel.Reader.WaitToReadAsync(default(CancellationToken)))
        {
            while (_incomingChannel.Reader.TryRead(out var msg))
            {
                Log.Verbose("Received: " + msg);
                // Packets are handled one at a time in arrival order; a packet that can't be
                // handled is logged and skipped, so the packets after it are still processed.
                try
                {
                    await ProcessPacketAsync(msg).ConfigureAwait(false); 
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to handle packet: " + msg);
                }
            }
        }
    }
    
    /// <summary>
    /// Runs on a timer thread, so the send semaphore orders it with other sends; the ping is the
    /// engine Ping value as decimal text.
    /// </summary>
    private async void SendPingHandler(object sender, ElapsedEventArgs e)
    {
        await SendMessageAsync(((int) EnginePacketType.Ping).ToString());
    }

    public async Task SendMessageAsync(string msg)
    {
        // When not connected, nothing is sent and MessageSent is not raised.
        if (!IsConnected)
        {
            Log.Error("Unable to send, socket is not connected: " + msg, msg);
            return;
        }

        Log.Verbose("Sending: " + msg);

        await _sendOperationSlim.WaitAsync();

        try
        {
            try
            {
                // Read once: the close handler can clear the field after the connected check.
                _socket?.Send(msg);
            }
            catch (WebSocketException ex)
            {
                // The exception is swallowed, so a failed send still raises MessageSent in the
                // finally block.
                Log.Debug("A WebSocketException just occured! Full exception print: " + ex.Message);
            }
        }
        finally
        {
            // Raised after each send that got past the connected check, whether or not the socket
            // accepted it.
            MessageSent?.Invoke(this, msg);
            _sendOperationSlim.Release();
        }
    }
    
    
    #endregion
}
