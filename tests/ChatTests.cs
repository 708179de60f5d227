using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;
using Xunit;

/// <summary>The stand-in server with Twitch chat pointed at it, and the account "streamer" signed in.</summary>
public class ChatServer : SignInServer
{
    public readonly TwitchSession Session;

    public ChatServer()
    {
        Post("twitch-api", "{\"users\": [{\"id\": \"1\", \"login\": \"streamer\", \"display_name\": \"Streamer\"}]}");
        var signIn = new TwitchOAuthClient(new OAuthOptions { ClientId = "client", ClientSecret = "secret", ResponseType = "code" })
            .FetchSessionAsync(new List<string> { "chat:read", "chat:edit" }, true, null);
        Visit();
        Session = signIn.Result;
    }

    /// <summary>Posts IRC lines to the chat, as Twitch would send them.</summary>
    public void Say(string lines) => Post("twitchchat", lines);

    /// <summary>Waits until the program has sent a line holding the text to the chat.</summary>
    public bool Sent(string text)
    {
        for (int i = 0; i < 50; i++, Thread.Sleep(100))
            using (var web = new WebClient())
                if (web.DownloadString(Url + "twitch-chat/sent").Contains(text))
                    return true;
        return false;
    }
}

/// <summary>
/// The Twitch core built from the services the program registers for it, signed in with the kept
/// token, speaking with the Windows voices on a stand-in device; each fixture connects what it tests.
/// </summary>
public abstract class SignedInCore : ChatServer, IDisposable
{
    public readonly BotSettings Settings = new BotSettings();
    public readonly ServiceProvider Services;
    public readonly ConnectionHandler Core;
    public readonly SpeechEngine Engine;
    public readonly ViewerCache Viewers;
    public readonly Guid Voice;

    static SignedInCore()
    {
        // The stores keep their files in the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "twitch-tests-" + Guid.NewGuid()));
    }

    protected SignedInCore(string name, Action<BotSettings> setUp)
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", Path.Combine(Path.GetTempPath(), name + "-audio-" + Guid.NewGuid().ToString("N")));
        Settings.textToSpeech.DeviceGuid = new AudioDeviceNotifier().Devices.First(d => d.Name.StartsWith("Headphones")).Identifier;
        Settings.Enabled = Settings.SayEverything = true;
        Settings.Permissions = UserRole.Viewer;
        setUp(Settings);
        // The program's own services, as Program.Main builds them.
        Services = AppBootstrap.CreateServices(Settings);
        Core = Services.GetRequiredService<ConnectionHandler>();
        Engine = Services.GetRequiredService<SpeechEngine>();
        Viewers = Services.GetRequiredService<ViewerCache>();
        var initialized = new ManualResetEventSlim();
        Engine.Initialized += (s, e) => initialized.Set();
        Engine.InitializeEngines();
        Assert.True(initialized.Wait(20000));
        var profiles = Services.GetRequiredService<ProfileRepository>();
        var profile = profiles.AddProfile(name + "-" + Guid.NewGuid().ToString("N"));
        profiles.AddVoice(profile, new VoiceSettings { Name = "English_(America)", Volume = 1 });
        Settings.DefaultVoice = Voice = profile.Id;
        Services.GetRequiredService<TokenStore>().SaveToken(KnownGuids.BotKey, Session);
    }

    void IDisposable.Dispose()
    {
        // Signed out, as the sign-in button does: nothing reconnects to the next fixture's stand-in.
        Core.ShutdownAsync(true).Wait();
        Core.Shutdown();
        Engine.ShutdownBackendAsync();
        Services.Dispose();
        Dispose();
    }

    /// <summary>A chat message from a viewer: "@tags :login!login@login.tmi.twitch.tv PRIVMSG #streamer :text".</summary>
    public static string Message(string login, string id, string text, string tags = "") =>
        $"@display-name={char.ToUpper(login[0]) + login.Substring(1)};user-id={id}{tags} :{login}!{login}@{login}.tmi.twitch.tv PRIVMSG #streamer :{text}";
}

