using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>Starts the stand-in server (stubs/Server) on a free port and points the clients at it.</summary>
public class HttpVoicesServer : IDisposable
{
    private readonly Process _server;

    public HttpVoicesServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "TwitchSpeaker.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        var dll = new[] { "Debug", "Release" }.Select(c => Path.Combine(root, "stubs/Server/bin", c, "StubServer.dll")).First(File.Exists);
        _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port}") { UseShellExecute = false });
        var url = $"http://127.0.0.1:{port}/";
        for (int i = 0; ; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) when (i < 100) { Thread.Sleep(200); }
        }
        Environment.SetEnvironmentVariable("WELDERIA_URL", url + "welderia/");
        Environment.SetEnvironmentVariable("CEREVOICE_URL", url + "cerevoice/");
        Environment.SetEnvironmentVariable("MIDEMEX_URL", url + "midemex/");
        Environment.SetEnvironmentVariable("TTSMONSTER_URL", url + "ttsmonster/");
        Environment.SetEnvironmentVariable("TTSMONSTER_GENERATE_URL", url + "ttsmonster/generateTTS");
    }

    /// <summary>Whether 16-bit PCM holds sound: some sample well above silence.</summary>
    public static bool Loud(byte[] pcm, int length)
    {
        for (int i = 0; i + 1 < length; i += 2)
            if (Math.Abs((int)BitConverter.ToInt16(pcm, i)) > 1000)
                return true;
        return false;
    }

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
    }
}

public class HttpVoicesTests : IClassFixture<HttpVoicesServer>
{
    [Fact]
    public void WelderiaSignsInListsVoicesAndSpeaks()
    {
        var client = new WelderiaCloudClient();
        Assert.True(client.Login("user", "secret").Result);
        client.Authenticate().Wait();
        var voice = client.GetVoices().Result.Single(v => v.Id == "en-us");
        var audio = client.Synthesize(voice, "Hello from the cloud", 100, 100).Result;
        Assert.True(HttpVoicesServer.Loud(audio.GetBuffer(), (int)audio.Length));
    }

    [Fact]
    public void WelderiaRefusesAnEmptyPassword()
    {
        var error = Assert.Throws<AggregateException>(() => new WelderiaCloudClient().Login("user", "").Result);
        Assert.IsType<ResponseFailureException>(error.InnerException);
        Assert.Equal("login and password are required", error.InnerException.Message);
    }

    [Fact]
    public void CereVoiceSignsInListsVoicesAndSpeaks()
    {
        var client = new AllaVelClient();
        Assert.True(client.Connect("key", "secret").Result);
        var voice = client.GetVoices().Result.Single(v => v.GetName() == "en-us");
        var audio = client.SynthesizeSpeech(voice, "Hello from the cloud").Result;
        Assert.Equal(22050, voice.GetSampleRate());
        Assert.True(HttpVoicesServer.Loud(audio.GetBuffer(), (int)audio.Length));
        client.Disconnect().Wait();
    }

    [Fact]
    public void MideMexListsVoicesAndSpeaks()
    {
        var client = new MidemexClient("key", "secret");
        var voice = client.GetVoicesAsync(0).Result.Single();
        var audio = client.SynthesizeSpeechAsync(voice, "Hello from the cloud").Result;
        Assert.True(HttpVoicesServer.Loud(audio.GetBuffer(), (int)audio.Length));
    }

    [Fact]
    public void TtsMonsterListsVoicesAndSpeaksMp3()
    {
        var client = new TtsClient("key", "token");
        var voice = client.GetVoicesAsync().Result.Single(v => v.Name == "en-us");
        var mp3 = client.SynthesizeAsync(voice, "Hello from the cloud").Result.ToArray();
        var lame = Process.Start(new ProcessStartInfo("lame", "--quiet --mp3input --decode - -") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        var pcm = new MemoryStream();
        var copy = lame.StandardOutput.BaseStream.CopyToAsync(pcm);
        lame.StandardInput.BaseStream.Write(mp3, 0, mp3.Length);
        lame.StandardInput.Close();
        copy.Wait();
        Assert.True(HttpVoicesServer.Loud(pcm.GetBuffer().Skip(44).ToArray(), (int)pcm.Length - 44));
    }
}
