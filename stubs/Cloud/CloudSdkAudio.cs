// Shared by the cloud speech SDK stand-ins in this folder: SSML read down to text and prosody for espeak-ng, and espeak-ng's WAV turned into the rate and form an SDK hands back.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

internal static class CloudSdkAudio
{
    /// <summary>Speaks SSML (read as XML when it starts with a tag, so bad markup throws XmlException) or plain text to WAV; prosody pitch and rate given in percent are applied.</summary>
    public static byte[] Speak(string ssml, string voice)
    {
        string text = ssml ?? "";
        double pitch = 0, rate = 0;
        if (text.TrimStart().StartsWith("<"))
        {
            var root = XElement.Parse(text);
            text = root.Value;
            foreach (var prosody in root.DescendantsAndSelf().Where(e => e.Name.LocalName == "prosody"))
            {
                pitch += Percent(prosody, "pitch");
                rate += Percent(prosody, "rate");
            }
        }
        return Espeak.Synthesize(text, voice, (int)Math.Round(175 * (1 + rate / 100)), (int)Math.Round(50 * (1 + pitch / 100)));
    }

    private static double Percent(XElement element, string name)
    {
        string value = (string)element.Attribute(name);
        return value != null && value.EndsWith("%")
            && double.TryParse(value.TrimEnd('%').Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double percent) ? percent : 0;
    }

    /// <summary>The WAV's audio as 16-bit mono at the given sample rate: a WAV file, or bare samples when header is false.</summary>
    public static byte[] Convert(byte[] wav, int sampleRate, bool header)
    {
        using (var reader = new WaveFileReader(new MemoryStream(wav)))
        using (var output = new MemoryStream())
        {
            IWaveProvider audio = reader.WaveFormat.SampleRate == sampleRate ? (IWaveProvider)reader
                : new SampleToWaveProvider16(new WdlResamplingSampleProvider(reader.ToSampleProvider(), sampleRate));
            if (header)
            {
                WaveFileWriter.WriteWavFileToStream(output, audio);
            }
            else
            {
                var buffer = new byte[4096];
                int count;
                while ((count = audio.Read(buffer, 0, buffer.Length)) > 0)
                    output.Write(buffer, 0, count);
            }
            return output.ToArray();
        }
    }
}
