using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xunit;

/// <summary>
/// The stand-in server with Twitch chat, channel events and PubSub pointed at it, and the account
/// "streamer" (id 1) signed in.
/// </summary>
public class EventSubServer : ChatServer
{
    public EventSubServer()
    {
        Environment.SetEnvironmentVariable("TWITCH_EVENTSUB_URL", Url.Replace("http:", "ws:") + "eventsub");
        Environment.SetEnvironmentVariable("PUBSUB_URL", Url.Replace("http:", "ws:") + "pubsub");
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
        api.SetAccessToken(server.Session.AccessToken);
        channel = new IPauseState(api);
        // What the core does once the session is open: subscribe it, then watch its keepalives.
        channel.Started += async (s, e) =>
        {
            await channel.ProcessItemsAsync(new List<MessageItem> { new KeywordItem("1"), new EmoteItem("1") });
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
