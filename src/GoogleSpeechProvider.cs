/*
 * Turns a speech request into spoken audio through the Google Cloud Text-to-Speech client and
 * plays it. The constructor points the client library at a credentials file through an environment
 * variable and only then creates the client. GetVoicesAsync fetches the voice list, caches it in
 * _voices and returns it as sorted VoiceDescriptor entries. Synthesize blocks on SpeakAsync, which
 * wraps the text in markup built from the class constants, sends it with the request's voice,
 * writes the markup, counts, format and audio back onto the request, and plays the result.
 */
using Google.Cloud.TextToSpeech.V1;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

internal class GoogleSpeechProvider : SpeechPlayer
{
    const string GOOGLE_APPLICATION_CREDENTIALS = "GOOGLE_APPLICATION_CREDENTIALS";

    private const string SpeakOpen = "{SpeakOpen}";
    private const string SpeakClose = "{SpeakClose}";
    private const string ProsodyOpen = "{ProsodyOpen}";
    private const string ProsodyOpenEnd = "{ProsodyOpenEnd}";
    private const string ProsodyClose = "{ProsodyClose}";
    private const string AttributeSeparator = "{AttributeSeparator}";
    private const string PitchPrefix = "{PitchPrefix}";
    private const string PitchFormat = "{PitchFormat}";
    private const string RatePrefix = "{RatePrefix}";
    private const string RateFormat = "+#;-#;0";
    private const string PercentSuffix = "%";

    /// <summary>
    /// Client used for Google TextToSpeech API
    /// </summary>
    private readonly TextToSpeechClient _ttsClient;

    List<Google.Cloud.TextToSpeech.V1.Voice> _voices;

    readonly List<string> _ssmlElementsToConsider = new List<string>
    {  
        SSMLConsts.SSML_ELEMENT_EMPHASIS,
        SSMLConsts.SSML_ATTR_PITCH,
        SSMLConsts.SSML_ELEMENT_PROSODY,
        SSMLConsts.SSML_ELEMENT_SAYAS,
        SSMLConsts.SSML_ELEMENT_SPEAK
    };
    

    public GoogleSpeechProvider(string creds)
    {
        // The variable is process-wide and must be set before Create, because Create looks up
        // default credentials from it.
        Environment.SetEnvironmentVariable(GOOGLE_APPLICATION_CREDENTIALS, creds);
        _ttsClient = TextToSpeechClient.Create();
        voiceType = Speaker.Enums.VoiceType.Google;
    }


