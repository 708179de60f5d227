using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

public class PubSubTests : IDisposable
{
    private readonly WebSocketServer server;
    private readonly IPubSubConnection worker = new ConnectionKeeper();
    private readonly int port = PubSubTestsServer.FreePort();

    public PubSubTests()
    {
        PubSubTestsServer.Received = new BlockingCollection<string>();
        server = new WebSocketServer(IPAddress.Loopback, port);
        server.AddWebSocketService<PubSubTestsServer>("/");
        server.Start();
        Environment.SetEnvironmentVariable("PUBSUB_URL", "ws://127.0.0.1:" + port);
        // What the core does on open: queue its two topics, then LISTEN with the token.
        worker.Connected += (s, e) => { worker.ListenToWhispers("44"); worker.ListenToChatModeratorActions("44"); worker.SendListenRequest("token"); };
    }

    public void Dispose()
    {
        worker.Halt();
        server.Stop();
    }

    private JObject Listen()
    {
        Assert.True(worker.ExecuteAsync().Result);
        Assert.True(PubSubTestsServer.Received.TryTake(out string frame, 5000));
        return JObject.Parse(frame);
    }

    private void Post(string topic, JObject message)
    {
        var frame = new JObject { ["type"] = "MESSAGE", ["data"] = new JObject { ["topic"] = topic, ["message"] = message.ToString() } };
        server.WebSocketServices["/"].Sessions.Broadcast(frame.ToString());
    }

    [Fact]
    public void ConnectsListensToTheCoresTopicsAndReportsTheClose()
    {
        var closed = new ManualResetEventSlim();
        worker.Closed += (s, e) => closed.Set();

        JObject listen = Listen();

        Assert.True(worker.IsRunning());
        Assert.Equal("LISTEN", (string)listen["type"]);
        Assert.Equal(new[] { "whispers.44", "chat_moderator_actions.44" }, listen["data"]["topics"].ToObject<string[]>());
        Assert.Equal("token", (string)listen["data"]["auth_token"]);
        worker.Halt();
        Assert.True(closed.Wait(5000));
        Assert.False(worker.IsRunning());
    }

    [Fact]
    public void MessagesRaiseTheEventsOfTheirTopicsWithTheirPayloads()
    {
        var whispers = new BlockingCollection<WhisperEventArgs>();
        var timeouts = new BlockingCollection<TimeoutRequest>();
        var goals = new BlockingCollection<GoalEventArgs>();
        bool banned = false;
        worker.WhisperReceived += (s, e) => whispers.Add(e);
        worker.TimeoutRequested += (s, e) => timeouts.Add(e);
        worker.BanRequested += (s, e) => banned = true;
        worker.GoalProgress += (s, e) => goals.Add(e);
        Listen();

        Post("whispers.44", JObject.Parse("{'message':{'userId':'7','userLogin':'ann','userName':'Ann','text':'!voice on'}}"));
        Post("chat_moderator_actions.44", new JObject { ["data"] = new JObject { ["moderation_action"] = Module.r<string>(-1559498566), ["target_user_id"] = "9", ["args"] = new JArray("Bob", "600", "spam") } });
        Post("creator-goals-events-v1.44", JObject.Parse("{'title':'Drive','amount':100,'contributed':120}"));

        Assert.True(whispers.TryTake(out WhisperEventArgs whisper, 5000));
        Assert.Equal("7", whisper.Message.UserId);
        Assert.Equal("!voice on", whisper.Message.Text);
        Assert.True(timeouts.TryTake(out TimeoutRequest timeout, 5000));
        Assert.Equal("9", timeout.TargetUserID);
        Assert.Equal("Bob", timeout.TargetUserDisplay);
        Assert.Equal(600, timeout.Duration);
        Assert.Equal(new[] { "Bob", "600", "spam" }, timeout.Args);
        Assert.False(banned);
        Assert.True(goals.TryTake(out GoalEventArgs goal, 5000));
        Assert.IsType<GoalFinishedEvent>(goal);
        Assert.Equal("Drive", goal.Title);
    }

    [Fact]
    public void AFailedConnectReportsACloseAndStopsRunning()
    {
        server.Stop();
        var closed = new ManualResetEventSlim();
        worker.Closed += (s, e) => closed.Set();

        worker.ExecuteAsync().Wait();

        Assert.True(closed.Wait(5000));
        Assert.False(worker.IsRunning());
    }
}

public class PubSubTestsServer : WebSocketBehavior
{
    public static BlockingCollection<string> Received;

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        if ((string)JObject.Parse(e.Data)["type"] == "PING")
        {
            Send("{\"type\":\"PONG\"}");
            return;
        }
        Received.Add(e.Data);
    }
}
