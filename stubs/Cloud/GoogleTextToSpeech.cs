// Stands in for the Google Cloud Text-to-Speech SDK (Google.Cloud.TextToSpeech.V1 and the Google.Protobuf types it hands out, not served), speaking with espeak-ng, and for the SSMLConsts names class the Google provider lists: only the members that provider calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Grpc.Core;

namespace Google.Protobuf.Collections
{
    public sealed class RepeatedField<T> : List<T> { }
}

namespace Google.Protobuf
{
    public sealed class ByteString
    {
        private readonly byte[] _bytes;

        internal ByteString(byte[] bytes) => _bytes = bytes;

        public void WriteTo(Stream output) => output.Write(_bytes, 0, _bytes.Length);
    }
}

namespace Google.Cloud.TextToSpeech.V1
{
    public enum SsmlVoiceGender { Male, Female }

    public enum AudioEncoding { Linear16 }

    public sealed class Voice
    {
        public string Name { get; set; }
        public RepeatedField<string> LanguageCodes { get; } = new RepeatedField<string>();
        public SsmlVoiceGender SsmlGender { get; set; }
        public int NaturalSampleRateHertz { get; set; }
    }

    public sealed class ListVoicesRequest { }

    public sealed class ListVoicesResponse
    {
        public List<Voice> Voices { get; set; }
    }

    public sealed class SynthesisInput
    {
        public string Ssml { get; set; }
    }

    public sealed class VoiceSelectionParams
    {
        public string Name { get; set; }
        public string LanguageCode { get; set; }
        public SsmlVoiceGender SsmlGender { get; set; }
    }

    public sealed class AudioConfig
    {
        public AudioEncoding AudioEncoding { get; set; }
        public int SampleRateHertz { get; set; }
    }

    public sealed class SynthesizeSpeechResponse
    {
        public ByteString AudioContent { get; set; }
    }

    public sealed class TextToSpeechClient
    {
        /// <summary>The service-account key file named by GOOGLE_APPLICATION_CREDENTIALS when the client was created.</summary>
        private readonly string _credentialsFile;

        private TextToSpeechClient(string credentialsFile) => _credentialsFile = credentialsFile;

        public static TextToSpeechClient Create() => new TextToSpeechClient(Environment.GetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS"));

        public Task<ListVoicesResponse> ListVoicesAsync(ListVoicesRequest request)
        {
            CheckCredentials();
            return Task.Run(() => new ListVoicesResponse
            {
                Voices = Espeak.Voices().Select(v =>
                {
                    var voice = new Voice { Name = v.File, SsmlGender = v.Gender == "Female" ? SsmlVoiceGender.Female : SsmlVoiceGender.Male, NaturalSampleRateHertz = 22050 };
                    voice.LanguageCodes.Add(v.Language);
                    return voice;
                }).ToList()
            });
        }

        /// <summary>Linear16 output: bare 16-bit mono samples at config.SampleRateHertz.</summary>
        public Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesisInput input, VoiceSelectionParams voice, AudioConfig config)
        {
            CheckCredentials();
            return Task.Run(() =>
            {
                byte[] wav;
                try
                {
                    wav = CloudSdkAudio.Speak(input.Ssml, voice.Name);
                }
                catch (XmlException e)
                {
                    throw new RpcException(new Status(StatusCode.InvalidArgument, "Invalid SSML: " + e.Message));
                }
                return new SynthesizeSpeechResponse { AudioContent = new ByteString(CloudSdkAudio.Convert(wav, config.SampleRateHertz, false)) };
            });
        }

        private void CheckCredentials()
        {
            if (string.IsNullOrEmpty(_credentialsFile) || !File.Exists(_credentialsFile))
                throw new RpcException(new Status(StatusCode.Unauthenticated, "No credentials file at GOOGLE_APPLICATION_CREDENTIALS: " + _credentialsFile));
        }
    }
}

/// <summary>SSML element and attribute names the Google provider lists.</summary>
public static class SSMLConsts
{
    public const string SSML_ELEMENT_EMPHASIS = "emphasis";
    public const string SSML_ATTR_PITCH = "pitch";
    public const string SSML_ELEMENT_PROSODY = "prosody";
    public const string SSML_ELEMENT_SAYAS = "say-as";
    public const string SSML_ELEMENT_SPEAK = "speak";
}
