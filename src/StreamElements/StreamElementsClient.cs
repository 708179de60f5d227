/*
 * Keeps a Socket.IO websocket (Engine.IO v3) open to StreamElements realtime and turns its frames
 * into typed .NET events. ReconnectAsync first gets a token, by refresh when a refresh token
 * exists and otherwise through local auth. It then opens the socket and starts one reader task;
 * ConnectAsync must follow to send the authenticate frame. Incoming frames go from the
 * WebSocketSharp callback into an unbounded channel, and ReadMessagesAsync hands them one at a
 * time to HandleInternalAsync, which starts pinging on the handshake and routes event frames by
 * channel and provider. The close handler stops the ping timer, completes the channel so the
 * reader ends, and clears the socket field.
 */
using Common;
using Common.Serialization;
using Common.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

namespace StreamElements
{
    /// <summary>
    /// Holds one socket at a time in _webSocket, replaced by each successful ReconnectAsync and
    /// cleared by the close handler or a failed connect.
    /// </summary>
    public class StreamElementsClient
    {
        /// <summary>
        /// Default realtime endpoint; ReconnectAsync uses it unless the STREAMELEMENTS_URL
        /// environment variable is set.
        /// </summary>
        public const string WS_URL = "wss://realtime.streamelements.com/socket.io/?EIO=3&transport=websocket";
        private const string LOCAL_WS_URL = "http://localhost:8113/";

        private readonly string CHANNEL_ID;
        private readonly StreamElementsAuth Auth;
        protected readonly List<string> Channels;

        /// <summary>
        /// Current credentials; replaced by ConnectLocalAsync and GenerateCredsAsync, and mutated
        /// in place by ResetToken.
        /// </summary>
        protected StreamElementsToken Token;

        public event EventHandler<StreamElementsToken> OnAuthenticated;
        public event EventHandler<NewSocketError> OnErrorEvent;

        public bool IsWebSocketAlive
        {
            get
            {
                // The field is copied to a local first, so a close handler nulling it between the
                // check and the IsAlive call can't cause a null dereference.
                WebSocket socket = _webSocket;
                return socket != null && socket.IsAlive;
            }
        }

        public event EventHandler<string> OnRawEvent;
        public event EventHandler<object> OnMessageSent;
        public event EventHandler<string> OnRecieveInternalEvent;
        public event EventHandler Connecting;
        public event EventHandler SocketAuthenticated;
        public event EventHandler SocketUnauthorized;
        public event EventHandler<WebSocketCloseStatus> Disconnected;
        public event EventHandler Opened;
        public event EventHandler ErrorOccurred;
        public event EventHandler<Event> EventReceived;
        public event EventHandler<EventTest> TestEventReceived;
        public event EventHandler<SessionUpdatedEventArgs> SessionUpdated;

        // Maintain internal websocket
        private Channel<string> incomingBuffer;
        private WebSocket _webSocket;
        /// <summary>
        /// Serialises sends, since both the ping timer and callers write to the same socket.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1);
        /// <summary>
        /// Serialises ReconnectAsync, so two concurrent callers don't both build a socket; the
        /// second sees the first one alive and returns true.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1);
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Engine.IO ping timer; created on the handshake packet and torn down on close or connect
        /// failure.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// The token must not be null, because its JWT and channel id are read here to build the
        /// StreamElementsAuth options; url becomes the local auth address.
        /// </summary>
        public StreamElementsClient(string jwtToken, List<string> channels, StreamElementsToken token, string url = "http://localhost:8113/")
        {
            CHANNEL_ID = jwtToken;
            Channels = channels;
            Token = token;
            StreamElementsOptions options = new StreamElementsOptions();
            options.JWTToken = Token.JWTToken;
            options.WSUrl = WS_URL;
            options.ChannelID = Token.ChannelID;
            options.LocalWSUrl = url;
            options.AuthMethod = "jwt";
            options.EventRaw = "EVENT";
            options.EventName = "event::";
            options.EventTestName = "event:test";
            options.Channels = Channels;
            Auth = new StreamElementsAuth(options);
        }

        private async void OnPingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // "2" is the Engine.IO ping packet; it is sent with json true, so it is logged at
            // verbose level.
            await SendMessageToMainAsync("2", true);
        }

