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
    public readonly string Url;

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
        Url = $"http://127.0.0.1:{port}/";
        for (int i = 0; ; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) when (i < 100) { Thread.Sleep(200); }
        }
        Environment.SetEnvironmentVariable("WELDERIA_URL", Url + "welderia/");
        Environment.SetEnvironmentVariable("CEREVOICE_URL", Url + "cerevoice/");
        Environment.SetEnvironmentVariable("MIDEMEX_URL", Url + "midemex/");
        Environment.SetEnvironmentVariable("TTSMONSTER_URL", Url + "ttsmonster/");
        Environment.SetEnvironmentVariable("TTSMONSTER_GENERATE_URL", Url + "ttsmonster/generateTTS");
    }

    /// <summary>Posts data to the stand-in's control route for a service, as a person or the service would send it.</summary>
    public void Post(string service, string json)
    {
        using (var web = new WebClient())
            web.UploadString(Url + "control/" + service, json);
    }

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
    }
}
