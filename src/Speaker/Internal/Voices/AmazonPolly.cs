/*
 * Turns a speech request into SSML, sends it to Amazon Polly and plays back the raw PCM audio it
 * returns. GetVoicesAsync fetches Polly's voice list and expands each voice into one selectable
 * entry per engine it supports. SpeakAsync reads the chosen voice and engine from the request and
 * wraps the text in pitch and rate prosody tags. It writes the SSML, character counts, audio bytes
 * and format back onto the request, then buffers the 16 kHz 16-bit mono audio for PlayAudio.
 * Synthesize blocks until SpeakAsync finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.IO;
using Speaker.Enums;
using Amazon.Polly.Model;
using NAudio.Wave;

namespace Speaker.Internal.Voices
{
    class AmazonPolly : SpeechPlayer
    {
        private readonly Amazon.Polly.AmazonPollyClient _client;
        private List<Amazon.Polly.Model.Voice> _voices;

        private readonly List<string> _engines = new List<string>() { "standard", "neural", "long-form", "generative" };

        public AmazonPolly(string accessKey, string secretKey)
        {
            var credentials = new Amazon.Runtime.BasicAWSCredentials(accessKey, secretKey);
            // The client always uses the US East 1 region, whatever the credentials.
            _client = new Amazon.Polly.AmazonPollyClient(credentials, Amazon.RegionEndpoint.USEast1);
            voiceType = VoiceType.AmazonPolly;
        }

        public async override Task<List<VoiceDescriptor>> GetVoicesAsync()
        {
            var response = await _client.DescribeVoicesAsync(new DescribeVoicesRequest()).ConfigureAwait(false);
            _voices = response.Voices;

            // A voice with two supported engines yields two descriptors, sorted by display name.
            return _voices
                .SelectMany(x => x.SupportedEngines, (v, s) => new VoicePreference(v, s))
                .Select(x => new VoiceDescriptor(x))
                .OrderBy(x => x.DisplayName)
                .ToList();
        }

        /// <summary>
        /// Wait blocks the caller, and any failure in SpeakAsync surfaces wrapped in an
        /// AggregateException.
        /// </summary>
        public override void Synthesize(SpeechRequest speechRequest) => SpeakAsync(speechRequest).Wait();

        #region Internal

        internal async Task SpeakAsync(SpeechRequest speechRequest)
        {
            var voiceInfo = speechRequest.SourceVoice as VoicePreference;

            // Setup and make request
            var request = new SynthesizeSpeechRequest();
            request.VoiceId = voiceInfo.SelectedVoice.Id;
            request.Engine = voiceInfo.SelectedEngine;
            request.OutputFormat = Amazon.Polly.OutputFormat.Pcm;
            // This rate must match the 16000 Hz WaveFormat built for playback, or audio plays at
            // the wrong speed.
            request.SampleRate = "16000";

            string text = speechRequest.Text;
            // The neural engine skips word normalization and, below, any rate tag.
            if (!request.Engine.Equals(Amazon.Polly.Engine.Neural))
                text = StringExtensions.NormalizeWords(text);

            var tags = new List<string>();
            // Pitch
            double pitch = speechRequest.Pitch != 0 ? speechRequest.Pitch * 5 : 0;
            if (pitch < -100)
                pitch = -100;
            if (pitch > 100)
                pitch = 100;
            if (pitch != 0)
                tags.Add(@"<prosody pitch=""" + pitch.ToString("0.00") + @"%"">");
            // Speed
            if (!request.Engine.Equals(Amazon.Polly.Engine.Neural))
            {
                // SpeakingRate 3 gives (1−3)×5×−1 = 10, so "10.00%"; rate 1 gives 0 and no tag,
                // and results clamp to ±50%.
                double percent = (1 - speechRequest.SpeakingRate) * 5 * -1;
                if (percent < -50)
                    percent = -50;
                if (percent > 50)
                    percent = 50;
                if (percent != 0)
                    tags.Add(@"<prosody rate=""" + percent.ToString("0.00") + @"%"">");
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<speak>");

            if (tags.Count > 0)
                sb.Append(String.Join("", tags));
            // Escaping keeps characters such as < and & in the text from breaking the SSML markup.
            sb.Append(System.Security.SecurityElement.Escape(text));

            // One closing prosody tag is written for each opening tag.
            foreach (var tag in tags)
                sb.Append(@"</prosody>");
            sb.Append(@"</speak>");

            speechRequest.Ssml = sb.ToString();
            // The count uses the original text, before normalization, while the SSML count
            // includes the tags.
            speechRequest.CharacterCount = speechRequest.Text.Length;
            speechRequest.SsmlCharacterCount = sb.Length;

            request.Text = sb.ToString();
            request.TextType = Amazon.Polly.TextType.Ssml;

            var response = await _client.SynthesizeSpeechAsync(request);

            using (var audioStream = new MemoryStream())
            {
                await response.AudioStream.CopyToAsync(audioStream);

                // Only the bytes written are kept: GetBuffer returns the whole backing array, which
                // can be longer, and only its first Length bytes are queued below.
                var audioData = audioStream.ToArray();
                speechRequest.AudioData = audioData;

                WaveFormat format = new WaveFormat(16000, 16, 1);
                speechRequest.OutputFormat = format;
                var waveProvider = new BufferedWaveProvider(format);
                // The buffer is sized to the clip so the whole clip fits in one AddSamples call.
                waveProvider.BufferLength = audioData.Length;
                // With ReadFully off, reads return only buffered bytes, so playback ends when the
                // clip runs out instead of padding silence.
                waveProvider.ReadFully = false;

                waveProvider.AddSamples(audioStream.GetBuffer(), 0, (int)audioStream.Length);

                PlayAudio(waveProvider, VoiceType.AmazonPolly, speechRequest.DeviceId, speechRequest.Volume);
            }
        }

        #endregion
    }
}
