using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;
using Xunit;

/// <summary>Runs alone: the stand-in's addresses are process settings.</summary>
[CollectionDefinition("EventSub", DisableParallelization = true)]
public class EventSubCollection : ICollectionFixture<ChatServer> { }

[Collection("EventSub")]
public class EventSubTests : IDisposable
{
    private readonly ChatServer server;
    private readonly TwitchEventSubClient channel;
    private readonly ManualResetEventSlim started = new ManualResetEventSlim();

    public EventSubTests(ChatServer server)
    {
        this.server = server;
        var api = new ApiClient("client");
        api.SetAccessToken(server.Session.AccessToken);
        channel = new TwitchEventSubClient(api);
        // What the core does once the session is open: subscribe it, then watch its keepalives.
        channel.Started += async (s, e) =>
        {
            await channel.SubscribeAsync(new List<EventSubSubscription> { new FollowSubscription("1"), new RedemptionAddSubscription("1") });
            await channel.StartKeepaliveWatch();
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
        var follows = new BlockingCollection<EventSubUser>();
        var redemptions = new BlockingCollection<RedemptionAddedEvent>();
        channel.FollowReceived += (s, e) => follows.Add(e);
        channel.RewardRedeemed += (s, e) => redemptions.Add(e);
        Connect();

        server.Post("twitch-eventsub", "{'type':'channel.follow','event':{'user_id':'7','user_login':'ann','user_name':'Ann'}}".Replace('\'', '"'));
        Assert.True(follows.TryTake(out EventSubUser follower, 5000));
        Assert.Equal(new[] { "7", "ann", "Ann" }, new[] { follower.GetId(), follower.GetLogin(), follower.GetDisplayName() });

        // The session moves to a new connection with its subscriptions; it is not started again.
        started.Reset();
        server.Post("twitch-eventsub", "{\"type\":\"session_reconnect\"}");
        Thread.Sleep(1000);
        server.Post("twitch-eventsub", ("{'type':'channel.channel_points_custom_reward_redemption.add','event':{'id':'r1','user_id':'7','user_login':'ann',"
            + "'user_name':'Ann','user_input':'hello there','reward':{'id':'w1','title':'Say it','cost':50}}}").Replace('\'', '"'));
        Assert.True(redemptions.TryTake(out RedemptionAddedEvent redemption, 5000));
        Assert.Equal(new object[] { "7", "r1", "hello there", "w1", "Say it", 50 }, new object[] { redemption.GetUserId(), redemption.GetId(),
            redemption.GetUserInput(), redemption.GetReward().GetId(), redemption.GetReward().GetTitle(), redemption.GetReward().GetCost() });
        Assert.False(redemptions.TryTake(out _, 500));
        Assert.False(started.IsSet);
        Assert.True(channel.IsConnected());
    }
}

/// <summary>The signed-in core with its chat connected and its channel events and PubSub started, as signing in starts them.</summary>
public class EventSubCore : SignedInCore
{
    public EventSubCore() : base("eventsub", settings =>
    {
        settings.events.Speak = settings.events.Follows = settings.events.ChannelPoints = settings.events.HypeTrain = settings.events.CommunityGoal = true;
        settings.StopAndSkipOnBan = settings.WhisperCommands = true;
        settings.events.EventStrings = new ObservableCollection<EventEntry>
        {
            new EventEntry(EventString.Follow, 1f, "%user% followed", true),
            new EventEntry(EventString.HypeTrainStarted, 1f, "hype train at level %level%", true),
            new EventEntry(EventString.HypeTrainLevelUp, 1f, "hype train up to level %level%", true),
            new EventEntry(EventString.HypeTrainEnded, 1f, "hype train ended at level %level% with %contributors% contributors", true),
            new EventEntry(EventString.GoalFinished, 1f, "%title% is complete", true),
        };
        settings.channelPoints.Rewards.Add(new ChannelPointReward { Id = "w1", Name = "Say it", Cost = 50, UserInput = true, SayInput = true });
    })
    {
        Core.SignInAsync(false).Wait();
        // Started: the session subscribed to its eight events, PubSub listening to whispers, moderation and goals.
        using (var web = new WebClient())
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                if ((int)JObject.Parse(web.DownloadString(Url + "helix/eventsub/subscriptions"))["total"] == 8
                    && web.DownloadString(Url + "pubsub/topics").Split('\n').Length == 3)
                    break;
    }
}

/// <summary>Runs alone: the stand-in's addresses are process settings, and playback goes to the one device.</summary>
[CollectionDefinition("EventSubJobs", DisableParallelization = true)]
public class EventSubJobsCollection : ICollectionFixture<EventSubCore> { }

[Collection("EventSubJobs")]
public class EventSubJobTests : SpokenTexts
{
    private readonly EventSubCore core;

