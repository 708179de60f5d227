using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using Xunit;

/// <summary>Runs alone, since every playback writes into whatever AUDIO_OUT_DIR is set at the time.</summary>
[CollectionDefinition("VoiceEngines", DisableParallelization = true)]
public class VoiceEnginesCollection : ICollectionFixture<HttpVoicesServer> { }

/// <summary>
/// Each engine enabled through SpeechEngine with the credentials the main window stores, its voices
/// listed and a text spoken on a stand-in device into AUDIO_OUT_DIR.
/// </summary>
[Collection("VoiceEngines")]
public class VoiceEnginesTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "engines-" + Guid.NewGuid().ToString("N"));
    private readonly BotSettings _settings = new BotSettings();
    private readonly VoiceHistoryStore _history;
    private readonly SpeechEngine _engine;

    static VoiceEnginesTests()
    {
        // The stores keep their files in the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "engines-tests-" + Guid.NewGuid()));
    }

    public VoiceEnginesTests()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _dir);
        _history = new VoiceHistoryStore();
        _engine = new SpeechEngine(_settings, new ViewerCache(_settings, new ProfileRepository()), _history);
    }

    public void Dispose()
    {
        _engine.ShutdownBackendAsync();
        _history.Dispose();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private TextToSpeechSettings Tts => _settings.textToSpeech;
    /// <summary>With an ampersand, as chat writes it, which markup must carry escaped.</summary>
    private const string SpokenText = "Hello from the cloud & the rain";

    /// <summary>
    /// Speaks with the engine's first voice, checks the one file played holds sound and gives its
    /// length; the audio kept on the request for saving is the audio played, with nothing after it.
    /// </summary>
    private TimeSpan SpeaksAloud(bool enabled, VoiceType type)
    {
        Assert.True(enabled);
        Assert.Contains(type, _engine.SupportedVoiceTypes);
        var voice = _engine.VoiceOptions.First(v => v.Provider == type);
        var played = new ManualResetEventSlim();
        string failure = null;
        SpeechRequest kept = null;
        _engine.SpeechPlayed += (s, e) => { kept = e; played.Set(); };
        _engine.SpeechFailed += (s, e) => { failure = e.ErrorMessage; played.Set(); };
        _engine.SpeakText(SpokenText, new VoiceSettings { Name = voice.DisplayName, Rate = 1, Pitch = 0, Volume = 1 }, null);

        // Markup made of hidden strings is spoken as its placeholders (Azure's runs half a
        // minute): what is still speaking after a while is cut, as a person would skip it.
        bool cut = !played.Wait(8000);
        if (cut) _engine.Stop();
        Assert.True(played.Wait(10000));
        Assert.Null(failure);
        using (var reader = new WaveFileReader(Assert.Single(Directory.GetFiles(_dir))))
        {
            var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
            int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
            Assert.Contains(samples.Take(read), v => Math.Abs(v) > 0.05f);
            if (!cut)
                Assert.InRange(kept.AudioData.Length / (double)kept.OutputFormat.AverageBytesPerSecond, reader.TotalTime.TotalSeconds - 0.05, reader.TotalTime.TotalSeconds + 0.05);
            return reader.TotalTime;
        }
    }

    [Fact]
    public async Task AmazonPollySpeaks()
    {
        Tts.AwsAccessKeyId = "key id";
        Tts.AwsSecretAccessKey = "secret";
        SpeaksAloud(await _engine.InitializeAwsAsync(), VoiceType.AmazonPolly);
    }

    [Fact]
    public async Task GoogleSpeaks()
    {
        Tts.GoogleJsonConfig = Path.GetTempFileName();
        File.WriteAllText(Tts.GoogleJsonConfig, "{}");
        SpeaksAloud(await _engine.InitializeGoogleAsync(), VoiceType.Google);
        File.Delete(Tts.GoogleJsonConfig);
    }

    [Fact]
    public async Task AzureSpeaks()
    {
        Tts.AzureSubscriptionKey = "key";
        Tts.AzureServiceRegion = "westeurope";
        SpeaksAloud(await _engine.InitializeAzureAsync(), VoiceType.MicrosoftAzure);
    }

    [Fact]
    public async Task WatsonSpeaks()
    {
        Tts.WatsonServiceFile = "http://127.0.0.1/watson";
        SpeaksAloud(await _engine.InitializeWatsonAsync(), VoiceType.Watson);
    }

    [Fact]
    public async Task WelderiaSpeaks()
    {
        Tts.WelderiaUsername = "user";
        Tts.WelderiaPassword = "secret";
        SpeaksAloud(await _engine.InitializeWelderiaAsync(), VoiceType.WelderiaCloud);
    }

    [Fact]
    public async Task CereVoiceSpeaks()
    {
        Tts.AllaVelUsername = "user";
        Tts.AllaVelPassword = "secret";
        var played = SpeaksAloud(await _engine.InitializeAllaVelAsync(), VoiceType.CereVoiceCloud);
        var voice = (CereVoice)_engine.VoiceOptions.First(v => v.Provider == VoiceType.CereVoiceCloud).Source;
        // The text alone is sent: the stand-in's speech of it is as long as espeak-ng's, within a fifth.
        using (var reader = new WaveFileReader(new MemoryStream(Espeak.Synthesize(SpokenText, voice.GetName()))))
            Assert.InRange(played, TimeSpan.FromTicks(reader.TotalTime.Ticks * 4 / 5), TimeSpan.FromTicks(reader.TotalTime.Ticks * 6 / 5));
    }

    /// <summary>The stand-in's voices score 50 (their votes are blank keys), below the default minimum of 85.</summary>
    [Fact]
    public async Task MideMexSpeaks()
    {
        Tts.MideMexClient = "client";
        Tts.MideMexSecret = "secret";
        Tts.MideMexMinimumQuality = 50;
        SpeaksAloud(await _engine.InitializeMideMexAsync(), VoiceType.MideMex);
    }

    [Fact]
    public async Task TtsMonsterSpeaks()
    {
        Tts.TtsMonsterUserId = "user";
        Tts.TtsMonsterApiKey = "key";
        var played = SpeaksAloud(await _engine.InitializeTtsMonsterAsync(), VoiceType.TtsMonster);
        var voice = (TtsMonsterVoice)_engine.VoiceOptions.First(v => v.Provider == VoiceType.TtsMonster).Source;
        // The whole text is played: the stand-in's MP3 is as long as espeak-ng's speech of it, within a fifth.
        using (var reader = new WaveFileReader(new MemoryStream(Espeak.Synthesize(SpokenText, voice.Name))))
            Assert.InRange(played, TimeSpan.FromTicks(reader.TotalTime.Ticks * 4 / 5), TimeSpan.FromTicks(reader.TotalTime.Ticks * 6 / 5));
    }

    /// <summary>The voices of an engine set up before, Watson's, still speak after the refusal.</summary>
    [Fact]
    public async Task AMissingGoogleConfigIsRefused()
    {
        Tts.WatsonServiceFile = "http://127.0.0.1/watson";
        var watson = await _engine.InitializeWatsonAsync();
        Tts.GoogleJsonConfig = Path.Combine(_dir, "missing.json");
        await Assert.ThrowsAsync<ServiceException>(() => _engine.InitializeGoogleAsync());
        Assert.DoesNotContain(VoiceType.Google, _engine.SupportedVoiceTypes);
        SpeaksAloud(watson, VoiceType.Watson);
    }

    /// <summary>The settings hold back an empty password, so the service's refusal is met in the registry the engine drives.</summary>
    [Fact]
    public async Task ARefusedWelderiaLoginThrows()
    {
        var registry = new SpeakerRegistry();
        var error = await Assert.ThrowsAsync<ResponseFailureException>(() => registry.RegisterWelderiaCloudAsync("user", ""));
        Assert.Equal("login and password are required", error.Message);
        Assert.Empty(registry.AvailableVoices);
        await registry.ShutdownAsync();
    }
}
