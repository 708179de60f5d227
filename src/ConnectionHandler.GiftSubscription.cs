/*
 * Announces a gifted subscription by speaking it. It records the recipient as a subscriber and
 * resolves the recipient and gifter viewers. It then stops unless speaking, event speech and
 * subscription events are all enabled and the notice isn't suppressed; otherwise it fills a random
 * gift template with the names and plan text. It raises messages describing the gift and the
 * spoken text, picks a voice and output device from the event's profile, and passes the text to
 * the speech engine. A missing voice is logged and reported as a message instead of propagating.
 */
using System;
using Serilog;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
    private async void SpeakGiftSubscription(SubGiftNotice chatEvent)
    {
        // Recorded before any settings check, so the recipient counts as a subscriber even when
        // announcements are switched off.
        subscriberIds.Add(chatEvent.GetRecipientId());

        Viewer recipient = await GetViewerAsync(chatEvent.GetRecipientId(), chatEvent.GetRecipientLogin(),
            chatEvent.GetRecipientDisplayName(), default(ViewerRole), null).ConfigureAwait(false);

        if (!settings.Enabled) return;
        if (!settings.events.Speak) return;
        if (!settings.events.Subscriptions) return;
        if (chatEvent.IsSuppressed()) return;

        string message = SpokenPlan.GetText(chatEvent.GetPlan());

        Viewer gifter = null;
        string gifterName;
        if (chatEvent.IsAnonymous())
            gifterName = Module.r<string>(1063490561);
        else
        {
            gifter = await GetViewerAsync(chatEvent.GetId(), chatEvent.GetLogin(), chatEvent.GetDisplayName(),
                default(ViewerRole), null).ConfigureAwait(false);
            gifterName = GetDisplayName(gifter);
        }

        string recipientName = GetDisplayName(recipient);
        var payload = new GiftSubPayload<string, string, string, string>(gifterName, message, message, recipientName);

        string template = chatEvent.IsAnonymous()
            ? settings.events.GetRandomEventString(EventString.GiftSubAnon)
            : settings.events.GetRandomEventString(EventString.GiftSub);
        string text = TemplateFormatter.Format(template, new object[] { payload });

        RaiseMessageReceived(Module.t<string>(-1944456162), string.Format(Module.p<string>(-14747755),
            chatEvent.IsAnonymous() ? Module.q<string>(-694388257) : gifter.Display, message, recipient.Display, chatEvent.GetGiftCount()));

        RaiseMessageReceived(Module.s<string>(-840426545), Module.s<string>(1631777949) + text + Module.t<string>(-493363171));
        VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

        if (profile == null) return;

        var voice = profile.GetRandomVoice();
        if (voice == null) return;

        // The profile's own device takes precedence, and the text-to-speech device is used only
        // when the profile's device is empty.
        Guid? deviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

        var context = new AlertContext
        {
            Category = Module.p<string>(-303345189),
            Event = chatEvent,
            Voice = voice,
            Text = text
        };

        try
        {
            speechEngine.SpeakText(text, voice, deviceGuid, context);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(string.Concat(voice.Name, Module.s<string>(1849817793), gifterName, Module.p<string>(1203016748), recipientName));
            RaiseMessageReceived(Module.p<string>(775208168),
                string.Concat(voice.Name, Module.r<string>(1523561114), gifterName, Module.t<string>(-1573294836), recipientName));
        }
    }
}
