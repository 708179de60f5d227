// Stands in for Windows speech (System.Speech, absent under Mono): the synthesizer members the Windows voice provider calls, speaking with espeak-ng.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Speech.AudioFormat;

namespace System.Speech.AudioFormat
{
	public enum AudioBitsPerSample { Sixteen = 16 }

	public enum AudioChannel { Stereo = 2 }

	public class SpeechAudioFormatInfo
	{
		internal readonly WaveFormat Format;

		public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
		{
			Format = new WaveFormat(samplesPerSecond, (int)bitsPerSample, (int)channel);
		}
	}
}

namespace System.Speech.Synthesis
{
	public class VoiceInfo
	{
		public string Name { get; internal set; }
		public CultureInfo Culture { get; internal set; }
		internal string Language;
	}

	public class InstalledVoice
	{
		public bool Enabled { get; internal set; } = true;
		public VoiceInfo VoiceInfo { get; internal set; }
	}

	public class SpeechSynthesizer
	{
		private readonly ReadOnlyCollection<InstalledVoice> _voices;
		private VoiceInfo _voice;
		private Stream _output;
		private WaveFormat _format;

		/// <summary>-10 (slowest) to 10 (fastest); 0 is the voice's own pace.</summary>
		public int Rate { get; set; }

		/// <summary>0 to 100.</summary>
		public int Volume { get; set; } = 100;

		public SpeechSynthesizer()
		{
			_voices = Espeak.Voices().Select(v => new InstalledVoice { VoiceInfo = new VoiceInfo { Name = v.Name, Culture = Culture(v.Language), Language = v.Language } }).ToList().AsReadOnly();
			_voice = _voices.FirstOrDefault(v => v.VoiceInfo.Language == "en-us")?.VoiceInfo;
		}

		private static CultureInfo Culture(string language)
		{
			try { return new CultureInfo(language); }
			catch (CultureNotFoundException) { return null; }
		}

		public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() => _voices;

		public void SelectVoice(string name)
		{
			_voice = _voices.FirstOrDefault(v => v.VoiceInfo.Name == name)?.VoiceInfo ?? throw new ArgumentException("No installed voice is named " + name);
		}

		/// <summary>Nothing is played on the default device by the stand-in: the provider sets a stream before it speaks.</summary>
		public void SetOutputToDefaultAudioDevice()
		{
			_output = null;
		}

		public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
		{
			_output = audioDestination;
			_format = formatInfo.Format;
		}

		/// <summary>Writes bare samples in the stream's format. Markup is not spoken: tags and the placeholders of hidden strings are left out, and escaped characters are read as themselves.</summary>
		public void SpeakSsml(string textToSpeak)
		{
			if (_output == null) return;
			string text = System.Net.WebUtility.HtmlDecode(Regex.Replace(textToSpeak, @"<[^>]*>|\[-?\d+\]", " "));
			byte[] wav = Espeak.Synthesize(text, _voice?.Language, (int)Math.Round(175 * Math.Pow(3, Rate / 10.0)), 50, Volume);
			using (var reader = new WaveFileReader(new MemoryStream(wav)))
			{
				ISampleProvider samples = new WdlResamplingSampleProvider(reader.ToSampleProvider(), _format.SampleRate);
				if (_format.Channels == 2) samples = new MonoToStereoSampleProvider(samples);
				var audio = samples.ToWaveProvider16();
				var buffer = new byte[4096];
				int count;
				while ((count = audio.Read(buffer, 0, buffer.Length)) > 0)
					_output.Write(buffer, 0, count);
			}
		}
	}
}
