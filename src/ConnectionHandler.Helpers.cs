using System;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;

/// <summary>
/// What the Twitch core's files share: the backing fields of two events, the viewer lookup, and
/// one-line helpers.
/// </summary>
public partial class ConnectionHandler
{
    private EventHandler<ChannelPointReward> connected;
    private EventHandler<TwitchSession> sessionReceived;
    /// <summary>Set when a close is asked for, so the close handlers schedule no reconnect.</summary>
    private bool stopRequested;
    private bool pubSubStopRequested;
    private bool isChatClosing;
    private System.Threading.CancellationTokenSource loopCancellation;
    private Timer refreshTimer;
    private Task loopsTask;
    private Task<bool> sessionCheckTask;
    private bool disposed;
    /// <summary>The query part of GatewayUrl; its text is the encoded name=value pairs.</summary>
    private readonly System.Collections.Specialized.NameValueCollection gatewayQuery = System.Web.HttpUtility.ParseQueryString(string.Empty);

    /// <summary>
    /// The viewer as the cache holds them, added or refreshed from what the event carries; the
    /// subscriber flag comes from the ids seen subscribed in chat.
    /// </summary>
    private Task<Viewer> GetViewerAsync(string id, string login, string name, ViewerRole role = default(ViewerRole), object state = null)
    {
        return Task.FromResult(cache.UpsertViewer(new TwitchUser { UserId = id, Login = login, DisplayName = name, Role = role, IsSubscribed = subscriberIds.Contains(id) }));
    }

    /// <summary>A dropped PubSub connection is retried when the PubSub reconnect timer fires (OnPubSubClosed).</summary>
    private void OnPubSubReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        ConnectPubSubStateMachine stateMachine = default(ConnectPubSubStateMachine);
        stateMachine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
        stateMachine.owner = this;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
    }

    private static string Concatenate(string a, string b, string c) => a + b + c;
    private static string Concatenate(string a, string b, string c, string d) => a + b + c + d;
    private static string FormatText(string format, object a) => string.Format(format, a);
    private static string FormatText(string format, object a, object b) => string.Format(format, a, b);
    private static string FormatText(string format, params object[] args) => string.Format(format, args);
    private static bool Differs(string a, string b) => a != b;
    private static int IndexOf(string text, string value) => text.IndexOf(value);
    private static string Substring(string text, int start, int length) => text.Substring(start, length);
    private static string Substring(string text, int start) => text.Substring(start);
    private static int GetLength(string text) => text.Length;
    private static string Trim(string text) => text.Trim();
    private static StringBuilder NewBuilder() => new StringBuilder();
    private static void Append(StringBuilder builder, string text) => builder.Append(text);
    private static bool HasRole(UserRole roles, UserRole role) => roles.HasFlag(role);
    private static string ToText(object value) => value.ToString();

    private static bool HasKey(JObject json, string key) => json.ContainsKey(key);
    private static string ToText(JToken token) => (string)token;

    private static Delegate CombineHandlers(Delegate a, Delegate b) => Delegate.Combine(a, b);
    private static Delegate RemoveHandler(Delegate a, Delegate b) => Delegate.Remove(a, b);
    private static bool IsTimerEnabled(Timer timer) => timer.Enabled;
    private static void AddElapsedHandler(Timer timer, ElapsedEventHandler handler) => timer.Elapsed += handler;
    private static void RemoveElapsedHandler(Timer timer, ElapsedEventHandler handler) => timer.Elapsed -= handler;
    private static void StartTimer(Timer timer) => timer.Start();
    private static void StopTimer(Timer timer) => timer.Stop();
    private static void SetInterval(Timer timer, double interval) => timer.Interval = interval;
    private static double GetTimerInterval(Timer timer) => timer.Interval;
    private static void LogInformation(string text) => Serilog.Log.Information(text);

    private static void ListenToWhispers(IPubSubConnection pubSub, string id) => pubSub.ListenToWhispers(id);
    private static void ListenToModeratorActions(IPubSubConnection pubSub, string id) => pubSub.ListenToChatModeratorActions(id);
    private static void SendListen(IPubSubConnection pubSub, string token) => pubSub.SendListenRequest(token);
    private static string GetViewerId(TwitchAccount account) => account.UserId;
    /// <summary>A chat member not yet known has only a login: Twitch is asked by that.</summary>
    private static string GetViewerLogin(Viewer viewer) => viewer.Name;
    private static string GetAccessToken(TwitchSession session) => session.AccessToken;

    private static void SendChat(TwitchChatClient chat, string text) => chat.SendAsync(text);
    private static Task SendChatAsync(TwitchChatClient chat, string text) => chat.SendAsync(text);
    private static void WaitFor(Task sending, int milliseconds) => sending.Wait(milliseconds);
    /// <summary>Send's unqueued branch: the PubSub connection takes no text (nothing calls Send).</summary>
    private static void SendToPubSub(IPubSubConnection pubSub, string text) => throw new NotSupportedException(text);

    private static bool IsConnected(TwitchChatClient chat) => chat.IsConnected();
    private static bool IsConnected(IPubSubConnection pubSub) => pubSub.IsConnected;
    private static bool IsConnected(TwitchEventSubClient events) => events.IsConnected();
}
