using System;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;

/// <summary>
/// The parts of the Twitch core that its fragments use but none declares: the backing fields of
/// two events, the viewer lookup, and the one-line helpers the fragments call by short names.
/// </summary>
public partial class ConnectionHandler
{
    private EventHandler<ChannelPointReward> bbb;
    private EventHandler<TwitchSession> bbd;
    /// <summary>Set when a close is asked for, so the close handlers schedule no reconnect.</summary>
    private bool stopRequested;
    private bool pingStopRequested;
    private bool isQueueClosing;
    private System.Threading.CancellationTokenSource loopCancellation;
    private Timer refreshTimer;
    private Task disconnectTask;
    private Task<bool> processingTask;
    private bool disposed;
    /// <summary>The query part of GatewayUrl; its text is the encoded name=value pairs.</summary>
    private readonly System.Collections.Specialized.NameValueCollection gatewayQuery = System.Web.HttpUtility.ParseQueryString(string.Empty);

    /// <summary>
    /// The viewer as the cache holds them, added or refreshed from what the event carries; the
    /// subscriber flag comes from the ids seen subscribed in chat.
    /// </summary>
    private Task<Viewer> GetViewerAsync(string id, string login, string name, ViewerRole role = default(ViewerRole), object state = null)
    {
        return Task.FromResult(cache.UpsertViewer(new TwitchUser { UserId = id, Login = login, DisplayName = name, Role = role, IsSubscribed = subscribedChannels.Contains(id) }));
    }

    /// <summary>A dropped PubSub connection is retried when the ping timer fires (RaiseReconnecting).</summary>
    private void OnPingTimerElapsed(object sender, ElapsedEventArgs e)
    {
        NotifyStateMachine stateMachine = default(NotifyStateMachine);
        stateMachine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
        stateMachine.owner = this;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
    }

    private static void bea(string text) => Serilog.Log.Debug(text);
    private static void bec(string text) => Serilog.Log.Information(text);

    private static string bbv(string a, string b) => a + b;
    private static string bfb(string a, string b, string c) => a + b + c;
    private static string bet(string a, string b, string c, string d) => a + b + c + d;
    private static string bes(string format, object a) => string.Format(format, a);
    private static string bfk(string format, object a, object b) => string.Format(format, a, b);
    private static string bey(string format, params object[] args) => string.Format(format, args);
    private static bool bfc(string text) => string.IsNullOrEmpty(text);
    private static bool bgl(string a, string b) => a != b;
    private static int bff(string text, string value) => text.IndexOf(value);
    private static string bfg(string text, int start, int length) => text.Substring(start, length);
    private static string bgg(string text, int start) => text.Substring(start);
    private static int bgd(string text) => text.Length;
    private static string bfa(string text) => text.Trim();
    private static StringBuilder bgh() => new StringBuilder();
    private static void bgi(StringBuilder builder, string text) => builder.Append(text);
    private static string bgk(StringBuilder builder) => builder.ToString();
    private static bool bfp(UserRole roles, UserRole role) => roles.HasFlag(role);
    private static string ToText(object value) => value.ToString();

    private static bool bgn(JObject json, string key) => json.ContainsKey(key);
    private static string bgp(JToken token) => (string)token;
    private static string bgk(JToken token) => (string)token;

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

    private static void EmitSourceMessage(IWorker pubSub, string id) => pubSub.LogDebug(id);
    private static void EmitSourceNotice(IWorker pubSub, string id) => pubSub.LogNotice(id);
    private static void EmitSourceStatus(IWorker pubSub, string token) => pubSub.SendStatusReport(token);
    private static string GetViewerId(TwitchAccount account) => account.UserId;
    /// <summary>A chat member not yet known has only a login: Twitch is asked by that.</summary>
    private static string GetViewerId(Viewer viewer) => viewer.Name;
    private static string GetMessageText(TwitchSession session) => session.AccessToken;

    private static void bei(TwitchChatClient chat, string text) => chat.SendAsync(text);
    private static Task bek(TwitchChatClient chat, string text) => chat.SendAsync(text);
    private static void bel(Task sending, int milliseconds) => sending.Wait(milliseconds);
    /// <summary>Send's unqueued branch: the PubSub connection takes no text (nothing calls Send).</summary>
    private static void bej(IWorker pubSub, string text) => throw new NotSupportedException(text);

    private static bool IsConnected(TwitchChatClient chat) => chat.IsConnected();
    private static bool IsEventSourceOpen(IWorker pubSub) => pubSub.IsConnected;
    private static bool IsChatSourceClosed(TwitchEventSubClient events) => events.IsConnected();
}
