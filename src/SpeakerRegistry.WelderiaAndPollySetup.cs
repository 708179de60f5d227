using System;
using System.Threading.Tasks;
using Amazon.Polly;
using Serilog;
using Speaker.Enums;
using Speaker.Internal.Voices;

/// <summary>
/// Registry of the voice services that can speak messages.
/// </summary>
public partial class SpeakerRegistry {
    /// <summary>
    /// Registers the Welderia cloud voice service with the given user name and password.
    /// Returns false if the registry could not take the service.
    /// </summary>
    public async Task<bool> RegisterWelderiaCloudAsync(string username, string password) {
        // A second registration of the same voice type is refused with an exception rather than a
        // false return, so callers must check or catch it separately.
        if (_providers.ContainsKey(VoiceType.WelderiaCloud)) {
            throw new InvalidVoiceException(VoiceType.WelderiaCloud);
        }

        CloudSpeechEngine cloudClient = new CloudSpeechEngine(username, password);
        // Availability is checked before any handler is attached or the registry changes, so a
        // failure here leaves nothing to undo.
        await cloudClient.LoginAsync();
        cloudClient.SpeechStarted += OnSpeakingStarted;
        cloudClient.SpeechFinished += OnSpeakingFinished;
        // The service must be in the registry before RefreshVoicesAsync runs, since that pending work is
        // what the catch block rolls back.
        _providers.Add(VoiceType.WelderiaCloud, cloudClient);

        try {
            await RefreshVoicesAsync();
        } catch (Exception e) {
            Log.Error(e, "Failed to register the Welderia cloud voice service");
            // Removal and unhooking together restore the state from before registration, so the
            // same type can be registered again.
            _providers.Remove(VoiceType.WelderiaCloud);
            cloudClient.SpeechStarted -= OnSpeakingStarted;
            cloudClient.SpeechFinished -= OnSpeakingFinished;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Registers the Amazon Polly voice service with the given access and secret keys.
    /// Returns false if Amazon Polly rejected the service.
    /// </summary>
    public async Task<bool> RegisterAmazonPollyAsync(string accessKey, string secretKey) {
        if (_providers.ContainsKey(VoiceType.AmazonPolly)) {
            throw new InvalidVoiceException(VoiceType.AmazonPolly);
        }

        AmazonPolly pollyClient = new AmazonPolly(accessKey, secretKey);
        pollyClient.SpeechStarted += OnSpeakingStarted;
        pollyClient.SpeechFinished += OnSpeakingFinished;
        _providers.Add(VoiceType.AmazonPolly, pollyClient);

        try {
            await RefreshVoicesAsync();
        } catch (AmazonPollyException e) {
            Log.Error(e, "Failed to register the Amazon Polly voice service");
            _providers.Remove(VoiceType.AmazonPolly);
            pollyClient.SpeechStarted -= OnSpeakingStarted;
            pollyClient.SpeechFinished -= OnSpeakingFinished;
            return false;
        }

        return true;
    }
}
