/*
 * Wraps a socket manager for the Streamlabs connection. It connects with a stored access token and
 * turns socket events into Connected, StateChanged and log events for the UI. The shared flag
 * EndWebSocketConnection and a one-shot timer control automatic reconnects after a close. The
 * delay starts at two seconds, doubles on each attempt and goes back to two seconds once a message
 * arrives. Calling Disconnect(true) stops reconnects until the next ConnectAsync.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Timer = System.Timers.Timer;

public partial class EventSocketClient : SocketClientBase
{
    #region Fields

    private readonly BotSettings _settings;

    private readonly TokenStore _tokenStore;

    private readonly ViewerCache _viewerCache;

    private readonly ProfileRepository _profileRepository;

    private readonly SpeechEngine _speechEngine;

    private readonly SocketManager WebsocketHandler;

    /// <summary>
    /// When true, a close is final and no reconnect is scheduled.
    /// </summary>
    private bool EndWebSocketConnection;

    private readonly Timer _reconnectTimer;

    #endregion

    #region Events

    public event EventHandler Connected, Disconnected, StateChanged;

    /// <summary>
    /// Reports false if the manager is null; IsInitialized simply mirrors this value.
    /// </summary>
    public bool IsConnected => WebsocketHandler?.IsConnected ?? false;

    public event EventHandler<Tuple<string, string>> LogMessage;

    // The main window's names for LogMessage, IsConnected, Disconnect and ConnectAsync.
    public event EventHandler<Tuple<string, string>> LogReceived { add => LogMessage += value; remove => LogMessage -= value; }

    public bool IsInitialized => IsConnected;

    #endregion

    public EventSocketClient(BotSettings settings, TokenStore tokenStore, ViewerCache viewerCache, ProfileRepository profileRepository, SpeechEngine speechEngine)
    {
        _settings = settings;
        _tokenStore = tokenStore;
        _viewerCache = viewerCache;
        _profileRepository = profileRepository;
        _speechEngine = speechEngine;

        WebsocketHandler = new SocketManager();
        // Any received message counts as proof the connection works, so it resets the backoff.
        WebsocketHandler.MessageReceived += WsHandlerOnConnected;
        WebsocketHandler.Closed += OnWebsocketClosed;
        WebsocketHandler.DonationReceived += OnDonation;
        WebsocketHandler.MerchandiseReceived += OnMerch;

        _reconnectTimer = new Timer();
        _reconnectTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        // Fires once per Start, so each close schedules exactly one attempt.
        _reconnectTimer.AutoReset = false;
    }

    private void WsHandlerOnConnected(object sender, string s)
    {
        // Detaching here keeps an already scheduled timer from firing a reconnect.
        _reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
            
        _reconnectTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        Connected?.Invoke(this, EventArgs.Empty);
    }

    private void OnWebsocketClosed(object sender, WebSocketCloseStatus e)
    {
        StateChanged?.Invoke(this, EventArgs.Empty);

        if (EndWebSocketConnection)
            return;

        if (!_settings.streamlabs.AutoReconnect)
            return;

        // Stops any pending attempt and unhooks the handler before hooking it again, so it is
        // attached only once.
        if (_reconnectTimer.Enabled)
        {
            _reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
            _reconnectTimer.Stop();
        }

        _reconnectTimer.Elapsed += OnReconnectTimerElapsed;
        _reconnectTimer.Start();
    }

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        if (EndWebSocketConnection)
            return;

        Log.Debug("Trying to reconnect to twitch websocket!");
        _reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
        // The delay doubles before each attempt: 2 s, then 4 s, then 8 s, until a message resets
        // it to 2 s.
        _reconnectTimer.Interval *= 2;
        await ConnectAsync();
    }

    #region Public

    public void End()
    {
    }

    public void CancelReconnect()
    {
        if (_reconnectTimer.Enabled)
            _reconnectTimer.Stop();
    }

    public async Task ConnectAsync()
    {
        // With no usable token it only logs and returns, and no reconnect is scheduled.
        if (!_tokenStore.TryGetToken(KnownGuids.StreamlabsKey, out var token) || string.IsNullOrEmpty(token.AccessToken))
        {
            OnLogMessage("Connection", "No token available.");
            return;
        }

        // Clears an earlier final disconnect so that later closes can reconnect again.
        EndWebSocketConnection = false;
        // Listeners receive Disconnected before every connection attempt.
        Disconnected?.Invoke(this, EventArgs.Empty);

        WebsocketHandler.SetEndpointPath(token.AccessToken);
        await WebsocketHandler.ConnectAsync();
    }

    public void Disconnect(bool endConnection = false)
    {
        // Set before disconnecting so the close handler sees it and skips the reconnect.
        EndWebSocketConnection = endConnection;
        if (_reconnectTimer.Enabled)
        {
            _reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
            _reconnectTimer.Stop();
        }

        if (WebsocketHandler.IsConnected)
            WebsocketHandler.Disconnect();
    }

    /// <summary>
    /// Only forwards to Disconnect with the same flag.
    /// </summary>
    public void Enable(bool endConnection) => Disconnect(endConnection);

    public Task InitializeAsync() => ConnectAsync();

    public void SendMessage(string message) 
    {
        WebsocketHandler.SendMessageAsync(message);
    }

    #endregion

    private void OnLogMessage(string title, string message)
    {
        // Bundles the title and text into one tuple for LogMessage and LogReceived subscribers.
        LogMessage?.Invoke(this, new Tuple<string, string>(title, message));
    }
}