    public async override Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        ListVoicesRequest requestVoice = new ListVoicesRequest();
        // Performs the list voices request
        ListVoicesResponse responseVoice = await _ttsClient.ListVoicesAsync(requestVoice).ConfigureAwait(false);
        // Each call replaces the cache, so _voices always reflects the latest listing.
        _voices = new List<Google.Cloud.TextToSpeech.V1.Voice>();
        foreach (Google.Cloud.TextToSpeech.V1.Voice voice in responseVoice.Voices)
        {
            _voices.Add(voice);
        }
        var result = new List<VoiceDescriptor>();
        // Entries are ordered by DisplayName.
        result.AddRange(_voices.Select(v => new VoiceDescriptor(v)).OrderBy(v => v.DisplayName));
        return result;
    }


    public override void Synthesize(SpeechRequest request)
    {
        // Wait blocks the caller until playback has been handed off, and any failure surfaces
        // wrapped in an AggregateException.
        SpeakAsync(request).Wait();
    }


    internal async Task SpeakAsync(SpeechRequest request)
    {
        // SourceVoice must hold a Google Voice, since any other type makes v null and the later
        // v.Name access throws.
        Google.Cloud.TextToSpeech.V1.Voice v = request.SourceVoice as Google.Cloud.TextToSpeech.V1.Voice;
        // Escaping after normalization keeps characters such as < and & in the text from breaking
        // the surrounding markup.
        string text = System.Security.SecurityElement.Escape(StringExtensions.NormalizeWords(request.Text));

        StringBuilder builder = new StringBuilder();
        builder.Append(SpeakOpen);

        List<string> prosodyAttributes = new List<string>();
        // Pitch goes as 100 plus 5 per step of request.Pitch, so request.Pitch 4 gives 120 and -2 gives 90.
        // The clamp is -200 to 200.
        double pitch = 100d + request.Pitch * 5d;
        if (pitch > 200d)
        {
            pitch = 200d;
        }
        if (pitch < -200d)
        {
            // This lower bound is only reached when request.Pitch is -60 or less.
            pitch = -200d;
        }
        // A request.Pitch of 0 gives exactly 100, so no pitch attribute is written.
        if (pitch != 100d)
        {
            prosodyAttributes.Add(PitchPrefix + pitch.ToString(PitchFormat) + PercentSuffix);
        }

        // Rate is 5 points per unit of request.SpeakingRate away from 1. So 1.2 gives +1, 0.4 gives -3,
        // and 21 or more clamps to +100.
        double rate = (1d - request.SpeakingRate) * 5d * -1d;
        if (rate > 100d)
        {
            rate = 100d;
        }
        if (rate < -100d)
        {
            rate = -100d;
        }
        if (rate != 0d)
        {
            // RateFormat writes an explicit sign for positive values, so 1 becomes "+1" and -3
            // becomes "-3".
            prosodyAttributes.Add(RatePrefix + rate.ToString(RateFormat) + PercentSuffix);
        }

        // The prosody wrapper is emitted only when at least one attribute is needed. Otherwise the
        // escaped text sits directly inside the outer markup.
        if (prosodyAttributes.Count > 0)
        {
            string attributes = string.Join(AttributeSeparator, prosodyAttributes);
            builder.Append(ProsodyOpen + attributes + ProsodyOpenEnd);
            builder.Append(text);
            builder.Append(ProsodyClose);
        }
        else
        {
            builder.Append(text);
        }

        builder.Append(SpeakClose);
        request.Ssml = builder.ToString();
        // This count includes the markup and escaping. CharacterCount, on the next line, is the
        // raw input length before normalization.
        request.SsmlCharacterCount = builder.Length;
        request.CharacterCount = request.Text.Length;

        SynthesisInput input = new SynthesisInput();
        input.Ssml = request.Ssml;

        VoiceSelectionParams voice = new VoiceSelectionParams
        {
            Name = v.Name,
            LanguageCode = v.LanguageCodes[0],
            SsmlGender = v.SsmlGender
        };

        AudioConfig config = new AudioConfig
        {
            AudioEncoding = AudioEncoding.Linear16,
            SampleRateHertz = v.NaturalSampleRateHertz
        };

        SynthesizeSpeechResponse response = await _ttsClient.SynthesizeSpeechAsync(input, voice, config);
        using (MemoryStream stream = new MemoryStream())
        {
            response.AudioContent.WriteTo(stream);
            // Only the bytes written are kept: GetBuffer returns the whole backing array, which can
            // be longer than stream.Length.
            byte[] mainOutputBuffer = stream.ToArray();
            WaveFormat outputFormat = new WaveFormat(v.NaturalSampleRateHertz, 16, 1);
            request.OutputFormat = outputFormat;
            // AudioData receives the same bytes that are queued for playback.
            request.AudioData = mainOutputBuffer;

            // BufferLength is sized to the clip so AddSamples fits it whole, and ReadFully false
            // lets reads return nothing once the buffer drains, which ends playback.
            BufferedWaveProvider outProvider = new BufferedWaveProvider(outputFormat)
            {
                ReadFully = false,
                BufferLength = (int)stream.Length
            };

            outProvider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);
            // Play...
            PlayAudio(outProvider, Speaker.Enums.VoiceType.Google, request.DeviceId, request.Volume);
        }
    }
}
