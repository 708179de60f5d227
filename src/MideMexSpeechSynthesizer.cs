using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Speaker.Enums;

internal class MideMexSpeechSynthesizer : SpeechPlayer
{
    // fields
    private string _key;
    private string _secret;

    private readonly MidemexClient _service;
    private List<MideMexVoice> _voices;
    private int _minQuality = 85;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="MideMexSpeechSynthesizer" /> class.
    /// </summary>
    public MideMexSpeechSynthesizer(string key, string secret, int minQuality = 85)
    {
        this._key = key;
        this._secret = secret;
        this._minQuality = minQuality;
        this._service = new MidemexClient(key, secret);
        voiceType = VoiceType.MideMex;
    }

    /// <summary>
    /// Gets the list of voices asynchronous.
    /// </summary>
    /// <returns></returns>
    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        var voices = await _service.GetVoicesAsync(0).ConfigureAwait(false);
        // The unfiltered list is kept, including voices below the quality threshold.
        _voices = voices;

        var response = new List<VoiceDescriptor>();
        response.AddRange(
            from v in _voices
            where v.GetQuality() >= _minQuality     // compleet uitfilteren voor goede kwaliteit
            select new VoiceDescriptor(v) into item
            orderby item.DisplayName
            select item);

        return response;
    }

    /// <summary>
    /// Overrides the internal speak method.
    /// </summary>
    /// <param name="prompt">The prompt.</param>
    public override void Synthesize(SpeechRequest prompt)
    {
        // Blocks the caller until the audio is fetched and queued, not until it has played.
        SpeakAsync(prompt).Wait();
    }

    /// <summary>
    /// Overrides the internal speak method.
    /// </summary>
    /// <param name="prompt">The prompt.</param>
    internal async Task SpeakAsync(SpeechRequest prompt)
    {
        var voice = prompt.SourceVoice as MideMexVoice;
        // CharacterCount is the text length, one per character.
        prompt.CharacterCount = prompt.Text.Length;

        var stream = await _service.SynthesizeSpeechAsync(voice, prompt.Text);
        // Only the bytes written are kept: GetBuffer returns the whole backing array, which can be
        // longer than the audio, and only its first stream.Length bytes are samples.
        var bytes = stream.ToArray();

        var waveFormat = new NAudio.Wave.WaveFormat(22050, 16, 1);
        var bufferedWaveProvider = new NAudio.Wave.BufferedWaveProvider(waveFormat);
        // Sizing the buffer to the whole clip ensures AddSamples never overflows and drops audio,
        // however long the text.
        bufferedWaveProvider.BufferLength = bytes.Length;
        bufferedWaveProvider.AddSamples(stream.GetBuffer(), 0, (int) stream.Length);

        prompt.OutputFormat = waveFormat;
        // With ReadFully off, playback ends once the buffered samples are consumed instead of
        // padding with silence forever.
        bufferedWaveProvider.ReadFully = false;

        prompt.AudioData = bytes;
        PlayAudio(bufferedWaveProvider, VoiceType.MideMex, prompt.DeviceId, prompt.Volume);
        
        // Disposed only after the bytes were copied into the provider; the array stays reachable
        // through AudioData.
        stream.Dispose();
    }
}

public class VoiceHolder
{
    // velden
    public IBM.Watson.TextToSpeech.v1.Model.Voice Voice;

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceHolder"/> class.
    /// </summary>
    /// <param name="voice">The voice.</param>
    public VoiceHolder(IBM.Watson.TextToSpeech.v1.Model.Voice voice)
    {
        Voice = voice;
    }
}