/// <summary>The signed-in core with its chat connected, as signing in connects it.</summary>
public class ChatCore : SignedInCore
{
    public ChatCore() : base("chat", settings =>
    {
        settings.SayUserName = settings.StopAndSkipOnMessageDeleted = settings.IgnoreCheerEmotes = true;
        settings.MaxWords = 0;
        settings.events.Speak = settings.events.Subscriptions = settings.events.Cheers = settings.events.GiftBomb = settings.events.Raids = true;
        settings.events.EventStrings = new ObservableCollection<EventEntry>
        {
            new EventEntry(EventString.Sub, 1f, "%user% subscribed at %tier%", true),
            new EventEntry(EventString.SubWithMessage, 1f, "%user% subscribed and said %message%", true),
            new EventEntry(EventString.Cheer, 1f, "%user% cheered %bits%: %message%", true),
            new EventEntry(EventString.Resub, 1f, "%user% resubscribed for %months% months", true),
            new EventEntry(EventString.GiftSub, 1f, "%user% gifted %recipient% a sub", true),
            new EventEntry(EventString.GiftBombWithTotal, 1f, "%user% gifted %count% subs, %total% in all", true),
            new EventEntry(EventString.Raid, 1f, "%user% raided with %viewers%", true),
        };
    })
    {
        // Signed in, the core loads who is in chat: zed. Chat joins and parts are tested once that is done.
        Post("twitch-api", "{\"chat/chatters\": [{\"user_id\": \"2\", \"user_login\": \"zed\", \"user_name\": \"Zed\"}]}");
        Core.SignInAsync(false).Wait();
        for (int i = 0; i < 100 && Viewers.FindViewerByName("zed") == null; i++)
            Thread.Sleep(100);
        Assert.NotNull(Viewers.FindViewerByName("zed"));
        Assert.True(Core.IsChatConnected);
    }
}

/// <summary>What the engine speaks while a test runs, text by text.</summary>
public abstract class SpokenTexts : IDisposable
{
    private readonly SpeechEngine engine;
    protected readonly BlockingCollection<string> spoken = new BlockingCollection<string>();
    private readonly EventHandler<SpeechRequest> onStarted;

    protected SpokenTexts(SpeechEngine engine)
    {
        this.engine = engine;
        onStarted = (s, e) => spoken.Add(e.Text);
        engine.SpeechStarted += onStarted;
    }

    public void Dispose()
    {
        engine.SpeechStarted -= onStarted;
    }

    protected string NextSpoken()
    {
        Assert.True(spoken.TryTake(out var text, 20000), "nothing was spoken");
        return text;
    }
}

/// <summary>Runs alone: the stand-in's addresses are process settings, and playback goes to the one device.</summary>
[CollectionDefinition("Chat", DisableParallelization = true)]
public class ChatCollection : ICollectionFixture<ChatCore> { }

[Collection("Chat")]
public class ChatTests : SpokenTexts
{
    private readonly ChatCore chat;

    public ChatTests(ChatCore chat) : base(chat.Engine)
    {
        this.chat = chat;
    }

    [Fact]
    public void ChatIsSpokenWithTheNameButNotForAnIgnoredViewer()
    {
        chat.Viewers.SetIgnored(chat.Viewers.UpsertViewer(new TwitchUser { UserId = "5", Login = "eve", DisplayName = "Eve" }), true);

        chat.Say(ChatCore.Message("eve", "5", "do not read me") + "\r\n" + ChatCore.Message("bob", "42", "hello there"));

        string text = NextSpoken();
        Assert.StartsWith("Bob", text);
        Assert.EndsWith("hello there", text);
    }

