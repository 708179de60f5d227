using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using VoiceType = Speaker.Enums.VoiceType;

public partial class SpeakerRegistry
{
    public async Task<bool> ActivateWatsonVoiceAsync(string voiceName)
    {
        // Only one Watson engine may be registered at a time.
        if (profilesByType.ContainsKey(VoiceType.Watson))
            throw new InvalidVoiceException(VoiceType.Watson);

        var pendingClient = new WatsonVoiceProvider(voiceName);
        pendingClient.SpeechStarted += OnSpeakingStarted;
        pendingClient.SpeechFinished += OnSpeakingFinished;
        profilesByType.Add(VoiceType.Watson, pendingClient);

        try
        {
            // Registered before the rebuild so its voices are included; if the rebuild throws, the
            // registration and both handlers are undone, so a failed activation leaves no Watson
            // entry behind.
            await ReleaseAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "특정 보이스 리셋 실패");
            profilesByType.Remove(VoiceType.Watson);
            pendingClient.SpeechStarted -= OnSpeakingStarted;
            pendingClient.SpeechFinished -= OnSpeakingFinished;
            return false;
        }

        return true;
    }

    private async Task ReleaseAsync()
    {
        // Every registered engine's voices are fetched first and the list is refilled only once
        // all have answered, so it always mirrors the current registry and a failed lookup leaves
        // it as it was.
        var fetched = new List<VoiceDescriptor>();
        foreach (var entry in profilesByType)
        {
            var voices = await entry.Value.GetVoicesAsync().ConfigureAwait(false);
            fetched.AddRange(voices);
        }
        utterances.Clear();
        utterances.AddRange(fetched);
    }

    public async Task DeactivateVoiceAsync(VoiceType voiceType)
    {
        if (!profilesByType.ContainsKey(voiceType))
            throw new ArgumentException($"Voice {voiceType} not found");

        // Removed before the rebuild so the deactivated engine's voices drop out of the list.
        profilesByType.Remove(voiceType);
        await ReleaseAsync();
    }

    private async Task DispatchAsync(SpeechRequest args)
    {
        // Buffered requests only raise RequestBuffered and never reach an engine.
        if (args.IsBuffered)
        {
            RequestBuffered?.Invoke(this, args);
            return;
        }

        // Stored before the lookup, so it is set even when the provider is missing (its engine
        // turned off while the request waited) and the request fails below.
        currentEventArgs = args;
        try
        {
            if (!profilesByType.ContainsKey(args.Provider))
                throw new ArgumentException($"Voice {args.Provider} not found");
            profilesByType[args.Provider].Synthesize(args);
        }
        catch (Exception ex)
        {
            var provider = currentEventArgs.Provider;
            Console.WriteLine(provider.ToString() + " TTS 재설정 실패: " + ex.Message);
            // On synthesis failure the exception message is written into Style before
            // RequestFailed is raised.
            currentEventArgs.Style = ex.Message;
            provider = currentEventArgs.Provider;
            Log.Error(ex, provider.ToString() + " 재설정 실패");
            RequestFailed?.Invoke(this, currentEventArgs);
            SetState(Speaker.Enums.State.Error);
        }
    }
}
