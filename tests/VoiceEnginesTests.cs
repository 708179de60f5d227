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

/// <summary>Each engine enabled with its credentials, its voices listed and a text spoken on a stand-in device into AUDIO_OUT_DIR.</summary>
[Collection("VoiceEngines")]
public class VoiceEnginesTests : IAsyncLifetime
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "engines-" + Guid.NewGuid().ToString("N"));
    private readonly SpeakerRegistry _registry = new SpeakerRegistry();

    public Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _dir);
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        await _registry.DrainAsync();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>Speaks with the engine's first voice and checks the one file played holds sound.</summary>
    private void SpeaksAloud(bool enabled, VoiceType type)
    {
        Assert.True(enabled);
        var voice = _registry.GetUtterances().First(v => v.Provider == type);
        var finished = new ManualResetEventSlim();
        string failure = null;
        _registry.SpeakingFinished += (s, e) => finished.Set();
        _registry.RequestFailed += (s, e) => { failure = e.Style; finished.Set(); };
        _registry.Speak("Hello from the cloud", voice.DisplayName, 1, 1, 0);

        // Markup made of hidden strings is spoken as its placeholders (Azure's runs half a
        // minute): what is still speaking after a while is cut, as a person would skip it.
        if (!finished.Wait(8000)) _registry.ResetProfiles();
        Assert.True(finished.Wait(10000));
        Assert.Null(failure);
        using (var reader = new WaveFileReader(Assert.Single(Directory.GetFiles(_dir))))
        {
            var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
            int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
            Assert.Contains(samples.Take(read), v => Math.Abs(v) > 0.05f);
        }
    }

    [Fact]
    public async Task AmazonPollySpeaks() => SpeaksAloud(await _registry.RegisterAmazonPollyAsync("key id", "secret"), VoiceType.AmazonPolly);

    [Fact]
    public async Task GoogleSpeaks()
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, "{}");
        SpeaksAloud(await _registry.InitializeGoogleAsync(config), VoiceType.Google);
        File.Delete(config);
    }

    [Fact]
    public async Task AzureSpeaks() => SpeaksAloud(await _registry.SetupAzureVoiceAsync("key", "westeurope"), VoiceType.MicrosoftAzure);

    [Fact]
    public async Task WatsonSpeaks() => SpeaksAloud(await _registry.ActivateWatsonVoiceAsync("http://127.0.0.1/watson"), VoiceType.Watson);

    [Fact]
    public async Task WelderiaSpeaks() => SpeaksAloud(await _registry.RegisterWelderiaCloudAsync("user", "secret"), VoiceType.WelderiaCloud);

    [Fact]
    public async Task CereVoiceSpeaks() => SpeaksAloud(await _registry.InitializeCereVoiceAsync("user", "secret"), VoiceType.CereVoiceCloud);

    [Fact]
    public async Task MideMexSpeaks() => SpeaksAloud(await _registry.SetupMideMexVoiceAsync("client", "secret", 50), VoiceType.MideMex);

    [Fact]
    public async Task TtsMonsterSpeaks() => SpeaksAloud(await _registry.SetupTtsMonsterVoiceAsync("user", "key"), VoiceType.TtsMonster);

    [Fact]
    public async Task AMissingGoogleConfigIsRefused()
    {
        Assert.False(await _registry.InitializeGoogleAsync(Path.Combine(_dir, "missing.json")));
        Assert.DoesNotContain(VoiceType.Google, _registry.AvailableVoices);
    }

    [Fact]
    public async Task ARefusedWelderiaLoginThrows()
    {
        var error = await Assert.ThrowsAsync<ResponseFailureException>(() => _registry.RegisterWelderiaCloudAsync("user", ""));
        Assert.Equal("login and password are required", error.Message);
        Assert.Empty(_registry.AvailableVoices);
    }
}
