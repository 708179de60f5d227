/*
 * Turns a speech request into markup, optionally wrapping the text in a prosody element for pitch
 * and rate, sends it to a cloud client, and plays the returned audio through the base player. The
 * key and secret are held from construction and reach the client only through ConnectAsync.
 * Synthesis also writes the markup, character counts, raw audio and wave format back onto the
 * request.
 */
using NAudio.Wave;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

internal class CloudSpeechSynthesizer : SpeechPlayer
{
    private readonly string _apiKey;
    private readonly string _apiSecret;
    private readonly AllaVelClient _cereVoiceClient;

    public CloudSpeechSynthesizer(string apiKey, string apiSecret)
    {
        this._apiKey = apiKey;
        this._apiSecret = apiSecret;
        this.voiceType = VoiceType.CereVoiceCloud;
        this._cereVoiceClient = new AllaVelClient();
    }

    public async Task<bool> ConnectAsync()
    {
        return await _cereVoiceClient.Connect(this._apiKey, this._apiSecret);
    }

    public async Task DisconnectAsync()
    {
        await _cereVoiceClient.Disconnect();
    }

    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        var voices = await this._cereVoiceClient.GetVoices().ConfigureAwait(false);
        var result = new List<VoiceDescriptor>();
        // Each client voice is wrapped in a VoiceDescriptor, and the list is sorted by display
        // name.
        result.AddRange(voices.Select(b => new VoiceDescriptor(b)).OrderBy(b => b.DisplayName));
        return result;
    }

    public override void Synthesize(SpeechRequest request)
    {
        // Blocks the caller until synthesis and the PlayAudio call finish; failures surface
        // wrapped in an AggregateException.
        SynthesizeAsync(request).Wait();
    }

    internal async Task SynthesizeAsync(SpeechRequest request)
    {
        var voice = request.SourceVoice as CereVoice;
        var message = StringExtensions.NormalizeWords(request.Text);
        var prosody = new List<string>();
        // Each pitch step is 5 percent around 100, so Pitch 2 gives 110% and Pitch 0 adds no
        // attribute.
        var pitch = 100d + request.Pitch * 5d;
        if (pitch != 100d)
        {
            if (pitch > 200d) pitch = 200d;
            if (pitch < -190d) pitch = -190d;
            prosody.Add("pitch=\"" + pitch + "%\"");
        }
        // This equals (SpeakingRate - 1) * 5, so SpeakingRate 3 gives 10%, and SpeakingRate 1
        // gives 0 and no rate attribute.
        var rate = (1d - request.SpeakingRate) * 5d * -1d;
        if (rate != 0d)
        {
            if (rate > 100d) rate = 100d;
            if (rate < -100d) rate = -100d;
            prosody.Add("rate=\"" + rate + "%\"");
        }
        var sb = new StringBuilder();
        void AddToStringbuilder(string text) => sb.Append(text);
        // Only a pitch or rate that changed wraps the text, escaped, in a prosody element; otherwise
        // the text is sent as it stands.
        if (prosody.Count > 0)
        {
            AddToStringbuilder("<prosody " + string.Join(" ", prosody) + ">");
            AddToStringbuilder(System.Security.SecurityElement.Escape(message));
            AddToStringbuilder("</prosody>");
        }
        else
        {
            AddToStringbuilder(message);
        }
        request.Ssml = sb.ToString();
        request.CharacterCount = request.Text.Length;
        request.SsmlCharacterCount = sb.Length;
        var stream = await this._cereVoiceClient.SynthesizeSpeech(voice, request.Ssml);
        var audioData = stream.ToArray();
        // The audio is read as 16-bit mono PCM at the voice's own sample rate.
        var format = new WaveFormat(voice.GetSampleRate(), 16, 1);
        var waveProvider = new BufferedWaveProvider(format);
        request.AudioData = audioData;
        request.OutputFormat = format;
        // The buffer is sized to the clip length, so the whole clip fits in a single AddSamples
        // call.
        waveProvider.BufferLength = audioData.Length;
        // GetBuffer can return an array longer than the stream, so only the first stream.Length
        // bytes are kept above and queued as samples.
        waveProvider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);
        // With ReadFully off, reads stop returning data once the buffer drains instead of padding
        // with silence, so playback can end.
        waveProvider.ReadFully = false;
        this.PlayAudio(waveProvider, VoiceType.CereVoiceCloud, request.DeviceId, request.Volume);
        stream.Dispose();
    }
}
