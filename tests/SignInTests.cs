using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The stand-in server with the Twitch addresses pointed at it, and a browser: the program opens
/// pages through xdg-open, which here only notes the address for Visit to request.
/// </summary>
public class SignInServer : HttpVoicesServer
{
    public readonly string Url;
    private readonly string opened = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));

    public SignInServer()
    {
        Url = Environment.GetEnvironmentVariable("WELDERIA_URL").Replace("welderia/", "");
        Environment.SetEnvironmentVariable("TWITCH_AUTH_URL", Url + "oauth2/");
        Environment.SetEnvironmentVariable("TWITCH_API_URL", Url + "helix/");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("TWITCH_REDIRECT_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
        listener.Stop();
        Directory.CreateDirectory(opened);
        File.WriteAllText(Path.Combine(opened, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "/page.tmp && mv " + opened + "/page.tmp " + opened + "/page\n");
        Environment.SetEnvironmentVariable("PATH", opened + ":" + Environment.GetEnvironmentVariable("PATH"));
        System.Diagnostics.Process.Start("chmod", "+x " + opened + "/xdg-open").WaitForExit();
    }

    /// <summary>Posts data to the stand-in's control route for a service.</summary>
    public void Post(string service, string json)
    {
        using (var web = new WebClient())
            web.UploadString(Url + "control/" + service, json);
    }

    /// <summary>Waits for the program to open a page, then requests it as a browser would.</summary>
    public string Visit()
    {
        string page = Path.Combine(opened, "page");
        for (int i = 0; !File.Exists(page) && i < 100; i++)
            Thread.Sleep(100);
        string address = File.ReadAllText(page).Trim();
        File.Delete(page);
        using (var web = new WebClient())
            return web.DownloadString(address);
    }
}

public class SignInTests : IClassFixture<SignInServer>
{
    private readonly SignInServer server;

    public SignInTests(SignInServer server)
    {
        this.server = server;
    }

    [Fact]
    public void SignsInThroughTheBrowserAndRefreshes()
    {
        var scopes = new List<string> { "chat:read", "channel:read:redemptions" };
        var fetcher = new Fetcher(new SocketOptions { Endpoint = "client", Token = "secret", ResponseType = "code" });
        var signIn = fetcher.FetchSessionAsync(scopes, true, null);
        Assert.StartsWith("Signed in", server.Visit());
        var session = signIn.Result;
        string error = null;
        Assert.True(fetcher.ValidateSession(session, ref error, scopes));
        Assert.False(fetcher.ValidateSession(session, ref error, new List<string> { "chat:edit" }));
        Assert.Contains("chat:edit", error);
        var renewed = fetcher.RefreshSessionAsync(session).Result;
        Assert.True(fetcher.CheckSessionAsync(renewed).Result);
    }
}
