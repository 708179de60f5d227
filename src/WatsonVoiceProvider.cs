/*
 * Lists IBM Watson text-to-speech voices and speaks requests through them. The constructor puts
 * the service URL in the environment before creating the service client. GetVoicesAsync refills
 * _voices and returns them as descriptors sorted by name. Synthesize blocks on SynthesizeAsync,
 * which wraps the escaped text in SSML with optional pitch and rate prosody, records the SSML and
 * its character counts on the request, downloads WAV audio and hands it to the inherited PlayAudio
 * as a buffered 22050 Hz, 16-bit mono stream.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IBM.Cloud.SDK.Core.Http;
using IBM.Watson.TextToSpeech.v1;
using IBM.Watson.TextToSpeech.v1.Model;
using NAudio.Wave;
using Speaker.Enums;

class WatsonVoiceProvider : SpeechPlayer
{
    private readonly TextToSpeechService _svcTextToSpeech;
    private List<IBM.Watson.TextToSpeech.v1.Model.Voice> _voices;
    private readonly List<string> _formatFilters = new List<string>()
    {
        "audio/ogg;codecs=vorbis",
        "audio/wav",
        "audio/l16;rate=16000",
        "audio/l16;rate=22050",
        "audio/mulaw;rate=8000"
    };

    public WatsonVoiceProvider(string serviceUrl)
    {
        // From IBM, use Iam Apikey for authenticate:
        //https://cloud.ibm.com/docs/services/text-to-speech?topic=text-to-speech-iamtokendata
        //IAM Apikey for acessing the services
        Environment.SetEnvironmentVariable("TEXT_TO_SPEECH_URL", serviceUrl);

        _svcTextToSpeech = new TextToSpeechService();
        voiceType = VoiceType.Watson;
    }

    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        DetailedResponse<Voices> apiReponse = _svcTextToSpeech.ListVoices();
        // The cache is replaced on each call, not appended to.
        _voices = new List<IBM.Watson.TextToSpeech.v1.Model.Voice>();

        foreach (var voice in apiReponse.Result._Voices)
        {
            _voices.Add(voice);
        }

        List<VoiceDescriptor> returnList = new List<VoiceDescriptor>();
        
        //Sort the voices to always appear in the same order.
        returnList.AddRange(_voices.Select(v => new VoiceDescriptor(v)).OrderBy(v => v.DisplayName));

        return returnList;
    }

    public override void Synthesize(SpeechRequest promptToPlay)
    {
        // Blocking on the task surfaces any failure as an AggregateException.
        SynthesizeAsync(promptToPlay).Wait();
    }

    internal async Task SynthesizeAsync(SpeechRequest promptToPlay)
    {
        var voice = promptToPlay.SourceVoice as IBM.Watson.TextToSpeech.v1.Model.Voice;

        List<string> elements = new List<string>();

        // Pitch is scaled by 5 and clamped to ±100; for example, 4 gives "20.0%", and 0 omits the
        // attribute.
        double pitch = promptToPlay.Pitch * 5;
        if (pitch != 0)
        {
            if (pitch > 100) pitch = 100;
            if (pitch < -100) pitch = -100;
            elements.Add($"pitch=\"{pitch.ToString("F1")}%\"");
        }

        // This equals (SpeakingRate − 1) × 5, so 1 means normal speed and is omitted; for example,
        // 3 gives "10.0%" and 0.5 gives "-2.5%".
        double rate = (1 - promptToPlay.SpeakingRate) * 5 * -1;
        if (rate != 0)
        {
            if (rate < -100) rate = -100;
            if (rate > 100) rate = 100;
            elements.Add($"rate=\"{rate.ToString("F1")}%\"");
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("<speak version=\"1.0\">");

        if (elements.Count > 0)
        {
            var attributes = string.Join(" ", elements);
            sb.Append($"<prosody {attributes}>");
            // The text is escaped, so markup characters in it are spoken as written rather than
            // read as speech markup.
            sb.Append(System.Security.SecurityElement.Escape(promptToPlay.Text));
            sb.Append("</prosody>");
        }
        else
        {
            sb.Append(System.Security.SecurityElement.Escape(promptToPlay.Text));
        }

        sb.Append("</speak>");

        promptToPlay.Ssml = sb.ToString();
        // The plain text length and the full SSML length are recorded separately, so the markup
        // overhead can be seen.
        promptToPlay.CharacterCount = promptToPlay.Text.Length;
        promptToPlay.SsmlCharacterCount = sb.Length;

        var file = _svcTextToSpeech.Synthesize(promptToPlay.Ssml, "audio/wav", voice.Name, null, null);
        var soundStream = file.Result;

        var buffer = new byte[soundStream.Length];
        await soundStream.ReadAsync(buffer, 0, buffer.Length);

        //Same Sample rate as the opus files.
        var opusAudioFormat = new NAudio.Wave.WaveFormat(22050, 16, 1);
        promptToPlay.OutputFormat = opusAudioFormat;

        //Create the waveprovider
        var waveProvider = new NAudio.Wave.BufferedWaveProvider(opusAudioFormat);
        // With ReadFully off, reads return only the queued bytes, so playback ends when the clip
        // runs out instead of padding with silence.
        waveProvider.ReadFully = false;
        // Sizing the buffer to the whole clip before adding samples lets all of the audio fit,
        // rather than only the default capacity.
        waveProvider.BufferLength = (int)soundStream.Length;

        //Fill the buffers. 
        waveProvider.AddSamples(buffer, 0, buffer.Length);

        // The raw downloaded bytes are also kept on the request alongside playback.
        promptToPlay.AudioData = buffer;

        //Start the call
        PlayAudio(waveProvider, VoiceType.Watson, promptToPlay.DeviceId, promptToPlay.Volume);
    }
}
