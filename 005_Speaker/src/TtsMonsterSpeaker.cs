using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NAudio.Wave;

using Speaker.Enums;

internal class TtsMonsterSpeaker : SpeechPlayer
{
    private string _apiToken;
    private string _voiceRef;
    private readonly TtsMonsterClient _ttsMonster;
    private List<SourceLine> _sourceLines;

    public TtsMonsterSpeaker(string key, string voiceRef)
    {
        _apiToken = key;
        _voiceRef = voiceRef;
        _ttsMonster = CreateClient(_apiToken, _voiceRef);
        currentVoice = VoiceType.TtsMonster;
    }

    public override async Task<List<VoiceDescriptor>> PopulateVoices()
    {
        // The raw list is kept so each VoiceDescriptor can refer back to its SourceLine.
        _sourceLines = await _ttsMonster.GetVoicesListAsync().ConfigureAwait(false);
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
        var sourceLine = b.SourceVoice as SourceLine;
        // Priority is the text length, so longer messages get higher values.
        b.Priority = b.Text.Length;

        var monsterResponse = await _ttsMonster.GenerateSpeechAsync(sourceLine, b.Text);
        var audioData = monsterResponse.GetBuffer();
        b.AudioData = audioData;
        var fmt = new WaveFormat(32000, 16, 1);

        var myWaveProvider = new BufferedWaveProvider(fmt);
        // Sizing the buffer to the whole response lets AddSamples take all the audio at once
        // without overflowing.
        myWaveProvider.BufferLength = audioData.Length;
        // With ReadFully off, reads return only the buffered bytes, so playback ends when the
        // audio runs out instead of padding with silence.
        myWaveProvider.ReadFully = false;
        myWaveProvider.AddSamples(monsterResponse.GetBuffer(), 0, (int)monsterResponse.Length);
        b.OutputFormat = fmt;

        AnalyseSpeechAndTransmitToVRChat(myWaveProvider, VoiceType.MideMex, b.CorrelationId, b.Volume);

        // Dispose only after analysis, because the wave provider was filled from this response's
        // buffer.
        monsterResponse.Dispose();
    }

    internal static TtsMonsterClient CreateClient(string key, string voiceRef)
    {
        return new TtsMonsterClient(key, voiceRef);
    }

    internal static void WaitForCompletion(Task task)
    {
        task.Wait();
    }
}
