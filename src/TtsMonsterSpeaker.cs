using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NAudio.Wave;
using NLayer;

using Speaker.Enums;

internal class TtsMonsterSpeaker : SpeechPlayer
{
    private string _apiToken;
    private string _voiceRef;
    private readonly TtsClient _ttsMonster;
    private List<NamedRecord> _sourceLines;

    public TtsMonsterSpeaker(string key, string voiceRef)
    {
        _apiToken = key;
        _voiceRef = voiceRef;
        _ttsMonster = CreateClient(_apiToken, _voiceRef);
        voiceType = VoiceType.TtsMonster;
    }

    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        // The raw list is kept so each VoiceDescriptor can refer back to its SourceLine.
        _sourceLines = await _ttsMonster.GetVoicesAsync().ConfigureAwait(false);
        var voices = new List<VoiceDescriptor>();
        voices.AddRange(_sourceLines
            .Select(b => new VoiceDescriptor(b))
            .OrderBy(b => b.DisplayName));
        return voices;
    }

    public override void Synthesize(SpeechRequest b)
    {
        // Blocks the caller until the audio has been generated and handed on.
        WaitForCompletion(SpeakAsync(b));
    }

    internal async Task SpeakAsync(SpeechRequest b)
    {
        var sourceLine = b.SourceVoice as NamedRecord;
        // CharacterCount is the text length.
        b.CharacterCount = b.Text.Length;

        var monsterResponse = await _ttsMonster.SynthesizeAsync(sourceLine, b.Text);
        // The service answers with MP3, decoded here to float samples at the file's own rate.
        monsterResponse.Position = 0;
        var mp3 = new MpegFile(monsterResponse);
        var audioData = new byte[mp3.Length];
        mp3.ReadSamples(audioData, 0, audioData.Length);
        b.AudioData = audioData;
        var fmt = WaveFormat.CreateIeeeFloatWaveFormat(mp3.SampleRate, mp3.Channels);

        var myWaveProvider = new BufferedWaveProvider(fmt);
        // Sizing the buffer to the whole response lets AddSamples take all the audio at once
        // without overflowing.
        myWaveProvider.BufferLength = audioData.Length;
        // With ReadFully off, reads return only the buffered bytes, so playback ends when the
        // audio runs out instead of padding with silence.
        myWaveProvider.ReadFully = false;
        myWaveProvider.AddSamples(audioData, 0, audioData.Length);
        b.OutputFormat = fmt;

        PlayAudio(myWaveProvider, VoiceType.TtsMonster, b.CorrelationId, b.Volume);

        // Disposed once the decoded audio has played.
        monsterResponse.Dispose();
    }

    internal static TtsClient CreateClient(string key, string voiceRef)
    {
        return new TtsClient(key, voiceRef);
    }

    internal static void WaitForCompletion(Task task)
    {
        task.Wait();
    }
}
