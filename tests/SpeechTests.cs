using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using Xunit;

/// <summary>Runs alone, since every playback writes into whatever AUDIO_OUT_DIR is set at the time.</summary>
[CollectionDefinition("Speech", DisableParallelization = true)]
public class SpeechCollection { }

/// <summary>Speech through SpeechEngine built as the program builds it, with the Windows voices, played on a stand-in device into AUDIO_OUT_DIR.</summary>
[Collection("Speech")]
public class SpeechTests : IDisposable
{
    private const string Voice = "English_(America)";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid().ToString("N"));
    private readonly BotSettings _settings = new BotSettings();
    private readonly VoiceHistoryStore _history;
    private readonly SpeechEngine _engine;

    static SpeechTests()
    {
        // The stores keep their files in the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "speech-tests-" + Guid.NewGuid()));
    }

    public SpeechTests()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _dir);
        _settings.textToSpeech.DeviceGuid = new AudioDeviceNotifier().Devices.First(d => d.Name.StartsWith("Headphones")).Identifier;
        _history = new VoiceHistoryStore();
        _engine = new SpeechEngine(_settings, new ViewerCache(_settings, new ProfileRepository()), _history);
    }

    public void Dispose()
    {
        _engine.ShutdownBackendAsync();
        _history.Dispose();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private void Start()
    {
        var initialized = new ManualResetEventSlim();
        _engine.Initialized += (s, e) => initialized.Set();
        _engine.InitializeEngines();
        Assert.True(initialized.Wait(20000));
    }

    private void Speak(string text, string voice = Voice, double rate = 0, float volume = 1, object context = null, double pitch = 0) =>
        _engine.SpeakText(text, new VoiceSettings { Name = voice, Rate = rate, Pitch = pitch, Volume = volume }, _settings.textToSpeech.DeviceGuid, context ?? new DeviceRequest { Text = text });

    /// <summary>Acts from another thread shortly after the speech has started, as a person would.</summary>
    private void OnStarted(string text, Action act)
    {
        _engine.SpeechStarted += (s, e) => { if (e.Text.StartsWith(text)) Task.Run(async () => { await Task.Delay(300); act(); }); };
    }

    /// <summary>Counts the speeches played to their end or cut: the main window and the dialogs list them on SpeechPlayed.</summary>
    private CountdownEvent CountPlayed(int count)
    {
        var played = new CountdownEvent(count);
        _engine.SpeechPlayed += (s, e) => played.Signal();
        return played;
    }

    private string[] Played() => Directory.Exists(_dir) ? Directory.GetFiles(_dir).OrderBy(f => f).ToArray() : new string[0];

    /// <summary>Seconds of sound in the file, whether any sample is well above silence, and the loudest sample.</summary>
    private static (double seconds, bool loud, float peak) Audio(string file)
    {
        using (var reader = new WaveFileReader(file))
        {
            var sound = reader.ToSampleProvider();
            var samples = new float[reader.WaveFormat.SampleRate];
            float peak = 0;
            int read;
            while ((read = sound.Read(samples, 0, samples.Length)) > 0)
                peak = Math.Max(peak, samples.Take(read).Max(v => Math.Abs(v)));
            return (reader.TotalTime.TotalSeconds, peak > 0.05f, peak);
        }
    }

    [Fact]
    public void TwoTextsArePlayedInTurnOnTheChosenDevice()
    {
        Start();
        var played = CountPlayed(2);
        var started = new System.Collections.Concurrent.ConcurrentQueue<SpeechRequest>();
        _engine.SpeechStarted += (s, e) => started.Enqueue(e);
        Speak("one", rate: 1);
        Speak("two");

        Assert.True(played.Wait(20000));
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.All(files, f => Assert.Contains(_settings.textToSpeech.DeviceGuid.ToString(), Path.GetFileName(f)));
        Assert.All(files, f => Assert.True(Audio(f).loud));
        // The viewer's rate and pitch reach the request under their own names.
        Assert.True(SpinWait.SpinUntil(() => started.Count == 2, 20000));
        Assert.Equal(new[] { "one", "two" }, started.Select(e => e.Text));
        Assert.Equal(1, started.First().SpeakingRate);
        Assert.Equal(0, started.First().Pitch);
    }

    /// <summary>A Windows voice speaks faster at a higher rate, and at its own pace whatever the pitch.</summary>
    [Fact]
    public void TheRateSetsThePaceAndThePitchDoesNot()
    {
        Start();
        var played = CountPlayed(3);
        const string text = "one two three four five six seven eight nine ten";
        Speak(text);
        Speak(text, rate: 5);
        Speak(text, pitch: 5);

        Assert.True(played.Wait(30000));
        var seconds = Played().Select(f => Audio(f).seconds).ToArray();
        Assert.Equal(3, seconds.Length);
        Assert.True(seconds[1] < seconds[0] * 0.75);
        Assert.InRange(seconds[2], seconds[0] * 0.85, seconds[0] * 1.15);
    }

    [Fact]
    public void TheBotVolumeStandsInForAViewerVolumeLeftAtOne()
    {
        Start();
        var played = CountPlayed(2);
        _settings.Volume = 0.2f;
        Speak("one", volume: 1);
        Speak("one", volume: 0.9f);

        Assert.True(played.Wait(20000));
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.True(Audio(files[0]).peak < Audio(files[1]).peak * 0.5);
    }

    [Fact]
    public void APauseDuringSpeechHoldsTheQueueUntilResumed()
    {
        Start();
        var played = CountPlayed(2);
        OnStarted("one", _engine.Pause);
        Speak("one two three four five");
        Speak("six");

        Assert.False(played.Wait(2500));
        Assert.Single(Played());
        Assert.Equal(1, _engine.QueuedSpeechCount);
        Assert.Equal(State.Paused.ToString(), _engine.CurrentStateName);

        _engine.Resume();
        Assert.True(played.Wait(20000));
        Assert.Equal(2, Played().Length);
    }

    [Fact]
    public void SkippingCutsTheCurrentSpeechAndTheNextFollows()
    {
        Start();
        var played = CountPlayed(2);
        OnStarted("one", () => { if (_engine.IsAvailable) _engine.Stop(); });
        Speak("one two three four five six seven eight nine ten");
        Speak("eleven");

        Assert.True(played.Wait(20000));
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.True(Audio(files[0]).seconds < 1.5);
        Assert.True(Audio(files[1]).loud);
    }

    [Fact]
    public void ClearingDropsWhatIsQueuedButNotWhatIsSpeaking()
    {
        Start();
        var played = CountPlayed(1);
        OnStarted("one", _engine.ClearQueue);
        Speak("one two three four five");
        Speak("six");
        Speak("seven");

        Assert.True(played.Wait(20000));
        Thread.Sleep(1000);
        Assert.Single(Played());
        Assert.True(Audio(Played()[0]).loud);
        Assert.Equal(0, _engine.QueuedSpeechCount);
    }

    [Fact]
    public void StoppingCutsTheCurrentSpeechAndNothingQueuedFollows()
    {
        Start();
        var played = CountPlayed(1);
        OnStarted("one", () => { _engine.ClearQueue(); _engine.Stop(); });
        Speak("one two three four five six seven eight nine ten");
        Speak("eleven");

        Assert.True(played.Wait(20000));
        Thread.Sleep(1000);
        Assert.Single(Played());
        Assert.True(Audio(Played()[0]).seconds < 1.5);
    }

    /// <summary>A text waiting for an engine turned off meanwhile is reported failed, as a person turning it off would expect.</summary>
    [Fact]
    public void ATextWaitingForAnEngineTurnedOffFails()
    {
        Start();
        var played = CountPlayed(1);
        var failed = new ManualResetEventSlim();
        _engine.SpeechFailed += (s, e) => failed.Set();
        OnStarted("one", () => _engine.DeactivateEngineAsync(VoiceType.SAPI5).Wait());
        Speak("one two three four five");
        Speak("six");

        Assert.True(played.Wait(20000));
        Assert.True(failed.Wait(20000));
        Assert.Single(Played());
        Assert.DoesNotContain(VoiceType.SAPI5, _engine.SupportedVoiceTypes);
    }

    [Fact]
    public void OnlyTheEnabledEnginesThatAreSetUpStart()
    {
        _settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.AmazonPolly);
        Start();

        Assert.Equal(VoiceType.SAPI5, Assert.Single(_engine.SupportedVoiceTypes));
        Assert.Contains(_engine.VoiceOptions, v => v.DisplayName == Voice);
        Assert.All(_engine.VoiceOptions, v => Assert.Equal(VoiceType.SAPI5, v.Provider));
    }

    [Fact]
    public void ARandomVoiceLeftByTheIgnoredVoicesIsKeptForTheViewer()
    {
        Start();
        var played = CountPlayed(1);
        var viewer = new Viewer { Id = "speech-" + Guid.NewGuid(), Name = "viewer" };
        _engine.ApplyIgnoredVoices(new IgnoreProfile { Voices = new System.Collections.ObjectModel.ObservableCollection<string>(_engine.VoiceOptions.Select(v => v.DisplayName).Where(n => n != Voice)) });
        // The engine keeps the voice before it passes the start on; playback runs on meanwhile.
        var started = new ManualResetEventSlim();
        _engine.SpeechStarted += (s, e) => started.Set();
        Speak("one", Module.o<string>(532506103), context: new VoiceAssignment { User = viewer, Message = "one" });

        Assert.True(played.Wait(20000));
        Assert.True(started.Wait(20000));
        Assert.Single(Played());
        Assert.Equal(Voice, viewer.LastVoice.Name);
        Assert.Equal(_settings.textToSpeech.DeviceGuid, viewer.LastVoiceDevice);
        Assert.Equal(Voice, _history.GetPastVoicesFor(viewer).Single().ToSettings().Name);
    }

    [Fact]
    public void AnUnknownVoiceIsRefused()
    {
        Start();
        Assert.Throws<VoiceNotFoundException>(() => Speak("one", "No such voice"));
        Assert.Equal(0, _engine.QueuedSpeechCount);
    }
}
