using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using TwitchSpeaker.Enums;
using Xunit;

/// <summary>The stand-in server on a free port, with the Streamlabs and StreamElements addresses pointed at it.</summary>
public class DonationsServer : HttpVoicesServer
{
    public DonationsServer()
    {
        Environment.SetEnvironmentVariable("STREAMLABS_URL", Url.Replace("http:", "ws:") + "streamlabs/socket.io/");
        Environment.SetEnvironmentVariable("STREAMELEMENTS_URL", Url.Replace("http:", "ws:") + "streamelements/socket.io/?EIO=3&transport=websocket");
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "donations-tests-" + Guid.NewGuid()));
    }
}

/// <summary>Runs alone, since every playback writes into whatever AUDIO_OUT_DIR is set at the time.</summary>
[CollectionDefinition("Donations", DisableParallelization = true)]
public class DonationsCollection : ICollectionFixture<DonationsServer> { }

/// <summary>Streamlabs donations and merch, and StreamElements tips, from the stand-in server spoken through SpeechEngine.</summary>
[Collection("Donations")]
public class DonationsTests : IDisposable
{
    private readonly DonationsServer _server;
    private readonly BotSettings _settings = new BotSettings { Enabled = true };
    private readonly ProfileRepository _profiles = new ProfileRepository();
    private readonly VoiceHistoryStore _history = new VoiceHistoryStore();
    private readonly SpeechEngine _engine;
    private readonly BlockingCollection<string> _spoken = new BlockingCollection<string>();

    public DonationsTests(DonationsServer server)
    {
        _server = server;
        _settings.textToSpeech.DeviceGuid = new AudioDeviceNotifier().Devices.First().Identifier;
        var profile = _profiles.AddProfile("Alerts");
        _profiles.AddVoice(profile, new VoiceSettings { Name = "English_(America)", Rate = 0, Pitch = 0, Volume = 1 });
        _settings.DefaultVoice = profile.Id;
        _settings.events.EventStrings = new ObservableCollection<EventEntry>
        {
            new EventEntry(EventString.Donation, 1f, "%user% donated %amount% %currency%: %message%", true),
            new EventEntry(EventString.Merchandise, 1f, "%user% bought %item%", true),
            new EventEntry(EventString.StreamElementsTip, 1f, "%user% tipped %amount%: %message%", true)
        };

        _engine = new SpeechEngine(_settings, new ViewerCache(_settings, _profiles), _history);
        var initialized = new ManualResetEventSlim();
        _engine.Initialized += (s, e) => initialized.Set();
        _engine.SpeechStarted += (s, e) => _spoken.Add(e.Text);
        _engine.InitializeEngines();
        Assert.True(initialized.Wait(20000));
    }

    public void Dispose()
    {
        _engine.ShutdownBackendAsync();
        _history.Dispose();
    }

    private string NextSpoken()
    {
        Assert.True(_spoken.TryTake(out var text, 20000), "nothing was spoken");
        return text;
    }

    private EventSocketClient ConnectStreamlabs(TokenStore tokens)
    {
        var client = new EventSocketClient(_settings, tokens, new ViewerCache(_settings, _profiles), _profiles, _engine);
        var connected = new ManualResetEventSlim();
        client.Connected += (s, e) => connected.Set();
        client.InitializeAsync().Wait();
        Assert.True(connected.Wait(10000));
        return client;
    }

