// Stands in for the IBM Watson Text to Speech SDK (IBM.Watson.TextToSpeech.v1, IBM.Cloud.SDK.Core, not served): the members the Watson provider calls, speaking with espeak-ng.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IBM.Cloud.SDK.Core.Http;
using IBM.Watson.TextToSpeech.v1.Model;

namespace IBM.Cloud.SDK.Core.Http
{
    public class DetailedResponse<T>
    {
        public T Result { get; set; }
    }
}

namespace IBM.Watson.TextToSpeech.v1.Model
{
    public class Voice
    {
        public string Name { get; set; }
        public string Gender { get; set; }
        public string Language { get; set; }
    }

    public class Voices
    {
        public List<Voice> _Voices { get; set; }
    }
}

namespace IBM.Watson.TextToSpeech.v1
{
    /// <summary>The service is named by the environment variable TEXT_TO_SPEECH_URL, read when the service is made.</summary>
    public class TextToSpeechService
    {
        private readonly string _serviceUrl = Environment.GetEnvironmentVariable("TEXT_TO_SPEECH_URL");

        public DetailedResponse<Voices> ListVoices()
        {
            CheckService();
            return new DetailedResponse<Voices>
            {
                Result = new Voices { _Voices = Espeak.Voices().Select(v => new Model.Voice { Name = v.File, Gender = v.Gender.ToLowerInvariant(), Language = v.Language }).ToList() }
            };
        }

        /// <summary>Serves "audio/wav" (22050 Hz 16-bit mono); the last two arguments, always null from the provider, are not read.</summary>
        public DetailedResponse<MemoryStream> Synthesize(string text, string accept, string voice, string unused1, string unused2)
        {
            CheckService();
            return new DetailedResponse<MemoryStream> { Result = new MemoryStream(CloudSdkAudio.Convert(CloudSdkAudio.Speak(text, voice), 22050, true)) };
        }

        private void CheckService()
        {
            if (string.IsNullOrEmpty(_serviceUrl))
                throw new ArgumentException("The service URL is not set: TEXT_TO_SPEECH_URL is empty.");
        }
    }
}
