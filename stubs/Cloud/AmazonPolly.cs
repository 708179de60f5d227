// Stands in for the Amazon Polly SDK (AWSSDK.Polly, not served): the members the Polly provider calls, speaking with espeak-ng.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Amazon.Polly.Model;
using Amazon.Runtime;

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
    }
}

namespace Amazon.Runtime
{
    public class BasicAWSCredentials
    {
        internal readonly string AccessKey, SecretKey;

        public BasicAWSCredentials(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }
    }

    public class ConstantClass
    {
        public string Value { get; }

        protected ConstantClass(string value) => Value = value;

        public override bool Equals(object obj) => obj is ConstantClass other && other.Value == Value;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }
}

namespace Amazon.Polly
{
    public class AmazonPollyException : Exception
    {
        public AmazonPollyException(string message) : base(message) { }
    }

    public sealed class Engine : ConstantClass
    {
        public static readonly Engine Neural = new Engine("neural");

        public Engine(string value) : base(value) { }

        public static Engine FindValue(string value) => new Engine(value);
    }

    public sealed class OutputFormat : ConstantClass
    {
        public static readonly OutputFormat Pcm = new OutputFormat("pcm");

        private OutputFormat(string value) : base(value) { }
    }

    public sealed class TextType : ConstantClass
    {
        public static readonly TextType Ssml = new TextType("ssml");

        private TextType(string value) : base(value) { }
    }

    public sealed class LanguageCode : ConstantClass
    {
        public LanguageCode(string value) : base(value) { }
    }

    public class AmazonPollyClient
    {
        private readonly BasicAWSCredentials _credentials;

        public AmazonPollyClient(BasicAWSCredentials credentials, RegionEndpoint region) => _credentials = credentials;

        public Task<DescribeVoicesResponse> DescribeVoicesAsync(DescribeVoicesRequest request)
        {
            CheckCredentials();
            return Task.Run(() => new DescribeVoicesResponse
            {
                Voices = Espeak.Voices().Select(v => new Model.Voice { Id = v.File, Name = v.Name, LanguageName = v.Name, LanguageCode = new LanguageCode(v.Language), SupportedEngines = new List<string> { "standard" } }).ToList()
            });
        }

        /// <summary>Only PCM output is served: 16-bit mono samples at request.SampleRate, no header.</summary>
        public Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesizeSpeechRequest request)
        {
            CheckCredentials();
            return Task.Run(() =>
            {
                byte[] wav;
                try
                {
                    wav = CloudSdkAudio.Speak(request.Text, request.VoiceId);
                }
                catch (XmlException e)
                {
                    throw new AmazonPollyException("Invalid SSML request: " + e.Message);
                }
                return new SynthesizeSpeechResponse { AudioStream = new MemoryStream(CloudSdkAudio.Convert(wav, int.Parse(request.SampleRate), false)) };
            });
        }

        private void CheckCredentials()
        {
            if (string.IsNullOrEmpty(_credentials?.AccessKey) || string.IsNullOrEmpty(_credentials.SecretKey))
                throw new AmazonPollyException("The request is not signed: an AWS access key id and secret access key are required.");
        }
    }
}

namespace Amazon.Polly.Model
{
    public class Voice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LanguageName { get; set; }
        public LanguageCode LanguageCode { get; set; }
        public List<string> SupportedEngines { get; set; }
    }

    public class DescribeVoicesRequest { }

    public class DescribeVoicesResponse
    {
        public List<Voice> Voices { get; set; }
    }

    public class SynthesizeSpeechRequest
    {
        public string VoiceId { get; set; }
        public Engine Engine { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public string SampleRate { get; set; }
        public string Text { get; set; }
        public TextType TextType { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}
