using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Twitch.Common.Enums;
using Xunit;

/// <summary>
/// The stand-in server with the Twitch addresses pointed at it, its account posted (the first
/// user), and a browser: the program opens pages through xdg-open, which here only notes the
/// address for Visit to request.
/// </summary>
public class SignInServer : HttpVoicesServer
{
    // One folder for every fixture: Mono looks up the browser opener once per process.
    private static readonly string opened = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));

    public SignInServer()
    {
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", opened);
        Environment.SetEnvironmentVariable("TWITCH_AUTH_URL", Url + "oauth2/");
        Environment.SetEnvironmentVariable("TWITCH_API_URL", Url + "helix/");
        // A core signed in here connects its chat and channel events to this stand-in too.
        Environment.SetEnvironmentVariable("TWITCH_CHAT_URL", Url.Replace("http:", "ws:") + "twitch-chat");
        Environment.SetEnvironmentVariable("TWITCH_EVENTSUB_URL", Url.Replace("http:", "ws:") + "eventsub");
        Environment.SetEnvironmentVariable("PUBSUB_URL", Url.Replace("http:", "ws:") + "pubsub");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("TWITCH_REDIRECT_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
        listener.Stop();
        Directory.CreateDirectory(opened);
        File.WriteAllText(Path.Combine(opened, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "/page.tmp && mv " + opened + "/page.tmp " + opened + "/page\n");
        Process.Start("chmod", "+x " + opened + "/xdg-open").WaitForExit();
        Environment.SetEnvironmentVariable("PATH", opened + ":" + Environment.GetEnvironmentVariable("PATH"));
        string avatar = Path.Combine(opened, "avatar.png");
        using (var picture = new Bitmap(8, 8))
            picture.Save(avatar);
        Post("twitch-api", "{\"users\": [{\"id\": \"1\", \"login\": \"streamer\", \"display_name\": \"Streamer\", \"broadcaster_type\": \"affiliate\", \"profile_image_url\": \"" + new Uri(avatar) + "\"}]}");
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

    /// <summary>Waits up to ten seconds for a condition, running the window's messages meanwhile.</summary>
    public static bool Eventually(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return condition();
    }
}

/// <summary>Runs alone: the Twitch addresses and the browser are settings of the whole process.</summary>
[CollectionDefinition("SignIn", DisableParallelization = true)]
public class SignInCollection { }

[Collection("SignIn")]
public class SignInTests : IClassFixture<SignInServer>
{
    private readonly SignInServer server;

    public SignInTests(SignInServer server)
    {
        this.server = server;
    }

    /// <summary>The program's own services (AppBootstrap.CreateServices), with no Twitch token kept.</summary>
    private static SignInProgram Program()
    {
        return new SignInProgram(AppBootstrap.CreateServices(new BotSettings()));
    }

    [Fact]
    public void SignsInShowingTheAccountAndSignsOut()
    {
        using (var program = Program())
        {
            var core = program.Services.GetRequiredService<ConnectionHandler>();
            var tokens = program.Services.GetRequiredService<TokenStore>();
            TwitchAccount shown = null;
            core.SignedIn += (sender, account) => shown = account;

            var signIn = core.SignInAsync(false);
            Assert.StartsWith("Signed in", server.Visit());
            signIn.Wait();
            Assert.Equal("Streamer", shown.GetName());
            Assert.True(core.IsSignedIn);
            Assert.True(tokens.TryGetToken(KnownGuids.BotKey, out TwitchSession kept) && !string.IsNullOrEmpty(kept.AccessToken));

            core.ShutdownAsync(true).Wait();
            Assert.False(core.IsSignedIn);
            core.Reset();
            Assert.False(tokens.TryGetToken(KnownGuids.BotKey, out _));
        }
    }

    [Fact]
    public void AfterSignInTheViewersWithTheirRolesAndTheChannelsRewardsAreFetched()
    {
        server.Post("twitch-api", @"{
            ""chat/chatters"": [{""user_id"": ""1"", ""user_login"": ""streamer"", ""user_name"": ""Streamer""}, {""user_id"": ""2"", ""user_login"": ""mod"", ""user_name"": ""Mod""},
                               {""user_id"": ""3"", ""user_login"": ""vip"", ""user_name"": ""Vip""}, {""user_id"": ""4"", ""user_login"": ""viewer"", ""user_name"": ""Viewer""}],
            ""moderation/moderators"": [{""user_id"": ""2"", ""user_login"": ""mod"", ""user_name"": ""Mod""}],
            ""channels/vips"": [{""user_id"": ""3"", ""user_login"": ""vip"", ""user_name"": ""Vip""}],
            ""channel_points/custom_rewards"": [{""id"": ""r-hydrate"", ""title"": ""Hydrate"", ""cost"": 300, ""is_user_input_required"": true}]
        }");
        using (var program = Program())
        {
            var core = program.Services.GetRequiredService<ConnectionHandler>();
            var settings = program.Services.GetRequiredService<BotSettings>();
            var cache = program.Services.GetRequiredService<ViewerCache>();
            ChannelPointReward added = null;
            core.RewardAdded += (sender, reward) => added = reward;
            // The viewer was known from an earlier stream under another display name.
            cache.UpsertViewer(new TwitchUser { UserId = "4", Login = "viewer", DisplayName = "Old name" });

            var signIn = core.SignInAsync(false);
            server.Visit();
            signIn.Wait();

            Assert.True(SignInServer.Eventually(() => cache.FindViewerById("4").Display == "Viewer"));
            Assert.Equal(ViewerRole.Broadcaster, cache.FindViewerById("1").Role);
            Assert.Equal(ViewerRole.Moderator, cache.FindViewerById("2").Role);
            Assert.Equal(ViewerRole.Vip, cache.FindViewerById("3").Role);
            Assert.Equal(ViewerRole.Viewer, cache.FindViewerById("4").Role);
            var reward = settings.channelPoints.Rewards.Single(r => r.Id == "r-hydrate");
            Assert.Equal(("Hydrate", 300, true), (reward.Name, reward.Cost, reward.UserInput));
            Assert.Same(reward, added);
            core.ShutdownAsync(true).Wait();
        }
    }

    [Fact]
    public void ATokenLivingUnderTenMinutesIsRenewedBeforeItExpires()
    {
        using (var program = Program())
        {
            var core = program.Services.GetRequiredService<ConnectionHandler>();
            var tokens = program.Services.GetRequiredService<TokenStore>();
            server.Post("twitch-auth", "{\"expires_in\": 2}");
            TwitchSession first;
            try
            {
                var signIn = core.SignInAsync(false);
                server.Visit();
                signIn.Wait();
                Assert.True(tokens.TryGetToken(KnownGuids.BotKey, out first));
            }
            finally
            {
                server.Post("twitch-auth", "{\"expires_in\": 14400}");
            }
            Assert.True(SignInServer.Eventually(() => tokens.TryGetToken(KnownGuids.BotKey, out TwitchSession now) && now.AccessToken != first.AccessToken));
            core.ShutdownAsync(true).Wait();
        }
    }

    [Fact]
    public void AKeptTokenTwitchRefusesEndsTheSession()
    {
        using (var program = Program())
        {
            var core = program.Services.GetRequiredService<ConnectionHandler>();
            var tokens = program.Services.GetRequiredService<TokenStore>();
            tokens.SaveTokens(KnownGuids.BotKey, "unknown", "unknown", 14400);
            NoticeArgs error = null;
            core.Failed += (sender, e) => error = e;

            core.SignInAsync(true).Wait();

            Assert.NotNull(error);
            Assert.False(core.IsSignedIn);
            Assert.False(tokens.TryGetToken(KnownGuids.BotKey, out _));
        }
    }
}

/// <summary>The program's services; closing it shuts the core down as the program does.</summary>
public sealed class SignInProgram : IDisposable
{
    public readonly ServiceProvider Services;

    public SignInProgram(ServiceProvider services)
    {
        Services = services;
        services.GetRequiredService<TokenStore>().DeleteToken(KnownGuids.BotKey);
    }

    public void Dispose()
    {
        Services.GetRequiredService<ConnectionHandler>().Shutdown();
        Services.Dispose();
    }
}
