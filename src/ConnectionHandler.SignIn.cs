using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Twitch.Common.Enums;

/// <summary>
/// The sign-in session and the Twitch API calls of the connection: each API call handed to the
/// API client.
/// </summary>
public partial class ConnectionHandler
{
    private static Task<TwitchAccount> FetchAccountAsync(ApiClient api) => api.GetAccountAsync();

    /// <summary>Who is in the broadcaster's chat, each with their role in the channel.</summary>
    private static async Task<List<TwitchUser>> FetchChattersAsync(ApiClient api, TwitchAccount broadcaster)
    {
        var moderators = (await api.GetModeratorsAsync(broadcaster.Login).ConfigureAwait(false)).Select(m => m.UserId).ToList();
        // Only affiliates and partners have VIPs.
        var vips = broadcaster.IsAffiliate() || broadcaster.IsPartner()
            ? (await api.GetVipsAsync(broadcaster.Login).ConfigureAwait(false)).Select(v => v.UserId).ToList() : new List<string>();
        var chatters = await api.GetChattersAsync(broadcaster).ConfigureAwait(false);
        foreach (var chatter in chatters)
            chatter.Role = chatter.UserId == broadcaster.UserId ? ViewerRole.Broadcaster : moderators.Contains(chatter.UserId) ? ViewerRole.Moderator
                : vips.Contains(chatter.UserId) ? ViewerRole.Vip : ViewerRole.Viewer;
        return chatters;
    }

    private static Task<List<TwitchUser>> FindUserAsync(ApiClient api, string login) => api.FindUsersAsync(new[] { login });

    private static Task<IEnumerable<TwitchUser>> FetchModeratorsAsync(ApiClient api, string login) => api.GetModeratorsAsync(login);

    private static Task<IEnumerable<TwitchUser>> FetchVipsAsync(ApiClient api, string login) => api.GetVipsAsync(login);

    private static Task<Dictionary<string, BanEntry>> FetchBannedAsync(ApiClient api, string login) => api.GetBannedAsync(login);

    private static Task<List<CustomReward>> FetchRewardsAsync(ApiClient api, string login, bool onlyManageable) => api.GetRewardsAsync(login, onlyManageable);

    /// <summary>Chat members not yet known, looked up by login, at most 100 at a time.</summary>
    private Task<List<TwitchUser>> FetchViewersAsync(IEnumerable<string> logins) => api.FindUsersAsync(logins);

    /// <summary>A chat member: JOIN and PART name only the login, so a viewer already known keeps its id.</summary>
    private TwitchUser CreateViewer(ChannelMember member) => new TwitchUser { UserId = cache.FindViewerByName(member.Login)?.Id, Login = member.Login };

    private static bool IsValidViewer(TwitchUser viewer) => viewer.IsTracked;

    private static bool IsSameViewer(Viewer pending, TwitchUser viewer) => pending.Name == viewer.Login;

    private static void WriteLog(string text) => Serilog.Log.Information(text);

    /// <summary>
    /// An API call; when Twitch refuses the token, the session is renewed once and the call made
    /// again. A call that fails is logged and gives the default (null).
    /// </summary>
    private async Task<T> ExecuteAsync<T>(Func<Task<T>> call)
    {
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                return await call().ConfigureAwait(false);
            }
            catch (HttpStatusException ex) when (attempt == 0 && KeepAliveStateMachine.GetStatusCode(ex) == HttpStatusCode.Unauthorized)
            {
                if (!await CheckSessionAsync(true).ConfigureAwait(false))
                    return default(T);
            }
            catch (Exception ex)
            {
                KeepAliveStateMachine.LogError(ex, KeepAliveStateMachine.GetMessage(ex));
                return default(T);
            }
        }
    }

    /// <summary>After sign-in: the channel's rewards, then its moderators and VIPs and who is in chat.</summary>
    private Task LoadRewardsAsync()
    {
        LoadRewardsStateMachine stateMachine = default(LoadRewardsStateMachine);
        stateMachine.builder = AsyncTaskMethodBuilder.Create();
        stateMachine.owner = this;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }

    /// <summary>The moderators and VIPs, then who is in chat: the viewer cache takes one writer at a time.</summary>
    private async Task LoadViewersAsync()
    {
        await RefreshModeratorsAndVipsAsync().ConfigureAwait(false);
        RefreshViewers();
    }

    /// <summary>The channel's events and PubSub, then chat.</summary>
    private async Task ConnectAllAsync()
    {
        await StartAsync().ConfigureAwait(false);
        await ConnectAsync().ConfigureAwait(false);
    }

    /// <summary>Every five minutes: who is in chat.</summary>
    private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e) => RefreshViewers();

    /// <summary>Renews the token before it expires, while signed in.</summary>
    private async void OnTokenRenewalElapsed(object sender, ElapsedEventArgs e)
    {
        if (activeSession != null)
            await CheckSessionAsync(true).ConfigureAwait(false);
    }

    /// <summary>
    /// A kept session checked with Twitch (renew false) and, when refused or when renewing,
    /// refreshed; the session then goes out on SessionReceived. A refused refresh ends it (Reset).
    /// </summary>
    private Task<bool> CheckSessionAsync(bool renew)
    {
        CheckSessionStateMachine stateMachine = default(CheckSessionStateMachine);
        stateMachine.builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.owner = this;
        stateMachine.renew = renew;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }

    private sealed class SessionCheck
    {
        public ConnectionHandler Owner;
        /// <summary>Refresh the token without first asking whether it still holds.</summary>
        public bool Renew;

        public async Task<bool> CheckSessionAsync()
        {
            TwitchSession session = Owner.activeSession;
            if (Renew || !await Owner.sessionFetcher.CheckSessionAsync(session).ConfigureAwait(false))
            {
                try
                {
                    session = await Owner.sessionFetcher.RefreshSessionAsync(session).ConfigureAwait(false);
                }
                catch (SignInRefusedException ex)
                {
                    Owner.Reset();
                    Owner.failedHandler?.Invoke(Owner, new NoticeArgs("Twitch", ex.Message, false));
                    return false;
                }
                Owner.activeSession = session;
            }
            Owner.sessionReceived?.Invoke(Owner, session);
            return true;
        }
    }

    private sealed class SessionCheckContinuation
    {
        public static readonly SessionCheckContinuation Instance = new SessionCheckContinuation();

        public Task<bool> ContinueProcessing(Task<bool> processing) => processing;
    }

    /// <summary>
    /// Closes chat and PubSub, stops the refresh timer and ends the session in the window (the kept
    /// token stays until Reset).
    /// </summary>
    public Task ShutdownAsync(bool isStopping)
    {
        ShutdownStateMachine stateMachine = default(ShutdownStateMachine);
        stateMachine.builder = AsyncTaskMethodBuilder.Create();
        stateMachine.owner = this;
        stateMachine.isStopping = isStopping;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }

    private Task ClosePubSubAsync(bool stopping)
    {
        ClosePubSubStateMachine stateMachine = default(ClosePubSubStateMachine);
        stateMachine.builder = AsyncTaskMethodBuilder.Create();
        stateMachine.owner = this;
        stateMachine.stopping = stopping;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }
}

/// <summary>Splits a sequence into groups of at most size items.</summary>
public static class StringBatcher
{
    public static IEnumerable<IEnumerable<string>> Batch(IEnumerable<string> items, int size)
    {
        return items.Select((item, index) => new { item, index }).GroupBy(x => x.index / size, x => x.item);
    }
}
