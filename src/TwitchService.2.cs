using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public partial class ConnectionHandler
{
    public async Task StartAsync()
    {
        SetActive(true);
    }

    private async Task RefreshPagesAsync()
    {
        var stopWatch = Stopwatch.StartNew();
        // ToList runs the sequence once, so the count that is logged and the set that is merged
        // come from the same items.
        var list3 =
            (await ExecuteAsync<IEnumerable<TwitchUser>>(GetModeratorsAsync).ConfigureAwait(false)).ToList();
        Serilog.Log.Information(
            $"{LastEnvelope.GetDisplayName()} - Retrieved total {list3.Count} messages.");
        RaiseMessageReceived("Messages",
            $"{LastEnvelope.GetDisplayName()} - Retrieved total {list3.Count} messages.");

        // When the source is neither enabled nor stale, this stays empty and Merge gets only the
        // first set.
        var list = new List<TwitchUser>();
        if (LastEnvelope.IsAffiliate() || LastEnvelope.IsPartner())
        {
            list.AddRange(await ExecuteAsync<IEnumerable<TwitchUser>>(GetFollowersAsync).ConfigureAwait(false));
            Serilog.Log.Information(
                $"{LastEnvelope.GetDisplayName()} - Retrieved total {list.Count} updated messages.");
            RaiseMessageReceived("Messages",
                $"{LastEnvelope.GetDisplayName()} - Retrieved total {list.Count} updated messages.");
        }

        cache.ApplyViewerSnapshot(list3, list);
        stopWatch.Stop();
        Serilog.Log.Debug(
            $"{LastEnvelope.GetDisplayName()} - Finished retrieving messages. Elapsed: {stopWatch.Elapsed.TotalMilliseconds}ms.");
    }

    public async Task CloseAsync()
    {
        Serilog.Log.Debug("Closing.");
        var tasks = new List<Task>();
        if (LastEnvelope.IsAffiliate() || LastEnvelope.IsPartner())
        {
            tasks.Add(FlushAsync());
        }

        // With no flush queued, WhenAll on the empty list completes at once.
        await Task.WhenAll(tasks);
    }
}
