/*
 * Turns text into speech through a remote TTS client and plays it locally. Fetching voices caches
 * the service's list and returns descriptors sorted by display name. Synthesize blocks until
 * SpeakAsync finishes. SpeakAsync sends the text, decodes the MP3 reply, stores the samples and
 * format on the request, then buffers and plays them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NAudio.Wave;
using NLayer;

using Speaker.Enums;

internal class TtsMonsterSpeaker : SpeechPlayer
{
    private string _userId;
    private string _apiKey;
    private readonly TtsClient _ttsMonster;
    private List<TtsMonsterVoice> _voices;

    public TtsMonsterSpeaker(string userId, string apiKey)
    {
        _userId = userId;
        _apiKey = apiKey;
        _ttsMonster = CreateClient(_userId, _apiKey);
        voiceType = VoiceType.TtsMonster;
    }

    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        // The raw list is kept so each VoiceDescriptor can refer back to its TtsMonsterVoice.
        _voices = await _ttsMonster.GetVoicesAsync().ConfigureAwait(false);
        var voices = new List<VoiceDescriptor>();
        voices.AddRange(_voices
            .Select(b => new VoiceDescriptor(b))
            .OrderBy(b => b.DisplayName));
        return voices;
    }

    public override void Synthesize(SpeechRequest request)
    {
        WaitForCompletion(SpeakAsync(request));
    }

    internal async Task SpeakAsync(SpeechRequest request)
    {
        var voice = request.SourceVoice as TtsMonsterVoice;
        // CharacterCount is the text length.
        request.CharacterCount = request.Text.Length;

        var monsterResponse = await _ttsMonster.SynthesizeAsync(voice, request.Text);
        // The service answers with MP3, decoded here to float samples at the file's own rate.
        monsterResponse.Position = 0;
        var mp3 = new MpegFile(monsterResponse);
        var audioData = new byte[mp3.Length];
        mp3.ReadSamples(audioData, 0, audioData.Length);
        request.AudioData = audioData;
        var fmt = WaveFormat.CreateIeeeFloatWaveFormat(mp3.SampleRate, mp3.Channels);

        var waveProvider = new BufferedWaveProvider(fmt);
        // Sized to the whole clip so AddSamples can take it in one call; a smaller buffer would
        // overflow.
        waveProvider.BufferLength = audioData.Length;
        // With ReadFully off, reads stop once the buffer drains, so playback ends with the clip
        // instead of padding with silence.
        waveProvider.ReadFully = false;
        waveProvider.AddSamples(audioData, 0, audioData.Length);
        request.OutputFormat = fmt;

        PlayAudio(waveProvider, VoiceType.TtsMonster, request.DeviceId, request.Volume);

        // Disposed once the decoded audio has played.
        monsterResponse.Dispose();
    }

    internal static TtsClient CreateClient(string userId, string apiKey)
    {
        return new TtsClient(userId, apiKey);
    }

    internal static void WaitForCompletion(Task task)
    {
        // Blocks the calling thread, and a failure in the task surfaces as an AggregateException.
        task.Wait();
    }
}
