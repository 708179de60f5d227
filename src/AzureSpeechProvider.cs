/*
 * Turns text into speech through Azure's Speech SDK and plays it on a local device. GetVoicesAsync
 * fetches the voices for the stored key and region and returns them as VoiceDescriptor objects
 * sorted by display name. Synthesize blocks on SynthesizeAsync, which needs the request's
 * SourceVoice to be an SDK VoiceInfo. SynthesizeAsync builds SSML from the request's text and
 * numeric settings, writes the markup and lengths back onto the request, then stores the PCM audio
 * on the request and passes it to PlayAudio. Each call creates its own SpeechConfig and
 * synthesizer, so no SDK connection is shared between calls.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using NAudio.Wave;
using Serilog;
using Speaker.Enums;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Neural TTS service using Microsoft Azure Cognitive Services
/// </summary>
internal class AzureSpeechProvider : SpeechPlayer
{
    private readonly string _subscriptionKey;
    private readonly string _region;
    /// <summary>
    /// Replaced with a fresh list on every GetVoicesAsync call.
    /// </summary>
    private List<Microsoft.CognitiveServices.Speech.VoiceInfo> _cachedVoices;

    public AzureSpeechProvider(string subscriptionKey, string region)
    {
        _subscriptionKey = subscriptionKey;
        _region = region;
        // Sets the inherited voiceType so the base class identifies this provider as Azure.
        voiceType = VoiceType.MicrosoftAzure;
    }

    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        var config = SpeechConfig.FromSubscription(_subscriptionKey, _region);
        using var synthesizer = new SpeechSynthesizer(config);
        var voicesResult = await synthesizer.GetVoicesAsync("");
        // The SDK VoiceInfo objects are kept as returned; each one is wrapped in a VoiceDescriptor
        // below.
        _cachedVoices = voicesResult.Voices.ToList();

        var microsoftVoices = new List<VoiceDescriptor>();

        foreach (var voice in _cachedVoices)
        {
            microsoftVoices.Add(new VoiceDescriptor(voice));
        }

        // Sırala ve geri döndür
        return microsoftVoices.OrderBy(v => v.DisplayName).ToList();
    }

    /// <summary>
    /// Task.Wait blocks the caller until synthesis and playback setup finish, and any exception
    /// arrives wrapped in an AggregateException.
    /// </summary>
    public override void Synthesize(SpeechRequest request)
    {
        // Async operation'ı blocking olarak çalıştır
        SynthesizeAsync(request).Wait();
    }

    internal async Task SynthesizeAsync(SpeechRequest request)
    {
        // The "as" cast yields null for any other type, and selectedVoice.Name below would then
        // throw a NullReferenceException.
        var selectedVoice = request.SourceVoice as Microsoft.CognitiveServices.Speech.VoiceInfo;

        // Configuration
        var config = SpeechConfig.FromSubscription(_subscriptionKey, _region);
        // This PCM format must match the WaveFormat built after synthesis (48000 Hz, 16-bit,
        // mono), or playback would misread the bytes.
        config.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff48Khz16BitMonoPcm);

        // Ses seçimi
        config.SpeechSynthesisVoiceName = selectedVoice.Name;

        // A null AudioConfig keeps the SDK from playing audio itself, so the audio is read from
        // the result instead.
        using var synthesizer = new SpeechSynthesizer(config, null as AudioConfig);

        // SSML oluştur
        var text = System.Security.SecurityElement.Escape(StringExtensions.NormalizeWords(request.Text));
        // Example: Pitch 4 gives 20, and Pitch 30 gives 150, which the clamp below lowers to 100.
        // A value of 0 adds no attribute.
        var rateValue = request.Pitch * 5.0;
        // Example: SpeakingRate 3 gives (1 - 3) * 5 * -1 = 10, and SpeakingRate 1 gives 0, so no
        // attribute is added.
        var volumeValue = (1.0 - request.SpeakingRate) * 5 * -1;

        // Speed ve volume için XML attributes
        var additionalAttributes = new List<string>();

        // Speed (rate) değeri - 5 ile çarp
        if (rateValue != 0)
        {
            // Azure hız: -50 ile 100 arasında
            if (rateValue < -50) rateValue = -50;
            if (rateValue > 100) rateValue = 100;
            additionalAttributes.Add($"{Module.o<string>(550837599)}{rateValue.ToString(Module.r<string>(-823880318))}{Module.s<string>(-1826935131)}");
        }

        // Volume değeri - 5 ile çarp ve negatif yap
        if (volumeValue != 0)
        {
            if (volumeValue < -50) volumeValue = -50;
            if (volumeValue > 50) volumeValue = 50;
            additionalAttributes.Add($"{Module.p<string>(1908574333)}{volumeValue.ToString(Module.s<string>(1357167500))}{Module.o<string>(970399677)}");
        }

        var ssmlBuilder = new StringBuilder();
        ssmlBuilder.Append($"{Module.p<string>(1463925059)}{selectedVoice.Locale}{Module.q<string>(-986591277)}");
        ssmlBuilder.Append($"{Module.q<string>(-304255111)}{selectedVoice.ShortName}{Module.q<string>(-986591277)}");

        if (additionalAttributes.Count > 0)
        {
            // When both attributes are present, they are joined into a single attribute string,
            // and that one wrapper encloses the escaped text.
            string attributes = string.Join(Module.s<string>(1354090520), additionalAttributes);
            ssmlBuilder.Append($"{Module.o<string>(-707848635)}{attributes}{Module.o<string>(602433116)}");
            ssmlBuilder.Append($"{text}");
            ssmlBuilder.Append($"{Module.q<string>(336101287)}");
        }
        else
        {
            ssmlBuilder.Append($"{text}");
        }

        ssmlBuilder.Append($"{Module.o<string>(1139673206)}");
        ssmlBuilder.Append($"{Module.o<string>(-148432531)}");

        var ssml = ssmlBuilder.ToString();

        // Ssml, CharacterCount and SsmlCharacterCount are overwritten here with the markup, the raw text length and
        // the markup length.
        request.Ssml = ssml;
        // CharacterCount is the length of the raw text, not the escaped or normalized text.
        request.CharacterCount = request.Text.Length;
        request.SsmlCharacterCount = ssml.Length;

        using var result = await synthesizer.SpeakSsmlAsync(ssml);

        if (result.Reason != ResultReason.SynthesizingAudioCompleted)
        {
            if (result.Reason == ResultReason.Canceled)
            {
                var cancellation = SpeechSynthesisCancellationDetails.FromResult(result);
                Log.Debug(Module.q<string>(-706155711) + request.VoiceName + Module.s<string>(1355116180) + selectedVoice.ShortName + Module.p<string>(-2141870332));
                Log.Debug(string.Format(Module.r<string>(-497819928), cancellation.ErrorCode));
                Log.Debug(Module.r<string>(1039832709) + cancellation.ErrorDetails);
            }

            // Every non-completed result ends here, including a cancellation that was only logged
            // above.
            throw new SpeechException(string.Format(Module.p<string>(-310466826), request.VoiceName, VoiceType.MicrosoftAzure, result.Reason.ToString()));
        }

        using (var audioStream = AudioDataStream.FromResult(result))
        using (var ms = new MemoryStream())
        {
            // The audio is copied in 16000-byte chunks, and ReadData returning 0 ends the loop.
            byte[] buffer = new byte[16000];
            uint bytesRead;

            while ((bytesRead = audioStream.ReadData(buffer)) > 0)
            {
                ms.Write(buffer, 0, (int)bytesRead);
            }

            // Only the bytes written are kept; GetBuffer returns the stream's underlying array,
            // whose length can exceed ms.Length, so AddSamples below passes ms.Length as the count.
            request.AudioData = ms.ToArray();
            request.OutputFormat = new WaveFormat(48000, 16, 1);

            // Setting BufferLength to the clip size lets the whole clip fit in one AddSamples
            // call. ReadFully false lets reads stop once the buffer drains instead of padding with
            // silence.
            var bufferedWaveProvider = new BufferedWaveProvider(request.OutputFormat)
            {
                BufferLength = request.AudioData.Length,
                ReadFully = false
            };
            bufferedWaveProvider.AddSamples(ms.GetBuffer(), 0, (int)ms.Length);
            PlayAudio(bufferedWaveProvider, VoiceType.MicrosoftAzure, request.DeviceId, request.Volume);
        }
    }
}
