/*
 * Part of ConnectionHandler that stops its listeners and timers and wraps viewer cache updates,
 * API fetches and settings checks. Viewer changes go through the cache first, and viewerChanged
 * then receives the record the cache returns. Fetch helpers pass the shared api client with the
 * account or its login.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
    public void Shutdown()
    {
        // Each handler is detached before its source is stopped.
        SessionReceived -= OnSessionReceived;
        discoveryListener.MessageReceived -= OnDiscoveryMessage;
        discoveryListener.Stop();

        #region timers

        tokenRenewalTimer.Elapsed -= OnTokenRenewalElapsed;
        tokenRenewalTimer.Stop();

        purgeTimer.Elapsed -= PurgeExpired;
        purgeTimer.Stop();

        #endregion
    }

    private Viewer PublishViewer(TwitchUser user)
    {
        // Listeners get the record returned by the cache, not the incoming user.
        var viewer = cache.UpsertViewer(user);
        viewerChanged?.Invoke(this, viewer);
        return viewer;
    }

    private Viewer MarkViewerAbsent(Viewer viewer)
    {
        var absent = cache.MarkViewerAbsent(viewer);
        viewerChanged?.Invoke(this, absent);
        return absent;
    }

    private Viewer SetViewerRole(string user, ViewerRole role)
    {
        var viewer = cache.FindViewerByDisplayName(user);
        
        // An unknown display name returns null and raises no event.
        if (viewer == default) return null;

        // The role is written to the cached record first, so the record handed to MarkViewerAbsent
        // carries it.
        viewer.Role = role;
        
        // A role change therefore also marks the viewer absent, and viewerChanged is raised once
        // with that record.
        return MarkViewerAbsent(viewer);
    }

    private Task<List<TwitchUser>> GetChattersAsync() => 
        FetchChattersAsync(api, Account);

    private Task<TwitchAccount> GetAccountAsync() => FetchAccountAsync(api);
    
    private Task<List<TwitchUser>> FindBroadcasterAsync() => 
        FindUserAsync(api, Account.UserLogin());

    private void MarkSubscribed(TwitchUser user) => subscriberIds.Add(user.UserId);

    private Task<IEnumerable<TwitchUser>> GetVipsAsync() => 
        FetchVipsAsync(api, Account.UserLogin());

    private Task<IEnumerable<TwitchUser>> GetModeratorsAsync() => 
        FetchModeratorsAsync(api, Account.UserLogin());

    /// <summary>
    /// Makes the same call as GetChattersAsync.
    /// </summary>
    private Task<List<TwitchUser>> QueryViewersAsync() =>
        FetchChattersAsync(api, Account);

    private Task<Dictionary<string, BanEntry>> GetBannedAsync() =>
        FetchBannedAsync(api, Account.UserLogin());

    private Task<List<CustomReward>> GetManageableRewardsAsync() =>
         FetchRewardsAsync(api, Account.UserLogin(), true);

    private bool IsIgnoredVoice(IgnoreProfile b) =>
        b.Id == settings.IgnoredVoicesProfile;

    /// <summary>
    /// A name missing from settings.allowedEmotes counts as not allowed, so an empty list rejects
    /// every emote.
    /// </summary>
    private bool IsNotAllowedEmote(Emote a) =>
        !settings.allowedEmotes.Contains(a.Name);
}
