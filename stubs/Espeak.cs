// Shared by the stand-ins: real speech from the Debian program espeak-ng, which stands in for the
// speech engines and voice services that can't be had here. Audio is 16-bit mono WAV at 22050 Hz.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

public static class Espeak
{
    public class VoiceEntry
    {
        public string Language;
        public string Gender;
        public string Name;
        public string File;
    }

    /// <summary>Speaks text (or speech markup, with markup set) to WAV bytes. rate in words a minute, pitch and volume 0..200 (espeak's scale; 50 and 100 are normal).</summary>
    public static byte[] Synthesize(string text, string voice = "en-us", int rate = 175, int pitch = 50, int volume = 100, bool markup = false)
    {
        string path = Path.GetTempFileName();
        try
        {
            Run($"-v \"{voice ?? "en-us"}\" -s {Clamp(rate, 80, 450)} -p {Clamp(pitch, 0, 99)} -a {Clamp(volume, 0, 200)} -w \"{path}\"{(markup ? " -m" : "")} --stdin", text ?? "");
            return File.ReadAllBytes(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    public static List<VoiceEntry> Voices()
    {
        return Run("--voices", null).Split('\n').Skip(1)
            .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            .Where(p => p.Length >= 5)
            .Select(p => new VoiceEntry { Language = p[1], Gender = p[2].EndsWith("F") ? "Female" : "Male", Name = p[3], File = p[4] })
            .ToList();
    }

    private static int Clamp(int v, int min, int max) => Math.Max(min, Math.Min(max, v));

    private static string Run(string args, string input)
    {
        var info = new ProcessStartInfo("espeak-ng", args)
        {
            UseShellExecute = false,
            RedirectStandardInput = input != null,
            RedirectStandardOutput = true,
        };
        using (var process = Process.Start(info))
        {
            if (input != null)
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
            }
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) throw new InvalidOperationException("espeak-ng failed: " + args);
            return output;
        }
    }
}
