using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void TheLauncherStartsTheProgramWithItsArguments()
    {
        var bin = Path.Combine(MainWindowTestPaths.RepositoryRoot(), "bin", "Debug");
        var marker = Guid.NewGuid().ToString("N");
        var start = new ProcessStartInfo("mono", "TwitchSpeaker.exe --launched-by-test " + marker)
        {
            WorkingDirectory = bin,
            UseShellExecute = false
        };
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Path.GetTempPath(), "mainwindow-launcher-" + marker);
        start.EnvironmentVariables["AUDIO_OUT_DIR"] = Path.Combine(Path.GetTempPath(), "mainwindow-launcher-" + marker);
        using (var launcher = Process.Start(start))
        {
            launcher.WaitForExit(20000);
        }

        // The launcher exits at once; the program it started is found by its command line.
        string[] found = null;
        int pid = 0;
        for (var i = 0; i < 400 && found == null; i++)
        {
            foreach (var dir in Directory.GetDirectories("/proc").Where(d => int.TryParse(Path.GetFileName(d), out _)))
            {
                string[] args;
                try { args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0'); }
                catch (IOException) { continue; }
                catch (UnauthorizedAccessException) { continue; }
                if (args.Contains(marker) && args.Any(a => a.EndsWith("Speaker.bot.exe")))
                {
                    found = args;
                    pid = int.Parse(Path.GetFileName(dir));
                }
            }
            if (found == null)
                Thread.Sleep(50);
        }
        if (found != null)
        {
            try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
        }

        Assert.NotNull(found);
        var program = Array.FindIndex(found, a => a.EndsWith("Speaker.bot.exe"));
        Assert.Equal(new[] { "--launched-by-test", marker }, found.Skip(program + 1).Where(a => a.Length > 0));
    }
}

static class MainWindowTestPaths
{
    public static string RepositoryRoot()
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "TwitchSpeaker.slnx")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
