using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
    /// <summary>
    /// Each handler is detached before its source is stopped, so an event raised while stopping
    /// does not reach this service.
    /// </summary>
    public void Shutdown()
    {
        SessionReceived -= OnMessageReceived;
        dispatcher2.MessageReceived -= OnDiscoveryMessage;
        dispatcher2.Stop();

        #region timers

        keepAliveTimer.Elapsed -= OnKeepAliveElapsed;
        keepAliveTimer.Stop();

        purgeTimer.Elapsed -= PurgeExpired;
        purgeTimer.Stop();

        #endregion
    }

    /// <summary>
    /// Subscribers receive the record the cache returns, not the argument that was passed in.
    /// </summary>
    private Viewer PublishViewer(TwitchUser user)
    {
        var userStateChange = cache.UpsertViewer(user);
        statusChangedHandler?.Invoke(this, userStateChange);
        return userStateChange;
    }

    /// <summary>
    /// The handler gets the cache's returned record, and only after the cache has updated it.
    /// </summary>
    private Viewer NotifyViewer(Viewer userStateChange)
    {
        var p = cache.MarkViewerAbsent(userStateChange);
        statusChangedHandler?.Invoke(this, p);
        return p;
    }

    /// <summary>
    /// Returns null and notifies no one when no cached viewer has this display name.
    /// </summary>
    private Viewer SetViewerRole(string user, ViewerRole role)
    {
        var parti = cache.FindViewerByDisplayName(user);
        
        if (parti == default) return null;

        // The role is written to the cached record first, so the record handed to NotifyViewer
        // carries it.
        parti.Role = role;
        
        return NotifyViewer(parti);
    }

    private Task<List<TwitchUser>> GetViewersAsync() => 
        QueryItemsAsync(requestSink, LastEnvelope);

    private Task<TwitchAccount> GetChannelInfoAsync() => GetStatusAsync(requestSink);
    
    private Task<List<TwitchUser>> GetViewerListAsync() => 
        FindItemsAsync(requestSink, LastEnvelope.UserLogin());

    private void MarkViewerProcessed(TwitchUser user) => subscribedChannels.Add(user.UserId);

    private Task<IEnumerable<TwitchUser>> GetFollowersAsync() => 
        FindItemsLazyAsync(requestSink, LastEnvelope.UserLogin());

    private Task<IEnumerable<TwitchUser>> GetModeratorsAsync() => 
        ListItemsAsync(requestSink, LastEnvelope.UserLogin());

    private Task<List<TwitchUser>> QueryViewersAsync() =>
        QueryItemsAsync(requestSink, LastEnvelope);

    private Task<Dictionary<string, BanEntry>> GetViewerStatsAsync() =>
        GetItemMapAsync(requestSink, LastEnvelope.UserLogin());

    private Task<List<CustomReward>> GetSubscribersAsync() =>
         FetchItemsAsync(requestSink, LastEnvelope.UserLogin(), true);

    private bool IsIgnoredVoice(IgnoreProfile b) =>
        b.Id == settings.IgnoredVoicesProfile;

    private bool IsNotAllowedEmote(Emote a) =>
        !settings.allowedEmotes.Contains(a.Name);
}
