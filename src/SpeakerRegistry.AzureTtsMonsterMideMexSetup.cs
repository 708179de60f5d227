/*
 * Registers speech providers one at a time in the shared _providers dictionary, keyed by
 * VoiceType, and routes each client's SpeechStarted and SpeechFinished events to this registry's
 * handlers. Each of the three setup methods follows the same order: reject an existing key, build
 * the client, subscribe, add the entry, then await RefreshVoicesAsync. If the refresh throws, the
 * method logs the error, removes the entry, unsubscribes and returns false. A duplicate
 * registration surfaces as an exception rather than false, so callers must handle both outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Speaker.Enums;
using Serilog;

public partial class SpeakerRegistry
{
	/// <summary>
	/// Registers the Azure voice once; throws InvalidVoiceException if one is already registered,
	/// and returns false if RefreshVoicesAsync fails, leaving no entry or handlers behind.
	/// </summary>
	public async Task<bool> SetupAzureVoiceAsync(string subscriptionKey, string region)
	{
		if (_providers.ContainsKey(VoiceType.MicrosoftAzure))
		{
			throw new InvalidVoiceException(VoiceType.MicrosoftAzure);
		}
		AzureSpeechProvider azureClient = new AzureSpeechProvider(subscriptionKey, region);
		azureClient.SpeechStarted += this.OnSpeakingStarted;
		azureClient.SpeechFinished += this.OnSpeakingFinished;
		// The entry must be in _providers before RefreshVoicesAsync runs, so that the follow-up step
		// sees the new client.
		_providers.Add(VoiceType.MicrosoftAzure, azureClient);
		try
		{
			await RefreshVoicesAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, "Failed to create Microsoft Azure Client, removing from service list.");
			_providers.Remove(VoiceType.MicrosoftAzure);
			azureClient.SpeechStarted -= this.OnSpeakingStarted;
			azureClient.SpeechFinished -= this.OnSpeakingFinished;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same one-time rule and rollback as the Azure setup; a repeat call throws before any new
	/// client is built, leaving the existing registration untouched.
	/// </summary>
	public async Task<bool> SetupTtsMonsterVoiceAsync(string userId, string apiKey)
	{
		if (_providers.ContainsKey(VoiceType.TtsMonster))
		{
			throw new InvalidVoiceException(VoiceType.TtsMonster);
		}
		TtsMonsterSpeaker ttsMonsterClient = new TtsMonsterSpeaker(userId, apiKey);
		ttsMonsterClient.SpeechStarted += this.OnSpeakingStarted;
		ttsMonsterClient.SpeechFinished += this.OnSpeakingFinished;
		_providers.Add(VoiceType.TtsMonster, ttsMonsterClient);
		try
		{
			await RefreshVoicesAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, "Failed to create Tts Monster Client, removing from service list.");
			_providers.Remove(VoiceType.TtsMonster);
			// Detaching the handlers means the discarded client's events can no longer invoke this
			// registry's handlers.
			ttsMonsterClient.SpeechStarted -= this.OnSpeakingStarted;
			ttsMonsterClient.SpeechFinished -= this.OnSpeakingFinished;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same one-time rule and rollback, for the MideMex type.
	/// </summary>
	public async Task<bool> SetupMideMexVoiceAsync(string key, string secret, int minQuality)
	{
		if (_providers.ContainsKey(VoiceType.MideMex))
		{
			throw new InvalidVoiceException(VoiceType.MideMex);
		}
		MideMexSpeechSynthesizer mideMexClient = new MideMexSpeechSynthesizer(key, secret, minQuality);
		mideMexClient.SpeechStarted += this.OnSpeakingStarted;
		mideMexClient.SpeechFinished += this.OnSpeakingFinished;
		// As with Azure, the entry goes in before the refresh so the refresh sees it.
		_providers.Add(VoiceType.MideMex, mideMexClient);
		try
		{
			await RefreshVoicesAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, "Failed to create MideMex Client, removing from service list.");
			_providers.Remove(VoiceType.MideMex);
			mideMexClient.SpeechStarted -= this.OnSpeakingStarted;
			mideMexClient.SpeechFinished -= this.OnSpeakingFinished;
			return false;
		}
		// True only when the refresh completed without throwing.
		return true;
	}
}
