/*
 * Turns raid and gift-bomb notices into spoken alerts, following the same sequence in both
 * handlers. Each looks up the viewer, stops unless the shared settings enable speaking for that
 * event, fills a random event template from a payload and raises two messages. It then picks a
 * voice profile, voice and audio device and passes the text to the speech engine. Both handlers
 * read the shared settings, profiles and speechEngine fields.
 */
using System;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;
using Log = Serilog.Log;
#nullable enable

public partial class ConnectionHandler
{
    /// <summary>
    /// Handler is async void, so an exception not caught below cannot reach any caller; only
    /// VoiceNotFoundException around Speak is handled here.
    /// </summary>
    private async void OnRaid(RaidNotice raid)
    {
        // The viewer lookup is awaited before the settings checks, so it runs even when raid
        // speech is disabled.
        var viewer = await GetViewerAsync(raid.GetUserId(), raid.GetUserLogin(), raid.GetUserName(), default(ViewerRole), null).ConfigureAwait(false);
        if (!settings.Enabled || !settings.events.Speak || !settings.events.Raids)
            return;
        // A minimum of zero or less turns the threshold off; with a minimum of 10, a raid of 7
        // returns here and a raid of 10 goes on.
        if (settings.events.RaidMinRaiders > 0 && settings.events.RaidMinRaiders > raid.GetViewerCount())
            return;

        var payload = new RaidPayload<string, int>(GetDisplayName(viewer), raid.GetViewerCount());
        var raidMessage = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.Raid), new object[] { payload });
        // Both messages are raised before the profile lookup, so they still appear when no profile
        // or voice is found below.
        RaiseMessageReceived(Module.t<string>(-1944456162), string.Format(Module.p<string>(-1710523947), viewer.Display, raid.GetViewerCount()));
        RaiseMessageReceived(Module.r<string>(-1638714972), Module.q<string>(1670718670) + raidMessage + Module.t<string>(-493363171));
        // The default voice id is passed in an array next to the event voice setting; a null
        // profile ends the handler without speaking.
        var profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (profile == null)
            return;
        var voice = profile.GetRandomVoice();
        if (voice == null)
            return;
        // The profile's audio device is passed ahead of the text-to-speech settings device.
        var device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
        var context = new AlertContext()
        {
            Type = Module.q<string>(-2018787333), Source = raid, Voice = voice, Text = raidMessage
        };
        try
        {
            speechEngine.SpeakText(raidMessage, voice, device, context);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(voice.Name + Module.q<string>(-1356587795) + viewer.Display);
            RaiseMessageReceived(Module.s<string>(-840426545), voice.Name + Module.q<string>(-1356587795) + viewer.Display);
        }
    }

    private async void OnGiftBomb(GiftBombNotice gift)
    {
        Viewer? viewer = null;
        // Anonymous gifts skip the lookup, so viewer stays null and the name is taken from a fixed
        // string instead of GetDisplayName.
        if (!gift.IsAnonymous())
            viewer = await GetViewerAsync(gift.GetUserId(), gift.GetUserLogin(), gift.GetUserName(), default(ViewerRole), null).ConfigureAwait(false);
        if (!settings.Enabled || !settings.events.Speak || !settings.events.GiftBomb)
            return;

        var tier = SpokenPlan.GetText(gift.GetTier());
        var name = gift.IsAnonymous() ? Module.r<string>(1063490561) : GetDisplayName(viewer);
        var payload = new GiftBombPayload<string, int, int, string>(name, gift.GetCount(), gift.GetTotal(), tier);
        string template;
        // A total above zero selects the with-total template; a total of 0 or less uses the plain
        // gift-bomb template.
        if (gift.GetTotal() > 0)
        {
            template = settings.events.GetRandomEventString(EventString.GiftBombWithTotal);
        }
        else
        {
            template = settings.events.GetRandomEventString(EventString.GiftBomb);
        }
        var alert = TemplateFormatter.Format(template, new object[] { payload });
        RaiseMessageReceived(Module.r<string>(657381950), string.Format(Module.t<string>(-547390429), gift.GetCount(), tier, name, gift.GetTotal()));
        RaiseMessageReceived(Module.s<string>(-840426545), Module.p<string>(-1920760758) + alert + Module.q<string>(358138645));
        var profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (profile == null)
            return;
        var voice = profile.GetRandomVoice();
        if (voice == null)
            return;
        var device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
        var context = new AlertContext()
        {
            Type = Module.r<string>(-1711970615), Source = gift, Voice = voice, Text = alert
        };
        try
        {
            speechEngine.SpeakText(alert, voice, device, context);
        }
        catch (VoiceNotFoundException)
        {
            // The log entry and the raised message carry the same voice name, count and name.
            Log.Debug(string.Format(Module.t<string>(-852935781), voice.Name, gift.GetCount(), name));
            RaiseMessageReceived(Module.s<string>(-840426545), string.Format(Module.q<string>(-467435277), voice.Name, gift.GetCount(), name));
        }
    }
}