    [Fact]
    public void StreamlabsDonationsAndMerchAreSpokenWithTheirAlertTexts()
    {
        using (var tokens = TokenStore.Open())
        {
            tokens.SaveTokens(KnownGuids.StreamlabsKey, "socket-token", null, 0);
            var client = ConnectStreamlabs(tokens);

            _server.Post("streamlabs", @"{""type"":""event"",""for"":""alerts"",""message"":[
                {""type"":""donation"",""id"":""d1"",""user"":""Ann"",""amount"":5.5,""currency"":""USD"",""message"":""keep going""},
                {""type"":""merch"",""user"":""Ben"",""message"":""a mug"",""item"":""Mug""}]}");

            Assert.Equal("Ann donated 5.5 USD: keep going", NextSpoken());
            Assert.Equal("Ben bought Mug", NextSpoken());
            client.Disconnect(true);
        }
    }

    [Fact]
    public void ADonationUnderTheMinimumIsNotSpoken()
    {
        _settings.events.DonationMinAmount = 5;
        using (var tokens = TokenStore.Open())
        {
            tokens.SaveTokens(KnownGuids.StreamlabsKey, "socket-token", null, 0);
            var client = ConnectStreamlabs(tokens);

            _server.Post("streamlabs", @"{""type"":""event"",""message"":[
                {""type"":""donation"",""user"":""Low"",""amount"":4.99,""currency"":""USD"",""message"":""small""},
                {""type"":""donation"",""user"":""Even"",""amount"":5,""currency"":""USD"",""message"":""enough""}]}");

            Assert.Equal("Even donated 5 USD: enough", NextSpoken());
            client.Disconnect(true);
        }
    }

    [Fact]
    public void StreamlabsReconnectsAfterAnUnendedCloseWhenSetTo()
    {
        _settings.streamlabs.AutoReconnect = true;
        using (var tokens = TokenStore.Open())
        {
            tokens.SaveTokens(KnownGuids.StreamlabsKey, "socket-token", null, 0);
            var client = ConnectStreamlabs(tokens);
            var reconnected = new ManualResetEventSlim();
            client.Connected += (s, e) => reconnected.Set();

            client.Disconnect();

            Assert.True(reconnected.Wait(10000));
            _server.Post("streamlabs", @"{""type"":""event"",""message"":[{""type"":""donation"",""user"":""Dee"",""amount"":2,""currency"":""GBP"",""message"":""back""}]}");
            Assert.Equal("Dee donated 2 GBP: back", NextSpoken());
            client.Disconnect(true);
        }
    }

    [Fact]
    public void StreamlabsWithoutATokenDoesNotConnect()
    {
        using (var tokens = TokenStore.Open())
        {
            tokens.DeleteToken(KnownGuids.StreamlabsKey);
            var client = new EventSocketClient(_settings, tokens, new ViewerCache(_settings, _profiles), _profiles, _engine);
            var logged = new BlockingCollection<string>();
            client.LogReceived += (s, e) => logged.Add(e.Item2);
            client.InitializeAsync().Wait();

            Assert.Equal("No token available.", logged.Take());
            Assert.False(client.IsInitialized);
        }
    }

    [Fact]
    public void AStreamElementsTipIsSpokenWithItsAlertText()
    {
        var client = new TipSpeakerClient(_settings, _profiles, _engine);
        var joined = new ManualResetEventSlim();
        client.Joined += (s, e) => joined.Set();
        client.ConnectAsync().Wait();
        Assert.True(joined.Wait(10000));

        _server.Post("streamelements", @"{""type"":""events"",""provider"":""twitch"",""data"":{""type"":""tip"",""user"":""Cleo"",""amount"":3,""currency"":""EUR"",""message"":""for the stream""}}");

        Assert.Equal("Cleo tipped 3: for the stream", NextSpoken());
        client.Stop();
    }

    [Fact]
    public void AnEventWithoutItsBodyIsSkippedAndTheNextIsStillSpoken()
    {
        using (var tokens = TokenStore.Open())
        {
            tokens.SaveTokens(KnownGuids.StreamlabsKey, "socket-token", null, 0);
            var streamlabs = ConnectStreamlabs(tokens);

            _server.Post("streamlabs", @"{""type"":""event"",""for"":""alerts""}");
            _server.Post("streamlabs", @"{""type"":""event"",""message"":[{""type"":""donation"",""user"":""Eve"",""amount"":1,""currency"":""USD"",""message"":""still here""}]}");

            Assert.Equal("Eve donated 1 USD: still here", NextSpoken());
            streamlabs.Disconnect(true);
        }

        var streamElements = new TipSpeakerClient(_settings, _profiles, _engine);
        var joined = new ManualResetEventSlim();
        streamElements.Joined += (s, e) => joined.Set();
        streamElements.ConnectAsync().Wait();
        Assert.True(joined.Wait(10000));

        _server.Post("streamelements", @"{""type"":""events"",""provider"":""twitch""}");
        _server.Post("streamelements", @"{""type"":""events"",""provider"":""twitch"",""data"":{""type"":""tip"",""user"":""Finn"",""amount"":2,""currency"":""EUR"",""message"":""still here""}}");

        Assert.Equal("Finn tipped 2: still here", NextSpoken());
        streamElements.Stop();
    }
}
