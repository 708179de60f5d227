// Shared by the voice services: espeak-ng voices, and its speech as raw PCM or MP3.
using System.Diagnostics;

public static class Speech
{
    private static readonly Lazy<List<Espeak.VoiceEntry>> AllVoices = new(Espeak.Voices);

    public static List<Espeak.VoiceEntry> Voices => AllVoices.Value;

    /// <summary>The espeak-ng voice of that language code, or en-us for a name it does not have.</summary>
    public static string Voice(string name) => Voices.Any(v => v.Language == name) ? name : "en-us";

    /// <summary>16-bit mono PCM at 22050 Hz: the data chunk of espeak-ng's WAV; with markup set, the text's speech markup is read as markup.</summary>
    public static byte[] Pcm(string text, string voice, int rate = 175, int volume = 100, bool markup = false)
    {
        var wav = Espeak.Synthesize(text, Voice(voice), rate, 50, volume, markup);
        for (int i = 12; i + 8 <= wav.Length; i += 8 + BitConverter.ToInt32(wav, i + 4))
            if (wav[i] == 'd' && wav[i + 1] == 'a' && wav[i + 2] == 't' && wav[i + 3] == 'a')
                return wav.Skip(i + 8).ToArray();
        return Array.Empty<byte>();
    }

    /// <summary>MP3, encoded by lame from espeak-ng's WAV.</summary>
    public static byte[] Mp3(string text, string voice)
    {
        var wav = Espeak.Synthesize(text, Voice(voice));
        var info = new ProcessStartInfo("lame", "--quiet - -") { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var process = Process.Start(info);
        var output = new MemoryStream();
        var copy = process.StandardOutput.BaseStream.CopyToAsync(output);
        process.StandardInput.BaseStream.Write(wav);
        process.StandardInput.Close();
        copy.Wait();
        process.WaitForExit();
        return output.ToArray();
    }
}
