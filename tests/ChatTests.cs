using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Twitch.Common.Enums;
using Xunit;

/// <summary>The stand-in server with Twitch chat pointed at it, and the account "streamer" signed in.</summary>
public class ChatServer : SignInServer
{
    public readonly CacheSession Session;

    public ChatServer()
    {
        Environment.SetEnvironmentVariable("TWITCH_CHAT_URL", Url.Replace("http:", "ws:") + "twitch-chat");
        Post("twitch-api", "{\"users\": [{\"id\": \"1\", \"login\": \"streamer\", \"display_name\": \"Streamer\"}]}");
        var signIn = new Fetcher(new SocketOptions { Endpoint = "client", Token = "secret", ResponseType = "code" })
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

public class ChatTests : IClassFixture<ChatServer>
{
    private readonly ChatServer server;

    public ChatTests(ChatServer server)
    {
        this.server = server;
    }

    [Fact]
    public void ClientJoinsReadsTaggedLinesAndReplies()
    {
        var api = new ApiClient("client");
        api.SetAccessToken(server.Session.AccessToken);
        var chat = new ChatClient2("[316186989]", api);
        var messages = new List<ChatContext>();
        var subs = new List<ChatEventSource>();
        var deleted = new List<_J75Dww7L8mnm2koigCOJN2B7EAZ>();
        var seen = new CountdownEvent(3);
        chat.AlertReceived += (s, e) => { messages.Add(e._KmDedscD2d2MTIqRMMaWDLOdgGS()); seen.Signal(); };
        chat.SourceChanged += (s, e) => { subs.Add(e); seen.Signal(); };
        chat.ChatMessageReceived += (s, e) => { deleted.Add(e); seen.Signal(); };
        chat.ConnectAsync("client", server.Session.AccessToken).Wait();
        Assert.True(chat.IsReady());

        server.Say("@badges=vip/1;display-name=Bob;emotes=25:0-4;subscriber=1;user-id=42 :bob!bob@bob.tmi.twitch.tv PRIVMSG #streamer :\u0001ACTION Kappa waves\u0001\r\n"
            + "@display-name=Bob;login=bob;msg-id=sub;msg-param-sub-plan=1000;user-id=42 :tmi.twitch.tv USERNOTICE #streamer :hi all\r\n"
            + "@login=bob;target-msg-id=a1 :tmi.twitch.tv CLEARMSG #streamer :hello\r\nPING :tmi.twitch.tv");
        Assert.True(seen.Wait(5000));
        var message = messages[0];
        Assert.Equal(new object[] { "42", "bob", "Bob", ViewerRole.Vip, true, true, "Kappa waves" },
            new object[] { message._Qm3JcJqbaAlfNvwg2mgK0Ojy9WP(), message._u0iHRACrvJ7RYkJCcfPK7tIqYMD(), message._f1h7SLPHQjWJquYXcbhy2Pgbc8(),
                message._Uasd3D9FaePSAJ2JI4zFzVy1Zir(), message._LoeoDtXL6iyIT2BEIgM0a1hOlW7(), message.IsAction, message._hD7BljPEX4hXcO3L7OVdnHRvfNq() });
        Assert.Equal(0, message.Emotes[0].Start);
        Assert.Equal(new[] { "bob", "1000", "hi all" }, new[] { subs[0].UserLogin, subs[0].Log, subs[0].Message });
        Assert.Equal(new[] { "bob", "streamer" }, new[] { deleted[0].Username, deleted[0].StreamerUsername });
        Assert.True(server.Sent("PONG :tmi.twitch.tv"));

        chat.SendAsync("thanks").Wait();
        Assert.True(server.Sent("PRIVMSG #streamer :thanks"));
        chat.Disconnect();
    }
}
