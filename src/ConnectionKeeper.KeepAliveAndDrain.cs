/*
 * Keeps a WebSocket connection alive, waits with a time limit for a reconnect, and hands queued
 * messages to handlers. KeepAliveAsync checks every five seconds and sends a ping when needed; a
 * failed ping goes to HandleConnectionLost. WaitForConnectionAsync races a fresh completion source
 * against a five-second delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Serilog;

public partial class ConnectionKeeper
{
    private async Task KeepAliveAsync()
    {
        CancellationToken token = cancellation.Token;
        while (webSocket != null && webSocket.IsAlive && !token.IsCancellationRequested)
        {
            // The three-minute check runs first and resets openedAt after its ping, so the
            // 30-second idle ping is considered only when it doesn't fire.
            if (Clock.UtcNow() > openedAt.AddMinutes(3.0))
            {
                if (!await SendPingAsync())
                {
                    HandleConnectionLost();
                    return;
                }
                openedAt = Clock.UtcNow();
            }
            else if (Clock.UtcNow() > lastActivityAt.AddSeconds(30.0))
            {
                if (!await SendPingAsync())
                {
                    HandleConnectionLost();
                    return;
                }
            }

            try
            {
                // Cancellation during the wait ends the loop here instead of at the loop
                // condition.
                await Task.Delay(5000, token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }
    }

    private async Task<bool> WaitForConnectionAsync()
    {
        if (!IsRunning)
        {
            return true;
        }

        // The completion source is created before ConnectAsync, so an outcome signalled during
        // connecting is not missed.
        connectionCompletion = new TaskCompletionSource<bool>();
        await ConnectAsync();

        using (CancellationTokenSource timeoutSource = new CancellationTokenSource())
        {
            Task<bool> completionTask = connectionCompletion.Task;
            Task finished = await Task.WhenAny(completionTask, Task.Delay(5000, timeoutSource.Token));
            // On timeout, connectionCompletion is left set.
            if (finished != completionTask)
            {
                Logger.Debug(Module.q<string>(-592685720));
                return false;
            }

            Logger.Verbose(Module.s<string>(1605515414));
            timeoutSource.Cancel();
            connectionCompletion = null;
        }

        return true;
    }

    private async Task DrainMessagesAsync()
    {
        // The loop ends only once the channel is completed, and TryRead empties buffered envelopes
        // before each new wait.
        while (await messageChannel.Reader.WaitToReadAsync())
        {
            while (messageChannel.Reader.TryRead(out MessageEnvelope envelope))
            {
                RaiseMessageReceived(envelope.Msg);
                DispatchEnvelope(envelope);
            }
        }
    }
}
