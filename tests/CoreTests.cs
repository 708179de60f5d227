using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Runs alone: playback writes into the one AUDIO_OUT_DIR, and the companion port is one.</summary>
[CollectionDefinition("Core", DisableParallelization = true)]
public class CoreCollection { }

/// <summary>
/// The companion tool's UDP messages (port 6669) acting on the Twitch core built from the services
/// the program registers for it. The message keys are hidden strings: the sender uses their
/// placeholders.
/// </summary>
[Collection("Core")]
public class CoreTests : IDisposable
{
    private readonly string _audio = Path.Combine(Path.GetTempPath(), "core-audio-" + Guid.NewGuid().ToString("N"));
    private readonly string _profile = "companion-" + Guid.NewGuid().ToString("N");
    private readonly ServiceProvider _services;
    private readonly ConnectionHandler _core;
    private readonly SpeechEngine _engine;

    static CoreTests()
    {
        // The stores keep their files in the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid()));
    }

    public CoreTests()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _audio);
        var settings = new BotSettings();
        settings.textToSpeech.DeviceGuid = new AudioDeviceNotifier().Devices.First(d => d.Name.StartsWith("Headphones")).Identifier;
        // The program's own services, as Program.Main builds them.
        _services = AppBootstrap.CreateServices(settings);
        _core = _services.GetRequiredService<ConnectionHandler>();
        _engine = _services.GetRequiredService<SpeechEngine>();
        var initialized = new ManualResetEventSlim();
        _engine.Initialized += (s, e) => initialized.Set();
        _engine.InitializeEngines();
        Assert.True(initialized.Wait(20000));
        var profiles = _services.GetRequiredService<ProfileRepository>();
        profiles.AddVoice(profiles.AddProfile(_profile), new VoiceSettings { Name = "English_(America)", Volume = 1 });
    }

    public void Dispose()
    {
        _core.Shutdown();
        _engine.ShutdownBackendAsync();
        _services.Dispose();
        if (Directory.Exists(_audio)) Directory.Delete(_audio, true);
    }

    /// <summary>A companion message: the key the listener looks for, its type, and the type's fields.</summary>
    internal static void Send(int type, params (int key, object value)[] fields)
    {
        var json = new JObject { ["[-211745112]"] = true, ["[-785942123]"] = "[" + type + "]" };
        foreach (var (key, value) in fields)
            json["[" + key + "]"] = JToken.FromObject(value);
        var bytes = Encoding.UTF8.GetBytes(json.ToString());
        using (var udp = new UdpClient())
            udp.Send(bytes, bytes.Length, "127.0.0.1", 6669);
    }

    /// <summary>Speak a text as a user, with the voice of a profile named in the message.</summary>
    private void Speak(string text) => Send(1711905599, (-1400746950, "companion"), (1966988985, _profile), (1456654994, text));

    /// <summary>Counts the speeches played to their end (the engine reports them on SpeechPlayed).</summary>
    private CountdownEvent CountPlayed(int count)
    {
        var played = new CountdownEvent(count);
        _engine.SpeechPlayed += (s, e) => played.Signal();
        return played;
    }

    private string[] Played() => Directory.Exists(_audio) ? Directory.GetFiles(_audio) : new string[0];

    [Fact]
    public void ATextSentByTheCompanionIsSpoken()
    {
        var played = CountPlayed(1);
        string spoken = null;
        _engine.SpeechStarted += (s, e) => spoken = e.Text;

        Speak("hello from the companion");

        Assert.True(played.Wait(20000));
        Assert.Equal("hello from the companion", spoken);
        Assert.Single(Played());
    }

    [Fact]
    public void TheCompanionPausesAndResumesSpeech()
    {
        var played = CountPlayed(2);
        _engine.SpeechStarted += (s, e) => { if (e.Text.StartsWith("one")) Send(305200595); };

        Speak("one two three four five");
        Speak("six");

        Assert.False(played.Wait(3000));
        Assert.True(_engine.IsPaused);
        Assert.Single(Played());

        Send(-1119235874);
        Assert.True(played.Wait(20000));
        Assert.Equal(2, Played().Length);
    }

    [Fact]
    public void AMessageWithoutAViewerIdLeavesTheListenerRunning()
    {
        var played = CountPlayed(1);

        // The viewer-state message with a name but no id finds no viewer and changes nothing.
        Send(537641974, (-1901946643, "[-1196216453]"), (1866026084, "nobody"));
        Speak("still listening");

        Assert.True(played.Wait(20000));
    }

    [Fact]
    public void AMessageWhoseTypeIsAnObjectLeavesTheListenerRunning()
    {
        var played = CountPlayed(1);

        var bytes = Encoding.UTF8.GetBytes(new JObject { ["[-211745112]"] = true, ["[-785942123]"] = new JObject { ["name"] = "speak" } }.ToString());
        using (var udp = new UdpClient())
            udp.Send(bytes, bytes.Length, "127.0.0.1", 6669);
        Speak("still listening");

        Assert.True(played.Wait(20000));
    }
}