    public EventSubJobTests(EventSubCore core) : base(core.Engine)
    {
        this.core = core;
    }

    private void Notify(string type, string json) => core.Post("twitch-eventsub", "{\"type\":\"" + type + "\",\"event\":" + json.Replace('\'', '"') + "}");

    private void PubSub(string topic, string json) => core.Post("twitch-pubsub", "{\"topic\":\"" + topic + "\",\"message\":" + json.Replace('\'', '"') + "}");

    [Fact]
    public void AFollowIsSpokenOnce()
    {
        Notify("channel.follow", "{'user_id':'7','user_login':'ann','user_name':'Ann'}");
        Notify("channel.follow", "{'user_id':'7','user_login':'ann','user_name':'Ann'}");

        Assert.Equal("Ann followed", NextSpoken());
        Assert.False(spoken.TryTake(out _, 1000));
    }

    [Fact]
    public void ARedemptionIsSpokenWithTheViewersInput()
    {
        Notify("channel.channel_points_custom_reward_redemption.add", "{'id':'r1','user_id':'8','user_login':'cid','user_name':'Cid',"
            + "'user_input':'hello from the chat','reward':{'id':'w1','title':'Say it','cost':50}}");

        Assert.Equal("hello from the chat", NextSpoken());
    }

    [Fact]
    public void ABanStopsAndSkipsTheViewersSpeech()
    {
        var ended = new ManualResetEventSlim();
        core.Engine.SpeechPlayed += (s, e) => { if (e.Text.Contains("long story")) ended.Set(); };
        core.Say(SignedInCore.Message("dan", "9", "this is a long story that goes on and on about nothing at all for quite a while") + "\r\n"
            + SignedInCore.Message("dan", "9", "and the sequel") + "\r\n" + SignedInCore.Message("eve", "10", "unrelated"));
        Assert.Contains("long story", NextSpoken());

        PubSub("chat_moderator_actions.1", "{'data':{'moderation_action':'" + Module.r<string>(1366287089) + "','target_user_id':'9','target_user_login':'dan','args':['dan','spam']}}");

        // Spoken to its end it would take several seconds; the sequel, queued next, is skipped.
        Assert.True(ended.Wait(3000));
        Assert.Contains("unrelated", NextSpoken());
    }

    [Fact]
    public void AModeratorsWhisperRunsAsAChatCommand()
    {
        core.Viewers.UpsertViewer(new TwitchUser { UserId = "11", Login = "mo", DisplayName = "Mo", Role = ViewerRole.Moderator });
        try
        {
            PubSub("whispers.1", "{'message':{'userId':'11','userLogin':'mo','userName':'Mo','text':'" + Module.p<string>(775602274) + " off'}}");
            for (int i = 0; i < 50 && core.Settings.Enabled; i++)
                Thread.Sleep(100);
            Assert.False(core.Settings.Enabled);
        }
        finally
        {
            core.Settings.Enabled = true;
        }
    }

    [Fact]
    public void ARedeemedRewardNotYetKnownIsFetchedAndStored()
    {
        core.Post("twitch-api", "{'channel_points/custom_rewards':[{'id':'w3','title':'Dance off','cost':300,'is_user_input_required':false}]}".Replace('\'', '"'));

        Notify("channel.channel_points_custom_reward_redemption.add", "{'id':'r2','user_id':'8','user_login':'cid','user_name':'Cid',"
            + "'user_input':'','reward':{'id':'w3','title':'Dance','cost':1}}");
        var rewards = core.Settings.channelPoints.Rewards;
        for (int i = 0; i < 50 && !rewards.Any(r => r.Id == "w3"); i++)
            Thread.Sleep(100);
        var reward = rewards.First(r => r.Id == "w3");
        Assert.Equal(new object[] { "Dance off", 300, false }, new object[] { reward.Name, reward.Cost, reward.SayInput });
    }

