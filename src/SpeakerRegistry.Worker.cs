using System.Threading;
using System.Threading.Tasks;

public partial class SpeakerRegistry
{
    /// <summary>
    /// Lets each cloud engine authenticate or disconnect its client before the worker is
    /// cancelled, then blocks until the player thread exits.
    /// </summary>
    public async Task ShutdownAsync()
    {
        foreach (var entry in _providers)
        {
            var engine = entry.Value as CloudSpeechEngine;

            if (engine != null)
            {
                await engine.AuthenticateAsync();
                continue;
            }

            var synthesizer = entry.Value as CloudSpeechSynthesizer;

            if (synthesizer != null)
                await synthesizer.DisconnectAsync();
        }

        _cancellationSource.Cancel();

        _workerThread.Join();
    }

    private async Task ProcessQueueAsync(CancellationTokenSource cancellation)
    {
        // Dequeues only while no voice is active and the pause gate is unset, so queued messages
        // never overlap or play while paused.
        while (true)
        {
            if (!AnyVoiceActive && !pauseGate.IsSet && !_queue.IsEmpty && _queue.TryDequeue(out var request))
                await DispatchAsync(request);

            // Checked after the dequeue attempt, so one ready request can still be spoken in the
            // pass that sees cancellation.
            if (cancellation.IsCancellationRequested)
                break;

            Task.Delay(100).Wait();
        }

        // Runs once, only after the loop ends.
        StopSpeaking();
    }
}
