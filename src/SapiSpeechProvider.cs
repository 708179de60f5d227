/*
 * Turns text into speech with the installed SAPI voices, then hands the audio to the base class
 * for playback. The constructor captures the voice list once, and both listing and synthesis use
 * that list. Synthesize wraps the normalized, escaped text in SSML, renders it into memory and
 * records the SSML, counts, format and bytes on the request before calling PlayAudio.
 */
using NAudio.Wave;
using Serilog;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text;
using System.Threading.Tasks;

internal class SapiSpeechProvider : SpeechPlayer
{
    private readonly SpeechSynthesizer _synth;
    /// <summary>
    /// Read once in the constructor, so voices installed later are not seen.
    /// </summary>
    private readonly IReadOnlyCollection<InstalledVoice> _sapiVoices;
    /// <summary>
    /// Five suffixes indexed 0 to 4 by the clamped pitch.
    /// </summary>
    private readonly List<string> _gender = new List<string> { "-Male", "-Female", "-MaleLower", "-MaleRaise", "-FemaleLower" };
    public SapiSpeechProvider()
    {
        _synth = new SpeechSynthesizer();
        _synth.SetOutputToDefaultAudioDevice();
        _sapiVoices = _synth.GetInstalledVoices();
        voiceType = VoiceType.SAPI5;
    }

    public async override Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        List<VoiceDescriptor> voices = new List<VoiceDescriptor>();
        // Keeps enabled voices with a culture, drops names beginning with a fixed prefix, and
        // sorts by display name.
        var sapiVoices = _sapiVoices.Where(x => x.Enabled && x.VoiceInfo.Culture != null).Where(voice => !voice.VoiceInfo.Name.StartsWith(Module.o<string>(-207271537))).Select(voice => new VoiceDescriptor(voice.VoiceInfo)).OrderBy(x => x.DisplayName);
        voices.AddRange(sapiVoices);
        return voices;
    }

    public override void Synthesize(SpeechRequest request)
    {
        // First throws when no installed voice matches, so the wrapped exception below covers only
        // a failing SelectVoice.
        InstalledVoice selectedVoice = _sapiVoices.First(voice => string.Equals(voice.VoiceInfo.Name, request.VoiceName, StringComparison.OrdinalIgnoreCase));
        try
        {
            _synth.SelectVoice(selectedVoice.VoiceInfo.Name);
        }
        catch (Exception)
        {
            throw new ArgumentOutOfRangeException(Module.q<string>(-907106011) + request.VoiceName);

        }
        // Rate accepts -10 to 10; the value comes from request.SpeakingRate.
        _synth.Rate = (int)request.SpeakingRate;
        _synth.Volume = 100;


        StringBuilder builder = new StringBuilder();
        string text = System.Security.SecurityElement.Escape(StringExtensions.NormalizeWords(request.Text));

        builder.Append(string.Format(Module.p<string>(-702309690), selectedVoice.VoiceInfo.Culture));
        // The suffix is picked by the pitch: Pitch from -2 to 2 maps onto the five entries, and a
        // pitch beyond that takes the nearest end.
        builder.Append(string.Concat(Module.p<string>(-664807488), _gender[(int)Math.Max(-2, Math.Min(2, request.Pitch)) + 2], Module.q<string>(-308729381)));
        builder.Append(text);
        builder.Append(Module.s<string>(-642081199));
        builder.Append(Module.s<string>(-1382486699));
        request.Ssml = builder.ToString();
        // The first count is the raw text and the second is the full escaped markup.
        request.CharacterCount = request.Text.Length;
        request.SsmlCharacterCount = builder.Length;

        using (MemoryStream memoryStream = new MemoryStream())
        {
            // This format must match the WaveFormat below, or playback runs at the wrong speed or
            // channel layout.
            _synth.SetOutputToAudioStream(memoryStream, new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Stereo));
            _synth.SpeakSsml(builder.ToString());
            memoryStream.Seek(0L, SeekOrigin.Begin);
            byte[] audioData = memoryStream.ToArray();

            WaveFormat waveFormat = new WaveFormat(44100, 16, 2);
            BufferedWaveProvider bufferedWaveProvider = new BufferedWaveProvider(waveFormat);
            // Sized to the whole clip so AddSamples can store every byte at once.
            bufferedWaveProvider.BufferLength = audioData.Length;
            // With ReadFully off, reads return only buffered bytes, so playback ends when the clip
            // is drained.
            bufferedWaveProvider.ReadFully = false;
            bufferedWaveProvider.AddSamples(audioData, 0, audioData.Length);
            request.OutputFormat = waveFormat;
            request.AudioData = audioData;
            PlayAudio(bufferedWaveProvider, VoiceType.SAPI5, request.DeviceId, request.Volume);
        }
    }
}
