/*
 * Fetches the moderator and VIP user lists and passes both to the cache as one snapshot, logging
 * counts and elapsed time. The VIP list is fetched only for affiliate or partner accounts, and
 * closing flushes only for those accounts.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public partial class ConnectionHandler
{
    public async Task StartAsync()
    {
        StartPubSubAndChannel(true);
    }

    private async Task RefreshModeratorsAndVipsAsync()
    {
        var stopWatch = Stopwatch.StartNew();
        // ToList enumerates the result once, so the logged count and the list given to the cache
        // match.
        var moderators =
            (await ExecuteAsync<IEnumerable<TwitchUser>>(GetModeratorsAsync).ConfigureAwait(false)).ToList();
        Serilog.Log.Information(
            $"{Account.GetDisplayName()} - Retrieved total {moderators.Count} messages.");
        RaiseMessageReceived("Messages",
            $"{Account.GetDisplayName()} - Retrieved total {moderators.Count} messages.");

        // Stays empty for other account types, so the cache still gets a list rather than null.
        var vips = new List<TwitchUser>();
        if (Account.IsAffiliate() || Account.IsPartner())
        {
            vips.AddRange(await ExecuteAsync<IEnumerable<TwitchUser>>(GetVipsAsync).ConfigureAwait(false));
            Serilog.Log.Information(
                $"{Account.GetDisplayName()} - Retrieved total {vips.Count} updated messages.");
            RaiseMessageReceived("Messages",
                $"{Account.GetDisplayName()} - Retrieved total {vips.Count} updated messages.");
        }

        // Runs only after both fetches finish, so the two lists arrive together.
        cache.ApplyViewerSnapshot(moderators, vips);
        stopWatch.Stop();
        Serilog.Log.Debug(
            $"{Account.GetDisplayName()} - Finished retrieving messages. Elapsed: {stopWatch.Elapsed.TotalMilliseconds}ms.");
    }

    public async Task CloseAsync()
    {
        Serilog.Log.Debug("Closing.");
        // Stays empty for other account types, and Task.WhenAll then completes at once.
        var tasks = new List<Task>();
        if (Account.IsAffiliate() || Account.IsPartner())
        {
            tasks.Add(FlushAsync());
        }

        await Task.WhenAll(tasks);
    }
}