    [Fact]
    public void AHypeTrainIsSpokenAsItBeginsLevelsUpAndEnds()
    {
        Notify("channel.hype_train.begin", "{'level':1,'progress':30,'goal':100,'last_contribution':{'user_id':'12','user_login':'gil','user_name':'Gil'}}");
        Assert.Equal("hype train at level 1", NextSpoken());
        Notify("channel.hype_train.progress", "{'level':2,'progress':10,'goal':200,'last_contribution':{'user_id':'13','user_login':'hal','user_name':'Hal'}}");
        Assert.Equal("hype train up to level 2", NextSpoken());
        Notify("channel.hype_train.end", "{'level':2}");
        Assert.Equal("hype train ended at level 2 with 2 contributors", NextSpoken());
    }

    [Fact]
    public void AHypeTrainThatEndsWithNoVoiceLeavesTheNextTrainsLevelsToBeSpoken()
    {
        Notify("channel.hype_train.begin", "{'level':1,'progress':30,'goal':100,'last_contribution':{'user_id':'12','user_login':'gil','user_name':'Gil'}}");
        Assert.Equal("hype train at level 1", NextSpoken());
        Notify("channel.hype_train.progress", "{'level':3,'progress':10,'goal':300,'last_contribution':{'user_id':'13','user_login':'hal','user_name':'Hal'}}");
        Assert.Equal("hype train up to level 3", NextSpoken());

        // The train ends while there is no voice to announce it with.
        var ended = new ManualResetEventSlim();
        EventHandler<Tuple<string, string>> reported = (s, e) => ended.Set();
        core.Settings.DefaultVoice = null;
        core.Core.MessageLogged += reported;
        try
        {
            Notify("channel.hype_train.end", "{'level':3}");
            // The end is reported, then its voice looked for at once.
            Assert.True(ended.Wait(5000));
            Thread.Sleep(500);
        }
        finally
        {
            core.Core.MessageLogged -= reported;
            core.Settings.DefaultVoice = core.Voice;
        }

        // The next train's start was missed (the channel's events were closed then): its levels are spoken from the first.
        Notify("channel.hype_train.progress", "{'level':2,'progress':10,'goal':200,'last_contribution':{'user_id':'13','user_login':'hal','user_name':'Hal'}}");
        Assert.Equal("hype train up to level 2", NextSpoken());
    }

    [Fact]
    public void AFinishedCreatorGoalIsSpoken()
    {
        PubSub("creator-goals-events-v1.1", "{'title':'New camera','amount':100,'contributed':120}");

        Assert.Equal("New camera is complete", NextSpoken());
    }

    [Fact]
    public void TheChannelsRewardsAreAddedUpdatedAndRemoved()
    {
        var rewards = core.Settings.channelPoints.Rewards;
        ChannelPointReward Reward() { for (int i = 0; i < 50 && !rewards.Any(r => r.Id == "w2"); i++) Thread.Sleep(100); return rewards.FirstOrDefault(r => r.Id == "w2"); }

        Notify("channel.channel_points_custom_reward.add", "{'id':'w2','title':'Hydrate','cost':100,'is_user_input_required':false}");
        Assert.Equal(new object[] { "Hydrate", 100, false }, new object[] { Reward().Name, Reward().Cost, Reward().UserInput });

        Notify("channel.channel_points_custom_reward.update", "{'id':'w2','title':'Drink water','cost':150,'is_user_input_required':true}");
        for (int i = 0; i < 50 && !Reward().UserInput; i++)
            Thread.Sleep(100);
        Assert.Equal(new object[] { "Drink water", 150, true }, new object[] { Reward().Name, Reward().Cost, Reward().UserInput });

        Notify("channel.channel_points_custom_reward.remove", "{'id':'w2','title':'Drink water','cost':150,'is_user_input_required':true}");
        for (int i = 0; i < 50 && rewards.Any(r => r.Id == "w2"); i++)
            Thread.Sleep(100);
        Assert.DoesNotContain(rewards, r => r.Id == "w2");
    }

    [Fact]
    public void ATimeoutHoldsTheViewerUntilItEnds()
    {
        var viewer = core.Viewers.UpsertViewer(new TwitchUser { UserId = "14", Login = "fay", DisplayName = "Fay" });

        PubSub("chat_moderator_actions.1", "{'data':{'moderation_action':'" + Module.r<string>(-1559498566) + "','target_user_id':'14','target_user_login':'fay','args':['fay','1','spam']}}");
        for (int i = 0; i < 50 && !viewer.TimedOut; i++)
            Thread.Sleep(50);
        Assert.True(viewer.TimedOut);

        // The cooldown is purged once its second has passed.
        for (int i = 0; i < 50 && viewer.TimedOut; i++)
            Thread.Sleep(100);
        Assert.False(viewer.TimedOut);
    }
}