    [Fact]
    public void AModeratorCommandIsAnsweredInChatAndAVoiceCommandSpoken()
    {
        chat.Viewers.UpsertViewer(new TwitchUser { UserId = "6", Login = "fay", DisplayName = "Fay" });
        chat.Settings.customCommands.Permissions = UserRole.Moderator;
        chat.Settings.customCommands.Commands.Add(new VoiceCommand { Command = "[1326453826]robot", Voice = chat.Voice });

        chat.Say(ChatCore.Message("mo", "7", "[309000790] ignore add fay", ";mod=1"));
        Assert.True(chat.Sent("PRIVMSG #streamer :Now ignoring fay."));
        Assert.True(chat.Viewers.FindViewerByName("fay").Ignored);

        chat.Say(ChatCore.Message("mo", "7", "[1326453826]robot beep boop", ";mod=1"));
        Assert.Equal("beep boop", NextSpoken());
    }

    [Fact]
    public void ChatAlertsAreSpokenWithTheirTexts()
    {
        string notice = "@display-name={0};login={1};msg-id={2};user-id={3}{4} :tmi.twitch.tv USERNOTICE #streamer\r\n";
        chat.Say(string.Format(notice, "Bob", "bob", "sub", "42", ";msg-param-sub-plan=1000")
            + ChatCore.Message("bob", "42", "Cheer100 great stream", ";bits=100") + "\r\n"
            + string.Format(notice, "Cy", "cy", "resub", "43", ";msg-param-sub-plan=2000;msg-param-cumulative-months=7")
            // A gift bomb of two, announced once: its two gifts are not spoken one by one.
            + string.Format(notice, "Di", "di", "submysterygift", "44", ";msg-param-sub-plan=1000;msg-param-mass-gift-count=2;msg-param-sender-count=12")
            + string.Format(notice, "Di", "di", "subgift", "44", ";msg-param-recipient-user-name=ed;msg-param-recipient-display-name=Ed;msg-param-recipient-id=45")
            + string.Format(notice, "Di", "di", "subgift", "44", ";msg-param-recipient-user-name=flo;msg-param-recipient-display-name=Flo;msg-param-recipient-id=46")
            + string.Format(notice, "Di", "di", "subgift", "44", ";msg-param-recipient-user-name=gil;msg-param-recipient-display-name=Gil;msg-param-recipient-id=47")
            + string.Format(notice, "Raider", "raider", "raid", "48", ";msg-param-viewerCount=12"));

        Assert.Equal(new[] { "Bob subscribed at Tier 1", "Bob cheered 100: great stream", "Cy resubscribed for 7 months", "Di gifted 2 subs, 12 in all", "Di gifted Gil a sub", "Raider raided with 12" },
            Enumerable.Range(0, 6).Select(i => NextSpoken()).ToArray());
    }

    [Fact]
    public void AMessagesEmotesAreTakenOutAtTheirPlacesBeforeItsBadWords()
    {
        chat.Settings.badWords.Add("heck");
        chat.Settings.BadWordFilter = UrlFilterMode.Strip;
        chat.Settings.IgnoreTwitchEmotes = true;
        try
        {
            // The emotes' places count from the start of the text as sent: a space, then "heck".
            chat.Say("@display-name=Bob;login=bob;msg-id=sub;user-id=42;msg-param-sub-plan=1000;emotes=25:6-10,19-23 :tmi.twitch.tv USERNOTICE #streamer :  heck Kappa thanks Kappa for the stream\r\n"
                + ChatCore.Message("bob", "42", "heck Kappa hello", ";emotes=25:5-9"));
            // Chat that an earlier test left still being read comes first.
            string text;
            do text = NextSpoken(); while (!text.Contains("subscribed"));
            Assert.Equal("Bob subscribed and said thanks for the stream", text);
            text = NextSpoken();
            Assert.DoesNotContain("Kappa", text);
            Assert.EndsWith("]hello", text);
        }
        finally
        {
            chat.Settings.badWords.Remove("heck");
            chat.Settings.BadWordFilter = UrlFilterMode.None;
            chat.Settings.IgnoreTwitchEmotes = false;
        }
    }

