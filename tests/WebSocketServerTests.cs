using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

/// <summary>
/// The local control server built on the program's own speech engine, settings and profiles, driven by
/// a websocket-sharp client. Its request and field names are hidden strings, so the client sends their
/// placeholders; the server checks the request name and the id under two hidden names each before
/// reading them under ClientMessage's, so a request carries every placeholder the server reads.
/// </summary>
[Collection("Speech")]
public class WebSocketServerTests : IDisposable
{
    private const string Speak = "[-603300083]", Pause = "[2015575189]", Resume = "[1305828323]", Events = "[-18431124]", Enable = "[-1941558983]";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "websocket-" + Guid.NewGuid().ToString("N"));
    private readonly BotSettings _settings = new BotSettings();
    private readonly ProfileRepository _profiles;
    private readonly VoiceHistoryStore _history = new VoiceHistoryStore();
    private readonly SpeechEngine _engine;
    private readonly SpeakerWebSocketServer _server;
    private readonly BlockingCollection<JObject> _answers = new BlockingCollection<JObject>();
    private WebSocket _client;

    static WebSocketServerTests()
    {
        // The stores keep their files in the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "websocket-tests-" + Guid.NewGuid()));
    }

    public WebSocketServerTests()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _dir);
        _settings.textToSpeech.DeviceGuid = new AudioDeviceNotifier().Devices.First().Identifier;
        _settings.websockets.Address = "127.0.0.1";
        _settings.websockets.Port = FreePort();
        _profiles = new ProfileRepository();
        _engine = new SpeechEngine(_settings, new ViewerCache(_settings, _profiles), _history);
        _server = new SpeakerWebSocketServer(_settings, _engine, _profiles);
    }

    public void Dispose()
    {
        (_client as IDisposable)?.Dispose();
        _server.StopServer();
        _engine.ShutdownBackendAsync();
        _history.Dispose();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void Connect()
    {
        _client = new WebSocket("ws://127.0.0.1:" + _settings.websockets.Port + _settings.websockets.Endpoint);
        _client.OnMessage += (s, e) => _answers.Add(JObject.Parse(e.Data));
        _client.Connect();
        Assert.Equal(WebSocketState.Open, _client.ReadyState);
    }

    /// <summary>Sends one request and returns its answer, which must carry the request's id.</summary>
    private JObject Send(string request, string id, JObject fields = null)
    {
        var message = fields ?? new JObject();
        message["[1490218798]"] = message["[-1138106081]"] = request;
        message["[-1400746950]"] = message["[2075375929]"] = id;
        _client.Send(message.ToString());
        Assert.True(_answers.TryTake(out var answer, 10000));
        Assert.Equal(id, (string)answer["[596557154]"]);
        return answer;
    }

    [Fact]
    public void ASpeakRequestIsSpokenAndAnsweredAndPauseAndResumeActOnTheEngine()
    {
        var initialized = new ManualResetEventSlim();
        _engine.Initialized += (s, e) => initialized.Set();
        _engine.InitializeEngines();
        Assert.True(initialized.Wait(20000));
        var profile = _profiles.AddProfile("Caster");
        _profiles.AddVoice(profile, new VoiceSettings { Name = "English_(America)", Volume = 1 });
        var played = new BlockingCollection<SpeechRequest>();
        _engine.SpeechPlayed += (s, e) => played.Add(e);

        Assert.True(_server.StartServer());
        Connect();
        var answer = Send(Speak, "s1", new JObject { ["[651179931]"] = "Caster", ["[1302796425]"] = "hello there" });

        Assert.Null(answer["error"]);
        Assert.True(played.TryTake(out var spoken, 20000));
        Assert.Equal("hello there", spoken.Text);
        Assert.Equal("s1", ((SpeechJob)spoken.Metadata).RequestId);
        Assert.Single(Directory.GetFiles(_dir));

        Send(Pause, "p1");
        Assert.True(_engine.IsPaused);
        Send(Resume, "r1");
        Assert.False(_engine.IsPaused);
    }

    [Fact]
    public void AHandlerThatThrowsIsAnsweredAndLaterCommandsStillRun()
    {
        Assert.True(_server.StartServer());
        Connect();

        // The events switch with a null value is answered as one with no value.
        Assert.Equal("[-1324589264]", (string)Send(Events, "e1", new JObject { ["[491794615]"] = null })["error"]);
        // A filter flag that is no flag throws inside the speak handler.
        Assert.NotNull(Send(Speak, "s1", new JObject { ["[651179931]"] = "Caster", ["[1302796425]"] = "hi", ["[1066651361]"] = "yes" })["error"]);
        Send(Pause, "p1");
        Assert.True(_engine.IsPaused);
    }

    [Fact]
    public void AClientThatClosesBeforeItsAnswerLeavesTheServerAnsweringOthers()
    {
        Assert.True(_server.StartServer());
        Connect();
        // The enable request is held in its handler until its client has closed.
        _settings.Enabled = false;
        var handling = new ManualResetEventSlim();
        var closed = new ManualResetEventSlim();
        _settings.PropertyChanged += (s, e) => { handling.Set(); closed.Wait(10000); };
        var message = new JObject { ["[1490218798]"] = Enable, ["[-1138106081]"] = Enable, ["[-1400746950]"] = "e1", ["[2075375929]"] = "e1" };
        _client.Send(message.ToString());
        Assert.True(handling.Wait(10000));
        _client.Close();
        closed.Set();

        Connect();
        Send(Pause, "p1");
        Assert.True(_engine.IsPaused);
    }

    [Fact]
    public void AfterAFailedStartTheServerStartsAgain()
    {
        var taken = new TcpListener(IPAddress.Loopback, _settings.websockets.Port);
        taken.Start();
        Assert.False(_server.StartServer());
        taken.Stop();

        Assert.True(_server.StartServer());
        Connect();
        Send(Pause, "p1");
        Assert.True(_engine.IsPaused);
    }
}
