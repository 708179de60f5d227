using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using Xunit;

/// <summary>Speech through SpeakerRegistry with the Windows voices, played on a stand-in device into AUDIO_OUT_DIR.</summary>
public class SpeechTests : IAsyncLifetime
{
    private const string Voice = "English_(America)";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid().ToString("N"));
    private readonly SpeakerRegistry _registry = new SpeakerRegistry();
    private readonly Guid? _device = new DownloadService().Devices.First(d => d.Prefix.StartsWith("Headphones")).Identifier;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", _dir);
        await _registry.RegisterVoiceAsync(VoiceType.SAPI5);
    }

    public async Task DisposeAsync()
    {
        await _registry.DrainAsync();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private void Speak(string text, object state = null) => _registry.Speak(text, Voice, 0, 1, 0, _device, state);

    /// <summary>Acts from another thread shortly after the speech has started, as a person would.</summary>
    private void OnStarted(Func<SpeechRequest, bool> which, Action act)
    {
        _registry.SpeakingStarted += (s, e) => { if (which(e)) Task.Run(async () => { await Task.Delay(300); act(); }); };
    }

    private CountdownEvent CountFinished(int count)
    {
        var finished = new CountdownEvent(count);
        _registry.SpeakingFinished += (s, e) => finished.Signal();
        return finished;
    }

    private string[] Played() => Directory.Exists(_dir) ? Directory.GetFiles(_dir).OrderBy(f => f).ToArray() : new string[0];

    /// <summary>Seconds of sound in the file and whether any sample is well above silence.</summary>
    private static (double seconds, bool loud) Audio(string file)
    {
        using (var reader = new WaveFileReader(file))
        {
            var sound = reader.ToSampleProvider();
            var samples = new float[reader.WaveFormat.SampleRate];
            bool loud = false;
            int read;
            while ((read = sound.Read(samples, 0, samples.Length)) > 0)
                loud |= samples.Take(read).Any(v => Math.Abs(v) > 0.05f);
            return (reader.TotalTime.TotalSeconds, loud);
        }
    }

    [Fact]
    public void TwoTextsArePlayedInTurnOnTheChosenDevice()
    {
        var finished = CountFinished(2);
        Speak("one");
        Speak("two");

        Assert.True(finished.Wait(20000));
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.All(files, f => Assert.Contains(_device.ToString(), Path.GetFileName(f)));
        Assert.All(files, f => Assert.True(Audio(f).loud));
    }

    [Fact]
    public void APauseDuringSpeechHoldsTheQueueUntilResumed()
    {
        var finished = CountFinished(2);
        OnStarted(e => e.Text == "one", _registry.Pause);
        Speak("one");
        Speak("two");

        Assert.False(finished.Wait(2500));
        Assert.Single(Played());
        Assert.Single(_registry.GetPendingRequests());
        Assert.Equal(State.Paused, _registry.GetState());

        _registry.Resume();
        Assert.True(finished.Wait(20000));
        Assert.Equal(2, Played().Length);
    }

    [Fact]
    public void SkippingStopsTheCurrentSpeechAndTheNextFollows()
    {
        var finished = CountFinished(2);
        OnStarted(e => e.Text.StartsWith("one"), _registry.ResetProfiles);
        Speak("one two three four five six seven eight nine ten");
        Speak("eleven");

        Assert.True(finished.Wait(20000));
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.True(Audio(files[0]).seconds < 1.5);
        Assert.True(Audio(files[1]).loud);
    }

    [Fact]
    public void ClearingDropsWhatIsQueuedButNotWhatIsSpeaking()
    {
        var finished = CountFinished(1);
        OnStarted(e => e.Text == "one", _registry.ClearQueue);
        Speak("one");
        Speak("two");
        Speak("three");

        Assert.True(finished.Wait(20000));
        Thread.Sleep(1000);
        Assert.Single(Played());
        Assert.Empty(_registry.GetPendingRequests());
    }

    [Fact]
    public void StoppingAViewersSpeechCutsItAndPassesOverTheirQueuedOnes()
    {
        var finished = CountFinished(2);
        var buffered = new ManualResetEventSlim();
        PlaybackFlags flags = null;
        _registry.RequestBuffered += (s, e) => buffered.Set();
        OnStarted(e => e.Metadata as string == "troll", () => flags = _registry.FilterRequests(r => r.Metadata as string == "troll"));
        Speak("one two three four five six seven eight nine ten", "troll");
        Speak("hello", "friend");
        Speak("eleven twelve", "troll");

        Assert.True(finished.Wait(20000));
        Assert.True(buffered.Wait(5000));
        Assert.True(flags.IsPlaying);
        Assert.Equal(1, flags.LoopCount);
        var files = Played();
        Assert.Equal(2, files.Length);
        Assert.True(Audio(files[0]).seconds < 1.5);
    }

    [Fact]
    public void ARandomVoiceIsPickedWhenOnlyOneIsLeft()
    {
        var finished = CountFinished(1);
        _registry.LoadUtterances(_registry.GetUtteranceTexts().Where(n => n != Voice).ToList());
        _registry.Speak("one", Module.o<string>(532506103), 1, 1, 1, _device);

        Assert.True(finished.Wait(20000));
        Assert.Single(Played());
    }

    [Fact]
    public void AnUnknownVoiceIsRefused()
    {
        Assert.Throws<SpeechMessageException>(() => _registry.Speak("one", "No such voice"));
        Assert.Empty(_registry.GetPendingRequests());
    }
}