        /// <summary>
        /// Must run after ReconnectAsync has opened the socket, or the send is dropped with an
        /// error log. The server answers with an "authenticated" or "unauthorized" event frame.
        /// json is false, so the access token never reaches the logs.
        /// </summary>
        public async Task ConnectAsync()
        {
            JObject data = new JObject();
            data["token"] = Token.AccessToken;
            data["method"] = "oauth2";
            await SendMessageAsync("authenticate", data, false);
        }

        private async Task SendMessageAsync(string eventName, JObject data, bool json = true)
        {
            // Builds a Socket.IO event frame, "4" for an Engine.IO message and "2" for an event.
            // For example, authenticate with {"token":"abc","method":"oauth2"} becomes
            // 42["authenticate",{"token":"abc","method":"oauth2"}].
            await SendMessageToMainAsync(string.Concat(new string[5] { "42[\"", eventName, "\",", data.ToString(Formatting.None), "]" }), json);
        }

        /// <summary>
        /// The json flag only decides logging: when false, the message text is neither logged at
        /// verbose level nor shown in the error log.
        /// </summary>
        public async Task SendMessageToMainAsync(string message, bool json = true)
        {
            // Returns before taking the lock, so OnMessageSent is not raised for a message dropped
            // here.
            if (!IsWebSocketAlive)
            {
                Log.Error("STREAMELEMENTS: Websocket is not alive, unable to send message: {Message}", json ? message : "[hidden]");
                return;
            }
            if (json)
            {
                Log.Verbose("STREAMELEMENTS: Sending message: " + message);
            }
            await _sendLock.WaitAsync();
            try
            {
                try
                {
                    // Read once: the close handler can clear the field after the alive check.
                    _webSocket?.Send(message);
                }
                catch (WebSocketException ex)
                {
                    Log.Debug("STREAMELEMENTS: Unable to send message: " + ex.Message);
                }
            }
            finally
            {
                // Raised in finally, so it fires even when the send failed with a
                // WebSocketException.
                OnMessageSent?.Invoke(this, message);
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Runs the interactive local authentication. It returns true only when a token arrives, in
        /// which case OnAuthenticated fires. Null, auth errors and timeouts each raise OnErrorEvent
        /// and return false.
        /// </summary>
        public async Task<bool> ConnectLocalAsync()
        {
            try
            {
                Token = await Auth.AuthenticateAsync(null, true, null);
                if (Token != null)
                {
                    OnAuthenticated?.Invoke(this, Token);
                    return true;
                }
                OnErrorEvent?.Invoke(this, new NewSocketError("AuthenticationFailed", "No token was received", true));
                return false;
            }
            catch (StreamElementsAuthException ex)
            {
                OnErrorEvent?.Invoke(this, new NewSocketError("AuthenticationError", ex.Message, true));
            }
            catch (TimeoutException ex)
            {
                OnErrorEvent?.Invoke(this, new NewSocketError("AuthenticationFailed", ex.Message, true));
            }
            return false;
        }

        public async Task<bool> GenerateCredsAsync()
        {
            try
            {
                // A refresh exception leaves the previous Token in place; a null result overwrites
                // it and is caught by the check below.
                Token = await Auth.RefreshTokenAsync(Token);
            }
            catch (StreamElementsRefreshException ex)
            {
                Log.Error(ex, "STREAMELEMENTS: Unable to refresh token: " + ex.Message);
                OnErrorEvent?.Invoke(this, new NewSocketError("AuthenticationError", "Unable to refresh token", true));
                return false;
            }
            if (Token == null)
            {
                OnErrorEvent?.Invoke(this, new NewSocketError("AuthenticationError", "Refreshed token is empty", true));
                return false;
            }
            OnAuthenticated?.Invoke(this, Token);
            return true;
        }

        internal async Task<StreamElementsToken> GetTokenAsync(bool refreshIfExpired = true)
        {
            // Refreshes only once expired. If the refresh throws, the old token is returned. If it
            // yields null, or there is no token, null is returned.
            if (refreshIfExpired && Token?.ExpiresAt < DateTimeOffset.Now)
            {
                await GenerateCredsAsync();
            }
            return Token;
        }

        /// <summary>
        /// Blanks the credentials but keeps the object, so the next ReconnectAsync sees an empty
        /// refresh token and falls back to local authentication, or fails when regenerate is true.
        /// </summary>
        public void ResetToken()
        {
            if (Token != null)
            {
                Token.AccessToken = null;
                Token.RefreshToken = null;
                Token.ExpiresIn = 0L;
            }
        }

        /// <summary>
        /// With regenerate true, only a refresh is tried and local authentication is never started.
        /// Either way, no authenticate frame is sent here; that is ConnectAsync's job.
        /// </summary>
        public async Task<bool> ReconnectAsync(bool regenerate = false)
        {
            await _connectLock.WaitAsync();
            try
            {
                if (IsWebSocketAlive)
                {
                    return true;
                }
                // Chooses how to get credentials. Without a refresh token, local authentication is
                // used; with one, a refresh is done even if the token has not expired.
                if (Token == null || string.IsNullOrEmpty(Token.RefreshToken))
                {
                    if (regenerate)
                    {
                        Log.Debug("STREAMELEMENTS: No token available to regenerate");
                        return false;
                    }
                    if (!await ConnectLocalAsync())
                    {
                        return false;
                    }
                }
                else if (!await GenerateCredsAsync())
                {
                    return false;
                }

                Connecting?.Invoke(this, EventArgs.Empty);
                Log.Debug("STREAMELEMENTS: Connecting to websocket");
                // A fresh channel per connection, because the previous one was completed when its
                // socket closed. SingleReader holds, since only the ReadMessagesAsync task started
                // below reads from it.
                UnboundedChannelOptions options = new UnboundedChannelOptions();
                options.SingleReader = true;
                incomingBuffer = Channel.CreateUnbounded<string>(options);
                _webSocket = new WebSocket(Environment.GetEnvironmentVariable("STREAMELEMENTS_URL") ?? WS_URL);
                // A plain ws:// address (a stand-in set through STREAMELEMENTS_URL) has no TLS to configure.
                if (_webSocket.IsSecure)
                    _webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                _webSocket.OnOpen += SessionOpenedHandler;
                _webSocket.OnClose += WebSocketCloseHandler;
                _webSocket.OnError += WebsocketErrorHandler;
                _webSocket.OnMessage += WebsocketReceive;
                // WebSocketSharp's Connect blocks until the handshake succeeds or fails, so the
                // alive check right after it reflects the outcome.
                _webSocket.Connect();
                if (!IsWebSocketAlive)
                {
                    ((IDisposable)_webSocket)?.Dispose();
                    _webSocket = null;
                    return false;
                }
                // Fire-and-forget reader; it runs until the close handler or the catch block
                // completes the channel.
                _ = Task.Run(() => ReadMessagesAsync());
                return true;
            }
            catch (WebSocketException)
            {
                ((IDisposable)_webSocket)?.Dispose();
                // Undoes a partial connect: drops the socket, stops any ping timer, and completes
                // the channel so a reader waiting on it ends.
                _webSocket = null;
                if (_timer != null)
                {
                    _timer.Elapsed -= OnPingTimerElapsed;
                    _timer.Stop();
                    _timer = null;
                }
                incomingBuffer.Writer.Complete(null);
                ErrorOccurred?.Invoke(this, EventArgs.Empty);
                return false;
            }
            finally
            {
                _connectLock.Release();
            }
        }

        /// <summary>
        /// Closes with a normal status. Clearing the field and raising Disconnected are left to
        /// WebSocketCloseHandler; any exception from close or dispose is swallowed.
        /// </summary>
        public void Disconnect()
        {
            if (_webSocket != null)
            {
                try
                {
                    _webSocket.Close(CloseStatusCode.Normal, "Closing Websocket");
                    ((IDisposable)_webSocket)?.Dispose();
                }
                catch
                {
                }
            }
        }

        private void SessionOpenedHandler(object s, EventArgs e)
        {
            Opened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tears down in an order the reader relies on: the timer stops first so no more pings are
        /// sent, and the writer is completed so ReadMessagesAsync's wait returns false and the task
        /// ends.
        /// </summary>
        private void WebSocketCloseHandler(object s, CloseEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Elapsed -= OnPingTimerElapsed;
                _timer.Stop();
                _timer = null;
            }
            incomingBuffer.Writer.Complete(null);
            _webSocket.OnOpen -= SessionOpenedHandler;
            _webSocket.OnClose -= WebSocketCloseHandler;
            _webSocket.OnError -= WebsocketErrorHandler;
            _webSocket.OnMessage -= WebsocketReceive;
            // Cleared after the handlers are detached, so IsWebSocketAlive reports false and a
            // later ReconnectAsync builds a new socket.
            _webSocket = null;
            Log.Debug("STREAMELEMENTENTS");
            // A clean close maps to NormalClosure; anything else is reported as
            // InternalServerError.
            WebsocketDisconnected(e.WasClean ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
        }

        private void WebsocketErrorHandler(object s, ErrorEventArgs e)
        {
            Log.Debug(string.Concat("STREAMELEMENTS: Websocket ERROR: ", e.Message, "\n"));
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A frame that is neither text nor binary leaves text empty, so nothing is queued.
        /// </summary>
        private void WebsocketReceive(object s, MessageEventArgs e)
        {
            string text = string.Empty;
            if (e.IsText)
            {
                text = e.Data;
            }
            else if (e.IsBinary)
            {
                text = Encoding.UTF8.GetString(e.RawData);
            }
            // One frame may carry several packets split by the platform newline; for example
            // "3\n40" on Linux queues "3" and "40" separately.
            string[] messages = text.Split(new string[1] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < messages.Length; i++)
            {
                string message = messages[i];
                if (message.Length > 0)
                {
                    EnqueueIncoming(message);
                }
            }
        }

        /// <summary>
        /// Also callable from outside to inject a packet as if it came from the socket; it goes
        /// through the same reader.
        /// </summary>
        public void EnqueueIncoming(string message)
        {
            incomingBuffer.Writer.TryWrite(message);
        }

        private async Task ReadMessagesAsync()
        {
            // The outer wait returns false only once the writer is completed and the buffer is
            // drained, which ends the loop.
            while (await incomingBuffer.Reader.WaitToReadAsync(default(CancellationToken)))
            {
                while (incomingBuffer.Reader.TryRead(out string message))
                {
                    Log.Verbose("STREAMELEMENTS: Received message: " + message);
                    // A message that can't be handled is logged and skipped, so the ones after it
                    // are still read.
                    try
                    {
                        await HandleInternalAsync(message);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "STREAMELEMENTS: Unable to handle message: " + message);
                    }
                }
            }
        }

        /// <summary>
        /// Called one packet at a time by ReadMessagesAsync. Any exception thrown here, such as a
        /// parse error, is logged by that caller and the packet is skipped.
        /// </summary>
        public async Task HandleInternalAsync(string message)
        {
            // The first character is the Engine.IO packet type. A non-digit throws
            // FormatException, and an empty string throws on Substring. Types with no case below,
            // such as pong, are ignored.
            EnginePacketType packetType = (EnginePacketType)Convert.ToInt32(message.Substring(0, 1));
            switch (packetType)
            {
                case EnginePacketType.Open:
                    {
                        // The handshake JSON follows the type digit; for example
                        // 0{"sid":"x","pingInterval":25000} yields a 25000 ms interval.
                        JObject handshakeData = JObject.Parse(message.Substring(1));
                        _timer = new System.Timers.Timer();
                        _timer.Elapsed += OnPingTimerElapsed;
                        // The interval in milliseconds comes from the handshake's "pingInterval"
                        // field, or is 25000 when that field is absent.
                        _timer.Interval = handshakeData?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
                        _timer.Start();
                        break;
                    }
                case EnginePacketType.Message:
                    {
                        // The second character is the Socket.IO packet type, so "40" is connected
                        // and "42" is an event.
                        PacketType socketPacketType = (PacketType)Convert.ToInt32(message.Substring(1, 1));
                        switch (socketPacketType)
                        {
                            case PacketType.Connected:
                                OnRecieveInternalEvent?.Invoke(this, "connected");
                                break;
                            case PacketType.Disconnected:
                                Disconnect();
                                break;
                            case PacketType.Event:
                                {
                                    // Strips the two type digits; 42["event",{...}] leaves
                                    // ["event",{...}], whose first element is the channel and
                                    // second the payload.
                                    string data = message.Substring(2);
                                    OnRawEvent?.Invoke(this, data);
                                    // A frame whose array has fewer than two elements throws on
                                    // the indexing below.
                                    JArray jArray = JArray.Parse(data);
                                    JToken channelToken = jArray[0];
                                    JToken payload = jArray[1];
                                    // Frames with an empty name or payload, as judged by
                                    // JTokenExtensions.IsNullOrEmpty, are dropped without any event.
                                    if (JTokenExtensions.IsNullOrEmpty(payload) || JTokenExtensions.IsNullOrEmpty(channelToken))
                                    {
                                        break;
                                    }
                                    // Matching is case-insensitive because the channel is
                                    // lowercased.
                                    string channel = channelToken.Value<string>().ToLowerInvariant();
                                    if (channel == "authenticated")
                                    {
                                        SocketAuthenticated?.Invoke(this, EventArgs.Empty);
                                    }
                                    else if (channel == "unauthorized")
                                    {
                                        SocketUnauthorized?.Invoke(this, EventArgs.Empty);
                                    }
                                    else if (channel == "event")
                                    {
                                        JToken typeToken = payload["type"];
                                        JToken eventData = payload["data"];
                                        if (JTokenExtensions.IsNullOrEmpty(typeToken))
                                        {
                                            break;
                                        }
                                        string type = typeToken.Value<string>().ToLowerInvariant();
                                        JToken providerToken = payload["provider"];
                                        // A missing provider gives null, and providers other than
                                        // the three below are dropped silently.
                                        string provider = providerToken?.Value<string>()?.ToLowerInvariant();
                                        if (provider == "twitch")
                                        {
                                            HandleTwitchEvent(type, eventData);
                                        }
                                        else if (provider == "youtube")
                                        {
                                            HandleYoutubeEvent(type, eventData);
                                        }
                                        else if (provider == "facebook")
                                        {
                                            HandleFacebookEvent(type, eventData);
                                        }
                                    }
                                    else if (channel == "event:update")
                                    {
                                        HandleSessionUpdate(payload);
                                    }
                                    else if (channel != "event:reset")
                                    {
                                        Console.WriteLine("STREAMELEMENTS: Unhandled event " + channel);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Only "events" and "events:test" are handled; any other type is ignored without logging.
        /// </summary>
        private void HandleYoutubeEvent(string type, JToken data)
        {
            if (type == "events")
            {
                GenericEvent genericEvent = data.ToObject<GenericEvent>();
                EventReceived?.Invoke(this, new Event(genericEvent, "EVENT"));
            }
            else if (type == "events:test")
            {
                GenericTestEvent testEvent = data.ToObject<GenericTestEvent>();
                TestEventReceived?.Invoke(this, new EventTest(testEvent, "EVENT-TEST"));
            }
        }

        /// <summary>
        /// The only provider route that raises SessionUpdated, for type "events:update"; other
        /// unknown types are logged at debug level.
        /// </summary>
        private void HandleTwitchEvent(string type, JToken data)
        {
            if (type == "events")
            {
                GenericEvent genericEvent = data.ToObject<GenericEvent>();
                EventReceived?.Invoke(this, new Event(genericEvent, "EVENT"));
            }
            else if (type == "events:test")
            {
                GenericTestEvent testEvent = data.ToObject<GenericTestEvent>();
                TestEventReceived?.Invoke(this, new EventTest(testEvent, "EVENT-TEST"));
            }
            else if (type == "events:update")
            {
                SessionUpdate update = data.ToObject<SessionUpdate>();
                SessionUpdated?.Invoke(this, new SessionUpdatedEventArgs(update));
            }
            else
            {
                Log.Debug(string.Concat(new string[5] { "STREAMELEMENTS: Websocket unhandled Message: ", type, " ", data.ToString(Formatting.None), "\n" }));
            }
        }

        /// <summary>
        /// Same as the twitch route but without the "events:update" case, so those types are only
        /// logged.
        /// </summary>
        private void HandleFacebookEvent(string type, JToken data)
        {
            if (type == "events")
            {
                GenericEvent genericEvent = data.ToObject<GenericEvent>();
                EventReceived?.Invoke(this, new Event(genericEvent, "EVENT"));
            }
            else if (type == "events:test")
            {
                GenericTestEvent testEvent = data.ToObject<GenericTestEvent>();
                TestEventReceived?.Invoke(this, new EventTest(testEvent, "EVENT-TEST"));
            }
            else
            {
                Log.Debug(string.Concat(new string[5] { "STREAMELEMENTS: Event: ", type, " ", data.ToString(Formatting.None), "\n" }));
            }
        }

        private void HandleSessionUpdate(JToken data)
        {
            SessionUpdate sessionUpdate = data.ToObject<SessionUpdate>();
        }

        /// <summary>
        /// Raises the same event used for the "connected" packet, passing the given text through
        /// unchanged.
        /// </summary>
        public void ReceiveMessages(string message)
        {
            OnRecieveInternalEvent?.Invoke(this, message);
        }

        /// <summary>
        /// Only ever called with a status here; a null would report the enum's default value.
        /// </summary>
        private void WebsocketDisconnected(WebSocketCloseStatus? status = null)
        {
            Disconnected?.Invoke(this, status.GetValueOrDefault());
        }
    }
}
