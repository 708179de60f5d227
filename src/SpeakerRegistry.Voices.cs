using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using VoiceType = Speaker.Enums.VoiceType;

public partial class SpeakerRegistry
{
    public async Task<bool> ActivateWatsonVoiceAsync(string serviceUrl)
    {
        // Only one Watson engine may be registered at a time.
        if (_providers.ContainsKey(VoiceType.Watson))
            throw new InvalidVoiceException(VoiceType.Watson);

        var pendingClient = new WatsonVoiceProvider(serviceUrl);
        pendingClient.SpeechStarted += OnSpeakingStarted;
        pendingClient.SpeechFinished += OnSpeakingFinished;
        _providers.Add(VoiceType.Watson, pendingClient);

        try
        {
            // Registered before the rebuild so its voices are included; if the rebuild throws, the
            // registration and both handlers are undone, so a failed activation leaves no Watson
            // entry behind.
            await RefreshVoicesAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "특정 보이스 리셋 실패");
            _providers.Remove(VoiceType.Watson);
            pendingClient.SpeechStarted -= OnSpeakingStarted;
            pendingClient.SpeechFinished -= OnSpeakingFinished;
            return false;
        }

        return true;
    }

    private async Task RefreshVoicesAsync()
    {
        // Every registered engine's voices are fetched first and the list is refilled only once
        // all have answered, so it always mirrors the current registry and a failed lookup leaves
        // it as it was.
        var fetched = new List<VoiceDescriptor>();
        foreach (var entry in _providers)
        {
            var voices = await entry.Value.GetVoicesAsync().ConfigureAwait(false);
            fetched.AddRange(voices);
        }
        _voices.Clear();
        _voices.AddRange(fetched);
    }

    public async Task DeactivateVoiceAsync(VoiceType voiceType)
    {
        if (!_providers.ContainsKey(voiceType))
            throw new ArgumentException($"Voice {voiceType} not found");

        // Removed before the rebuild so the deactivated engine's voices drop out of the list.
        _providers.Remove(voiceType);
        await RefreshVoicesAsync();
    }

    private async Task DispatchAsync(SpeechRequest request)
    {
        // Skipped requests only raise RequestSkipped and never reach an engine.
        if (request.IsSkipped)
        {
            RequestSkipped?.Invoke(this, request);
            return;
        }

        // Stored before the lookup, so it is set even when the provider is missing (its engine
        // turned off while the request waited) and the request fails below.
        _currentRequest = request;
        try
        {
            if (!_providers.ContainsKey(request.Provider))
                throw new ArgumentException($"Voice {request.Provider} not found");
            _providers[request.Provider].Synthesize(request);
        }
        catch (Exception ex)
        {
            Console.WriteLine(_currentRequest.Provider.ToString() + " TTS 재설정 실패: " + ex.Message);
            // On synthesis failure the exception message is written into ErrorMessage before
            // RequestFailed is raised.
            _currentRequest.ErrorMessage = ex.Message;
            Log.Error(ex, _currentRequest.Provider.ToString() + " 재설정 실패");
            RequestFailed?.Invoke(this, _currentRequest);
            SetState(Speaker.Enums.State.Error);
        }
    }
}
