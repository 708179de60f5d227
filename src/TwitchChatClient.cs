using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebSocketSharp;

/// <summary>
/// Twitch chat: IRC lines with tags over a WebSocket. Signs in with the account's token, joins the
/// account's own channel, answers PING, and raises one event for each kind of line the core
/// handles. The address is a hidden string; the TWITCH_CHAT_URL setting overrides it.
/// </summary>
public class TwitchChatClient
{
    private readonly string address;
    private readonly ApiClient api;
    /// <summary>Gifts still to come from a gifter's gift bomb: each is announced with the bomb.</summary>
    private readonly Dictionary<string, int> bombGifts = new Dictionary<string, int>();
    private WebSocket socket;
    private TaskCompletionSource<bool> joining;
    private string login;
    private string channel;
    private bool joined;

    public event EventHandler Connected;
    public event EventHandler Closed;
    /// <summary>A chat message without bits.</summary>
    public event EventHandler<ChatMessageEventArgs> MessageReceived;
    /// <summary>A chat message with bits (a cheer).</summary>
    public event EventHandler<ChatMessageEventArgs> CheerReceived;
    public event EventHandler<List<ChannelMember>> MembersJoined;
    public event EventHandler<List<ChannelMember>> MembersLeft;
    /// <summary>A raid.</summary>
    public event EventHandler<RaidNotice> RaidReceived;
    /// <summary>A new subscription.</summary>
    public event EventHandler<SubNotice> SubReceived;
    /// <summary>A resubscription.</summary>
    public event EventHandler<ResubNotice> ResubReceived;
    /// <summary>A gifted subscription.</summary>
    public event EventHandler<SubGiftNotice> SubGiftReceived;
    /// <summary>A gift bomb: several subscriptions gifted at once.</summary>
    public event EventHandler<GiftBombNotice> GiftBombReceived;
    /// <summary>A deleted message, or all of a viewer's messages cleared.</summary>
    public event EventHandler<ChatClear> ChatCleared;

    public TwitchChatClient(string address, ApiClient api)
    {
        this.address = address;
        this.api = api;
    }

    public bool IsConnected()
    {
        return socket != null && socket.ReadyState == WebSocketState.Open;
    }

    public bool IsReady()
    {
        return IsConnected() && joined;
    }

    /// <summary>Connects, signs in and joins the account's channel; returns once joined or closed.</summary>
    public async Task ConnectAsync(string clientId, string token)
    {
        login = (await api.GetAccountAsync().ConfigureAwait(false)).Login;
        channel = "#" + login;
        joining = new TaskCompletionSource<bool>();
        socket = new WebSocket(Environment.GetEnvironmentVariable("TWITCH_CHAT_URL") ?? address);
        socket.OnMessage += OnMessage;
        socket.OnClose += OnClose;
        await Task.Run(() => socket.Connect()).ConfigureAwait(false);
        if (!IsConnected())
            return;
        Send("CAP REQ :twitch.tv/tags twitch.tv/commands twitch.tv/membership");
        Send("PASS oauth:" + token);
        Send("NICK " + login);
        Send("JOIN " + channel);
        await joining.Task.ConfigureAwait(false);
    }

    public void Disconnect()
    {
        socket?.Close();
    }

    /// <summary>Says the text in the channel's chat.</summary>
    public Task SendAsync(string text)
    {
        return Task.Run(() => Send("PRIVMSG " + channel + " :" + text));
    }

    private void Send(string line)
    {
        if (IsConnected())
            socket.Send(line + "\r\n");
    }

    private void OnClose(object sender, CloseEventArgs e)
    {
        joined = false;
        joining?.TrySetResult(false);
        Closed?.Invoke(this, EventArgs.Empty);
    }

    private void OnMessage(object sender, MessageEventArgs e)
    {
        foreach (string line in e.Data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            Handle(new ChatLine(line));
    }

    private void Handle(ChatLine line)
    {
        switch (line.Command)
        {
            case "PING":
                Send("PONG :" + line.Text);
                break;
            case "JOIN":
                if (line.Nick != login)
                    MembersJoined?.Invoke(this, new List<ChannelMember> { new ChannelMember(line.Nick) });
                else
                {
                    joined = true;
                    joining.TrySetResult(true);
                    Connected?.Invoke(this, EventArgs.Empty);
                }
                break;
            case "PART":
                MembersLeft?.Invoke(this, new List<ChannelMember> { new ChannelMember(line.Nick) });
                break;
            case "353":
                MembersJoined?.Invoke(this, line.Text.Split(' ').Select(name => new ChannelMember(name)).ToList());
                break;
            case "PRIVMSG":
                var message = new ChatMessageEventArgs(new ChatMessage(line));
                if (line.Number("bits") > 0)
                    CheerReceived?.Invoke(this, message);
                else
                    MessageReceived?.Invoke(this, message);
                break;
            case "CLEARMSG":
                ChatCleared?.Invoke(this, new ChatClear { Username = line.Tag("login"), StreamerUsername = line.Channel });
                break;
            case "CLEARCHAT":
                // Without a viewer named the whole chat was cleared: no one viewer's speech to stop.
                if (line.Text != "")
                    ChatCleared?.Invoke(this, new ChatClear { Username = line.Text, StreamerUsername = line.Channel });
                break;
            case "USERNOTICE":
                HandleNotice(line);
                break;
        }
    }

    private void HandleNotice(ChatLine line)
    {
        string gifter = line.Tag("login");
        switch (line.Tag("msg-id"))
        {
            case "sub":
                SubReceived?.Invoke(this, new SubNotice(line));
                break;
            case "resub":
                ResubReceived?.Invoke(this, new ResubNotice(line));
                break;
            case "submysterygift":
            case "anonsubmysterygift":
                bombGifts[gifter] = line.Number("msg-param-mass-gift-count");
                GiftBombReceived?.Invoke(this, new GiftBombNotice(line));
                break;
            case "subgift":
            case "anonsubgift":
                bool inBomb = bombGifts.TryGetValue(gifter, out int left) && left > 0;
                if (inBomb)
                    bombGifts[gifter] = left - 1;
                SubGiftReceived?.Invoke(this, new SubGiftNotice(line, inBomb));
                break;
            case "raid":
                RaidReceived?.Invoke(this, new RaidNotice(line));
                break;
        }
    }
}
