using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using StreamElements;
using TwitchSpeaker.Enums;
using Timer = System.Timers.Timer;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

/// <summary>
/// The main window's chat client: the StreamElements realtime connection, whose tips are spoken
/// with their alert text.
/// </summary>
public class TipSpeakerClient
{
    private readonly BotSettings _settings;
    private readonly ProfileRepository _profileRepository;
    private readonly SpeechEngine _speechEngine;
    private readonly StreamElementsClient _client;
    private readonly Timer _reconnectTimer = new Timer(2000) { AutoReset = false };

    public event EventHandler MessageReceived, Connected, Joined, Left, Reconnecting, Disconnected;
    public event EventHandler<Tuple<string, string>> LogReceived;

    public bool IsStopped { get; private set; } = true;

    public TipSpeakerClient(BotSettings settings, ProfileRepository profileRepository, SpeechEngine speechEngine)
    {
        _settings = settings;
        _profileRepository = profileRepository;
        _speechEngine = speechEngine;

        _client = new StreamElementsClient(null, new List<string>(), new StreamElementsToken());
        _client.OnRecieveInternalEvent += OnSocketConnected;
        _client.SocketAuthenticated += (s, e) => Joined?.Invoke(this, EventArgs.Empty);
        _client.SocketUnauthorized += (s, e) => Left?.Invoke(this, EventArgs.Empty);
        _client.OnErrorEvent += (s, e) => OnLogMessage(e.Code, e.Message);
        _client.Disconnected += OnSocketDisconnected;
        _client.EventReceived += OnEvent;
        _reconnectTimer.Elapsed += async (s, e) => await ConnectAsync();
    }

    public async Task ConnectAsync()
    {
        IsStopped = false;
        await _client.ReconnectAsync();
    }

    public void Stop()
    {
        IsStopped = true;
        CancelReconnect();
        _client.Disconnect();
    }

    public void CancelReconnect()
    {
        _reconnectTimer.Stop();
    }

    private async void OnSocketConnected(object sender, string e)
    {
        // The Socket.IO connect ("40"): the client signs in on the new socket.
        Connected?.Invoke(this, EventArgs.Empty);
        await _client.ConnectAsync();
    }

    private void OnSocketDisconnected(object sender, WebSocketCloseStatus e)
    {
        Disconnected?.Invoke(this, EventArgs.Empty);
        if (IsStopped || !_settings.streamElements.AutoReconnect)
            return;

        Reconnecting?.Invoke(this, EventArgs.Empty);
        _reconnectTimer.Start();
    }

    private void OnEvent(object sender, Event e)
    {
        MessageReceived?.Invoke(this, EventArgs.Empty);
        var tip = e.Data;
        if (tip?.Type != "tip")
            return;

        OnLogMessage("Tip", tip.User + ": " + tip.Message);

        if (!_settings.Enabled || !_settings.events.Speak)
            return;

        object[] ttsParameters = { new { User = tip.User, Amount = tip.Amount, Message = tip.Message, Currency = tip.Currency } };
        var ttsString = TemplateFormatter.Format(_settings.events.GetRandomEventString(EventString.StreamElementsTip), ttsParameters);

        var profile = _profileRepository.FindProfile(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });
        var ttsVoice = profile?.GetRandomVoice();
        if (ttsVoice == null)
            return;

        var audioDevice = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);
        var messageInfo = new AlertContext { Username = tip.User, Voice = ttsVoice, Message = ttsString, EventArgs = e };

        try
        {
            _speechEngine.SpeakText(ttsString, ttsVoice, audioDevice, messageInfo);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(ttsVoice.Name + " can't speak message of " + tip.User);
            OnLogMessage("Speak Error", ttsVoice.Name + " can't speak message of " + tip.User);
        }
    }

    private void OnLogMessage(string title, string message)
    {
        LogReceived?.Invoke(this, new Tuple<string, string>(title, message));
    }
}
