/*
 * Donation and merchandise handlers turn incoming socket events into spoken alerts. Each one logs
 * the event and then leaves early if global speaking, event speaking or that event type is
 * switched off. Otherwise it fills a randomly chosen event template from an anonymous object and
 * looks up a voice profile, with the default voice as the fallback. It then picks a random voice
 * and an audio device and hands the text to the speech engine, reporting a missing voice through
 * the log event.
 */
using System;
using System.Runtime.CompilerServices;
using Serilog;
using TwitchSpeaker.Enums;

public partial class EventSocketClient
{
    #region Event Subs

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDonation(object sender, StreamlabsDonationEventArgs e)
    {
        // Logged before any settings check, so the event shows in the log even when speaking is
        // disabled.
        OnLogMessage("Donation", e.User + ": " + e.Message + " (" + e.Id + ")");

        if (!_settings.Enabled || !_settings.events.Speak)
            return;

        if (!_settings.events.Donations)
            return;

        // A minimum of zero or less turns the threshold off. With a minimum of 5, an amount of
        // 4.99 is skipped and exactly 5 is spoken.
        if (_settings.events.DonationMinAmount > 0 && (decimal)_settings.events.DonationMinAmount > e.Amount)
            return;

        // The anonymous object's property names are the placeholders the template can use.
        object[] ttsParameters = { new { User = e.User, Amount = e.Amount, Message = e.Message, Id = e.Id, Currency = e.Currency } };
        var ttsString = TemplateFormatter.Format(_settings.events.GetRandomEventString(EventString.Donation), ttsParameters);

        // A null profile or a null voice ends the handler silently, with nothing logged.
        var profile = _profileRepository.FindProfile(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });
        if (profile == null)
            return;

        var ttsVoice = profile.GetRandomVoice();
        if (ttsVoice == null)
            return;

        // The profile's device is passed first and the global text-to-speech device second.
        var audioDevice = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);

        var messageInfo = new AlertContext
        {
            Username = e.User,
            Voice = ttsVoice,
            Message = ttsString,
            EventArgs = e
        };

        // Only VoiceNotFoundException is caught here; any other exception from the engine reaches
        // whoever raised the event.
        try
        {
            _speechEngine.SpeakText(ttsString, ttsVoice, audioDevice, messageInfo);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(ttsVoice.Name + " can't speak message of " + e.User);

            OnLogMessage("Speak Error", ttsVoice.Name + " can't speak message of " + e.User);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMerch(object sender, MerchandiseEventArgs e)
    {
        // The log line uses Message, while the template below can also use Item.
        var msg = $"{e.User} bought {e.Message}.";
        OnLogMessage("Merch", msg);

        if (!_settings.Enabled || !_settings.events.Speak)
            return;

        if (!_settings.events.Merchandise)
            return;

        object[] ttsParameters = { new { User = e.User, Message = e.Message, Item = e.Item } };
        var ttsString = TemplateFormatter.Format(_settings.events.GetRandomEventString(EventString.Merchandise), ttsParameters);

        var profile = _profileRepository.FindProfile(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });
        if (profile == null)
            return;

        var ttsVoice = profile.GetRandomVoice();
        if (ttsVoice == null)
            return;

        var audioDevice = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);

        var messageInfo = new AlertContext
        {
            Username = e.User,
            Voice = ttsVoice,
            Message = ttsString,
            EventArgs = e
        };

        try 
        {
            _speechEngine.SpeakText(ttsString, ttsVoice, audioDevice, messageInfo);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(ttsVoice.Name + " can't speak message of " + e.User);

            OnLogMessage("Speak Error", ttsVoice.Name + " can't speak message of " + e.User);
        }
    }

    #endregion
}
