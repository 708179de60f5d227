/*
 * Registers speech providers in the shared _providers dictionary, one per VoiceType. Each
 * provider's SpeechStarted and SpeechFinished events are hooked to this registry's handlers, and
 * then RefreshVoicesAsync is called. A type that is already present throws InvalidVoiceException
 * before anything is created. The cloud and Google paths undo the registration and return false
 * when the refresh fails.
 */
using System;
using System.Threading.Tasks;
using Grpc.Core;
using Serilog;
using Speaker.Enums;

public partial class SpeakerRegistry
{
	/// <summary>
	/// Registers the cloud voice once. Throws InvalidVoiceException if one is already registered,
	/// and returns false with the registration undone if RefreshVoicesAsync throws.
	/// </summary>
	public async Task<bool> InitializeCereVoiceAsync(string apiKey, string apiSecret)
	{
		if (_providers.ContainsKey(VoiceType.CereVoiceCloud))
		{
			throw new InvalidVoiceException(VoiceType.CereVoiceCloud);
		}
		CloudSpeechSynthesizer cloudClient = new CloudSpeechSynthesizer(apiKey, apiSecret);
		// ConnectAsync runs before any subscription or registration, so if it throws, the registry
		// is left untouched.
		await cloudClient.ConnectAsync();
		cloudClient.SpeechStarted += OnSpeakingStarted;
		cloudClient.SpeechFinished += OnSpeakingFinished;
		// The provider is registered before the refresh; the catch below removes it and unhooks
		// both handlers, so a failed refresh leaves no partial registration.
		_providers.Add(VoiceType.CereVoiceCloud, cloudClient);
		try
		{
			await RefreshVoicesAsync();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "");
			_providers.Remove(VoiceType.CereVoiceCloud);
			cloudClient.SpeechStarted -= OnSpeakingStarted;
			cloudClient.SpeechFinished -= OnSpeakingFinished;
			return false;
		}
		return true;
	}

	public async Task<bool> InitializeGoogleAsync(string credentials)
	{
		if (_providers.ContainsKey(VoiceType.Google))
		{
			throw new InvalidVoiceException(VoiceType.Google);
		}
		GoogleSpeechProvider googleClient = new GoogleSpeechProvider(credentials);
		googleClient.SpeechStarted += OnSpeakingStarted;
		googleClient.SpeechFinished += OnSpeakingFinished;
		_providers.Add(VoiceType.Google, googleClient);
		try
		{
			await RefreshVoicesAsync();
		}
		catch (RpcException ex)
		{
			Log.Error("");
			Log.Error(ex.Status.ToString());
			_providers.Remove(VoiceType.Google);
			googleClient.SpeechStarted -= OnSpeakingStarted;
			googleClient.SpeechFinished -= OnSpeakingFinished;
			return false;
		}
		return true;
	}

	public async Task<bool> RegisterVoiceAsync(VoiceType voiceType)
	{
		if (_providers.ContainsKey(voiceType))
		{
			throw new InvalidVoiceException(voiceType);
		}
		SapiSpeechProvider provider;
		// Only SAPI5 is accepted here; any other type that is not yet registered throws
		// ArgumentOutOfRangeException.
		switch (voiceType)
		{
			case VoiceType.SAPI5:
				provider = new SapiSpeechProvider();
				break;
			default:
				throw new ArgumentOutOfRangeException(string.Format("", voiceType));
		}
		provider.SpeechStarted += OnSpeakingStarted;
		provider.SpeechFinished += OnSpeakingFinished;
		_providers.Add(voiceType, provider);
		await RefreshVoicesAsync();
		return true;
	}
}
