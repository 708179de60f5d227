using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The stand-in server with the Twitch channel-event, PubSub and API addresses pointed at it, and
/// a token its sign-in granted.
/// </summary>
public class EventSubServer : HttpVoicesServer
{
    public readonly string Url;
    public readonly string Token;

    public EventSubServer()
    {
        Url = Environment.GetEnvironmentVariable("WELDERIA_URL").Replace("welderia/", "");
        Environment.SetEnvironmentVariable("TWITCH_API_URL", Url + "helix/");
        Environment.SetEnvironmentVariable("TWITCH_EVENTSUB_URL", Url.Replace("http:", "ws:") + "eventsub");
        Environment.SetEnvironmentVariable("PUBSUB_URL", Url.Replace("http:", "ws:") + "pubsub");
        var authorize = (HttpWebRequest)WebRequest.Create(Url + "oauth2/authorize?redirect_uri=http://127.0.0.1/&scope=channel:read:redemptions");
        authorize.AllowAutoRedirect = false;
        string code;
        using (var response = authorize.GetResponse())
            code = Regex.Match(response.Headers["Location"], "code=([^&]+)").Groups[1].Value;
        using (var web = new WebClient())
            Token = (string)JObject.Parse(Encoding.UTF8.GetString(web.UploadValues(Url + "oauth2/token",
                new NameValueCollection { { "grant_type", "authorization_code" }, { "code", code } })))["access_token"];
    }

    /// <summary>Posts an event to the stand-in's control route for a service.</summary>
    public void Post(string service, string json)
    {
        using (var web = new WebClient())
            web.UploadString(Url + "control/" + service, json);
    }
}

public class EventSubTests : IClassFixture<EventSubServer>, IDisposable
{
    private readonly EventSubServer server;
    private readonly IPauseState channel;
    private readonly ManualResetEventSlim started = new ManualResetEventSlim();

    public EventSubTests(EventSubServer server)
    {
        this.server = server;
        var api = new ApiClient("client");
        api.SetAccessToken(server.Token);
        channel = new IPauseState(api);
        // What the core does once the session is open: subscribe it, then watch its keepalives.
        channel.Started += async (s, e) =>
        {
            await channel.ProcessItemsAsync(new List<MessageItem> { new KeywordItem("44"), new EmoteItem("44") });
            await channel.StartProcessing();
            started.Set();
        };
    }

    public void Dispose()
    {
        channel.Disconnect();
    }

    private void Connect()
    {
        channel.ConnectAsync().Wait();
        Assert.True(started.Wait(5000));
    }

    [Fact]
    public void SubscribedEventsArriveWithTheirViewersAcrossAReconnect()
    {
        var follows = new BlockingCollection<ViewerInfo>();
        var redemptions = new BlockingCollection<RedemptionContext>();
        channel.MessageReceived += (s, e) => follows.Add(e);
        channel.RaidReceived += (s, e) => redemptions.Add(e);
        Connect();

        server.Post("twitch-eventsub", "{'type':'channel.follow','event':{'user_id':'7','user_login':'ann','user_name':'Ann'}}".Replace('\'', '"'));
        Assert.True(follows.TryTake(out ViewerInfo follower, 5000));
        Assert.Equal(new[] { "7", "ann", "Ann" }, new[] { follower.GetId(), follower.GetLogin(), follower.GetDisplayName() });

        // The session moves to a new connection with its subscriptions; it is not started again.
        started.Reset();
        server.Post("twitch-eventsub", "{\"type\":\"session_reconnect\"}");
        Thread.Sleep(1000);
        server.Post("twitch-eventsub", ("{'type':'channel.channel_points_custom_reward_redemption.add','event':{'id':'r1','user_id':'7','user_login':'ann',"
            + "'user_name':'Ann','user_input':'hello there','reward':{'id':'w1','title':'Say it','cost':50}}}").Replace('\'', '"'));
        Assert.True(redemptions.TryTake(out RedemptionContext redemption, 5000));
        Assert.Equal(new object[] { "7", "r1", "hello there", "w1", "Say it", 50 }, new object[] { redemption.GetUserId(), redemption.GetLabel(),
            redemption.GetIdentifier(), redemption.GetPayload().GetDetail(), redemption.GetPayload().GetText(), redemption.GetPayload().GetCount() });
        Assert.False(redemptions.TryTake(out _, 500));
        Assert.False(started.IsSet);
        Assert.True(channel.IsConnected());
    }
}
