/*
 * Resolves channel members into cached viewers by diffing them against the cache, fetching only
 * uncached logins in batches of up to 100, then setting role and subscription status before
 * storing them. Stored viewers are appended to the active list returned by the diff. A separate
 * fire-and-forget refresh loads the chatter list and hands it to the cache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
    private async Task UpdateViewersAsync(List<ChannelMember> members, bool present)
    {
        if (members.Count == 0)
            return;

        var viewers = members.Select(CreateViewer).ToList();
        // Here the present flag only changes the log label ("all" or "filtered"); otherwise it is
        // just passed to the diff.
        var (active, pending) = cache.DiffPresentViewers(viewers, present);
        Log.Debug(string.Format("Checking {0} viewers ({1}): {2} cached, {3} to fetch", viewers.Count, present ? "all" : "filtered", active.Count, pending.Count));

        if (pending.Count <= 0)
            return;

        var batches = StringBatcher.Batch(pending.Select(GetViewerLogin), 100);
        var fetched = new List<TwitchUser>();
        foreach (var batch in batches)
        {
            // A null result skips the batch and the remaining batches are still fetched.
            var result = await ExecuteAsync(() => FetchViewersAsync(batch)).ConfigureAwait(false);
            if (result != null)
                fetched.AddRange(result);
        }

        // Duplicates, judged by TwitchUser equality, are dropped before validation.
        var viewersToStore = fetched.Distinct().Where(IsValidViewer).ToList();
        foreach (var viewer in viewersToStore)
        {
            // A fetched user with no matching pending entry defaults to the Viewer role.
            var match = pending.FirstOrDefault(p => IsSameViewer(p, viewer));
            viewer.Role = match?.Role ?? ViewerRole.Viewer;
            // Subscription is set only for tracked viewers, and the id is converted to a string
            // because subscriberIds holds strings.
            if (viewer.IsTracked)
                viewer.IsSubscribed = subscriberIds.Contains(viewer.UserId.ToString());
        }

        var stored = cache.ConvertViewers(viewersToStore);
        Log.Debug(string.Format("Stored {0} fetched viewers ({1})", stored.Count, present ? "all" : "filtered"));
        active.AddRange(stored);
    }

    private async void RefreshViewers()
    {
        try
        {
            // async void: callers cannot await this, so HttpStatusException is caught here; it and a
            // null load log an error and leave the cache unchanged.
            var viewers = await ExecuteAsync<List<TwitchUser>>(GetChattersAsync).ConfigureAwait(false);
            if (viewers != null)
            {
                Log.Debug("Loaded {Count} viewers", viewers.Count);
                cache.RefreshViewers(viewers, null);
            }
            else
            {
                Log.Error("Failed to load viewers");
            }
        }
        catch (HttpStatusException ex)
        {
            Log.Error(ex, "Failed to load viewers");
        }
    }
}
