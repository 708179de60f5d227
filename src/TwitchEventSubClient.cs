using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocketSharp;
using WebSocket = WebSocketSharp.WebSocket;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

/// <summary>
/// The channel's events through Twitch EventSub over a WebSocket: follows, custom rewards added,
/// updated and removed, redemptions, and hype trains. The welcome starts the session (Started);
/// the core then subscribes the session to its events and starts the keepalive watch. A
/// reconnect message moves the session to a new connection, keeping its subscriptions. The
/// address is TWITCH_EVENTSUB_URL when set.
/// </summary>
public class TwitchEventSubClient
{
    private const string Address = "wss://eventsub.wss.twitch.tv/ws";
    private readonly ApiClient api;
    /// <summary>No message for longer than the session's keepalive time: the connection is dead.</summary>
    private readonly System.Timers.Timer keepalive = new System.Timers.Timer { AutoReset = false };
    private WebSocket socket;
    private string sessionId;
    private bool watching;
    private bool closing;
    private bool dropped;

    public event EventHandler Connected;
    public event EventHandler<WebSocketCloseStatus> Closed;
    /// <summary>The session is open: subscriptions may be made for it.</summary>
    public event EventHandler Started;
    /// <summary>A follow.</summary>
    public event EventHandler<EventSubUser> FollowReceived;
    /// <summary>A custom reward added.</summary>
    public event EventHandler<RewardAddedEvent> RewardAdded;
    /// <summary>A custom reward updated.</summary>
    public event EventHandler<RewardUpdatedEvent> RewardUpdated;
    /// <summary>A custom reward removed.</summary>
    public event EventHandler<RewardRemovedEvent> RewardRemoved;
    /// <summary>A custom reward redeemed.</summary>
    public event EventHandler<RedemptionAddedEvent> RewardRedeemed;
    /// <summary>A hype train begun.</summary>
    public event EventHandler<HypeTrainBeginEvent> HypeTrainBegan;
    /// <summary>A hype train's progress.</summary>
    public event EventHandler<HypeTrainProgressEvent> HypeTrainProgressed;
    /// <summary>A hype train ended.</summary>
    public event EventHandler<HypeTrainEndEvent> HypeTrainEnded;

    public TwitchEventSubClient(ApiClient api)
    {
        this.api = api;
        keepalive.Elapsed += (sender, e) => socket?.CloseAsync();
    }

    public bool IsConnected()
    {
        return socket != null && socket.ReadyState == WebSocketState.Open;
    }

    /// <summary>Whether the connection is open, or dropped without being asked to close.</summary>
    public bool IsConnectedOrDropped()
    {
        return IsConnected() || dropped;
    }

    public Task ConnectAsync()
    {
        closing = false;
        dropped = false;
        socket = Open(Environment.GetEnvironmentVariable("TWITCH_EVENTSUB_URL") ?? Address);
        return Task.Run(() => socket.Connect());
    }

    public void Disconnect()
    {
        closing = true;
        socket?.Close();
    }

    /// <summary>Subscribes the session to each event; one refused is logged and the rest still made.</summary>
    public async Task SubscribeAsync(List<EventSubSubscription> items)
    {
        foreach (EventSubSubscription item in items)
        {
            var subscription = new JObject
            {
                ["type"] = item.Type,
                ["version"] = item.Version,
                ["condition"] = item.Condition,
                ["transport"] = new JObject { ["method"] = "websocket", ["session_id"] = sessionId }
            };
            try
            {
                await api.SubscribeAsync(subscription).ConfigureAwait(false);
            }
            catch (HttpStatusException ex)
            {
                Log.Warning("Twitch EventSub: " + item.Type + " refused: " + ex.Message);
            }
        }
    }

    /// <summary>Starts the keepalive watch: from now on a silent connection is closed.</summary>
    public Task StartKeepaliveWatch()
    {
        watching = true;
        keepalive.Start();
        return Task.CompletedTask;
    }

    private WebSocket Open(string url)
    {
        var next = new WebSocket(url);
        next.OnOpen += (sender, e) => { if (next == socket) Connected?.Invoke(this, EventArgs.Empty); };
        next.OnMessage += (sender, e) => OnMessage(next, e.Data);
        next.OnClose += (sender, e) => OnClose(next, e.Code);
        return next;
    }

    private void OnClose(WebSocket closed, ushort code)
    {
        // The connection a reconnect left behind closes without a word.
        if (closed != socket)
            return;
        watching = false;
        keepalive.Stop();
        dropped = !closing;
        Closed?.Invoke(this, (WebSocketCloseStatus)code);
    }

    private void OnMessage(WebSocket from, string text)
    {
        JObject message = JObject.Parse(text);
        JToken payload = message["payload"];
        if (watching && from == socket)
        {
            keepalive.Stop();
            keepalive.Start();
        }
        switch ((string)message["metadata"]["message_type"])
        {
            case "session_welcome":
                sessionId = (string)payload["session"]["id"];
                // Some slack past the keepalive time, for the message on its way.
                keepalive.Interval = ((int)payload["session"]["keepalive_timeout_seconds"] + 5) * 1000;
                if (from == socket)
                {
                    Started?.Invoke(this, EventArgs.Empty);
                    break;
                }
                // Welcomed on the reconnect address: the session and its subscriptions live on there.
                WebSocket old = socket;
                socket = from;
                old.CloseAsync();
                break;
            case "session_reconnect":
                Open((string)payload["session"]["reconnect_url"]).ConnectAsync();
                break;
            case "notification":
                Raise((string)payload["subscription"]["type"], payload["event"]);
                break;
            case "revocation":
                Log.Warning("Twitch EventSub: " + payload["subscription"]["type"] + " revoked: " + payload["subscription"]["status"]);
                break;
        }
    }

    private void Raise(string type, JToken data)
    {
        switch (type)
        {
            case "channel.follow":
                FollowReceived?.Invoke(this, new EventSubUser(data));
                break;
            case "channel.channel_points_custom_reward.add":
                RewardAdded?.Invoke(this, new RewardAddedEvent(data));
                break;
            case "channel.channel_points_custom_reward.update":
                RewardUpdated?.Invoke(this, new RewardUpdatedEvent(data));
                break;
            case "channel.channel_points_custom_reward.remove":
                RewardRemoved?.Invoke(this, new RewardRemovedEvent(data));
                break;
            case "channel.channel_points_custom_reward_redemption.add":
                RewardRedeemed?.Invoke(this, new RedemptionAddedEvent(data));
                break;
            case "channel.hype_train.begin":
                HypeTrainBegan?.Invoke(this, new HypeTrainBeginEvent(data));
                break;
            case "channel.hype_train.progress":
                HypeTrainProgressed?.Invoke(this, new HypeTrainProgressEvent(data));
                break;
            case "channel.hype_train.end":
                HypeTrainEnded?.Invoke(this, new HypeTrainEndEvent());
                break;
        }
    }
}