    [Fact]
    public void ADeletedMessageStopsItsSpeech()
    {
        var reported = new ManualResetEventSlim();
        chat.Core.MessageLogged += (s, e) => { if (e.Item2.StartsWith("dan")) reported.Set(); };
        var spoke = new System.Diagnostics.Stopwatch();
        var ended = new ManualResetEventSlim();
        chat.Engine.SpeechPlayed += (s, e) => { if (e.Text.Contains("long story")) ended.Set(); };
        chat.Engine.SpeechStarted += (s, e) =>
        {
            if (!e.Text.Contains("long story"))
                return;
            spoke.Start();
            chat.Say("@login=dan;target-msg-id=d1 :tmi.twitch.tv CLEARMSG #streamer :x");
        };

        chat.Say(ChatCore.Message("dan", "8", "this is a long story that goes on and on about nothing at all for quite a while, "
            + "and then it goes on some more, for as long as anyone would care to listen, which is not very long at all"));

        // Spoken to its end it would take more than ten seconds.
        Assert.True(ended.Wait(20000));
        Assert.InRange(spoke.ElapsedMilliseconds, 0, 6000);
        Assert.True(reported.Wait(2000));
    }

    [Fact]
    public void TheViewerListFollowsWhoJoinsAndLeaves()
    {
        chat.Post("twitch-api", "{\"users\": [{\"id\": \"9\", \"login\": \"gus\", \"display_name\": \"Gus\"}]}");

        chat.Say(":gus!gus@gus.tmi.twitch.tv JOIN #streamer");
        for (int i = 0; i < 50 && chat.Viewers.FindViewerByName("gus")?.Present != true; i++)
            Thread.Sleep(100);
        Assert.True(chat.Viewers.FindViewerByName("gus").Present);

        chat.Say(":gus!gus@gus.tmi.twitch.tv PART #streamer");
        for (int i = 0; i < 50 && chat.Viewers.FindViewerByName("gus").Present; i++)
            Thread.Sleep(100);
        Assert.False(chat.Viewers.FindViewerByName("gus").Present);

        // A viewer known under the same login spelt with capitals leaves too.
        var hal = chat.Viewers.UpsertViewer(new TwitchUser { UserId = "10", Login = "Hal", DisplayName = "Hal" });
        Assert.True(hal.Present);
        chat.Say(":hal!hal@hal.tmi.twitch.tv PART #streamer");
        for (int i = 0; i < 50 && hal.Present; i++)
            Thread.Sleep(100);
        Assert.False(hal.Present);
    }

    [Fact]
    public void TheClientReadsTaggedLinesAndAnswersPing()
    {
        var api = new ApiClient("client");
        api.SetAccessToken(chat.Session.AccessToken);
        var client = new TwitchChatClient("[316186989]", api);
        var messages = new BlockingCollection<ChatMessage>();
        client.MessageReceived += (s, e) => messages.Add(e.GetChatMessage());
        client.ConnectAsync("client", chat.Session.AccessToken).Wait();
        try
        {
            chat.Say("@badges=vip/1;display-name=Bob;emotes=25:0-4;subscriber=1;user-id=42 :bob!bob@bob.tmi.twitch.tv PRIVMSG #streamer :\u0001ACTION Kappa waves\u0001\r\nPING :tmi.twitch.tv");
            Assert.True(messages.TryTake(out var message, 5000));
            Assert.Equal(new object[] { "42", "bob", "Bob", ViewerRole.Vip, true, true, "Kappa waves", 0 },
                new object[] { message.GetUserId(), message.GetLogin(), message.GetDisplayName(),
                    message.GetRole(), message.IsSubscriber(), message.IsAction, message.GetMessage(), message.Emotes[0].Start });
            Assert.True(chat.Sent("PONG :tmi.twitch.tv"));
        }
        finally
        {
            client.Disconnect();
        }
    }
}
