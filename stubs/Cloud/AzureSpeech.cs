// Stands in for the Azure Cognitive Services Speech SDK (Microsoft.CognitiveServices.Speech, not served): the members the Azure provider calls, speaking with espeak-ng.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig { }
}

namespace Microsoft.CognitiveServices.Speech
{
    public enum SpeechSynthesisOutputFormat { Riff48Khz16BitMonoPcm }

    public enum ResultReason { SynthesizingAudioCompleted, Canceled }

    public class SpeechConfig
    {
        public string SpeechSynthesisVoiceName { get; set; }

        private SpeechConfig() { }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            if (string.IsNullOrEmpty(subscriptionKey) || string.IsNullOrEmpty(region))
                throw new ArgumentException("A subscription key and a service region are required.");
            return new SpeechConfig();
        }

        /// <summary>Riff48Khz16BitMonoPcm, the one format served, is what synthesis gives.</summary>
        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format) { }
    }

    public class VoiceInfo
    {
        public string Name { get; set; }
        public string Locale { get; set; }
        public string ShortName { get; set; }
    }

    public class SynthesisVoicesResult
    {
        public List<VoiceInfo> Voices { get; set; }
    }

    public class SpeechSynthesisResult : IDisposable
    {
        public ResultReason Reason { get; internal set; }
        internal byte[] AudioData;
        internal Exception Error;

        public void Dispose() { }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public string ErrorCode { get; private set; }
        public string ErrorDetails { get; private set; }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result) =>
            new SpeechSynthesisCancellationDetails { ErrorCode = result.Error.GetType().Name, ErrorDetails = result.Error.Message };
    }

    public class AudioDataStream : IDisposable
    {
        private readonly byte[] _data;
        private int _position;

        private AudioDataStream(byte[] data) => _data = data;

        public static AudioDataStream FromResult(SpeechSynthesisResult result) => new AudioDataStream(result.AudioData);

        public uint ReadData(byte[] buffer)
        {
            int count = Math.Min(buffer.Length, _data.Length - _position);
            Array.Copy(_data, _position, buffer, 0, count);
            _position += count;
            return (uint)count;
        }

        public void Dispose() { }
    }

    /// <summary>Keeps the audio in the result (the provider always passes a null AudioConfig).</summary>
    public class SpeechSynthesizer : IDisposable
    {
        private readonly SpeechConfig _config;

        public SpeechSynthesizer(SpeechConfig config, AudioConfig audioConfig = null) => _config = config;

        public void Dispose() { }

        public Task<SynthesisVoicesResult> GetVoicesAsync(string locale) => Task.Run(() => new SynthesisVoicesResult
        {
            Voices = Espeak.Voices().Where(v => string.IsNullOrEmpty(locale) || v.Language == locale)
                .Select(v => new VoiceInfo { Name = v.File, Locale = v.Language, ShortName = v.Name }).ToList()
        });

        /// <summary>The voice is the config's SpeechSynthesisVoiceName; audio is a 48 kHz 16-bit mono WAV. A failure gives a Canceled result.</summary>
        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml) => Task.Run(() =>
        {
            try
            {
                return new SpeechSynthesisResult { Reason = ResultReason.SynthesizingAudioCompleted, AudioData = CloudSdkAudio.Convert(CloudSdkAudio.Speak(ssml, _config.SpeechSynthesisVoiceName), 48000, true) };
            }
            catch (Exception e)
            {
                return new SpeechSynthesisResult { Reason = ResultReason.Canceled, Error = e };
            }
        });
    }
}
